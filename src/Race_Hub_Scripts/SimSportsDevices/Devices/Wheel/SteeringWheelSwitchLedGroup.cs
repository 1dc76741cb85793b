/*
 * Fixed pair of LEDs bound to one switch index, with a ten-entry sim data buffer.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelSwitchLedGroup : SteeringWheelLedGroup
    {
        public const int ledCount = 2;

        public const int simDataBufferLength = 10;

        public byte switchIndex;

        public override int SimDataBufferLength => simDataBufferLength;
        public override int LedCount => ledCount;

        public SteeringWheelSwitchLedGroup(byte switchIndex)
        {
            this.switchIndex = switchIndex;

            _leds = new SteeringWheelSwitchLed[ledCount];
            for (byte i = 0; i < Leds.Length; i++)
            {
                if (Leds[i] == null)
                {
                    // Each LED copies switchIndex at construction; changing the group's field
                    // later leaves the LEDs' SwitchIndex as it was.
                    Leds[i] = new SteeringWheelSwitchLed {LedIndex = i, SwitchIndex = this.switchIndex};
                }
            }
        }

        /// <summary>
        /// Writes into each LED's existing LedColor objects, so intensity is kept and the LEDs
        /// still own separate instances.
        /// </summary>
        public void SetAllLedColors(Color activeColor, Color inactiveColor)
        {
            foreach (SteeringWheelSwitchLed switchLed in _leds)
            {
                switchLed.activeColor.color = activeColor;
                switchLed.inactiveColor.color = inactiveColor;
            }
        }
    }
}
