/// <summary>
/// On first enable, creates a fresh display colorer and falls back to the TextMeshPro component on
/// the same GameObject. It sets the display style from colorToSet and applies it, retrying once in
/// Start if the singleton was missing. Theme changes are not handled.
/// </summary>
public class UIColorObjectSetGenericTextMeshSingleDisplay : UnityEngine.MonoBehaviour
{
    public ColorTextMeshDisplay colorText;
    public ColorStyleNamesDisplay colorToSet;

    private bool firstRun = true;
    private bool success = false;

    private void OnEnable()
    {
        if (firstRun)
        {
            // Any inspector-assigned colorer is replaced here.
            colorText = new ColorTextMeshDisplay();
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
        if(!success)
        {
            colorText.ApplyColor();
        }
    }

    private void AdaptColor()
    {
        colorText.SetColorStyleName(colorToSet);
    }
}
