using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Input report of the first gamepad collection in three-gamepad mode: buttons 0 to 31 and the
    /// two paddle axes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid1
    {
        public byte id;
        public uint buttons;
        public ushort analogX;
        public ushort analogY;
    }
}
