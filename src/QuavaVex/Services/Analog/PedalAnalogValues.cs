using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// One channel of the extended analog reply (Get_Analog_Inputs, Extended_Data): eight 16-bit
    /// values per channel, copied straight out of the reply buffer from byte 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalAnalogValues
    {
        public ushort raw;
        public ushort linear;
        public ushort filtered;
        public ushort calibrated;
        public ushort deadzone;
        public ushort mapped;
        public ushort sensorMax;
        public ushort sensorMin;
    }
}
