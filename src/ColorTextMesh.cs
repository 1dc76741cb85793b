/*
 * Colors a TextMeshPro text from a named style by converting the looked-up color to a Color32
 * channel by channel. ApplyColor checks only the singleton, so text must already be assigned or
 * the final assignment throws.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class ColorTextMesh : ColorResource
{
    public ColorStyleNames color;

    public TextMeshProUGUI text = null;

    /// <summary>
    /// Scratch values that only hold the channels from the last ApplyColor call.
    /// </summary>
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
        // Text mesh wasn't applying the right colors with ColorStyleUtil.Instance.GetColorFromStyle(color) so I tweaked it this way.
        tempColorR = (int)(ColorStyleUtil.Instance.GetColorFromStyle(color).r * 255);
        // Each channel repeats the lookup, and the cast truncates: a channel of 0.5 gives 127.5,
        // which becomes 127.
        tempColorG = (int)(ColorStyleUtil.Instance.GetColorFromStyle(color).g * 255);
        tempColorB = (int)(ColorStyleUtil.Instance.GetColorFromStyle(color).b * 255);
        tempColorA = (int)(ColorStyleUtil.Instance.GetColorFromStyle(color).a * 255);

        // Channels outside 0 to 1 do not clamp; 1.2 gives 306, which the byte cast wraps to 50.
        text.color = new Color32((byte)tempColorR, (byte)tempColorG, (byte)tempColorB, (byte)tempColorA);

        return(true);
    }

    public void SetColorStyleName(ColorStyleNames colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(TextMeshProUGUI textToSet)
    {
        text = textToSet;
    }
}
