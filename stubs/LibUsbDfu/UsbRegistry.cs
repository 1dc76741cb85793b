// Stand-in for LibUsbDotNet's device entries, written from the calls the project makes.
using System.Collections.Generic;
using LibUsbDfu;

namespace LibUsbDotNet
{
    /// <summary>
    /// A plugged-in USB device; Target takes what a DFU session writes to it.
    /// </summary>
    public class UsbRegistry
    {
        public int Vid { get; }
        public int Pid { get; }
        public IDfuTarget Target { get; }

        public UsbRegistry(int vid, int pid, IDfuTarget target)
        {
            Vid = vid;
            Pid = pid;
            Target = target;
        }
    }

    public class UsbRegDeviceList : List<UsbRegistry>
    {
    }
}
