/*
 * Supplies the fixed identity of a handbrake/shifter unit in bootloader mode: its bootloader
 * vid/pid, flash start address, device identifier and firmware identifiers, all of which the base
 * class passes to the update service. It keeps the base Initialize and has no bootloader check, so
 * UnsafeFlag stays false for both USB and CAN instances.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderHandbrakeShifterH503 : SimSportsBootloaderDevice
    {
        private static string Name => "Handbrake / Shifter";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.GearShifter, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);
        /// <summary>
        /// Names both GearShifter and Handbrake, so firmware for either type matches this
        /// bootloader. The list is built once and shared by every instance.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.GearShifter, SimDeviceType.Handbrake };
        /// <summary>
        /// Builds a new array on every read, so a caller that changes it affects only its own copy.
        /// 9267 is 0x2433, the same vendor id the pedal check compares against.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] {
            new PidVidHolder(vid: 9267, pid: 47104, writeInterval: 10000) };
        /// <summary>
        /// Flash address where firmware writing starts. The other H503 variants use the same value.
        /// </summary>
        private static ulong AddressFirmwareStart => 0x800C000;
        private static List<string> IncompatiblePathIdentifierStrings => new List<string>();

        public SimSportsBootloaderHandbrakeShifterH503(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderHandbrakeShifterH503(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
        {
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
