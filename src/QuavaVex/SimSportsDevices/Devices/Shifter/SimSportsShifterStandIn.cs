using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Shifter
{
    /// <summary>
    /// A stand-in shifter model: the code names no shifter model and no shifter USB id, so this
    /// class matches the fake shifter of the device-API stand-in (VID 0x2433, PID 0xF601,
    /// interface 2), as a gear shifter of no particular class.
    /// </summary>
    public class SimSportsShifterStandIn : SimSportsShifter
    {
        private static string Name => "Shifter";
        private static string UiName => "Shifter";

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(
            SimDeviceType.GearShifter, SimDeviceClass.None, SimDeviceManufacturer.Calvelin
        );

        public static HidPidVidHolder[] DeviceIds =>
            new[] {new HidPidVidHolder(9267, 62977, 5000, 2, UsbRevisionType.USB2_0)};

        /// <summary>
        /// Handbrake and shifter share their firmware, as their bootloader does.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.GearShifter,
            SimDeviceType.Handbrake,
        };

        public SimSportsShifterStandIn(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle,
            bufferSize: 64, gamepadCollectionHandles)
        {
        }

        public override SimDeviceType GetSupportedDeviceType() => DeviceIdentifier.DeviceType;
        public override string GetDeviceName() => Name;
        public override string GetDeviceUiName() => UiName;
        public override SimSportsDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
    }
}
