/// <summary>
/// Slider counterpart of the button colorer: it maps five interaction states to named style colors,
/// builds a ColorBlock and assigns it to the slider. Highlighted and pressed can be scaled by an
/// offset. Every style setter and SetResource stores its value and reapplies immediately.
/// ApplyColor returns false while no slider or no ColorStyleUtil instance exists.
/// </summary>
[System.Serializable]
public class ColorSlider : ColorResource
{
    public ColorStyleNames colorNormal;
    public ColorStyleNames colorHighlighted;
    public ColorStyleNames colorPressed;
    public ColorStyleNames colorSelected;
    public ColorStyleNames colorDisabled;

    // Offset fields lets the developer apply another hue temporarily. Fields assigned to None will not be offset.
    public ColorStyleOffsets colorHighlightedOffset;
    public ColorStyleOffsets colorPressedOffset;

    public UnityEngine.UI.Slider slider;
    private UnityEngine.UI.ColorBlock colors;

    public override bool ApplyColor()
    {
        if (slider == null || ColorStyleUtil.Instance == null)
        {
            return (false);
        }

        colors.normalColor = ColorStyleUtil.Instance.GetColorFromStyle(colorNormal);
        // If the style or the offset name is undefined, this state gets transparent black (0, 0,
        // 0, 0), unlike the opaque black returned by the plain lookup.
        colors.highlightedColor = ColorStyleUtil.Instance.GetOffsetColorFromStyle(colorHighlightedOffset, colorHighlighted);
        colors.pressedColor = ColorStyleUtil.Instance.GetOffsetColorFromStyle(colorPressedOffset, colorPressed);
        colors.selectedColor = ColorStyleUtil.Instance.GetColorFromStyle(colorSelected);
        colors.disabledColor = ColorStyleUtil.Instance.GetColorFromStyle(colorDisabled);
        colors.colorMultiplier = 1f;

        // The struct copy has to be assigned back for the slider to take the colors.
        slider.colors = colors;

        return (true);
    }

    public void SetColorStyleNameNormal(ColorStyleNames colorStyleName)
    {
        colorNormal = colorStyleName;
        ApplyColor();
    }
    public void SetColorStyleNameHighlighted(ColorStyleNames colorStyleName)
    {
        colorHighlighted = colorStyleName;
        ApplyColor();
    }
    public void SetColorStyleNamePressed(ColorStyleNames colorStyleName)
    {
        colorPressed = colorStyleName;
        ApplyColor();
    }
    public void SetColorStyleNameSelected(ColorStyleNames colorStyleName)
    {
        colorSelected = colorStyleName;
        ApplyColor();
    }
    public void SetColorStyleNameDisabled(ColorStyleNames colorStyleName)
    {
        colorDisabled = colorStyleName;
        ApplyColor();
    }

    /// <summary>
    /// Unlike the button colorer, assigning a slider here applies colors right away; this also
    /// fails harmlessly if the singleton is not ready yet.
    /// </summary>
    public void SetResource(UnityEngine.UI.Slider sliderToSet)
    {
        slider = sliderToSet;
        ApplyColor();
    }
}
