using System.Runtime.InteropServices;
using UnityEngine;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// One LED colour without intensity, as wheel LED sequence commands and pedals, handbrakes and
    /// shifters take it: red, green and blue, one byte each.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct COLOR_LED_STRUCT_NO_INTENSITY_TYPE
    {
        public byte Red;
        public byte Green;
        public byte Blue;

        public void SetColor(Color color)
        {
            Color32 color32 = color;
            Red = color32.r;
            Green = color32.g;
            Blue = color32.b;
        }
    }
}
