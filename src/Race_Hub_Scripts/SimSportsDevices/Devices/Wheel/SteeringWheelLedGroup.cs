/*
 * Abstract LED group; subclasses supply LED count and sim data buffer length and fill _leds, which
 * Leds returns directly.
 */
using System;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.Devices.Wheel
{
    [Serializable]
    public abstract class SteeringWheelLedGroup
    {
        public abstract int SimDataBufferLength { get; }
        public abstract int LedCount { get; }

        protected ISteeringWheelLed[] _leds;
        public ISteeringWheelLed[] Leds => _leds;
    }
}
