/// <summary>
/// On first enable, creates a private colorer and targets the legacy Text on the same GameObject.
/// It then applies the style from colorToSet and retries once in Start. The result is reported as a
/// success even when no Text was found.
/// </summary>
public class UIColorObjectSetGenericTextSingle : UnityEngine.MonoBehaviour
{
    private ColorText colorText;
    public ColorStyleNames colorToSet;

    private bool firstRun = true;
    private bool success = false;

    private void OnEnable()
    {
        if (firstRun)
        {
            // Later enables keep this colorer, so its target survives disable and enable.
            colorText = new ColorText();
            firstRun = false;
        }
        if (colorText.text == null)
        {
            colorText.text = GetComponent<UnityEngine.UI.Text>();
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
