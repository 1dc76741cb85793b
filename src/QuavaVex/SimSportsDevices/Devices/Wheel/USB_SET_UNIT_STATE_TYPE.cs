using System.Runtime.InteropServices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Settings of one analog unit (clutch): connection, paddle mode and bite point in percent.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_UNIT_STATE_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public byte UsbUnitIndex;
        public ANALOG_CONNECTION Connection;
        public PaddleMode Mode;
        public byte Bitepoint;
    }
}
