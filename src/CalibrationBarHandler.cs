using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A horizontal 0..1 bar for calibrating an input: filled areas (area 0 is the primary one, more
/// can be added), a value slider and a top value slider the user drags (e.g. the deadzones or a
/// bite point), an input indicator, a divider at the current calibration maximum, texts, and a
/// calibration and a cancel button.
/// </summary>
public class CalibrationBarHandler : MonoBehaviour
{
    private const float DisabledAlpha = 0.2f;

    public TMP_Text subTitleInputText;
    public TMP_Text valueInputSliderText;
    public TMP_Text currentMaxCalibrationText;
    public CalibrationMessageHandler calibrationMessageHandler;

    [SerializeField] private List<RectTransform> areas;
    [SerializeField] private RectTransform extendedArea;
    [SerializeField] private SliderHandler valueSlider;
    [SerializeField] private SliderHandler valueSliderTop;
    [SerializeField] private Slider inputSlider;
    [SerializeField] private Slider currentMaxCalibrationSlider;
    [SerializeField] private TMP_Text inputValueText;
    [SerializeField] private Button calibrationButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private TMP_Text calibrationButtonText;
    [SerializeField] private TMP_Text cancelButtonText;
    [SerializeField] private GameObject pedalMapsWarning;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float inputTextFadeDistance = 0.1f;
    [SerializeField] private float animationTime = 0.2f;

    private Coroutine valueAnimation;

    /// <summary>
    /// Adds an empty area in the style's colour and returns its index for SetArea.
    /// </summary>
    public int AddArea(ColorStyleNames colorStyle)
    {
        RectTransform area = Instantiate(areas[0], areas[0].parent);
        area.GetComponent<Image>().color = ColorStyleUtil.Instance.GetColorFromStyle(colorStyle);
        areas.Add(area);
        SetArea(areas.Count - 1, 0, 0);
        return areas.Count - 1;
    }

    /// <summary>
    /// Fills the area from start to end of the bar (0..1).
    /// </summary>
    public void SetArea(int index, float start, float end)
    {
        areas[index].anchorMin = new Vector2(start, 0);
        areas[index].anchorMax = new Vector2(end, 1);
        areas[index].offsetMin = Vector2.zero;
        areas[index].offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Empties every area; the areas stay for later SetArea calls.
    /// </summary>
    public void ClearAreas()
    {
        for (int i = 0; i < areas.Count; i++)
        {
            SetArea(i, 0, 0);
        }
    }

    public void SetExtendedAreaFactor(float factor)
    {
        extendedArea.anchorMin = new Vector2(0, 0);
        extendedArea.anchorMax = new Vector2(factor, 1);
    }

    /// <summary>
    /// Moves the value (or top value) slider, clamped to 0..1, without telling the actions; with
    /// playAnimation it glides there.
    /// </summary>
    public void SetValue(float value, bool topValue = false, bool playAnimation = false)
    {
        SliderHandler slider = topValue ? valueSliderTop : valueSlider;
        value = Mathf.Clamp01(value);
        if (valueAnimation != null)
        {
            StopCoroutine(valueAnimation);
            valueAnimation = null;
        }
        if (playAnimation && isActiveAndEnabled)
        {
            valueAnimation = StartCoroutine(AnimateValue(slider, value));
        }
        else
        {
            slider.SetSliderValue(value, true);
        }
    }

    public void SetValueString(string text, bool topValue = false)
    {
        (topValue ? valueSliderTop : valueSlider).sliderValueText.text = text;
    }

    public void SetValueTextActive(bool state)
    {
        valueSlider.sliderValueText.gameObject.SetActive(state);
    }

    public void SetValueGraphicsActive(bool state)
    {
        valueSlider.slider.handleRect.gameObject.SetActive(state);
    }

    public void SetSliderActive(bool state, bool topValue = false)
    {
        (topValue ? valueSliderTop : valueSlider).gameObject.SetActive(state);
    }

    public void AddCalibrationBarChangedAction(Action<float> action)
    {
        valueSlider.AddToSliderDelegate(ToSliderDelegate(action));
    }

    public void AddCalibrationBarTopChangedAction(Action<float> action)
    {
        valueSliderTop.AddToSliderDelegate(ToSliderDelegate(action));
    }

    public void AddCalibrationBarOnDragEndAction(Action<float> action)
    {
        valueSlider.AddToSliderDelegateDragEnd(ToSliderDelegate(action));
    }

    public void AddCalibrationBarTopOnDragEndAction(Action<float> action)
    {
        valueSliderTop.AddToSliderDelegateDragEnd(ToSliderDelegate(action));
    }

    public void SetInputSliderValue(float value)
    {
        inputSlider.SetValueWithoutNotify(value);
    }

    public void SetInputSliderActive(bool state)
    {
        inputSlider.gameObject.SetActive(state);
    }

    public void SetInputSliderTextActive(bool state)
    {
        valueInputSliderText.gameObject.SetActive(state);
    }

    /// <summary>
    /// Fades the input indicator's text out as the input nears maxRange, where the maximum's text
    /// stands.
    /// </summary>
    public void SetInputSliderValueTextFadeRange(float value, float maxRange)
    {
        Color color = valueInputSliderText.color;
        color.a = Mathf.Clamp01(Mathf.Abs(maxRange - value) / inputTextFadeDistance);
        valueInputSliderText.color = color;
    }

    public void SetCurrentMaxCalibrationSliderValue(float value)
    {
        currentMaxCalibrationSlider.SetValueWithoutNotify(value);
    }

    public void SetCurrentMaxCalibrationTextActive(bool state)
    {
        currentMaxCalibrationText.gameObject.SetActive(state);
    }

    public void SetInputValueTextActive(bool state)
    {
        inputValueText.gameObject.SetActive(state);
    }

    public void SetInputValueString(string text)
    {
        inputValueText.text = text;
    }

    public void AddButtonCalibrationClickedAction(Action action)
    {
        calibrationButton.onClick.AddListener(action.Invoke);
    }

    public void AddButtonCancelClickedAction(Action action)
    {
        cancelButton.onClick.AddListener(action.Invoke);
    }

    public void SetButtonText(string text, bool cancel = false)
    {
        (cancel ? cancelButtonText : calibrationButtonText).text = text;
    }

    public void SetButtonActive(bool state, bool cancel = false)
    {
        (cancel ? cancelButton : calibrationButton).gameObject.SetActive(state);
    }

    public void SetButtonInteractable(bool state, bool cancel = false)
    {
        (cancel ? cancelButton : calibrationButton).interactable = state;
    }

    /// <summary>
    /// A locked bar is dimmed and takes no input.
    /// </summary>
    public void SetCanvasGroupState(bool state)
    {
        canvasGroup.alpha = state ? 1f : DisabledAlpha;
        canvasGroup.interactable = state;
        canvasGroup.blocksRaycasts = state;
    }

    public void SetPedalMapsWarningActive(bool state)
    {
        pedalMapsWarning.SetActive(state);
    }

    private static Func<float, string> ToSliderDelegate(Action<float> action)
    {
        return value =>
        {
            action(value);
            return null;
        };
    }

    private IEnumerator AnimateValue(SliderHandler slider, float target)
    {
        float start = slider.sliderValue;
        for (float time = 0; time < animationTime; time += Time.deltaTime)
        {
            slider.SetSliderValue(Mathf.Lerp(start, target, time / animationTime), true);
            yield return null;
        }
        slider.SetSliderValue(target, true);
        valueAnimation = null;
    }
}
