/*
 * Test helper that fills a dropdown with the theme enum and applies the selected theme on click.
 * The selected index is mapped through Enum.GetValues, so the dropdown must list the values in
 * that order.
 */
using System;
using Race_Hub_Scripts.SimSportsDevices.Services;
using TMPro;
using UnityEngine;

public class ThemeChangeTestScript : MonoBehaviour
{
    public TMP_Dropdown themeDropdown;
    void Start()
    {
        rpmTestScript.FillDropdownWithEnum<ColorStyleThemeType>(themeDropdown);
    }
    public void OnSetThemeClicked()
    {
        int index = themeDropdown.value;
        ColorStyleUtil.SetTheme(((ColorStyleThemeType[])Enum.GetValues(typeof(ColorStyleThemeType)))[index]);
    }
}
