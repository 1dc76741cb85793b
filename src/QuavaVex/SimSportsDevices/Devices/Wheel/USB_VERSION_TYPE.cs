using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// A firmware version as a device sends it: major, minor and build, one byte each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_VERSION_TYPE
    {
        public byte MAJOR;
        public byte MINOR;
        public byte BUILD;
    }
}
