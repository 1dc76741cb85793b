/*
 * Defines one concrete handbrake model by giving it a fixed identity: display and UI names, device
 * type and class, the HID ids it matches, and its firmware identifiers. All behavior is inherited
 * from SimSportsHandbrake.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices.DataObjects;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices.Handbrake
{
    public class SimSportsHandBrakeForte : SimSportsHandbrake
    {
        private static string Name => "Forte Handbrake";
        private static string UiName => "Forte";
        /// <summary>
        /// Both the type and the class are read from the static DeviceIdentifier, so the two always
        /// agree with it.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(
            SimDeviceType.Handbrake, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin
        );

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        public static HidPidVidHolder[] DeviceIds =>
            new[] {new HidPidVidHolder(9267, 62721, 5000, 2, UsbRevisionType.USB2_0)};
        
        /// <summary>
        /// Contains both the gear-shifter and handbrake device types. The same list instance is
        /// returned to every caller, so changing it affects every instance.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>()
        {
            SimDeviceType.GearShifter,
            SimDeviceType.Handbrake,
        };
        
        /// <summary>
        /// The buffer size is fixed at 64 for the HID path.
        /// </summary>
        public SimSportsHandBrakeForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle,
            bufferSize: 64, gamepadCollectionHandles)
        {
            
        }
        
        public SimSportsHandBrakeForte(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder,
            deviceUsbCommunicatorCanHost)
        {
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override string GetDeviceName()
        {
            return Name;
        }
        
        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override string GetDeviceUiName()
        {
            return UiName;
        }
    }
}
