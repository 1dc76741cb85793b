using ServicesAndManagers;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Converts between on-screen colours and LED output using per-channel gamma and hue remapping. Red
/// is passed through unchanged.
/// </summary>
public class ColorUnityColorToLEDConversionUtil : SingletonMonoBehaviour<ColorUnityColorToLEDConversionUtil>
{
    [SerializeField]
    private float greenOutputGamma = 2.0f;
    [SerializeField]
    private float blueOutputGamma = 2.0f;

    public const float GammaGreenPre2_3 = 2.2f;
    public const float GammaBluePre2_3 = 2.2f;

    // Dynamic gamma correction stuff below here

    [SerializeField]
    private TweenSigmoid greenToRedCompensationTween;
    [SerializeField]
    private Tween greenToRedCompensationTween2;

    [SerializeField]
    private TweenExponentialSplit blueToRedCompensationTween;
    [SerializeField]
    private Tween blueToRedCompensationTween2;

    [FormerlySerializedAs("GreenGammaDebugSlider")]
    [SerializeField]
    private Slider greenGammaDebugSlider;
    [FormerlySerializedAs("BlueGammaDebugSlider")]
    [SerializeField]
    private Slider blueGammaDebugSlider;
    [SerializeField]
    private TextMeshProUGUI greenGammaDebugText;
    [SerializeField]
    private TextMeshProUGUI blueGammaDebugText;

    void Start()
    {
        // Debug widgets are touched only in debug builds, so they may be left unassigned in
        // release.
        if (Debug.isDebugBuild)
        {
            greenGammaDebugSlider.value = greenOutputGamma;
            blueGammaDebugSlider.value = blueOutputGamma;
            greenGammaDebugText.text = greenOutputGamma.ToString();
            blueGammaDebugText.text = blueOutputGamma.ToString();
        }
    }

    /// <summary>
    /// Calculates the red component to send to the LED. Currently passes the input through unchanged.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="saturation"></param>
    /// <returns></returns>
    private static float CalculateRed(float input, float saturation)
    {
        float value = input;
        return value;
    }

    /// <summary>
    /// Calculates the green component to send to the LED by applying the green gamma, blended by saturation.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="saturation"></param>
    /// <returns></returns>
    private static float CalculateGreen(float input, float saturation)
    {
        var value = input;
        // Convert the colors from sRGB to linear (we have been sent sRGB-converted colors)
        value = Mathf.Pow(value, ColorUnityColorToLEDConversionUtil.Instance.greenOutputGamma);
        // The blend weight is saturation^(1/gamma), so greys (s = 0) keep their input and fully
        // saturated colours get the full gamma curve.
        saturation = Mathf.Pow(saturation, Mathf.Pow(ColorUnityColorToLEDConversionUtil.Instance.greenOutputGamma, -1));
        value = Mathf.Lerp(input, value, saturation);

        return (value);

    }

    /// <summary>
    /// Calculates the blue component to send to the LED by applying the blue gamma, blended by saturation.
    /// </summary>
    /// <param name="input"></param>
    /// <param name="saturation"></param>
    /// <returns></returns>
    private static float CalculateBlue(float input, float saturation)
    {
        var value = input;
        // Convert the colors from sRGB to linear (we have been sent sRGB-converted colors)
        value = Mathf.Pow(value, ColorUnityColorToLEDConversionUtil.Instance.blueOutputGamma);
        saturation = Mathf.Pow(saturation, Mathf.Pow(ColorUnityColorToLEDConversionUtil.Instance.blueOutputGamma, -1));
        value = Mathf.Lerp(input, value, saturation);

        return value;
    }
    /// <summary>
    /// Calculates input color to uncompensated color. Assumes input is a normalized color.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static float CalculateRedInverse(float input)
    {
        var value = input;
        return (value);

    }

    /// <summary>
    /// Calculates input color to uncompensated color. Assumes input is a normalized color.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static float CalculateGreenInverse(float input, float gammaOverride = -1)
    {
        var value = input;
        var gamma = gammaOverride <= 0 ? ColorUnityColorToLEDConversionUtil.Instance.greenOutputGamma : gammaOverride;
        // Raising to 1/gamma undoes the forward power: with gamma 2, 0.25 becomes 0.5. An override
        // ≤ 0 means the serialized gamma is used.
        value = Mathf.Pow(value, Mathf.Pow(gamma, -1));
        return value;
    }

    /// <summary>
    /// Calculates input color to uncompensated color. Assumes input is a normalized color.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static float CalculateBlueInverse(float input, float gammaOverride = -1)
    {
        var value = input;
        var gamma = gammaOverride <= 0 ? ColorUnityColorToLEDConversionUtil.Instance.blueOutputGamma : gammaOverride;
        value = Mathf.Pow(value, Mathf.Pow(gamma, -1));
        return value;
    }

    /// <summary>
    /// Remaps hue in the red-to-green range [0, 1/3) and the blue-to-red range (2/3, 1] through
    /// tweens. Hues from 1/3 to 2/3 are unchanged.
    /// </summary>
    private static Color CalculateColorWithHueCompensation(Color colorOriginal)
    {
        Color.RGBToHSV(colorOriginal, out float hue, out float saturation, out float value);
        // Red: 0 <=> 0.33333334f
        const float GREEN = 0.33333334f;
        // Blue: 0.6666667 <=> 1

        if (hue < GREEN)
        {
            var normalizedInput = NormalizationUtil.GetNormalizedValue(hue, 0, GREEN);
            // The tween output is divided by 3, so an output in 0–1 maps back into the 0–1/3 band.
            return (Color.HSVToRGB(ColorUnityColorToLEDConversionUtil.Instance.greenToRedCompensationTween2.TweenValue(normalizedInput) / 3, saturation, value));
        }
        else if (hue > 0.6666667f)
        {
            var normalizedInput = NormalizationUtil.GetNormalizedValue(hue, 0.6666667f, 1);
            return (Color.HSVToRGB(ColorUnityColorToLEDConversionUtil.Instance.blueToRedCompensationTween2.TweenValue(normalizedInput) / 3 + 0.6666667f, saturation, value));

        }
        return (Color.HSVToRGB(hue, saturation, value));
    }

    private static float CheckNormalizationWithinRange(float value)
    {
        if (value > 1)
        {
            return 1f;
        }
        else if (value < 0)
        {
            return 0f;
        }
        else
        {
            return value;
        }
    }

    /// <summary>
    /// Calculates color that shall be sent to the LED.
    /// See also: GetLEDColorWithoutIntensity.
    /// </summary>
    /// <param name="color"></param>
    /// <returns>
    /// The hue-compensated value to be transmitted to the hardware. 
    /// </returns>
    public static Color GetLEDColor(Color color)
    {
        return CalculateColorWithHueCompensation(color);
    }

    /// <summary>
    /// Calculates color without intensity regarded. It is being used by the in-game-toolpalette to show the colors. 
    /// See also: GetLEDColor.
    /// </summary>
    /// <param name="color"></param>
    /// <returns>
    /// Color as it would appear on an LED with full brightness with gamma correction applied (excluding the intensity of the lamp).
    /// </returns>
    public static Color GetLEDColorWithoutIntensity(Color color)
    {
        var calculatedRed = CalculateRed(color.r, 1f);
        var calculatedGreen = CalculateGreen(color.g, 1);
        var calculatedBlue = CalculateBlue(color.b, 1);
        // Saturation is fixed at 1, so the full gamma curve applies to every colour. Alpha is
        // forced to 1.
        return new Color(calculatedRed, calculatedGreen, calculatedBlue, 1); // Without "hueCompensation" for now
    }

    /// <summary>
    /// Calculates Inputted LED Color to the original color it was before going through gamma correction.
    /// </summary>
    /// <param name="color"></param>
    /// <param name="gammaOverrideGreen"></param>
    /// <param name="gammaOverrideBlue"></param>
    /// <returns></returns>
    public static Color GetUncompensatedLEDColorFromLEDColor(Color color, float gammaOverrideGreen = -1, float gammaOverrideBlue = -1)
    {
        Color.RGBToHSV(color, out var hue, out var saturation, out var value);

        // HSV values are passed through unchanged, so this is an RGB round trip and not a forced
        // full value.
        var colorWithFullValue = Color.HSVToRGB(hue, saturation, value);


        var calculatedRed = CalculateRedInverse(colorWithFullValue.r);
        var calculatedGreen = CalculateGreenInverse(colorWithFullValue.g, gammaOverrideGreen);
        var calculatedBlue = CalculateBlueInverse(colorWithFullValue.b, gammaOverrideBlue);

        // Make sure the values are still normalized
        calculatedRed = CheckNormalizationWithinRange(calculatedRed);
        calculatedGreen = CheckNormalizationWithinRange(calculatedGreen);
        calculatedBlue = CheckNormalizationWithinRange(calculatedBlue);

        var tempColor = new Color(calculatedRed, calculatedGreen, calculatedBlue);

        Color.RGBToHSV(tempColor, out var h, out var s, out var v);
        var uncompensatedColor = Color.HSVToRGB(h, s, v);
        // The input alpha is kept, since the HSV round trip resets it to 1.
        uncompensatedColor.a = color.a;

        return uncompensatedColor;
    }

    /// <summary>
    /// Calculates Inputted LED Color to the original color it was before going through gamma correction. Forces inputted color to set value to one. Useful for colorpicking and displaying colors without any intensity set.
    /// </summary>
    /// <param name="color"></param>
    /// <param name="gammaOverrideGreen"></param>
    /// <param name="gammaOverrideBlue"></param>
    /// <returns></returns>
    public static Color GetUncompensatedLedColorWithFullValue(Color color, float gammaOverrideGreen = -1, float gammaOverrideBlue = -1)
    {
        // Black has no hue, so it returns transparent instead of a full-value colour.
        if (color.r == 0 && color.g == 0 && color.b == 0)
        {
            return (Color.clear);
        }
        color = GetUncompensatedLEDColorFromLEDColor(color, gammaOverrideGreen, gammaOverrideBlue);

        Color.RGBToHSV(color, out var hue, out var saturation, out var value);
        return Color.HSVToRGB(hue, saturation, 1);
    }

    public void SetGreenGamma(float value)
    {
        // Rounded to one decimal, so 2.26 becomes 2.3. The debug widgets must be assigned.
        greenOutputGamma = (float)Math.Round(value, 1);
        greenGammaDebugSlider.value = greenOutputGamma;
        greenGammaDebugText.text = greenOutputGamma.ToString();
    }

    public void SetBlueGamma(float value)
    {
        blueOutputGamma = (float)Math.Round(value, 1);
        blueGammaDebugSlider.value = blueOutputGamma;
        blueGammaDebugText.text = blueOutputGamma.ToString();
    }

    /// <summary>
    /// Value is forced to 1 and alpha comes out as 1: (0.2, 0.1, 0, a) becomes (1, 0.5, 0, 1).
    /// </summary>
    public static Color GetOpaqueColorWithFullValue(Color color)
    {
        Color.RGBToHSV(color, out var hue, out var saturation, out var value);
        return Color.HSVToRGB(hue, saturation, 1);
    }
}
