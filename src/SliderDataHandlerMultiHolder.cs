using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One slider that drives several settings: on drag end every data handler turns the slider
/// position into its own raw value. The label shows the position mapped onto the human friendly
/// min..max, or the first handler's raw value while no human friendly max is set.
/// </summary>
[Serializable]
public class SliderDataHandlerMultiHolder<T> where T : Enum
{
    public SliderHandler slider;
    public List<SliderDataHandlerMulti<T>> dataHandlers;
    public float normalizedToHumanFriendlyMinVal;
    public float normalizedToHumanFriendlyMaxVal;
    public string humanFriendlyFormat = "0.0";
    public string humanFriendlyStringEnd = "";

    public void Init()
    {
        slider.AddToSliderDelegate(GetHumanFriendlyString);
        slider.AddToSliderDelegateDragEnd(value =>
        {
            foreach (var dataHandler in dataHandlers)
            {
                dataHandler.OnSliderDragEndNormalizedToRaw(value);
            }
            return GetHumanFriendlyString(value);
        });
    }

    public void AddRawRangeReturnAction(Action<int, T> action)
    {
        foreach (var dataHandler in dataHandlers)
        {
            dataHandler.AddRawRangeReturnAction(action);
        }
    }

    /// <summary>
    /// Moves the slider to the raw value of the setting's handler, without a drag end.
    /// </summary>
    public void SetRawValueOnSlider(int rawValue, T setting)
    {
        slider.SetSliderValue(GetDataHandler(setting).GetNormalizeValue(rawValue));
    }

    public float GetRawMinValueFromDataHandler(T setting)
    {
        return GetDataHandler(setting).rawRangeMinCustom;
    }

    private SliderDataHandlerMulti<T> GetDataHandler(T setting)
    {
        return dataHandlers.First(x => x.backEndEnum.Equals(setting));
    }

    private string GetHumanFriendlyString(float value)
    {
        float shown = normalizedToHumanFriendlyMaxVal == 0
            ? dataHandlers[0].GetRawValue(value)
            : NormalizationUtil.GetRawValue(value, normalizedToHumanFriendlyMinVal, normalizedToHumanFriendlyMaxVal);
        return shown.ToString(humanFriendlyFormat) + humanFriendlyStringEnd;
    }
}
