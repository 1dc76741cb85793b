/// <summary>
/// Keeps a slider colored. On enable it subscribes to theme changes, falls back to the slider on
/// its own GameObject, and applies colors. Start retries once if that failed, and every theme
/// change reapplies.
/// </summary>
public class UIColorObjectSetGenericSliderSingle : UnityEngine.MonoBehaviour
{
    public ColorSlider ColorSlider;

    private bool success = false;

    private void OnEnable()
    {
        ColorStyleUtil.ThemeChangedEvent += OnThemeChanged;
        if (ColorSlider.slider == null)
        {
            ColorSlider.SetResource(GetComponent<UnityEngine.UI.Slider>());
        }
        success = ColorSlider.ApplyColor();
    }

    private void OnDisable()
    {
        ColorStyleUtil.ThemeChangedEvent -= OnThemeChanged;
    }

    private void Start()
    {
        if (!success)
        {
            ColorSlider.ApplyColor();
        }
    }

    private void OnThemeChanged(object sender, System.EventArgs eventArgs)
    {
        ColorSlider.ApplyColor();
    }
}
