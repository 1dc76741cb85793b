/*
 * Compares two colors channel by channel, alpha included. They count as equal when no channel
 * differs by more than tolerance, so R 100 against 103 passes with tolerance 3.
 */
using System;
using System.Drawing;

namespace Race_Hub_Scripts.Utils
{
    public static class CompareUtil
    {
        public static bool EqualsWithTolerance(this Color color, Color other, int tolerance)
        {
            if (MathF.Abs(color.A - other.A) > tolerance)
            {
                return false;
            }
            if (MathF.Abs(color.R - other.R) > tolerance)
            {
                return false;
            }
            if (MathF.Abs(color.G - other.G) > tolerance)
            {
                return false;
            }
            if (MathF.Abs(color.B - other.B) > tolerance)
            {
                return false;
            }
            return true;
        }
    }
}
