/// <summary>
/// A named set of style colors; SetTheme swaps in the colorStyles of the first theme whose
/// ThemeType matches.
/// </summary>
[System.Serializable]
public class ColorStyleTheme
{
    public ColorStyleThemeType ThemeType;
    public ColorStyle[] colorStyles;
}
