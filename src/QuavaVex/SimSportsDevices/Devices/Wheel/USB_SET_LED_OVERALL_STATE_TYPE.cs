/*
 * LED overall-state packet without padding: three header bytes, then one LED_OVERALL_STATE_TYPE
 * value; field order sets byte order.
 */
using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_OVERALL_STATE_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public LED_OVERALL_STATE_TYPE UsbOverallState;
    }
}
