/// <summary>
/// On first enable, replaces any assigned colorer with a new one and takes the TextMeshPro
/// component on the same GameObject. It then sets the style from colorToSet and applies it,
/// retrying once in Start. It does not listen for theme changes.
/// </summary>
public class UIColorObjectSetGenericTextMeshSingle : UnityEngine.MonoBehaviour
{
    public ColorTextMesh colorText;
    public ColorStyleNames colorToSet;

    private bool firstRun = true;
    private bool success = false;

    private void OnEnable()
    {
        if (firstRun)
        {
            // This discards any colorer assigned in the inspector.
            colorText = new ColorTextMesh();
            firstRun = false;
        }
        if (colorText.text == null)
        {
            colorText.text = GetComponent<TMPro.TextMeshProUGUI>();
        }
        AdaptColor();
        success = colorText.ApplyColor();
    }

    private void Start()
    {
        if (!success)
        {
            colorText.ApplyColor();
        }
    }

    private void AdaptColor()
    {
        colorText.SetColorStyleName(colorToSet);
    }
}
