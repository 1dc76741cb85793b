/*
 * Rotary LED entry holding its group index and its own active and inactive LedColor instances.
 */
using System;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelRotaryLed : ISteeringWheelLed
    {
        public byte LedIndex;
        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();
    }
}
