/// <summary>
/// Colors a UI Image with one named style from the ColorStyleUtil singleton. ApplyColor fails while
/// the image or singleton is missing, and the setters only store values without reapplying.
/// </summary>
[System.Serializable]
public class ColorImage : ColorResource
{
    public ColorStyleNames color;
    public UnityEngine.UI.Image image = null;

    public override bool ApplyColor()
    {
        if (image == null || ColorStyleUtil.Instance == null)
        {
            return(false);
        }

        image.color = ColorStyleUtil.Instance.GetColorFromStyle(color);
        return(true);
    }

    public void SetColorStyleName(ColorStyleNames colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(UnityEngine.UI.Image imageToSet)
    {
        image = imageToSet;
    }
}
