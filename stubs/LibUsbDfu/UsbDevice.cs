// Stand-in for LibUsbDotNet's device list, written from the calls the project makes.
using System.Collections.Generic;

namespace LibUsbDotNet
{
    public abstract class UsbDevice
    {
        /// <summary>
        /// The USB devices plugged in. Empty until fake devices are added.
        /// </summary>
        public static readonly List<UsbRegistry> PluggedDevices = new List<UsbRegistry>();

        /// <summary>
        /// A snapshot of the devices plugged in now.
        /// </summary>
        public static UsbRegDeviceList AllDevices
        {
            get
            {
                lock (PluggedDevices)
                {
                    var list = new UsbRegDeviceList();
                    list.AddRange(PluggedDevices);
                    return list;
                }
            }
        }
    }
}
