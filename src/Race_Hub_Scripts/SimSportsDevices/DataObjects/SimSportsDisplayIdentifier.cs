using System;
using QuavaVex.SimSportsDevices;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// A display's identifier; a display is also a device, so it serves as both.
    /// </summary>
    [Serializable]
    public record SimSportsDisplayIdentifier : SimSportsDeviceIdentifier
    {
        public SimSportsDisplayIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer)
            : base(deviceType, deviceClass, deviceManufacturer)
        {
        }
    }
}
