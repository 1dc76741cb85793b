using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The reply to a firmware version request, first format: the firmware version, then the
    /// bootloader version without a build number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_FIRMWARE_VERSION_RESP
    {
        public USB_VERSION_TYPE Version;
        public USB_BOOTLOADER_VERSION_TYPE BootloaderVersion;
    }
}
