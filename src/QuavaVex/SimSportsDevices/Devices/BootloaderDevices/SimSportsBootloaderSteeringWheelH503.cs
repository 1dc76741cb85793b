/*
 * Supplies the fixed identity of an Initium-class steering wheel in bootloader mode: one
 * bootloader vid/pid, the flash start address and the identifiers the base class forwards to the
 * update service. It keeps the base Initialize with no bootloader check, so UnsafeFlag stays
 * false.
 */
using System;
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderSteeringWheelH503 : SimSportsBootloaderDevice
    {
        private static string Name => "Steering Wheel";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.SteeringWheel, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);
        /// <summary>
        /// The Initium entry keeps this list distinct from the Invicta wheel's list, which names
        /// only SteeringWheel.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.SteeringWheel, SimDeviceClass.Initium };
        /// <summary>
        /// A single bootloader id. A new array is built on every read.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] {
            new PidVidHolder(vid: 9267, pid: 46592, writeInterval: 10000) };
        /// <summary>
        /// Uses the same firmware start address as the other H503 variants.
        /// </summary>
        private static ulong AddressFirmwareStart => 0x800C000;
        private static List<string> IncompatiblePathIdentifierStrings => new List<string>();

        public SimSportsBootloaderSteeringWheelH503(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderSteeringWheelH503(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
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
