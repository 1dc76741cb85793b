using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// One colour for a selection of LEDs: bit n of ledSelect is LED n of each strip whose bit is
    /// set in ledStripSelect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WheelbaseLedLightData
    {
        public uint ledSelect;
        public byte ledStripSelect;
        public byte r;
        public byte g;
        public byte b;
    }
}
