using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Input report in one-gamepad mode: all 96 buttons, the two paddle axes and the hat. In
    /// three-gamepad mode the wheel assembles it from the three collections.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHidSingle
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
        public uint buttons3;
        public uint buttons4;
        public byte hats;
    }
}
