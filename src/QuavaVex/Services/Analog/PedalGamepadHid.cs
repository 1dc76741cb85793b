using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The pedal gamepad report: its report id, then one 16-bit axis per pedal (throttle, brake,
    /// clutch).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalGamepadHid
    {
        public byte id;
        public ushort x;
        public ushort y;
        public ushort z;
    }
}
