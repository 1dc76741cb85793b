using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A 0..1 slider with a value label. Each drag step and the drag end (pointer up) call their own
/// delegates; a delegate's returned text, unless null or empty, becomes the label. With a pip
/// count of 2 or more a drag snaps to pipCount evenly spaced positions, both ends included.
/// </summary>
public class SliderHandler : MonoBehaviour, IPointerUpHandler
{
    public Slider slider;
    public TMP_Text sliderValueText;
    public int pipCount;
    public float sliderValue;

    private readonly List<Func<float, string>> sliderDelegates = new List<Func<float, string>>();
    private readonly List<Func<float, string>> sliderDelegatesDragEnd = new List<Func<float, string>>();

    public float SliderValue => sliderValue;

    private void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderValueChanged);
    }

    public void AddToSliderDelegate(Func<float, string> sliderDelegate)
    {
        sliderDelegates.Add(sliderDelegate);
    }

    public void AddToSliderDelegateDragEnd(Func<float, string> sliderDelegate)
    {
        sliderDelegatesDragEnd.Add(sliderDelegate);
    }

    /// <summary>
    /// Moves the slider without a drag. The drag delegates run unless donotCallHandlers is set;
    /// an unchanged value is skipped unless forceUpdate is set (for a label whose mapping
    /// changed). Drag end delegates never run here.
    /// </summary>
    public void SetSliderValue(float value, bool donotCallHandlers = false, bool forceUpdate = false)
    {
        value = Mathf.Clamp01(value);
        if (value == sliderValue && !forceUpdate)
        {
            return;
        }
        sliderValue = value;
        slider.SetValueWithoutNotify(value);
        if (!donotCallHandlers)
        {
            RunDelegates(sliderDelegates);
        }
    }

    public void SetInteractable(bool state)
    {
        slider.interactable = state;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        OnSliderValueChangedPointerUp();
    }

    /// <summary>
    /// Ends a drag: the drag end delegates get the current value.
    /// </summary>
    public void OnSliderValueChangedPointerUp()
    {
        RunDelegates(sliderDelegatesDragEnd);
    }

    private void OnSliderValueChanged(float value)
    {
        if (pipCount >= 2)
        {
            float steps = pipCount - 1;
            value = Mathf.Round(value * steps) / steps;
            slider.SetValueWithoutNotify(value);
        }
        sliderValue = value;
        RunDelegates(sliderDelegates);
    }

    private void RunDelegates(List<Func<float, string>> delegates)
    {
        foreach (var sliderDelegate in delegates)
        {
            string text = sliderDelegate(sliderValue);
            if (!string.IsNullOrEmpty(text))
            {
                sliderValueText.text = text;
            }
        }
    }
}
