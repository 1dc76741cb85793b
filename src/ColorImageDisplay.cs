/// <summary>
/// Colors a UI Image from a display style name through the static display lookup. ApplyColor fails
/// while the image or singleton is missing, and the setters do not reapply.
/// </summary>
[System.Serializable]
public class ColorImageDisplay : ColorResource
{
    public ColorStyleNamesDisplay color;
    public UnityEngine.UI.Image image = null;

    public override bool ApplyColor()
    {
        if (image == null || ColorStyleUtil.Instance == null)
        {
            return (false);
        }

        // The static lookup dereferences Instance directly, which is why the null check above must
        // come first.
        image.color = ColorStyleUtil.GetDisplayColorFromStyle(color);
        return (true);
    }

    public void SetColorStyleName(ColorStyleNamesDisplay colorStyleName)
    {
        color = colorStyleName;
    }

    public void SetResource(UnityEngine.UI.Image imageToSet)
    {
        image = imageToSet;
    }
}
