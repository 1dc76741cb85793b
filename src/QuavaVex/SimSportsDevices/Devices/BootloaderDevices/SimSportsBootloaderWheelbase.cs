using System;
using System.Collections.Generic;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    /// <summary>
    /// Wheelbase bootloader (0x2433:0xB300), whose firmware starts at 0x90000000 as in the DFU
    /// test script; it needs no descriptor check, so its update counts as safe.
    /// </summary>
    public class SimSportsBootloaderWheelbase : SimSportsBootloaderDevice
    {
        private static string Name => "Wheelbase";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin);
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Wheelbase };
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] {
            new PidVidHolder(vid: 9267, pid: 45824, writeInterval: 10000) };
        private static ulong AddressFirmwareStart => 0x90000000;
        public SimSportsBootloaderWheelbase(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderWheelbase(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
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
