/*
 * Describes pedals in bootloader mode and decides, before registering them, whether an update may
 * treat their bootloader as known. Initialize runs CheckBootloader on a background task. Any
 * exception is logged and marks the device unsafe, and registration with GlobalDeviceManager
 * follows in every case, after the flag is final. CheckBootloader clears the flag for CAN devices
 * and for the newer bootloader id. Otherwise it opens the USB device and accepts it only when both
 * the product and manufacturer strings match exactly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services;
using QuavaVex.Services.DAO;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderPedal : SimSportsBootloaderDevice
    {
        private static string Name => "Pedals";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Pedal, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Pedal };
        /// <summary>
        /// The first entry (9267, 45312) is 0x2433/0xB100, which CheckBootloader accepts without
        /// reading descriptors. The second entry always goes through the descriptor check.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new PidVidHolder[] {
            new PidVidHolder(vid: 9267, pid: 45312, writeInterval: 10000),
            new PidVidHolder(vid: 1155, pid: 57105, writeInterval: 10000) };
        private static ulong AddressFirmwareStart => 0x8008000;
        private static List<string> IncompatiblePathIdentifierStrings => new List<string>();
        public SimSportsBootloaderPedal(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }
        public SimSportsBootloaderPedal(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator) : base(canPidVidHolder, canHostCommunicator)
        {
        }
        public override void Initialize()
        {
            // Returns at once. Registration happens later on the thread pool, so the device is not
            // yet in the manager when this call returns.
            Task.Run(() =>
            {
                try
                {
                    CheckBootloader();
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    // A device that could not be opened or read counts as unsafe.
                    UnsafeFlag = true;
                }
                // Sits outside the try, so the device is registered even when the check threw.
                base.Initialize();
            });
        }
        private void CheckBootloader()
        {
            // && binds tighter than ||, so this means CAN, or USB with vid 0x2433 and pid 0xB100.
            // For example, vid 9267 and pid 45312 return here without opening the device.
            if (CanPidVidHolder != null || PidVidHolder.Vid == 0x2433 && PidVidHolder.Pid == 0xB100)  //Can device or with new bootloader
            {
                UnsafeFlag = false;
                return;
            }

            // `using var` releases the USB handle when the method ends, before base.Initialize
            // runs.
            using var device = new USBDevice(UsbDeviceInfo);
            string product = device.Descriptor.Product;
            string manufactorer = device.Descriptor.Manufacturer;

            // Exact, case-sensitive comparisons. A null product string throws here, and Initialize
            // then marks the device unsafe.
            if (product.Equals("Invicta Pedals - DFU") || product.Equals("Pedals - DFU"))
            {
                if (manufactorer.Equals("Calvelin SimSports"))
                {
                    UnsafeFlag = false;
                    return;
                }
            }

            // Any other product or manufacturer, such as the second bootloader id with different
            // strings, ends as unsafe.
            UnsafeFlag = true;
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
