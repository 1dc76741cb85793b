/*
 * Colors a legacy Text, a TextMeshPro text, or both, with one named style. ApplyColor succeeds
 * even when neither target is set and fails only while ColorStyleUtil has no instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ColorText : ColorResource
{
    public ColorStyleNames color;

    public Text text = null;
    public TextMeshProUGUI textMesh = null;

    public override bool ApplyColor()
    {
        if (ColorStyleUtil.Instance == null)
        {
            return (false);
        }

        if (text != null)
        {
            text.color = ColorStyleUtil.Instance.GetColorFromStyle(color);
        }
        if (textMesh != null)
        {
            textMesh.color = ColorStyleUtil.Instance.GetColorFromStyle(color);
        }
        return (true);

    }

    public void SetColorStyleName(ColorStyleNames colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(UnityEngine.UI.Text textToSet)
    {
        // Only this setter prevents both targets being set; assigning the public fields directly
        // can still fill both.
        if(textMesh != null)
        {
            return; // Don't assign to both at the same time.
        }
        text = textToSet;
    }
}
