using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// One setting row: a title, an explaining description and the input that changes the setting,
/// a slider or a dropdown, whichever the input type names.
/// </summary>
public class SettingExplainerHandler : MonoBehaviour
{
    public GameObject sliderObject;
    public DropDownMenuHandler dropdownObject;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private SettingExplainerInputType settingExplainerInputType;

    /// <summary>
    /// Shows the input of this type and hides the other.
    /// </summary>
    public SettingExplainerInputType SettingExplainerInputType
    {
        get => settingExplainerInputType;
        set
        {
            settingExplainerInputType = value;
            sliderObject.SetActive(value == SettingExplainerInputType.SLIDER);
            dropdownObject.gameObject.SetActive(value == SettingExplainerInputType.DROPDOWN);
        }
    }

    public void SetTitle(LocalizedString title)
    {
        titleText.text = title.GetLocalizedString();
    }

    public void SetLocalizedStrings(LocalizedString title, LocalizedString description)
    {
        SetTitle(title);
        descriptionText.text = description.GetLocalizedString();
    }
}
