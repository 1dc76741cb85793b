/*
 * Declares the Forte formula wheel's fixed identity, firmware identifiers and HID id; all
 * behaviour comes from SimSportsSteeringWheel, reached either over direct HID with its own handles
 * or through a CAN host's communicator.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.DAO;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The Forte formula wheel, a HID device with gamepad collections 1, 3 and 4.
    /// </summary>
    public class SimSportsSteeringWheelForteFormula : SimSportsSteeringWheel
    {
        private static string Name => "Forte Formula Steering Wheel";
        private static string UiName => "Forte Formula";

        /// <summary>
        /// A formula wheel of class Forte with the default hardware id; its boolean argument is
        /// false, where the Invicta wheel with display passes true.
        /// </summary>
        private static SimSportsSteeringWheelIdentifier DeviceIdentifier { get; } =
            new(SimDeviceType.SteeringWheel, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin,
                SimDeviceWheelType.Formula, false, SimSportsWheelHardwareId.Default);

        /// <summary>
        /// Only the steering-wheel firmware identifier applies to this model.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new() { SimDeviceType.SteeringWheel };

        /// <summary>
        /// A single HID id entry; the property builds a new array on every read.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[]
        {
            new HidPidVidHolder(9267, 61953, 5000)
        };

        /// <summary>
        /// HID form: the buffer size is fixed at 64 and the gamepad handles are passed through.
        /// </summary>
        public SimSportsSteeringWheelForteFormula(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 64,
            gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// CAN form: no file handles; traffic goes through the CAN host's communicator.
        /// </summary>
        public SimSportsSteeringWheelForteFormula(string usbPath, CanPidVidHolder pidVidHolder,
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
