using System;

/// <summary>
/// A multi-setting slider that also stands for one identified setting (e.g. a simple-mode
/// setting) whose raw value spans normalizationRangeMin..normalizationRangeMax.
/// </summary>
[Serializable]
public class SliderDataHandlerMultiHolderWithIdenfication<T, I> where T : Enum
{
    public SliderDataHandlerMultiHolder<T> holder;
    public I identification;
    public float normalizationRangeMin;
    public float normalizationRangeMax;

    public void Init()
    {
        holder.Init();
    }

    /// <summary>
    /// On drag end the action gets the slider position as a rounded raw value of the identified
    /// setting's range.
    /// </summary>
    public void AddToSliderDragEndDelegate(Action<int> action)
    {
        holder.slider.AddToSliderDelegateDragEnd(value =>
        {
            action((int)NormalizationUtil.GetRawValue(value, normalizationRangeMin, normalizationRangeMax, true));
            return null;
        });
    }

    public void AddRawRangeReturnAction(Action<int, T> action)
    {
        holder.AddRawRangeReturnAction(action);
    }
}
