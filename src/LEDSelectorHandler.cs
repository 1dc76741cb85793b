/*
 * Drives one LED selector button. Its variant type picks sprites from the variants list, its
 * current color tints the fill image, and its Selected state swaps between two ColorButton looks.
 * Click and color-changed listeners receive the stored color, except that clicks on an OFF
 * selector report Color.clear, and OFF selectors refuse color changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuavaVex.Services;

public class LEDSelectorHandler : MonoBehaviour
{
    [SerializeField] private LEDSelectorVariantType type;

    [SerializeField] private Image LEDSelectorImage;

    [SerializeField] private Image LEDSelectorFillImage;

    [SerializeField] private Transform LEDSelectorContent;

    [SerializeField] private Color currentColor;

    public bool testScenario;

    [SerializeField] private List<LEDSelectorVariant> variants;
    
    [SerializeField] private Button button;
    [SerializeField] private ColorButton colorButtonSelected;
    [SerializeField] private ColorButton colorButtonNormal;

    private bool selected = false;
    /// <summary>
    /// Setting this always starts a new look update, even when the value is unchanged. The update
    /// waits until the end of the frame through CoroutineHandler.
    /// </summary>
    public bool Selected {

        get => selected;

        set
        {
            selected = value;

            if (selected)
            {

                CoroutineHandler.StartCoroutineExternal(CO_ApplyColor(colorButtonSelected));
            }

            else
            {
                CoroutineHandler.StartCoroutineExternal(CO_ApplyColor(colorButtonNormal));
            }
        }
    }

    IEnumerator CO_ApplyColor(ColorButton button)
    {
        yield return new WaitForEndOfFrame();
        button.ApplyColor();
    }

    /// <summary>
    /// Reapplies the current type's sprites, hooks the button to OnClick, and starts with the
    /// unselected look.
    /// </summary>
    private void Start()
    {
        UpdateLEDSelectorType();
        button.onClick.AddListener(OnClick);
        colorButtonNormal.ApplyColor();
    }

    private void OnEnable()
    {
        if(testScenario)
            TestScenario();
    }

    /// <summary>
    /// Every variant with a matching type applies its sprites, so the last match wins. If no
    /// variant matches, the current sprites stay.
    /// </summary>
    private void UpdateLEDSelectorType()
    {
        foreach (var variant in variants)
        {
            if (variant.GetSelectorType() == type)
            {
                variant.UpdateSelectorImageWithSprite(LEDSelectorImage, LEDSelectorFillImage);
            }
        }
    }
    /// <summary>
    /// Pass noUpdate as true to store the color without running the color-changed listeners.
    /// </summary>
    public void SetColor(Color color, bool noUpdate = false)
    {
        SetColorWithoutNotify(color);

        if (!noUpdate)
        {
            OnColorChange();
        }
    }

    public void SetColorWithoutNotify(Color color)
    {
        // An OFF selector keeps its color, although SetColor still notifies its listeners
        // afterwards.
        if (type == LEDSelectorVariantType.OFF)
        {
            ErrorInformer.AddErrorMessage("You tried setting the color on an LED Selector, but this selector was of the type OFF. This is not allowed.");
            return;
        }

        // The color is stored even without a fill image, so GetCurrentColor and click callbacks
        // still report it.
        currentColor = color;
        
        if (LEDSelectorFillImage == null)
        {
            return;
        }
        LEDSelectorFillImage.color = color;
    }

    public void SetColorIfSelected(Color color)
    {
        if (selected)
        {
            SetColor(color);
        }
    }

    public Color GetCurrentColor()
    {
        return currentColor;
    }

    public void SetSelectorType(LEDSelectorVariantType newType)
    {
        type = newType;
        UpdateLEDSelectorType();
    }

    public void TestScenario()
    {
        if (LEDSelectorFillImage == null)
        {
            return;
        }
        
        var randomRed = Random.Range(0f, 1f);
        var randomGreen = Random.Range(0f, 1f);
        var randomBlue = Random.Range(0f, 1f);
        
        SetColor(new Color(randomRed, randomGreen, randomBlue));
    }

    private List<System.Action<Color>> selectorActions = new List<System.Action<Color>>();
    private List<System.Action<Color>> selectorActionsColorChanged = new List<System.Action<Color>>();

    public void AddSelectorClickAction(System.Action<Color> action)
    {
        selectorActions.Add(action);
    }

    public void RemoveSelectorClickAction(System.Action<Color> action)
    {
        selectorActions.Remove(action);
    }
    
    public void AddSelectorOnColorChangedAction(System.Action<Color> action)
    {
        selectorActionsColorChanged.Add(action);
    }
    public void RemoveSelectorOnColorChangedAction(System.Action<Color> action)
    {
        selectorActionsColorChanged.Remove(action);
    }

    public void OnClick()
    {
        
        ErrorInformer.AddMessage("User clicked LED Selector with parent: " + transform.parent.GetTransformScenePath()  + " color: " + currentColor + " type: " + type);
        foreach (var action in selectorActions)
        {
            // For an OFF selector, each listener receives Color.clear, which the group's color
            // selection treats like black.
            if (type == LEDSelectorVariantType.OFF)
            {
                action.Invoke(Color.clear);
                continue;
            }
            action.Invoke(currentColor);
        }
    }
    
    public void OnColorChange()
    {
        foreach (var action in selectorActionsColorChanged)
        {
            action.Invoke(currentColor);
        }
    }

    public void SetInteractableState(bool state)
    {
        button.interactable = state;
    }

    /// <summary>
    /// The offset is added to the current world position, so repeated calls add up.
    /// </summary>
    public void SetLEDSelectorContentOffset(float offsetX, float offsetY)
    {
        LEDSelectorContent.position = new Vector3(LEDSelectorContent.position.x + offsetX, LEDSelectorContent.position.y + offsetY, LEDSelectorContent.position.z);
    }
}

[System.Serializable] 
public class LEDSelectorVariant
{
    [SerializeField] private LEDSelectorVariantType type;
    [SerializeField] private Sprite LEDSelectorVariantSprite;
    [SerializeField] private Sprite LEDSelectorVariantFillSprite;

    public LEDSelectorVariantType GetSelectorType()
    {
        return type;
    }

    public Sprite GetLedSelectorSprite()
    {
        return LEDSelectorVariantSprite;
    }

    public void UpdateSelectorImageWithSprite(Image LEDSelectorImage, Image LEDSelectorFillImage)
    {
        // The fill image is optional, and only the main sprite is required.
        LEDSelectorImage.sprite = LEDSelectorVariantSprite;
        if (LEDSelectorFillImage != null)
            LEDSelectorFillImage.sprite = LEDSelectorVariantFillSprite;
    }
}
