/*
 * Colors a TextMeshPro text from a display style name, converting the color to a Color32 channel
 * by channel. ApplyColor checks only the singleton, so text must be set beforehand.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class ColorTextMeshDisplay : ColorResource
{
    public ColorStyleNamesDisplay color;

    public TextMeshProUGUI text = null;

    private int tempColorR;
    private int tempColorG;
    private int tempColorB;
    private int tempColorA;

    public override bool ApplyColor()
    {
        if (ColorStyleUtil.Instance == null)
        {
            return (false);
        }

        // Looked up once and reused for all four channels; an unknown name reports an error and
        // gives opaque black.
        var displayColor = ColorStyleUtil.GetDisplayColorFromStyle(color);

        // Text mesh wasn't applying the right colors with ColorStyleUtil.Instance.GetColorFromStyle(color) so I tweaked it this way.
        tempColorR = (int)(displayColor.r * 255);
        // The cast truncates rather than rounds, e.g. 0.5 × 255 = 127.5 becomes 127.
        tempColorG = (int)(displayColor.g * 255);
        tempColorB = (int)(displayColor.b * 255);
        tempColorA = (int)(displayColor.a * 255);

        // Values outside 0 to 1 wrap in the byte cast instead of clamping.
        text.color = new Color32((byte)tempColorR, (byte)tempColorG, (byte)tempColorB, (byte)tempColorA);

        return (true);
    }

    public void SetColorStyleName(ColorStyleNamesDisplay colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(TextMeshProUGUI textToSet)
    {
        text = textToSet;
    }
}
