/*
 * Supplies the fixed identity of Initium-class pedals in bootloader mode: one bootloader vid/pid,
 * the flash start address and the identifiers the base class forwards to the update service. It
 * keeps the base Initialize with no bootloader check, so UnsafeFlag stays false.
 */
using System;
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderPedalH503 : SimSportsBootloaderDevice
    {
        private static string Name => "Pedals";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Pedal, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);
        /// <summary>
        /// Mixes a SimDeviceType and a SimDeviceClass value, which is why the list holds Enum. The
        /// Initium entry sets this list apart from SimSportsBootloaderPedal's, which names only
        /// Pedal.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Pedal, SimDeviceClass.Initium };
        /// <summary>
        /// A single bootloader id. A new array is built on every read.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] { 
            new PidVidHolder(vid: 9267, pid: 46336, writeInterval: 10000) };
        /// <summary>
        /// Firmware starts at 0x800C000 here, higher than the 0x8008000 used by
        /// SimSportsBootloaderPedal.
        /// </summary>
        private static ulong AddressFirmwareStart => 0x800C000;
        private static List<string> IncompatiblePathIdentifierStrings => new List<string>();
        public SimSportsBootloaderPedalH503(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderPedalH503(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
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
