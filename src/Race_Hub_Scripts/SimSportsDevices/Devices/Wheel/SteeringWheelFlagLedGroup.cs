/*
 * Group of a caller-chosen number of flag LEDs with an eighteen-entry sim data buffer. The
 * constructor fills every slot with a flag LED indexed by position.
 */
using System;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLedGroup : SteeringWheelLedGroup
    {
        public const int simDataBufferLength = 18;

        public readonly int ledCount;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelFlagLedGroup(int ledCount)
        {
            this.ledCount = ledCount;

            // The element type is SteeringWheelFlagLed, so only flag LEDs can be stored through
            // Leds.
            _leds = new SteeringWheelFlagLed[ledCount];
            for (byte i = 0; i < Leds.Length; i++)
            {
                if (Leds[i] == null)
                {
                    Leds[i] = new SteeringWheelFlagLed {LedIndex = i};
                }
            }
        }
    }
}
