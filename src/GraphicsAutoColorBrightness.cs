using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours a graphic with a given colour at its own brightness: the colour's value (HSV) is
/// scaled by brightness, and the graphic keeps its alpha.
/// </summary>
public class GraphicsAutoColorBrightness : MonoBehaviour
{
    [SerializeField] private Graphic graphic;
    [SerializeField] private float brightness = 1f;

    public void UpdateAutoColor(Color color)
    {
        if (graphic == null)
        {
            return;
        }
        Color.RGBToHSV(color, out var h, out var s, out var v);
        var newColor = Color.HSVToRGB(h, s, Mathf.Clamp01(v * brightness));
        newColor.a = graphic.color.a;
        graphic.color = newColor;
    }
}
