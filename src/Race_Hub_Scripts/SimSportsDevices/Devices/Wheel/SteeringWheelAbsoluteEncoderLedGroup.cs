/*
 * LED group of four rotary LEDs tied to one rotary encoder index, with no sim data buffer.
 */
using System;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelAbsoluteEncoderLedGroup : SteeringWheelLedGroup
    {
        public byte rotaryIndex;

        public override int SimDataBufferLength => 0;
        public override int LedCount => 4;

        public SteeringWheelAbsoluteEncoderLedGroup(byte rotaryIndex)
        {
            this.rotaryIndex = rotaryIndex;
            // The array's element type is SteeringWheelRotaryLed; each slot gets one whose
            // LedIndex is its position, 0 to 3.
            _leds = new SteeringWheelRotaryLed[LedCount];
            for (byte i = 0; i < Leds.Length; i++)
            {
                if (Leds[i] == null)
                {
                    Leds[i] = new SteeringWheelRotaryLed {LedIndex = i};
                }
            }
        }

        /// <summary>
        /// Assigns the same two LedColor instances to all four LEDs, so a later edit to one reaches
        /// every LED.
        /// </summary>
        public void SetAllLedsToColor(LedColor active, LedColor inactive)
        {
            foreach (SteeringWheelRotaryLed led in _leds)
            {
                led.activeColor = active;
                led.inactiveColor = inactive;
            }
        }
    }
}
