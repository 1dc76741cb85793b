/*
 * Links a slider's 0–1 position to a raw backend value and to a display string. SetSliderValue
 * normalizes a raw value through the chosen range enum, and GetSliderValueNormalized reads the
 * position back with optional inversion. ConvertValueToHumanFriendlyString picks one of three
 * formats: a string array indexed by pip, the raw value with a prefix and suffix, or a scaled
 * number. The Add methods register slider callbacks that run the caller's action and then return
 * the fresh display string.
 */
using System;
using QuavaVex.Services;
using UnityEngine;

[Serializable]
public class SliderDataHandler<T> where T : Enum
{
    public SliderHandler slider;
    public T backEndEnum;
    public PresetNormalizationRange normalizationRange = PresetNormalizationRange._0TO100;
    
    public bool roundConversion = false;
    
    public float humanFriendlyConversionFactor = 1;
    public float humanFriendlyConversionFactorMinVal = 0; // If zero, not used. Otherwise, normalization between this and max, with rounding to sig-figs in format.
    public string humanFriendlyStringStart = "";
    public string humanFriendlyStringEnd = "";
    public string format = "0.0";

    public bool useHumanFriendlyArray = false;
    public bool useRawValueAsHumanFriendlyValue = false;
    public string[] humanFriendlyStringArray;

    public bool sliderValueSettingNotAllowed = false;
    public bool invertValue = false;

    public float GetSliderValueNormalized() => invertValue ? 1f - slider.sliderValue : slider.SliderValue;

    public string SliderValueUpdated()
    {
        return ConvertValueToHumanFriendlyString();
    }

    public string ConvertValueToHumanFriendlyString()
    {
        // The display text uses the inverted position when invertValue is set.
        var normalizedValue = GetSliderValueNormalized();
        
        if (useHumanFriendlyArray)
        { 
            // Array has been provided
            float floatSliderValue = normalizedValue * (slider.pipCount - 1);
            // With 5 pips, position 0.5 gives 2.0 and index 2, and position 0.49 gives 1.96, which
            // rounds to index 2.
            floatSliderValue = Mathf.Round(floatSliderValue); //Round to next pip count. We don't want to return an index of 4.9999999 and then get item 4!
            return humanFriendlyStringArray[(int) floatSliderValue];
        }

        if (useRawValueAsHumanFriendlyValue)
        {
            return humanFriendlyStringStart + NormalizationUtil.GetRawValueWithRangeEnum(normalizedValue, normalizationRange).ToString() + humanFriendlyStringEnd;
        }

        // With a zero minimum the position is multiplied by the factor and formatted, so 0.5 with
        // factor 200 and format "0.0" gives "100.0". Otherwise the value is mapped between the
        // minimum and the factor with optional rounding and fixed to one decimal place, and the
        // start string is left off.
        return humanFriendlyConversionFactorMinVal == 0 ? 
            // only max and string endings given
            humanFriendlyStringStart + (normalizedValue * humanFriendlyConversionFactor).ToString(format) + humanFriendlyStringEnd 
            : 
            // all three given, use min, max and checks for rounding
            NormalizationUtil.GetRawValue(normalizedValue, humanFriendlyConversionFactorMinVal, humanFriendlyConversionFactor, roundConversion).ToString("0.0") + humanFriendlyStringEnd;
    }

    public void SetSliderValue(int rawValue)
    {
        if (sliderValueSettingNotAllowed)
        {
            ErrorInformer.AddMessage("Slider value setting not allowed for this sliderdatahandler, returning.");
            return;
        }
        
        float normalizedValue = NormalizationUtil.GetNormalizedValueWithRangeEnum(rawValue, normalizationRange);
         
        if (invertValue)
        {
            // Stores the mirrored position so that GetSliderValueNormalized, which inverts it
            // again, reports the original normalized value.
            slider.SetSliderValue(1f - normalizedValue);
        }
        else
        {
            slider.SetSliderValue(normalizedValue);
        }
    }

    public void AddSliderDragEndAction(Action action)
    {
        slider.AddToSliderDelegateDragEnd(value =>
        {
            action();
            return ConvertValueToHumanFriendlyString();
        });
    }

    public void AddSliderValueChangedAction(Action action)
    {
        slider.AddToSliderDelegate(value =>
        {
            action();
            return ConvertValueToHumanFriendlyString();
        });
    }
    
    public void AddSliderValueChangedDummyAction()
    {
        AddSliderValueChangedAction(() => { });
    }
}
