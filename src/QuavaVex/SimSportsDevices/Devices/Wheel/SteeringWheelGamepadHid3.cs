using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Input report of the third gamepad collection in three-gamepad mode: buttons 64 to 95 and
    /// the hat.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid3
    {
        public byte id;
        public uint buttons;
        public byte hats;
    }
}
