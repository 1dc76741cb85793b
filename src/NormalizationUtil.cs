using System;
using UnityEngine;

/// <summary>
/// Converts between raw values in a range and normalized 0..1 values, the unit the sliders and
/// bars work in.
/// </summary>
public static class NormalizationUtil
{
    /// <summary>
    /// Where value lies between min and max, e.g. 30 in 10..50 gives 0.5. Values outside the range
    /// go past 0..1 unless clamp is set; invert gives 1 minus the result.
    /// </summary>
    public static float GetNormalizedValue(float value, float min, float max, bool clamp = false, bool invert = false)
    {
        float normalized = (value - min) / (max - min);
        if (clamp)
        {
            normalized = Mathf.Clamp01(normalized);
        }
        return invert ? 1f - normalized : normalized;
    }

    /// <summary>
    /// The value in min..max at the normalized position, e.g. 0.5 in 10..50 gives 30. With round
    /// set the result is a whole number, so a cast to int does not cut 28.99998 down to 28.
    /// </summary>
    public static float GetRawValue(float normalizedValue, float min, float max, bool round = false)
    {
        float raw = min + normalizedValue * (max - min);
        return round ? Mathf.Round(raw) : raw;
    }

    /// <summary>
    /// Raw values of a preset range are whole numbers, so the result is rounded: a raw value
    /// survives the trip to normalized and back.
    /// </summary>
    public static float GetRawValueWithRangeEnum(float normalizedValue, PresetNormalizationRange range)
    {
        var (min, max) = GetRange(range);
        return GetRawValue(normalizedValue, min, max, true);
    }

    public static float GetNormalizedValueWithRangeEnum(int rawValue, PresetNormalizationRange range)
    {
        var (min, max) = GetRange(range);
        return GetNormalizedValue(rawValue, min, max);
    }

    private static (float min, float max) GetRange(PresetNormalizationRange range)
    {
        switch (range)
        {
            case PresetNormalizationRange.UINT8BIT: return (byte.MinValue, byte.MaxValue);
            case PresetNormalizationRange.UINT16BIT: return (ushort.MinValue, ushort.MaxValue);
            case PresetNormalizationRange.SINT8BIT: return (sbyte.MinValue, sbyte.MaxValue);
            case PresetNormalizationRange.SINT16BIT: return (short.MinValue, short.MaxValue);
            case PresetNormalizationRange._0TO2: return (0, 2);
            case PresetNormalizationRange._0TO10: return (0, 10);
            case PresetNormalizationRange._0TO11: return (0, 11);
            case PresetNormalizationRange._0TO20: return (0, 20);
            case PresetNormalizationRange._0TO70: return (0, 70);
            case PresetNormalizationRange._0TO100: return (0, 100);
            case PresetNormalizationRange._0TO250: return (0, 250);
            case PresetNormalizationRange._0TO300: return (0, 300);
            case PresetNormalizationRange._0TO400: return (0, 400);
            case PresetNormalizationRange._0TO500: return (0, 500);
            case PresetNormalizationRange._0TO1000: return (0, 1000);
            case PresetNormalizationRange._0TO4000: return (0, 4000);
            case PresetNormalizationRange._0TO9500: return (0, 9500);
            case PresetNormalizationRange._0TO10000: return (0, 10000);
            case PresetNormalizationRange._100TO9500: return (100, 9500);
            case PresetNormalizationRange._1TO100: return (1, 100);
            case PresetNormalizationRange._10TO100: return (10, 100);
            case PresetNormalizationRange._180TO1440: return (180, 1440);
            case PresetNormalizationRange._180TO1890: return (180, 1890);
            case PresetNormalizationRange._NEG30TO30: return (-30, 30);
            case PresetNormalizationRange._NEG90TO90: return (-90, 90);
            default: throw new ArgumentOutOfRangeException(nameof(range), range, null);
        }
    }
}
