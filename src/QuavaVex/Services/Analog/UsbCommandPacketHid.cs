using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// A generic analog-options packet: collection, command, sub-command, then the payload. The
    /// whole struct is one 64-byte HID report.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct UsbCommandPacketHid
    {
        public byte id;
        public byte usbCommand;
        public byte subCommand;
        public fixed byte data[61];
    }
}
