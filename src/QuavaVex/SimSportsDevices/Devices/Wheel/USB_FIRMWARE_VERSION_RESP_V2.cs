using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The reply to a firmware version request, second format: full firmware and bootloader
    /// versions.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_FIRMWARE_VERSION_RESP_V2
    {
        public USB_VERSION_TYPE FirmwareVersion;
        public USB_VERSION_TYPE BootloaderVersion;
    }
}
