using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An LED colour picker: hue along the picker area's width, saturation along its height, and a
/// brightness slider whose 0..1 spans the raw brightness range rawRangeMin..rawRangeMax. The
/// colour actions get the colour at that brightness; the full brightness actions get the colour
/// at full brightness together with the raw brightness.
/// </summary>
public class LEDColorPickerHSV : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public SliderHandler brightnessSliderHandler;
    public float rawRangeMin;
    public float rawRangeMax = 1f;
    public Color colorRGBFullBrightness = Color.white;
    [SerializeField] private RectTransform pickerArea;
    [SerializeField] private RectTransform pickerHandle;

    private readonly List<Action<Color>> colorChangedActions = new List<Action<Color>>();
    private readonly List<Action<Color>> colorChangedDragEndActions = new List<Action<Color>>();
    private readonly List<Action<Color, float>> colorChangedFullBrightnessActions = new List<Action<Color, float>>();
    private readonly List<Action<Color, float>> colorChangedFullBrightnessDragEndActions = new List<Action<Color, float>>();
    private float hue;
    private float saturation;

    private float Brightness => NormalizationUtil.GetRawValue(brightnessSliderHandler.sliderValue, rawRangeMin, rawRangeMax);

    private void Awake()
    {
        brightnessSliderHandler.AddToSliderDelegate(value =>
        {
            RunColorChangedActions(false);
            return null;
        });
        brightnessSliderHandler.AddToSliderDelegateDragEnd(value =>
        {
            RunColorChangedActions(true);
            return null;
        });
    }

    public void AddColorChangedAction(Action<Color> action)
    {
        colorChangedActions.Add(action);
    }

    public void AddColorChangedDragEndAction(Action<Color> action)
    {
        colorChangedDragEndActions.Add(action);
    }

    public void AddColorChangedFullBrightnessAction(Action<Color, float> action)
    {
        colorChangedFullBrightnessActions.Add(action);
    }

    public void AddColorChangedFullBrightnessDragEndAction(Action<Color, float> action)
    {
        colorChangedFullBrightnessDragEndActions.Add(action);
    }

    /// <summary>
    /// Hue and saturation come from the colour; the raw brightness, when not given, from the
    /// colour's value. With noUpdate the colour actions are not told.
    /// </summary>
    public void SetColorAndPickerPositionFromRGB(Color color, bool noUpdate = false, float? brightness = null)
    {
        Color.RGBToHSV(color, out float h, out float s, out float v);
        SetHSV(h, s, brightness ?? v, noUpdate);
    }

    /// <summary>
    /// The colour holds hue, saturation and raw brightness in r, g and b.
    /// </summary>
    public void SetColorAndPickerPositionFromHSV(Color hsv)
    {
        SetHSV(hsv.r, hsv.g, hsv.b, false);
    }

    public void SetSliderBrightness(float rawBrightness)
    {
        brightnessSliderHandler.SetSliderValue(NormalizationUtil.GetNormalizedValue(rawBrightness, rawRangeMin, rawRangeMax));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        var corners = new Vector3[4];
        pickerArea.GetWorldCorners(corners);
        hue = Mathf.Clamp01((eventData.position.x - corners[0].x) / (corners[2].x - corners[0].x));
        saturation = Mathf.Clamp01((eventData.position.y - corners[0].y) / (corners[2].y - corners[0].y));
        UpdatePicker();
        RunColorChangedActions(false);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        RunColorChangedActions(true);
    }

    private void SetHSV(float h, float s, float rawBrightness, bool noUpdate)
    {
        hue = h;
        saturation = s;
        brightnessSliderHandler.SetSliderValue(NormalizationUtil.GetNormalizedValue(rawBrightness, rawRangeMin, rawRangeMax), true);
        UpdatePicker();
        if (!noUpdate)
        {
            RunColorChangedActions(false);
        }
    }

    private void UpdatePicker()
    {
        colorRGBFullBrightness = Color.HSVToRGB(hue, saturation, 1f);
        pickerHandle.anchorMin = pickerHandle.anchorMax = new Vector2(hue, saturation);
    }

    private void RunColorChangedActions(bool dragEnd)
    {
        Color color = Color.HSVToRGB(hue, saturation, Brightness);
        (dragEnd ? colorChangedDragEndActions : colorChangedActions).TryRunActionListWithT(color);
        (dragEnd ? colorChangedFullBrightnessDragEndActions : colorChangedFullBrightnessActions)
            .RunActionListWithArguments(colorRGBFullBrightness, Brightness);
    }
}
