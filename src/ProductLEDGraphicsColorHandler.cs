/*
 * Connects an HSV LED color picker to one LED preview Image. Init runs its setup only once,
 * however often it is called, and registers an action that tints LEDImage whenever the picker's
 * color changes. The other methods add further listeners or set values on the picker and its
 * brightness slider.
 */
using System;
using QuavaVex.Services;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class ProductLEDGraphicsColorHandler : MonoBehaviour
{
private Action<Color>               currentColorChangedAction;
private List<Action<float>>         dragActions                 = new List<Action<float>>();
private List<Action<float>>         dragEndActions              = new List<Action<float>>();

public LEDColorPickerHSV            colorPicker;
public Image                        LEDImage;

private bool                        initialized;

#region Public Methods

public void Init()
{
    if(initialized) return;
    
    initialized = true;

    SetupColorChangedAction();
    colorPicker.AddColorChangedAction(currentColorChangedAction);
}

private void SetupColorChangedAction()
{
    currentColorChangedAction = delegate(Color color)
    {
        LEDImage.color = color;
    };
}

public void AddColorChangedAction(Action<Color> action)
{
    colorPicker.AddColorChangedAction(action);
}

public void AddColorChangedDragEndAction(Action<Color> action)
{
    colorPicker.AddColorChangedDragEndAction(action);
}

public void AddBrightnessDragAction(Action<float> action)
{
    // The slider delegate returns a value, so the caller's Action is wrapped in a delegate that
    // returns default.
    colorPicker.brightnessSliderHandler.AddToSliderDelegate(delegate(float value) { action.Invoke(value); return default; });
}

public void AddBrightnessDragEndAction(Action<float> action)
{
    colorPicker.brightnessSliderHandler.AddToSliderDelegateDragEnd(delegate(float value) { action.Invoke(value); return default; } );
}

#region Setting

public void SetColorRGB(Color color, bool noUpdate = false)
{
    colorPicker.SetColorAndPickerPositionFromRGB(color, noUpdate);
}

public void SetGraphicsColorRGB(Color color)
{
    // Tints the image without moving the picker. Before Init the action is null and nothing
    // happens.
    currentColorChangedAction?.Invoke(color);
}

public void SetColorHSV(Color color)
{
    colorPicker.SetColorAndPickerPositionFromHSV(color);
}

/// <summary>
/// Clamps the value to the range 0 to 1 and reports input outside it; for example, 1.3 becomes 1.0.
/// </summary>
public void SetBrightnessNormalized(float brightness)
{
    if(brightness < 0.0f)
    {
        brightness = 0.0f;
        ErrorInformer.AddErrorMessage("Normalized brightness was lower than 0. Oops?");
    }
    else if(brightness > 1.0f)
    {
        brightness = 1.0f;
        ErrorInformer.AddErrorMessage("Normalized brightness was higher than 1. Oops?");
    }

    colorPicker.brightnessSliderHandler.SetSliderValue(brightness);
}

public void SetBrightnessRaw(float brightness)
{
    // Out-of-range raw values are only reported; the value is still passed to the picker
    // unclamped.
    if(brightness < colorPicker.rawRangeMin || brightness > colorPicker.rawRangeMax)
    {
        ErrorInformer.AddErrorWithTrace("ProductLEDGraphicsColorHandler. Raw brightness is out of range! Why not use normalized brightness and avoid the headache?");
    }
    
    colorPicker.SetSliderBrightness(brightness);
}

#endregion
#endregion
}
