using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    /// <summary>
    /// The ids of a HID or WinUSB device: the USB interface number to open (-1: any), the USB
    /// revision where it matters, and for a WinUSB device its device-interface GUID.
    /// </summary>
    [Serializable]
    public record HidPidVidHolder : PidVidHolder
    {
        public int InterfaceNumber { get; } = -1;
        public UsbRevisionType? UsbRevision { get; }
        public Guid DeviceGuid { get; }

        public HidPidVidHolder(int vid, int pid, uint writeInterval, int interfaceNumber = -1, UsbRevisionType? usbRevision = null)
            : base(vid, pid, writeInterval)
        {
            InterfaceNumber = interfaceNumber;
            UsbRevision = usbRevision;
        }

        public HidPidVidHolder(int vid, int pid, uint writeInterval, Guid deviceGuid) : base(vid, pid, writeInterval)
        {
            DeviceGuid = deviceGuid;
        }
    }
}
