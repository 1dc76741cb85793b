/*
 * Per-LED rev light settings: index, rpm limits, and colours for active, blinking and two pit
 * limiter phases. SetDefaultPitlimiterColors derives the pit limiter pair from helper defaults or
 * from ActiveColor.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelRpmLed : ISteeringWheelLed
    {
        /// <summary>
        /// One static instance shared by every RPM LED, so editing it changes them all.
        /// </summary>
        private static readonly LedColor LedColorBlack = new LedColor(new Color(0, 0, 0), 128);

        public byte LedIndex;
        public float RpmBlinkLimit;
        public float RpmActiveLimit;

        public LedColor BlinkActiveColor = new LedColor();

        public LedColor ActiveColor = new LedColor();
        public LedColor Pitlimiter1 = new LedColor();
        public LedColor Pitlimiter2 = new LedColor();

        public void SetDefaultPitlimiterColors(bool useRpmColors = false)
        {
            if (!useRpmColors)
            {
                // Only the HSV value of the active colour is kept; it scales both default pit
                // limiter colours.
                Color.RGBToHSV(ActiveColor.color, out _, out _, out var brightness);

                var defaultTuple = MediatorSteeringWheelMaster.GetPitLimiterDefaultColor(LedIndex);
                var lowerPitLimiterColor = new LedColor(MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(defaultTuple.Item1, brightness, 0.3f), 128);
                var upperPitLimiterColor = new LedColor(MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(defaultTuple.Item2, brightness, 0.3f), 128);

                // LEDs alternate in blocks of five. Index 7 gives 7/5 = 1, odd, so Pitlimiter1
                // takes the upper colour; index 12 gives 2, even, so it takes the lower.
                Pitlimiter1 = ((LedIndex / 5) & 1) != 1 ? lowerPitLimiterColor : upperPitLimiterColor; // bit-wise instead of (LedIndex % 10) >= 5
                Pitlimiter2 = ((LedIndex / 5) & 1) != 1 ? upperPitLimiterColor : lowerPitLimiterColor;
                return;
            }

            // Even indexes light in the first phase and odd ones in the second; ActiveColor is
            // assigned by reference, not copied.
            if (!Convert.ToBoolean(LedIndex & 1))
            {
                Pitlimiter1 = ActiveColor;
                Pitlimiter2 = LedColorBlack;
            }
            else
            {
                Pitlimiter1 = LedColorBlack;
                Pitlimiter2 = ActiveColor;
            }
        }
    }
}
