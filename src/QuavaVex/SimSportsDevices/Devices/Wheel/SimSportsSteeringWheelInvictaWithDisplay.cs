using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The Invicta wheel with its built-in display, a HID device with gamepad collections 1, 3 and
    /// 4; the display (SimSportsDisplayInWheel) is its WinUSB interface and pairs with it. The
    /// code gives no HID ids: those of its display's product (PID 0xF400), as its bootloader's
    /// (0xB400) follow the other devices' pattern.
    /// </summary>
    public class SimSportsSteeringWheelInvictaWithDisplay : SimSportsSteeringWheelWithDisplay
    {
        private static string Name => "Invicta Steering Wheel";
        private static string UiName => "Invicta";

        private static SimSportsSteeringWheelIdentifier DeviceIdentifier { get; } =
            new(SimDeviceType.SteeringWheel, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin,
                SimDeviceWheelType.Formula, true, SimSportsWheelHardwareId.Default);

        private static List<Enum> FirmwareIdentifiers { get; } = new() { SimDeviceType.SteeringWheel, SimDeviceType.Display, SimDeviceClass.Invicta };

        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[]
        {
            new HidPidVidHolder(9267, 62464, 5000)
        };

        public SimSportsSteeringWheelInvictaWithDisplay(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 64,
            gamepadSafeFileHandles)
        {
        }

        public SimSportsSteeringWheelInvictaWithDisplay(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
        {
        }

        public override SimSportsSteeringWheelIdentifier GetSteeringWheelIdentifier() => DeviceIdentifier;
        public override SimDeviceType GetSupportedDeviceType() => DeviceIdentifier.DeviceType;
        public override string GetDeviceName() => Name;
        public override string GetDeviceUiName() => UiName;
        public override SimSportsDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
        public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
    }
}
