using System.Runtime.InteropServices;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// Input report of the second gamepad collection in three-gamepad mode: buttons 32 to 63.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SteeringWheelGamepadHid2
    {
        public byte id;
        public uint buttons;
    }
}
