/*
 * Models a device that is in bootloader mode and reachable either directly over USB (a
 * USBDeviceInfo plus PidVidHolder) or through a CAN host communicator. Which constructor ran sets
 * IsCanDevice, and that flag picks the branch in both hashing and firmware update. Subclasses
 * supply fixed identity data through the abstract getters, and for USB devices UpdateFirmware
 * forwards those values to SoftwareUpdateService, while a CAN device hands over the whole
 * instance. Initialize registers the instance with GlobalDeviceManager, and subclasses that check
 * their bootloader set UnsafeFlag before calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices.Manager;

using QuavaVex.Services.SoftwareUpdate;
using System.Security.Cryptography;
using QuavaVex.Services;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public abstract class SimSportsBootloaderDevice : IDisposable
    {
        public bool Disposed;
        public readonly USBDeviceInfo UsbDeviceInfo;
        public readonly PidVidHolder PidVidHolder;
        public readonly CanPidVidHolder CanPidVidHolder;
        /// <summary>
        /// Set only by the CAN constructor. A USB-built instance leaves CanPidVidHolder and
        /// CanHostCommunicator null, and a CAN-built one leaves UsbDeviceInfo and PidVidHolder
        /// null.
        /// </summary>
        public bool IsCanDevice { get; }
        public readonly DeviceUsbCommunicator CanHostCommunicator;
        /// <summary>
        /// Starts false. Subclass bootloader checks set it, and UpdateFirmware reads it through
        /// GetUnsafeFlag for the USB update path.
        /// </summary>
        protected bool UnsafeFlag;
        public abstract SimSportsDeviceIdentifier GetDeviceIdentifier();
        public abstract List<Enum> GetFirmwareIdentifiers();
        public abstract string GetDeviceName();
        public abstract ulong GetAddressFirmwareStart();
        public abstract PidVidHolder[] GetBootloaderIds();

        private static List<string> IncompatiblePathIdentifierStrings => new List<string>();

        public SimSportsBootloaderDevice(USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder)
        {
            UsbDeviceInfo = usbDeviceInfo;
            PidVidHolder = pidVidHolder;
        }
        public SimSportsBootloaderDevice(CanPidVidHolder canPidVidHolder, DeviceUsbCommunicator canHostCommunicator)
        {
            CanPidVidHolder = canPidVidHolder;
            CanHostCommunicator = canHostCommunicator;
            IsCanDevice = true;
        }
        public virtual void Initialize()
        {
            GlobalDeviceManager.AddBootloaderDevice(this);
        }

        public bool GetUnsafeFlag() => UnsafeFlag;

        /// <summary>
        /// CAN devices hash their CanPidVidHolder and USB devices hash the device path string, so
        /// two instances with equal paths get equal ids. A hash is not guaranteed to be unique.
        /// </summary>
        public int GetDeviceHashId()
        {
            if (IsCanDevice)
            {
                return CanPidVidHolder.GetHashCode();
            }
            else
            {
                return UsbDeviceInfo.DevicePath.GetHashCode();
            }
        }

        /// <summary>
        /// The flag and identity values are read at call time, so UnsafeFlag must be settled before
        /// an update starts.
        /// </summary>
        public virtual void UpdateFirmware()
        {
            if (IsCanDevice)
            {
                SoftwareUpdateService.UpdateCanDeviceInBootloaderModeWithTask(this);
            }
            else
            {
                SoftwareUpdateService.UpdateDeviceTypeInBootloaderModeWithTask(GetBootloaderIds(), GetDeviceIdentifier(), GetFirmwareIdentifiers(), GetAddressFirmwareStart(), GetDeviceName(), GetUnsafeFlag());
            }
        }
        /// <summary>
        /// Reads only the USB-side fields, which only the USB constructor sets.
        /// </summary>
        public string GetDeviceInfoString()
        {
            return $"{PidVidHolder} | Path: {UsbDeviceInfo.DevicePath} " +
                $"\nManufacturer: {UsbDeviceInfo.Manufacturer} | Description: {UsbDeviceInfo.DeviceDescription}";
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeat calls return early. Only the Dispose() path marks the instance disposed, the
        /// finalizer path does nothing, and no resources are released here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                Disposed = true;
            }
        }

        // use C# destructor syntax for finalization code
        /* This destructor will run only if the Dispose method does not get called.
           It gives your base class the opportunity to finalize.
           Do not provide destructors in types derived from this class. */
        ~SimSportsBootloaderDevice()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of readability and maintainability.
            Dispose(false);
        }
    }
}
