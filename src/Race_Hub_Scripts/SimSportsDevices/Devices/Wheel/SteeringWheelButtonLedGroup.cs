/*
 * Group of a caller-chosen number of button LEDs with a ten-entry sim data buffer. It also holds a
 * flag and a group-wide inactive colour beside each LED's own colours.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelButtonLedGroup : SteeringWheelLedGroup
    {
        public const int simDataBufferLength = 10;

        public readonly int ledCount;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public bool useIndividualInactiveColors = true;

        public LedColor inactiveGroupColor = new LedColor(Color.black, 127);

        public SteeringWheelButtonLedGroup(int ledCount)
        {
            this.ledCount = ledCount;

            // Each slot gets a new button LED whose LedIndex is its position; LedCount reports the
            // constructor value.
            _leds = new SteeringWheelButtonLed[ledCount];
            for (byte i = 0; i < Leds.Length; i++)
            {
                if (Leds[i] == null)
                {
                    Leds[i] = new SteeringWheelButtonLed {LedIndex = i};
                }
            }
        }
    }
}
