using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    /// <summary>The header of an LED command sent through the display: group and LED command.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE
    {
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
    }
}
