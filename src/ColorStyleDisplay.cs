/// <summary>
/// Pairs one display style name with its color; lookups use the first match.
/// </summary>
[System.Serializable]
public class ColorStyleDisplay
{
    public UnityEngine.Color color;
    public ColorStyleNamesDisplay colorStyle;
}
