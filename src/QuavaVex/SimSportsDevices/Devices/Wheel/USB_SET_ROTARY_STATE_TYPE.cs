/*
 * Rotary mode packet without padding: three header bytes, the rotary's index, then its mode as one
 * byte.
 */
using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_ROTARY_STATE_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public byte RotaryIndex;
        public byte RotaryMode;
    }
}
