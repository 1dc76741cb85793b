using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>
    /// A touch report: report id, the status byte (bits 0-3 event, 4-6 type, 7 detect), the touch
    /// position in display pixels and four bytes of auxiliary data; 10 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DISPLAY_TOUCH_STATUS_TYPE
    {
        public byte ReportId;
        public byte TouchStatusUnion;
        public ushort X;
        public ushort Y;
        public uint AuxData;
    }
}
