/*
 * Flag LED entry holding its group index and an inactive colour only.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public class SteeringWheelFlagLed : ISteeringWheelLed
    {
        public byte LedIndex;
        public LedColor inactiveColor = new LedColor();
    }
}
