/*
 * Maps a slider's 0–1 position to an integer, taken either from a custom min–max range or from a
 * preset table. On drag end it passes that integer and the backend enum to each registered
 * callback. GetRawValue and GetNormalizeValue convert between the two scales using the custom
 * range only and ignore the presets.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[Serializable]
public class SliderDataHandlerMulti<T> where T : Enum
{
    public T backEndEnum;
    
    public float rawRangeMinCustom = 0;
    public float rawRangeMaxCustom;

    public bool usePresetArray;
    public int[] presets;
    
    // more data for further on
    private List<Action<int, T>> rawSliderNumberReturnActions = new ();
    private List<Action<float>> SliderValueChangedReturnActions = new ();

    public void OnSliderDragEndNormalizedToRaw(float value)
    {
        int returnValue;
        
        if (usePresetArray)
        {
            // The index scales across 0 to Length-1, e.g. 4 presets at 0.5 gives 1.5, which is
            // rounded to the nearest index; an empty array makes the index throw.
            int index = Mathf.RoundToInt(NormalizationUtil.GetRawValue(value, 0, presets.Length - 1));
            returnValue = presets[index];
        }
        else
        {
            // The cast truncates toward zero, so a raw value of 49.9 becomes 49.
            returnValue = (int) NormalizationUtil.GetRawValue(value, rawRangeMinCustom, rawRangeMaxCustom);    
        }

        // Callbacks run in the order they were registered.
        foreach (var item in rawSliderNumberReturnActions)
        {
            item(returnValue, backEndEnum);
        }
    }

    public void AddRawRangeReturnAction(Action<int, T> action)
    {
        rawSliderNumberReturnActions.Add(action);
    }
    
    public int GetRawValue(float value)
    {
        return (int) NormalizationUtil.GetRawValue(value, rawRangeMinCustom, rawRangeMaxCustom);
    }
    
    public float GetNormalizeValue(int rawValue)
    {
        return NormalizationUtil.GetNormalizedValue(rawValue, rawRangeMinCustom, rawRangeMaxCustom);
    }
}
