/*
 * Push-button mode packet without padding: three header bytes, the button's index, then its
 * ButtonMode; the mode's size follows ButtonMode's underlying type.
 */
using System.Runtime.InteropServices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_PUSH_BUTTON_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbButtonCommand;
        public byte ButtonIndex;
        public ButtonMode PushMode;
    }
}
