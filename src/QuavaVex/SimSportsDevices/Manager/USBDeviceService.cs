using System.Collections.Concurrent;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;

namespace QuavaVex.SimSportsDevices.Manager
{
    /// <summary>
    /// USB state shared by the devices: the wheelbases that host devices on their CAN bus, and
    /// the WinUSB device paths held open by a device instance.
    /// </summary>
    public static class USBDeviceService
    {
        /// <summary>
        /// Each CAN-capable wheelbase adds itself once initialized and removes itself on dispose.
        /// </summary>
        public static readonly List<SimSportsWheelbase> CanCapableWheelbases = new();

        /// <summary>
        /// WinUSB opens a device only once, so a path stays here, and is not opened again, until
        /// the instance holding it is disposed or finalized.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, SimSportsDevice> ExistingWinUsbDevices = new();

        public static void RemoveExistingWinUsbDevice(SimSportsDevice device)
        {
            ((ICollection<KeyValuePair<string, SimSportsDevice>>)ExistingWinUsbDevices).Remove(new KeyValuePair<string, SimSportsDevice>(device.GetDeviceUSBPath(), device));
        }
    }
}
