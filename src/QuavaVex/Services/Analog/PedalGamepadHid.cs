using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The pedal gamepad report after its report-ID byte: one 16-bit axis per pedal (throttle,
    /// brake, clutch).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalGamepadHid
    {
        public ushort x;
        public ushort y;
        public ushort z;
    }
}
