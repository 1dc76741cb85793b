/*
 * Button command packet without padding: three header bytes, then 61 data bytes, 64 bytes in all.
 */
using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_BUTTON_COMMAND_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public USB_SUBCOMMAND_DATA_TYPE Data;
    }
}
