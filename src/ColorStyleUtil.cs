/*
 * Singleton that resolves style, display-style and offset colors from serialized arrays, and
 * switches themes. Each lookup scans its array linearly and takes the first matching name. An
 * unknown name is reported through ErrorInformer and returns black instead of throwing. SetTheme
 * replaces the active style array and raises the static ThemeChangedEvent so subscribed colorers
 * can reapply.
 */
using QuavaVex.Services;
using System;
using System.Linq;
using UnityEngine;

public class ColorStyleUtil : ServicesAndManagers.SingletonMonoBehaviour<ColorStyleUtil>
{
    // Serialized this because setting them in Awake doesn't work
    [SerializeField]
    public ColorStyle[] colorStyles;
    public ColorStyleDisplay[] colorStylesDisplay;

    public ColorStyleOffset[] colorStyleOffsets;

    [SerializeField]
    private ColorStyleTheme[] themes;

    public Color GetColorFromStyle(ColorStyleNames style)
    {
        foreach (ColorStyle colorStyle in colorStyles)
        {
            if (colorStyle.colorStyle == style)
            {
                return colorStyle.color;
            }
        }
        ErrorInformer.AddErrorMessage("Invalid colorstyle. Has this style been defined?" + style.ToString());
        // The three-argument constructor gives alpha 1, so a missing style shows as opaque black.
        return new Color(0f, 0f, 0f);
    }

    public static Color GetDisplayColorFromStyle(ColorStyleNamesDisplay style)
    {
        // Reads through Instance, so it throws if called before the singleton exists.
        foreach (ColorStyleDisplay colorStyle in ColorStyleUtil.Instance.colorStylesDisplay)
        {
            if (colorStyle.colorStyle == style)
            {
                return colorStyle.color;
            }
        }
        ErrorInformer.AddErrorMessage("Invalid display colorstyle. Has this style been defined? " + style.ToString());
        return new Color(0f, 0f, 0f);
    }

    public Color GetOffsetColorFromStyle(ColorStyleOffsets offset, ColorStyleNames style)
    {
        foreach (ColorStyle currentColor in colorStyles)
        {
            if (currentColor.colorStyle == style)
            {
                Color newColor = currentColor.color;
                // The offset is searched only after the style matches; if no offset matches, later
                // entries with the same style are tried before falling through.
                foreach (ColorStyleOffset currentOffset in colorStyleOffsets)
                {
                    if (currentOffset.colorStyleOffset == offset)
                    {
                        newColor *= currentOffset.colorOffset();
                        return newColor;
                    }
                }
            }
        }
        ErrorInformer.AddErrorMessage("Invalid colorstyle or offset. Has this style or offset been defined?");
        return new Color(0f, 0f, 0f, 0f);
    }

    public static void SetTheme(ColorStyleThemeType themeType)
    {
        // First throws when no theme has this type, so nothing is swapped and no event is raised.
        ColorStyleTheme theme = Instance.themes.First(x => x.ThemeType == themeType);

        // The array reference is shared, not copied, so editing the active styles also edits the
        // theme. Display styles and offsets are not affected by a theme switch.
        Instance.colorStyles = theme.colorStyles;

        Instance.OnThemeChangedEvent();
    }

    protected virtual void OnThemeChangedEvent()
    {
        ThemeChangedEvent?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Static, so handlers stay registered until removed; the components here add themselves in
    /// OnEnable and remove themselves in OnDisable.
    /// </summary>
    public static event System.EventHandler ThemeChangedEvent;
}
