/*
 * Holds preset buttons with a normal and a selected colour style. A button is chosen by its index
 * in the array, and its image is recoloured through the shared style lookup.
 */
using UnityEngine;
using UnityEngine.UI;


[System.Serializable] 
public class PedalMapsPresetButtonHolder
{
	public ColorStyleNames colorStateNormal;
	public ColorStyleNames colorStateSelected;
	public PedalMapsPresetButton[] pedalMapsPresetButtons;
    public void ApplyColorNormal(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateNormal);
    }

    public void ApplyColorSelected(int index)
    {
        pedalMapsPresetButtons[index].ApplyColor(colorStateSelected);
    }
}

[System.Serializable]
public class PedalMapsPresetButton
{
    public Image buttonImage;
    public void ApplyColor(ColorStyleNames colorStyleName)
    {
        buttonImage.color = ColorStyleUtil.Instance.GetColorFromStyle(colorStyleName);
    }
}
