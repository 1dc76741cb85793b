using System;
using Unity.Collections;
using UnityEngine;

namespace QuavaVex.Services
{
    /// <summary>
    /// Conversions between device values and program values.
    /// </summary>
    public static class ConverterUtil
    {
        /// <summary>
        /// The bit of bitField at the position given by the enum member's value.
        /// </summary>
        public static bool BitShiftAndConvertToBool(uint bitField, Enum bit)
        {
            return ((bitField >> Convert.ToInt32(bit)) & 1) == 1;
        }

        /// <summary>
        /// bitField with the bit at the enum member's value set to status.
        /// </summary>
        public static uint SetBitInFieldFromEnum(bool status, Enum bit, uint bitField)
        {
            uint mask = 1u << Convert.ToInt32(bit);
            return status ? bitField | mask : bitField & ~mask;
        }

        /// <summary>
        /// The engine colour as a 32-bit colour; each channel is rounded to a byte.
        /// </summary>
        public static System.Drawing.Color ConvertUnityColorToSystemColor(Color color)
        {
            Color32 c = color;
            return System.Drawing.Color.FromArgb(c.a, c.r, c.g, c.b);
        }

        public static Color ConvertSystemColorToUnityColor(System.Drawing.Color color)
        {
            return new Color32(color.R, color.G, color.B, color.A);
        }

        /// <summary>
        /// The given whole percent of value, rounded half away from zero: e.g. 10 percent of
        /// 1005 gives 101. The inverse of the deadzone percentages AnalogPin works out.
        /// </summary>
        public static int MultiplyWithIntegerPercentage(int value, int percent)
        {
            return (int)Math.Round(value * percent / 100.0, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>Converts each colour to 16-bit RGB555 (5 bits per channel, red highest).</summary>
        public static void ConvertUnityColorArrToRgb555Arr(System.Collections.Generic.List<Color> colors, ushort[] output)
        {
            for (int i = 0; i < output.Length && i < colors.Count; i++)
            {
                Color32 c = colors[i];
                output[i] = (ushort)(((c.r >> 3) << 10) | ((c.g >> 3) << 5) | (c.b >> 3));
            }
        }

        /// <summary>
        /// Converts each pixel to 16-bit RGB555 (5 bits per channel, red highest): output k takes
        /// the pixel at indexMap[k].
        /// </summary>
        public static void ConvertUnityColor32ArrToRgb555ArrWithIndexMap(NativeArray<Color32> colors, ushort[] output, int[] indexMap)
        {
            for (int k = 0; k < output.Length; k++)
            {
                Color32 c = colors[indexMap[k]];
                output[k] = (ushort)(((c.r >> 3) << 10) | ((c.g >> 3) << 5) | (c.b >> 3));
            }
        }
    }
}
