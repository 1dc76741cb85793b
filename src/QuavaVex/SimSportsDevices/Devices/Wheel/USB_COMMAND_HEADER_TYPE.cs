/*
 * A wheel command frame of 64 bytes: the collection byte, the group command byte, then 62 data
 * bytes.
 */
using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_COMMAND_HEADER_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public USB_COMMAND_DATA_TYPE Data;
    }
}
