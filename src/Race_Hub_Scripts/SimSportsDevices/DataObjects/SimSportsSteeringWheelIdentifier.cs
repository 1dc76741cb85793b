using System;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// A steering wheel's identifier: adds the rim layout, whether a display is built in and the
    /// hardware id.
    /// </summary>
    [Serializable]
    public record SimSportsSteeringWheelIdentifier : SimSportsDeviceIdentifier
    {
        public SimDeviceWheelType SteeringWheelType { get; }
        public bool HasDisplay { get; }
        public SimSportsWheelHardwareId WheelHardwareId { get; }

        public SimSportsSteeringWheelIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer,
            SimDeviceWheelType steeringWheelType, bool hasDisplay, SimSportsWheelHardwareId wheelHardwareId) : base(deviceType, deviceClass, deviceManufacturer)
        {
            SteeringWheelType = steeringWheelType;
            HasDisplay = hasDisplay;
            WheelHardwareId = wheelHardwareId;
        }
    }
}
