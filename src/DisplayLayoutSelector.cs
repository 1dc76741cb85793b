using System;
using UnityEngine;

/// <summary>
/// The dropdown of display layouts. The selected index is kept in the settings, so the last
/// layout is selected again at start.
/// </summary>
public class DisplayLayoutSelector : MonoBehaviour
{
    [SerializeField] private DropDownMenuHandler dropDownMenuHandler;
    private bool keepStoredSelection;

    private void Awake()
    {
        dropDownMenuHandler.AddDropdownActionSelected(index =>
        {
            if (!keepStoredSelection)
            {
                SettingsManager.SetIntSetting(RaceHubSettingsInt.DisplayLayoutSelected, index);
            }
        });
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
    /// Selects a layout and runs the selection actions; with keepStored (a profile being loaded)
    /// the stored index is left as it was.
    /// </summary>
    public void SelectLayoutWithIndex(int index, bool keepStored)
    {
        keepStoredSelection = keepStored;
        dropDownMenuHandler.SelectDropDownMenuItem(index);
        keepStoredSelection = false;
    }

    public void SelectLayoutWithString(string layoutName, bool keepStored)
    {
        var index = MediatorDisplayLayout.GetLayoutNames().IndexOf(layoutName);
        if (index >= 0)
        {
            SelectLayoutWithIndex(index, keepStored);
        }
    }

    public void SetInteractable(bool state)
    {
        dropDownMenuHandler.SetInteractable(state);
    }
}
