using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>The display's status reply: the echoed command, then the touch report.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DISPLAY_STATUS_TYPE
    {
        public DisplayUsbCommandType UsbCommand;
        public USB_DISPLAY_TOUCH_STATUS_TYPE TouchStatus;
    }
}
