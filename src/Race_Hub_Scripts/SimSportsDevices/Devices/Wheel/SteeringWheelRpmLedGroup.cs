/*
 * Group of a caller-chosen number of RPM LEDs with a ten-entry sim data buffer and a shared
 * inactive colour. It keeps separate blink rate and timer index settings for normal blinking and
 * for the pit limiter.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelRpmLedGroup : SteeringWheelLedGroup
    {
        public const int simDataBufferLength = 10;

        public readonly int ledCount;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public ushort blinkTimerIndex;
        public ushort blinkRateMs = 100;

        public ushort blinkRatePitLimiterMs = 300;
        public ushort blinkTimerIndexPitLimiter = 1;

        public LedColor inactiveColor = new LedColor(Color.black, 127);

        public SteeringWheelRpmLedGroup(int ledCount)
        {
            this.ledCount = ledCount;

            // Each slot gets an RPM LED whose LedIndex is its position; SetDefaultPitlimiterColors
            // uses that index to pick colours.
            _leds = new SteeringWheelRpmLed[ledCount];
            for (byte i = 0; i < Leds.Length; i++)
            {
                if (Leds[i] == null)
                {
                    Leds[i] = new SteeringWheelRpmLed {LedIndex = i};
                }
            }
        }
    }
}
