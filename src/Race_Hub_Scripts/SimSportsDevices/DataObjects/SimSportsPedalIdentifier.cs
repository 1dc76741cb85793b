using System;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// A pedal set's identifier: adds whether the pedals are singles and the hardware id.
    /// </summary>
    [Serializable]
    public record SimSportsPedalIdentifier : SimSportsDeviceIdentifier
    {
        public bool IsSingles { get; }
        public SimSportsPedalHardwareId PedalHardwareId { get; }

        public SimSportsPedalIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer,
            bool isSingles, SimSportsPedalHardwareId pedalHardwareId) : base(deviceType, deviceClass, deviceManufacturer)
        {
            IsSingles = isSingles;
            PedalHardwareId = pedalHardwareId;
        }
    }
}
