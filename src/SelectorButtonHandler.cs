using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One clickable control on the wheel picture of the button configuration panel. It shows the
/// control's idle or pressed colour, its selection, whether it latches and whether it is pressed.
/// </summary>
public class SelectorButtonHandler : MonoBehaviour
{
    public WheelButtonType selectorType;
    /// <summary>
    /// Index of the control in the wheel's list of its type (Buttons, RockerSwitches, ...).
    /// </summary>
    public int buttonIndex;
    /// <summary>
    /// Controls without LEDs keep their look and are skipped when colours are loaded.
    /// </summary>
    public bool noColor;

    [SerializeField] private Button button;
    [SerializeField] private Image colorImage;
    [SerializeField] private GameObject selectedIndicator;
    [SerializeField] private GameObject latchedIndicator;
    [SerializeField] private GameObject pressedIndicator;

    private Color colorUnpressed = Color.black;
    private Color colorPressed = Color.black;
    private bool showPressed;
    private bool inputPressed;

    public bool Selected { get; private set; }

    /// <summary>
    /// Raised with this selector when it is clicked.
    /// </summary>
    public event Action<SelectorButtonHandler> ClickedEvent;

    private void Start()
    {
        button.onClick.AddListener(() => ClickedEvent?.Invoke(this));
        UpdateGraphics();
    }

    public void SetButtonColor(Color unpressed, Color pressed)
    {
        colorUnpressed = unpressed;
        colorPressed = pressed;
        UpdateGraphics();
    }

    public Color GetColorPressed()
    {
        return colorPressed;
    }

    public Color GetColorUnpressed()
    {
        return colorUnpressed;
    }

    public void SetLatchedMode(bool latched)
    {
        latchedIndicator.SetActive(latched);
    }

    public void SetSelected(bool selected)
    {
        Selected = selected;
        UpdateGraphics();
    }

    /// <summary>
    /// The pressed colour shows while the control is pressed on the wheel, or for all controls
    /// while the pressed colours are being edited.
    /// </summary>
    public void SetShowPressed(bool show)
    {
        showPressed = show;
        UpdateGraphics();
    }

    public void SetInputPressed(bool pressed)
    {
        inputPressed = pressed;
        UpdateGraphics();
    }

    private void UpdateGraphics()
    {
        if (selectedIndicator != null)
            selectedIndicator.SetActive(Selected);
        if (pressedIndicator != null)
            pressedIndicator.SetActive(inputPressed);
        if (!noColor && colorImage != null)
            colorImage.color = showPressed || inputPressed ? colorPressed : colorUnpressed;
    }
}
