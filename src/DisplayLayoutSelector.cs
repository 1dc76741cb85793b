using System;
using UnityEngine;

/// <summary>
/// The dropdown of display layouts. The selected index is kept in the settings, so the last
/// layout is selected again at start.
/// </summary>
public class DisplayLayoutSelector : MonoBehaviour
{
    [SerializeField] private DropDownMenuHandler dropDownMenuHandler;

    private void Awake()
    {
        dropDownMenuHandler.AddDropdownActionSelected(index => SettingsManager.SetIntSetting(RaceHubSettingsInt.DisplayLayoutSelected, index));
    }

    public void AddLayoutNamesToDropdown()
    {
        dropDownMenuHandler.AddDropDownMenuItems(MediatorDisplayLayout.GetLayoutNames(),
            MediatorDisplayLayout.GetLayoutNamesEditableState(), false, MediatorDisplayLayout.GetLayoutTooltipTexts());
    }

    /// <summary>Selects the stored layout without running the selection actions.</summary>
    public void SetCurrentLayoutIndexToMediator()
    {
        var index = SettingsManager.GetIntSetting(RaceHubSettingsInt.DisplayLayoutSelected);
        if (index < 0 || index >= MediatorDisplayLayout.GetLayoutNames().Count)
        {
            index = 0;
        }
        dropDownMenuHandler.SelectDropDownMenuItem(index, true);
    }

    public void AddSelectionAction(Action<int> action)
    {
        dropDownMenuHandler.AddDropdownActionSelected(action);
    }

    public int GetCurrentIndex()
    {
        return dropDownMenuHandler.GetSelectedIndex();
    }

    public string GetCurrentName()
    {
        return dropDownMenuHandler.GetSelectedItemName();
    }

    /// <summary>
    /// Selects a layout; with noAction (a profile being loaded) the selection actions do not run,
    /// so nothing is spawned or stored.
    /// </summary>
    public void SelectLayoutWithIndex(int index, bool noAction)
    {
        dropDownMenuHandler.SelectDropDownMenuItem(index, noAction);
    }

    public void SelectLayoutWithString(string layoutName, bool noAction)
    {
        var index = MediatorDisplayLayout.GetLayoutNames().IndexOf(layoutName);
        if (index >= 0)
        {
            SelectLayoutWithIndex(index, noAction);
        }
    }

    public void SetInteractable(bool state)
    {
        dropDownMenuHandler.SetInteractable(state);
    }
}
