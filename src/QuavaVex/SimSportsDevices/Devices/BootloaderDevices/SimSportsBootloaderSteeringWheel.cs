/*
 * Describes an Invicta steering wheel in bootloader mode and checks the device path before
 * registering it. Initialize runs CheckBootloader and then base.Initialize on a background task.
 * CAN devices clear UnsafeFlag. For USB devices the flag is set when the lower-cased device path
 * contains any entry of IncompatiblePathIdentifierStrings. Unlike the pedal check, a non-matching
 * USB path leaves the flag unchanged rather than clearing it, and there is no exception handling
 * around the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderSteeringWheel : SimSportsBootloaderDevice
    {
        private static string Name => "Steering Wheel";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.SteeringWheel };
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] { 
            new PidVidHolder(vid: 9267, pid: 45568, writeInterval: 10000) };
        private static ulong AddressFirmwareStart => 0x8008000;
        /// <summary>
        /// Substrings tested against the lower-cased device path. Only lower-case entries can ever
        /// match.
        /// </summary>
        private static List<string> IncompatiblePathIdentifierStrings => new List<string>() { "ccvi" };

        public SimSportsBootloaderSteeringWheel(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderSteeringWheel(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
        {
        }
        public override void Initialize()
        {
            // If CheckBootloader throws, base.Initialize is not reached and the device is never
            // registered.
            Task.Run(() =>
            {
                CheckBootloader();
                base.Initialize();
            });
        }
        private void CheckBootloader()
        {
            if (CanPidVidHolder != null)    //Can device
            {
                UnsafeFlag = false;
                return;
            }

            // Lowering the path makes the match case-insensitive, so a path containing "CCVI"
            // matches "ccvi".
            var devicePath = UsbDeviceInfo.DevicePath.ToLowerInvariant();
            // A single matching entry is enough to mark the device unsafe. With no match the flag
            // keeps its earlier value, which is false unless something else set it.
            if (IncompatiblePathIdentifierStrings.Any(identifierString => devicePath.Contains(identifierString)))
            {
                UnsafeFlag = true;
            }
        }
        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }
        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }
        public override string GetDeviceName()
        {
            return Name;
        }
        public override ulong GetAddressFirmwareStart()
        {
            return AddressFirmwareStart;
        }
        public override PidVidHolder[] GetBootloaderIds()
        {
            return BootloaderIds;
        }
    }
}
