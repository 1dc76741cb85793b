/*
 * Compares two colors in HSV space, treating them as equal only when hue, saturation and value
 * each lie strictly within errorFactor of the other.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ColorCompareUtil
{
    public static bool CompareColor(Color color1, Color color2, float errorFactor = 0.01f)
    {
        Color.RGBToHSV(color1, out float hue1, out float saturation1, out float value1);
        Color.RGBToHSV(color2, out float hue2, out float saturation2, out float value2);

        bool check = true;
        if (!checkCloseToEqual(hue1, hue2, errorFactor))
        {
            check = false;
        }
        if (!checkCloseToEqual(saturation1, saturation2, errorFactor))
        {
            check = false;
        }
        if (!checkCloseToEqual(value1, value2, errorFactor))
        {
            check = false;
        }
        return check;
    }

    private static bool checkCloseToEqual(float val1, float val2, float errorFactor)
    {
        // The interval is open and hue does not wrap, so hues 0.995 and 0.005 differ by 0.99 and
        // fail the check.
        return (val1 > val2 - errorFactor && val1 < val2 + errorFactor);
    }

    /// <summary>
    /// Tests every pair (i, j &gt; i) and stops at the first mismatch, so an empty or
    /// single-element list returns true.
    /// </summary>
    public static bool CheckColorListEqual(List<Color> colors)
    {
        for (int i = 0; i < colors.Count; i++)
        {
            for (int j = i + 1; j < colors.Count; j++)
            {
                if (!CompareColor(colors[i], colors[j]))
                {
                    return (false);
                }
            }
        }
        return (true);
    }
}
