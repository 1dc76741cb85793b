using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Standalone rainbow effect: brightness (hsvValue), hue range and speed (negative runs the
    /// other way).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_RAINBOW_SETTINGS_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte hsvValue;
        public ushort HueStart;
        public ushort HueStop;
        public short Speed;
    }
}
