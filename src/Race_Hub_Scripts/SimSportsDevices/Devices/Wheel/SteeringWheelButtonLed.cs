/*
 * Button LED entry holding its group index and its own, freshly created active and inactive
 * colours.
 */
using System;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelButtonLed : ISteeringWheelLed
    {
        public byte LedIndex;
        public LedColor activeColor = new LedColor();
        public LedColor inactiveColor = new LedColor();
    }
}
