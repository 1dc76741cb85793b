/// <summary>
/// Pairs one style name with its color; lookups take the first entry whose name matches.
/// </summary>
[System.Serializable]
public class ColorStyle
{
    public UnityEngine.Color color;
    public ColorStyleNames colorStyle;
}
