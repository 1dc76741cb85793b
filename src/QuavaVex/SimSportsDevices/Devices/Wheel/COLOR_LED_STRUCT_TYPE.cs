using System.Runtime.InteropServices;
using UnityEngine;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// One LED colour as the wheel takes it: red, green, blue and intensity, one byte each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct COLOR_LED_STRUCT_TYPE
    {
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Intensity;

        public COLOR_LED_STRUCT_TYPE(Color color, byte intensity)
        {
            Color32 color32 = color;
            Red = color32.r;
            Green = color32.g;
            Blue = color32.b;
            Intensity = intensity;
        }
    }
}
