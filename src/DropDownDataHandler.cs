using System;
using QuavaVex.Services;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class DropDownDataHandler
{
    /// <summary>
    /// Thin wrapper that forwards every call to this menu handler.
    /// </summary>
    [SerializeField] private DropDownMenuHandler dropDownMenuHandler;

    public void DropDownMenuItemAdd(string name, bool editable, bool edited = false)
    {
        dropDownMenuHandler.AddDropDownMenuItem(name, editable, false, edited);
        // Re-sorts after every add, so indexes handed out earlier can point at different items
        // afterwards.
        dropDownMenuHandler.SortDropDownMenuItems();
    }
    
    /// <summary>
    /// Selects the drop down menu item using the set index.
    /// </summary>
    /// <param name="noUpdate">Update dropdown ui. Set to true if you want to manually update ui after the set dropdown index operation.</param>
    public void SelectMenuItem(int index, bool noUpdate = false)
    {
        dropDownMenuHandler.SelectDropDownMenuItem(index, noUpdate);
    }
    
    public void DestroyAllMenuItems()
    {
        dropDownMenuHandler.DestroyAllDropDownMenuItems();
    }

    public void AddDropDownActionsAll(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        dropDownMenuHandler.AddDropdownActionsAll(selected, trashed, renamed, add);
    }

    public void SetDropDownItemAsEdited(int index = -1)
    {
        // Passes an empty name; the index defaults to -1.
        dropDownMenuHandler.SetDropDownMenuItemAsEdited("", index);
    }

    public LocalizedString GetEditedLocalizedString()
    {
        return dropDownMenuHandler.editedString;
    }
    
    /// <summary>
    /// Based on the maximum value can be added with the button.
    /// </summary>
    public int GetMaxIndexAllowedInDropdown()
    {
        return dropDownMenuHandler.maxMenuItems-1;
    }

    public int GetDropDownMenuItemMaxIndex()
    {
        return dropDownMenuHandler.GetDropDownMenuItemMaxIndex();
    }

    /// <summary>
    /// Spawn the too many items dialog.
    /// </summary>
    public void SpawnTooManyItemsDialog()
    {
        dropDownMenuHandler.TooManyItemsError();
    }

    /// <summary>
    /// Set the add button state.
    /// </summary>
    public void SetDropDownAddButtonState(bool state)
    {
        dropDownMenuHandler.SetDropDownAddButtonState(state);
    }

    public int GetDropDownSelectedIndex()
    {
        return dropDownMenuHandler.GetSelectedIndex();
    }

    public void InitiateDropdownRenameOnIndex(int index)
    {
        dropDownMenuHandler.MenuItemRenameStart(index);
    }

    /// <summary>
    /// Sets the max character limit for a dropdown item rename.
    /// </summary>
    public void SetRenameActionCharacterLimit(int characterLimit)
    {
        // Rejects negative limits with an error message and keeps the previous limit; zero is
        // passed through.
        if (characterLimit < 0)
        {
            ErrorInformer.AddErrorMessage("Character limit for dropdown item renames cannot be negative");
            return;
        }
        dropDownMenuHandler.renameCharacterLimit = characterLimit;
    }
}
