using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// A bootloader version in the first firmware version reply, which has no build number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_BOOTLOADER_VERSION_TYPE
    {
        public byte MAJOR;
        public byte MINOR;
    }
}
