using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>
    /// The reply to a whole frame: IMGNEXT and IMGCOMPLETE, the milliseconds since the display last
    /// swapped its buffers, the buffer it shows, and its status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DISPLAY_IMAGE_COMPLETE_STATUS_TYPE
    {
        public DisplayUsbCommandType UsbCommand;
        public DisplayUsbCommandType UsbCommandComplete;
        public uint TimeSinceBufferSwap;
        public byte BufferSelect;
        public USB_DISPLAY_STATUS_TYPE DisplayStatus;
    }
}
