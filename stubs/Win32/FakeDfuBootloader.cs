// Stand-in for a device's DFU bootloader (a device in bootloader mode), written from the calls the project makes.
using System;
using System.Collections.Generic;
using LibUsbDfu;
using LibUsbDotNet;
using MadWizard.WinUSBNet;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// A device in bootloader mode: listed by WinUSB under the USB-device interface GUID with its
    /// descriptor strings, and in LibUsbDotNet's device list as a DFU target that keeps the
    /// segments written to it. Manifest unplugs it and runs the given action (the device starting
    /// its new firmware).
    /// </summary>
    public class FakeDfuBootloader : IWinUsbDeviceBehaviour, IDfuTarget
    {
        private static readonly Guid GuidDevinterfaceUsbDevice = new Guid("a5dcbf10-6530-11d2-901f-00c04fb951ed");

        private readonly USBDeviceInfo _info;
        private readonly UsbRegistry _registry;
        private readonly Action _manifested;

        public FakeDfuBootloader(int vid, int pid, string product, string manufacturer, string serialNumber, Action manifested = null)
        {
            Product = product;
            Manufacturer = manufacturer;
            _manifested = manifested;
            _info = new USBDeviceInfo($@"\\?\usb#vid_{vid:x4}&pid_{pid:x4}#{serialNumber.ToLowerInvariant()}#{{{GuidDevinterfaceUsbDevice}}}", vid, pid, this);
            _registry = new UsbRegistry(vid, pid, this);
        }

        public string Manufacturer { get; }

        public string Product { get; }

        /// <summary>The data written, by start address.</summary>
        public Dictionary<ulong, byte[]> Segments { get; } = new Dictionary<ulong, byte[]>();

        public void Plug()
        {
            USBDevice.Plug(GuidDevinterfaceUsbDevice, _info);
            lock (UsbDevice.PluggedDevices)
                UsbDevice.PluggedDevices.Add(_registry);
        }

        public void Unplug()
        {
            USBDevice.Unplug(GuidDevinterfaceUsbDevice, _info.DevicePath);
            lock (UsbDevice.PluggedDevices)
                UsbDevice.PluggedDevices.Remove(_registry);
        }

        public byte[] Transfer(byte[] outData) => null;

        public void Download(ulong address, byte[] data)
        {
            lock (Segments)
                Segments[address] = data;
        }

        public void Manifest()
        {
            Unplug();
            _manifested?.Invoke();
        }
    }
}
