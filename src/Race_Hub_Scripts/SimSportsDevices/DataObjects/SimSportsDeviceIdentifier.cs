using System;
using QuavaVex.SimSportsDevices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// What a device is: its type, product line and manufacturer. A record, so two identifiers
    /// with the same values (and of the same record type) are equal.
    /// </summary>
    [Serializable]
    public record SimSportsDeviceIdentifier
    {
        public SimDeviceType DeviceType { get; }
        public SimDeviceClass DeviceClass { get; }
        public SimDeviceManufacturer DeviceManufacturer { get; }

        public SimSportsDeviceIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer)
        {
            DeviceType = deviceType;
            DeviceClass = deviceClass;
            DeviceManufacturer = deviceManufacturer;
        }
    }
}
