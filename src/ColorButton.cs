/// <summary>
/// Maps a UI Button's five interaction states to named style colors looked up through the
/// ColorStyleUtil singleton. The highlighted and pressed states can be scaled by a named offset.
/// ApplyColor rebuilds a ColorBlock from those lookups and assigns it to the button. Each
/// SetColorStyleName* setter stores one name and reapplies at once, while SetResource only swaps
/// the button and leaves applying to the caller.
/// </summary>
[System.Serializable]
public class ColorButton : ColorResource
{
    public ColorStyleNames colorNormal;
    public ColorStyleNames colorHighlighted;
    public ColorStyleNames colorPressed;
    public ColorStyleNames colorSelected;
    public ColorStyleNames colorDisabled;

    // Offset fields lets the developer apply another hue temporarily. Fields assigned to None will not be offset.
    public ColorStyleOffsets colorHighlightedOffset;
    public ColorStyleOffsets colorPressedOffset;

    public UnityEngine.UI.Button button;
    private UnityEngine.UI.ColorBlock colors;

    public override bool ApplyColor()
    {
        // Fails without touching the button while no button is assigned or the singleton does not
        // exist yet, so callers can retry later.
        if (button == null || ColorStyleUtil.Instance == null)
        {
            return (false);
        }

        // important, otherwise image is tinted
        if (button.targetGraphic != null)
            button.targetGraphic.color = new UnityEngine.Color(1, 1, 1, 1);

        // An undefined style name does not throw: the lookup reports an error and yields opaque
        // black.
        colors.normalColor = ColorStyleUtil.Instance.GetColorFromStyle(colorNormal);
        // The offset lookup multiplies the base color channel by channel, e.g. base (1, 0.5, 0, 1)
        // with offset (0.8, 0.8, 0.8, 1) gives (0.8, 0.4, 0, 1).
        colors.highlightedColor = ColorStyleUtil.Instance.GetOffsetColorFromStyle(colorHighlightedOffset, colorHighlighted);
        colors.pressedColor = ColorStyleUtil.Instance.GetOffsetColorFromStyle(colorPressedOffset, colorPressed);
        colors.selectedColor = ColorStyleUtil.Instance.GetColorFromStyle(colorSelected);
        colors.disabledColor = ColorStyleUtil.Instance.GetColorFromStyle(colorDisabled);

        // A multiplier of 1 makes each state show exactly the looked-up color.
        colors.colorMultiplier = 1f;

        // ColorBlock is a struct, so the filled copy must be assigned back for the button to use
        // it.
        button.colors = colors;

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
    /// Unlike the style setters, this does not call ApplyColor.
    /// </summary>
    public void SetResource(UnityEngine.UI.Button imageToSet)
    {
        button = imageToSet;
    }
}
