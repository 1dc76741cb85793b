using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// LED sequence command: Data holds the chunk header byte followed by the colours.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_COMMAND_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public USB_SUBCOMMAND_DATA_TYPE Data;
    }
}
