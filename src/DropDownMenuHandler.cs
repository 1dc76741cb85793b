using System;
using MenuHandling.DialogBoxes;
using System.Collections.Generic;
using System.Linq;
using QuavaVex;
using QuavaVex.Services;
using UnityEngine.InputSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using Object = UnityEngine.Object;
using TMPro;
using Vector3 = UnityEngine.Vector3;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using ServicesAndManagers;
using UnityEngine.InputSystem.Controls;

/// <summary>
/// Hosts one dropdown. Its items are kept in dropDownMenuItems, whose order matches each item's
/// buttonIndex after every sort. Callers are told about select, trash, rename and add through
/// DropDownActions.
/// </summary>
public class DropDownMenuHandler : MonoBehaviour
{
    public RectTransform dropDownItemSelector;
    //Currently selected UI menu item.
    private DropDownMenuItem dropDownMenuItemCurrent;
    public GameObject dropDownMenuItemPrefab;
    public bool testDropDown;
    public GameObject dropDownMenuEditableIcons;
    public TextMeshProUGUI currentMenuItemText;
    public TextMeshProUGUI title;
    //Display a mini logo on categories that are not editable.
    public GameObject miniLogo;
    /// <summary>
    /// While true, each single add skips the selection-visual refresh so a batch refreshes only
    /// once at the end.
    /// </summary>
    private bool addingMultipleItems;

    //This is the maximum number of menu items. Change this in case we want the ability to create new custom munu items, such as creating new profiles. Setting this to 0 or less means there is no upper limit
    public int maxMenuItems;
    
    public LocalizedString editedString;
    public LocalizedString renameMessage;
    public LocalizedString addMessage;
    public LocalizedString tooManyItemsWarningTitle;
    public LocalizedString tooManyItemsWarningMessage;
    public GameObject[] clickOutsideAreaObjects;

    public DropDownActionCollection DropDownActions = new DropDownActionCollection();

    public Button dropDownAddButton;
    public Button dropDownEditButton;
    public Button dropDownTrashButton;
    public bool disableAddButton;
    public bool disableEditButton;
    public bool disableTrashButton;
    public bool disableTitle;
    
    //Toggle to use the tooltips. If we enable this, we should also assign the string in unity editor
    public GameObject toolTipClickArea;
    public GameObject toolTipIconTrash;
    public GameObject toolTipIconEdit;
    public GameObject toolTipButtonAdd;

    public LocalizedString stringToolTipClickArea;
    public LocalizedString stringToolTipIconTrash;
    public LocalizedString stringToolTipIconEdit;
    public LocalizedString stringToolTipButtonAdd;
    
    public bool useToolTipClickArea;
    public bool useToolTipIconTrash;
    public bool useToolTipIconEdit;
    public bool useToolTipButtonAdd;
    
    //UI Menu item list. All menu items on a given menu will be added to this list.
    private List<DropDownMenuItem> dropDownMenuItems = new List<DropDownMenuItem>() ;
    public bool useMiniLogo = true;

    /// <summary>
    /// Raised on every open and close with the new state and this handler's GameObject, so a group
    /// can tell which dropdown sent it.
    /// </summary>
    public event Action<bool, GameObject> DropDownClicked;

    /// <summary>
    /// Re-enabling always starts with the selector closed and, when there are no items, a blank
    /// header and no logo.
    /// </summary>
    private void OnEnable()
    {
        ResetDropDownMenu();
    }

    private void Start()
    {
        if (testDropDown)
        {
            TestScenario();
        }
        
        AddShortcutKeys();
        UpdateButtonStates();
        UpdateToolTipStates();
    }
    
    /// <summary>
    /// This only hides controls. Clearing a flag later does not bring a hidden control back.
    /// </summary>
    private void UpdateButtonStates()
    {
        if (disableAddButton)
        {
            dropDownAddButton.gameObject.SetActive(false);
        }
        
        if(disableEditButton)
        {
            dropDownEditButton.gameObject.SetActive(false);
        }
        
        if(disableTrashButton)
        {
            dropDownTrashButton.gameObject.SetActive(false);
        }
        
        if(disableTitle)
        {
            title.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The add, edit and trash tooltips only show when their button is not disabled. The click-area
    /// tooltip depends only on its own flag.
    /// </summary>
    private void UpdateToolTipStates()
    {
        if (!disableAddButton && useToolTipButtonAdd)
        {
            toolTipButtonAdd.SetActive(true);
            toolTipButtonAdd.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipButtonAdd;
        } else
        {
            toolTipButtonAdd.SetActive(false);
        }
        
        if(!disableEditButton && useToolTipIconEdit)
        {
            toolTipIconEdit.SetActive(true);
            toolTipIconEdit.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconEdit;
        } else
        {
            toolTipIconEdit.SetActive(false);
        }
        
        if(!disableTrashButton && useToolTipIconTrash)
        {
            toolTipIconTrash.SetActive(true);
            toolTipIconTrash.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipIconTrash;
        } else
        {
            toolTipIconTrash.SetActive(false);
        }
        
        if (useToolTipClickArea)
        {
            toolTipClickArea.SetActive(true);
            toolTipClickArea.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = stringToolTipClickArea;
        }
        else
        {
            toolTipClickArea.SetActive(false);
        }
    }
    
    /// <summary>
    /// This can be called from other classes in order to assign more than one dropdown action
    /// </summary>
    public void AddDropdownActionsAll(Action<int> selected,Action<int> trashed , Action<int, string> renamed, Action<string> add)
    {
        DropDownActions.AddActionCollection(selected, trashed, renamed, add);
    }
    
    /// <summary>
    /// This can be called from other classes in order to assign a dropdown selected action
    /// </summary>
    public void AddDropdownActionSelected(Action<int> selected)  
    {
        DropDownActions.AddSelectedAction(selected);
    }
    
    public void AddDropdownActionTrashed(Action<int> trashed)  
    {
        DropDownActions.AddTrashedAction(trashed);
    }
    
    public void AddDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.AddRenamedAction(renamed);
    }
    
    public void AddDropdownActionAdded(Action<string> add)
    {
        DropDownActions.AddAddedAction(add);
    }
    

    /// <summary>
    /// This can be called from other classes in order to remove more than one dropdown action
    /// </summary>
    public void RemoveDropdownActionsAll(Action<int> selected,Action<int> trashed , Action<int, string> renamed, Action<string> add)
    {
        DropDownActions.RemoveActionCollection(selected, trashed, renamed, add);
    }
    
    /// <summary>
    /// This can be called from other classes in order to remove a dropdown selected action
    /// </summary>
    public void RemoveDropdownActionSelected(Action<int> selected)  
    {
        DropDownActions.RemoveSelectedAction(selected);
    }
    
    public void RemoveDropdownActionTrashed(Action<int> trashed)  
    {
        DropDownActions.RemoveTrashedAction(trashed);
    }
    
    public void RemoveDropdownActionRenamed(Action<int, string> renamed)
    {
        DropDownActions.RemoveRenamedAction(renamed);
    }
    
    public void RemoveDropdownActionAdded(Action<string> add)
    {
        DropDownActions.RemoveAddedAction(add);
    }
    
    /// <summary>
    /// This can be called from other classes in order to add dropdown menu items.
    /// </summary>
    public bool AddDropDownMenuItems(List<string> itemText, List<bool> editable, 
        bool sortItems = true, List<LocalizedString> tooltipTexts = null)
    {
        //If we are over max amount items and there is a limit, return with error
        if (dropDownMenuItems.Count + itemText.Count > maxMenuItems && maxMenuItems > 0)
        {
            ErrorInformer.AddErrorMessage("Attempted to add DropDownMenuItems, but total amount of items exceeded maxMenuItems. This is not allowed.");
            return false;
        }
        
        //If the text item and editable list lengths are not equal, return with error
        if (itemText.Count != editable.Count ) 
        {
            ErrorInformer.AddErrorMessage("DropDownMenuItem String and bool arrays are not of equal length. This is not allowed.");
            return false;  
        }
        
        addingMultipleItems = true;
        // Each item is added unsorted. Sorting and the visual refresh run once after the loop.
        for (int i = 0; i < itemText.Count; i++)
        {
            if (tooltipTexts != null)
            {
                AddDropDownMenuItem(itemText[i], editable[i], false, false, tooltipTexts[i]);
            }
            else
            {
                AddDropDownMenuItem(itemText[i],editable[i], false);
            }
        }

        if (sortItems)
        {
            SortDropDownMenuItems();
        }

        MenuItemGraphicalStateCheck();
        
        addingMultipleItems = false;
        return true;
    }
    
    /// <summary>
    /// This is the main method for adding dropdown menu items. Create a menu item and assign it the relevant parameters
    /// </summary>
    public bool AddDropDownMenuItem(string itemText, bool editable, bool sortItems = true, bool edited = false, LocalizedString tooltipText = null)
    {
        if (dropDownMenuItems.Count >= maxMenuItems && maxMenuItems > 0)
        {
            ErrorInformer.AddErrorMessage("Dropdown menu items more than max allowed. Item was not added.");
            return false;
        }
        
        //Create the menu item.
        var itemIndex = dropDownMenuItems.Count;
        var buttonGo = Instantiate(dropDownMenuItemPrefab, dropDownItemSelector.transform, true);
        string textUi;
        if (edited)
        {
            // The display text carries the localized edited suffix, while menuItemTextString keeps
            // the plain name used for renames and lookups.
            textUi = itemText + editedString.GetLocalizedString();
        }
        else
        {
            textUi = itemText;
        }
        var dropdownItem =  buttonGo.GetComponent<DropDownMenuItem>();
        dropdownItem.Setup(textUi, itemText, editable, this);
        
        dropdownItem.buttonIndex = itemIndex; 
        dropdownItem.edited = edited;
        
        if (useToolTipIconEdit)
        {
            dropdownItem.EnableEditToolTip(stringToolTipIconEdit);
        }
        
        if (useToolTipIconTrash)
        {
            dropdownItem.EnableTrashToolTip(stringToolTipIconTrash);
        }

        // buttonIndex is read when the click happens, not when the listener is added, so clicks
        // stay correct after a sort renumbers the item.
        dropdownItem.button.onClick.AddListener(() =>
        {
            SelectDropDownMenuItem(dropdownItem.buttonIndex);
        });
        
        dropdownItem.transform.localScale = Vector3.one;
        dropDownMenuItems.Add(dropdownItem);

       //Sort menu items to have uneditable items up top
       if (sortItems)
       {
           SortDropDownMenuItems();
       }

       if (!addingMultipleItems)
       {
           MenuItemGraphicalStateCheck();
       }

       // Each new item is parented after the add button, so the button is moved back to the end of
       // the list.
       dropDownAddButton.transform.SetAsLastSibling();
       
       if (tooltipText != null)
       {
           dropdownItem.button.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = tooltipText;
       }

        return true;
    }

    public void AddDropDownMenuItemEditableQuick(string itemName)
    {
        this.AddDropDownMenuItem(itemName, true, false);
    }
    
    public void AddDropDownMenuItemUneditableQuick(string itemName)
    {
        this.AddDropDownMenuItem(itemName, false, true);
    }
    
    /// <summary>
    /// An empty TopMenuItemText marks the item as edited by appending the suffix at most once.
    /// Otherwise the text only replaces the header, and only when index is the selected one.
    /// Nothing happens while no item is selected.
    /// </summary>
    public void SetDropDownMenuItemAsEdited(string TopMenuItemText = "", int index = -1)
    {
        if (dropDownMenuItemCurrent == null) {
            return;
        }
        var ind = 0;
        if (index == -1) {
            ind = dropDownMenuItemCurrent.buttonIndex;
        } else {
            ind = index;
        }

        var _ = this.dropDownMenuItems[ind];

        if (TopMenuItemText == "" && dropDownMenuItems.Count > 0) {
            if (!dropDownMenuItems[ind].edited) {
                this.dropDownMenuItems[ind].MenuItemRename(dropDownMenuItems[ind].menuItemText.text+= editedString.GetLocalizedString(), dropDownMenuItems[ind].menuItemTextString);
                this.dropDownMenuItems[ind].edited= true;
            }
            if (ind == dropDownMenuItemCurrent.buttonIndex) {
                currentMenuItemText.text = dropDownMenuItems[ind].menuItemText.text;
            }
        }
        else if (index == dropDownMenuItemCurrent.buttonIndex) {
            currentMenuItemText.text = TopMenuItemText;
        }
    }
    
    /// <summary>
    /// Called from the UI button in order to select the current menu item.
    /// </summary>
    public void SelectDropDownMenuItem(int index, bool noAction = false)
    {
        if (index > dropDownMenuItems.Count - 1)
        {
            ErrorInformer.AddErrorWithTrace("Dropdown menu item selection index is out of range.");
            return;
        }
        
        if (index == -1)
        {
            dropDownMenuItemCurrent = null;
            MenuItemGraphicalStateCheck();
            return;
        }
       
        dropDownMenuItemCurrent = dropDownMenuItems[index];
        MenuItemEditableButtonStateSet(dropDownMenuItemCurrent.canEdit);
        currentMenuItemText.text = dropDownMenuItemCurrent.menuItemText.text;
        
        if (!noAction)
        {
            DropDownActions.RunSelectedActions(index);
        }
        
        MenuItemGraphicalStateCheck();
        DropDownSelectorStateSet(false);
    }

    /// <summary>
    /// This matches the GameObject name, not the displayed text, and always runs the selected
    /// actions.
    /// </summary>
    public void SelectDropdownMenuItemByName(string name, bool noAction = false)
    {
        for (int i = 0; i < dropDownMenuItems.Count; i++)
        {
            if (dropDownMenuItems[i].name == name)
            {
                SelectDropDownMenuItem(i);
                return;
            }
        }
    }
    
    
    /// <summary>
    /// The enum value is converted to its integer and used as the item index.
    /// </summary>
    public void SelectDropDownMenuItem<T>(T index, bool noAction = false) where T : Enum
    {
        SelectDropDownMenuItem(Convert.ToInt32(index), noAction);
    }
    
    //This method is used to refresh the selected state visuals of the menu items.
    private void MenuItemGraphicalStateCheck() {
        foreach (var item in dropDownMenuItems) {
            item.MenuItemSelectState(false);
        }
        
        if(dropDownMenuItemCurrent != null) {
            dropDownMenuItemCurrent.MenuItemSelectState(true);
        }
    }
    
    //This will arrange all editable dropdown menu items to the bottom of the menu. Other items will be arranged to the top of the menu.
    public void SortDropDownMenuItems() {

        var uneditableDropDownItems = new List<DropDownMenuItem>();
        var editableDropDownItems = new List<DropDownMenuItem>();

        // Separate editable and uneditable items
        foreach (var dropDownMenuItem in dropDownMenuItems) {
            if (!dropDownMenuItem.canEdit) {
                uneditableDropDownItems.Add(dropDownMenuItem);
            }
            else {
                editableDropDownItems.Add(dropDownMenuItem);
            }
        }
        dropDownMenuItems.Clear();
        
        // Add uneditable items first
        var sortedIndex = 0;
        foreach (var dropDownMenuItem in uneditableDropDownItems) {
            AddSortedDropDownMenuItem(dropDownMenuItem, sortedIndex);
            sortedIndex++;
        }
        
        // Add editable items to the bottom
        foreach (var dropDownMenuItem in editableDropDownItems) {
            AddSortedDropDownMenuItem(dropDownMenuItem, sortedIndex);
            sortedIndex++;
        }
        
        dropDownAddButton.transform.SetAsLastSibling();
    }
    //reset menu item's parent before adding a new parent for the item to correct a UI bug
    private void AddSortedDropDownMenuItem(DropDownMenuItem menuItem, int index) {
        //Reset MenuItem parent to change parent to the layout group for sorting
        menuItem.transform.SetParent(null);
        //Set item parent to the layout group for sorting
        menuItem.transform.SetParent(dropDownItemSelector.transform);
        //Assign button index
        menuItem.buttonIndex = index;
        //Add back the item to the UI list
        dropDownMenuItems.Add(menuItem);
    }
    /// <summary>
    /// Destroy is deferred to the end of the frame. dropDownMenuItemCurrent is not cleared here.
    /// </summary>
    public void DestroyAllDropDownMenuItems() {
        foreach (var item in dropDownMenuItems) {
            Destroy(item.gameObject);
        }
        
        dropDownMenuItems.Clear();
    }
    /// <summary>
    /// Items not in this menu are ignored. The remaining indices are only fixed by a following
    /// SortDropDownMenuItems.
    /// </summary>
    public void TrashDropDownMenuItem(DropDownMenuItem item) {
        if(dropDownMenuItems.Contains(item)) {
            dropDownMenuItems.Remove(item);
            Destroy(item.gameObject);
        }
    }

    //When the menu is disabled, return to default state so that we don't display old data upon opening it again.
    private void ResetDropDownMenu()
    {
        DropDownSelectorStateSet(false);
        if (dropDownMenuItems.Count == 0)
        {
            currentMenuItemText.text = "";
            miniLogo.SetActive(false);
        }
    }
    
    /// <summary>
    /// Called when we click on the dropdown buttons. Opens and closes the dropdown menu.
    /// </summary>
    //Display or hide the currently active dropdown menu item.
    public void DropDownSelectorStateSet(bool state)
    {
        dropDownItemSelector.gameObject.SetActive(state); 
        
        foreach (var currentMenuItem in dropDownMenuItems)
        {
            currentMenuItem.rectTransform.localScale = Vector3.one;
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropDownItemSelector);
        
        foreach (var objectToToggle in clickOutsideAreaObjects)
        {
            objectToToggle.SetActive(state);
        }
        
        // Closing also raises the event with false. GroupDropDownMenuHandler ignores that, so
        // closing others does not cascade.
        DropDownClicked?.Invoke(state, gameObject);
    }

    public void DropDownSelectorStateToggle()
    {
        DropDownSelectorStateSet(!dropDownItemSelector.gameObject.activeSelf);
    }
    
    //When we click on an editable menu item, display the editable buttons, and remove the mini logo. When we select a non editable item, display the mini logo and hide edit/trash buttons.
    private void MenuItemEditableButtonStateSet(bool state) {
        dropDownMenuEditableIcons.SetActive(state);
        miniLogo.SetActive(useMiniLogo && !state);
    }

    
    public void MenuItemAddStart()
    {
        // Only one add dialog is allowed: a new one is not spawned while textEnterFrame is set.
        if (textEnterFrame != null) return;
        if (maxMenuItems > 0 && maxMenuItems <= dropDownMenuItems.Count)
        {
            TooManyItemsError();
            return;
        }
        
        // The add dialog does not create an item itself. Add actions receive the name and decide
        // what to add.
        textEnterFrame = DialogBoxHandler.SpawnTextEnterDialog(addMessage.GetLocalizedString(), (string newItemName) => { DropDownActions.RunAddActions(newItemName); },"",null ,renameCharacterLimit);
    }
    
    public void TooManyItemsError()
    {
        DialogBoxHandler.SpawnConfirmationDialog(tooManyItemsWarningTitle.GetLocalizedString(),tooManyItemsWarningMessage.GetLocalizedString(),"Ok");
        ErrorInformer.AddErrorMessage("Attempted to add an item, but this would result in dropdown exceeding max items. Returning.");
    }

    private bool currentlyRenaming = false;
    private UIBuilderFrame textEnterFrame;
    public int renameCharacterLimit;

    /// <summary>
    /// -1 means the current item. currentlyRenaming blocks a second dialog until confirm or cancel
    /// clears it.
    /// </summary>
    public void MenuItemRenameStart(int index)
    {
        if (index == -1 && dropDownMenuItemCurrent != null)
        {
            index = dropDownMenuItemCurrent.buttonIndex;
        }
        
        if (dropDownMenuItemCurrent == null || currentlyRenaming || !dropDownMenuItems[index].canEdit) return;

        
        DialogBoxHandler.SpawnTextEnterDialog(renameMessage.GetLocalizedString(), (string newItemName) => {
            currentlyRenaming = false;
            MenuItemRename(index, newItemName);
        },dropDownMenuItems[index].menuItemTextString,()=>
        {
            currentlyRenaming = false;
        },  renameCharacterLimit);
        currentlyRenaming = true;
    }
    
    /// <summary>
    /// Main method for renaming dropdown menu items.
    /// </summary>
    public void MenuItemRename(int index, string newItemName) {
        var namePure = newItemName;
        if (dropDownMenuItems[index].edited)
        {
           newItemName += editedString.GetLocalizedString();
        }
        
        //If the edited item is the current menu item, change it here as well.
        if (dropDownMenuItemCurrent != null && index == dropDownMenuItemCurrent.buttonIndex) {
            currentMenuItemText.text = newItemName;
        }
        
        dropDownMenuItems[index].MenuItemRename(newItemName, namePure);
        DropDownActions.RunRenamedActions(index, namePure);
    }
    
    /// <summary>
    /// Called from the UI element in order to trash a UI dropdown item.
    /// </summary>
    public void MenuItemTrash() {
        if (dropDownMenuItemCurrent == null) return;
        dropDownMenuItemCurrent.MenuItemTrash();
    }

    /// <summary>
    /// This is how we check which index current dropdown menu is on.
    /// </summary>
    public int GetSelectedIndex() {
        return dropDownMenuItemCurrent == null ? 0 : dropDownMenuItemCurrent.buttonIndex;
    }

    public string GetSelectedItemName()
    {
        return dropDownMenuItemCurrent == null ? "" : dropDownMenuItemCurrent.menuItemTextString;
    }

    /// <summary>
    /// The boxed int is unboxed straight to T, so T needs int as its underlying type.
    /// </summary>
    public T GetSelectedIndexAsEnum<T>() where T : Enum
    {
        return (T)(object)GetSelectedIndex();
    }

    public int GetDropDownMenuItemMaxIndex()
    {
        return dropDownMenuItems.Count - 1;
    }
    
    //Enable or disable the "add" button in the dropdown window.
    public void SetDropDownAddButtonState(bool state)
    {
        dropDownAddButton.interactable = state;
    }
    
    /// <summary>
    /// Demo data mixes editable and uneditable items so the sort can be seen. The second action set
    /// creates a real item on add.
    /// </summary>
    private void TestScenario()
    {
        var data = new List<string>();
        var states = new List<bool>();
        data.Add("Editable 1");
        states.Add(true);
        data.Add("Uneditable 1");
        states.Add(false);
        data.Add("Editable 2");
        states.Add(true);
        data.Add("Uneditable 2");
        states.Add(false);
        data.Add("Editable 3");
        states.Add(true);
        data.Add("Uneditable 3");
        states.Add(false);
        data.Add("Editable 4");
        states.Add(true);
        data.Add("Uneditable 4");
        states.Add(false);
        
        //Add the required item actions
        AddDropdownActionsAll(
            index => { ErrorInformer.AddMessage("Dropdown selected: " + dropDownMenuItems[index].menuItemTextString); },
            index => { ErrorInformer.AddMessage("Dropdown trashed: " + dropDownMenuItems[index].menuItemTextString); },
            (index, newName) => { ErrorInformer.AddMessage("Dropdown renamed: " + dropDownMenuItems[index].menuItemTextString + " New name is: " + newName); },
            newName => { ErrorInformer.AddMessage("Dropdown added: " + dropDownMenuItems[dropDownMenuItems.Count - 1].menuItemTextString + " Name is: " + newName); });
        //Add the dropdown items
        AddDropDownMenuItems(data, states);

        
        //Add the required item actions
        AddDropdownActionsAll(
            item => { ErrorInformer.AddMessage("Dropdown test: Item selected: " + item); },
            item => { ErrorInformer.AddMessage("Dropdown test: Item trashed: " + item); },
            (item, newName) => { ErrorInformer.AddMessage("Dropdown test: Item renamed: " + item + " " + newName); },
            newName =>
            {
                ErrorInformer.AddMessage("Dropdown test: Item with name added: " + newName);
                AddDropDownMenuItem(newName, true);
            });
        //Select the first item
        SelectDropDownMenuItem(0);
    }

    /// <summary>
    /// Shortcuts are registered once in Start. F2 and Ctrl+Delete act on the current selection, and
    /// Ctrl+Up stops at index 0.
    /// </summary>
    private void AddShortcutKeys()
    {
        KeyboardShortcutManager.RunActionWithKeyCombination(()=> { MenuItemRenameStart(GetSelectedIndex());},
            new List<KeyControl>(){Keyboard.current.f2Key});
        KeyboardShortcutManager.RunActionWithKeyCombination(MenuItemTrash, 
            new List<KeyControl>(){Keyboard.current.leftCtrlKey, Keyboard.current.deleteKey});
        
        // Add shortcuts for selecting the previous and the next item
        KeyboardShortcutManager.RunActionWithKeyCombination(() =>
            {
                if (GetSelectedIndex() > 0)
                {
                    SelectDropDownMenuItem(GetSelectedIndex() -1);
                }
            },
            new List<KeyControl>(){Keyboard.current.leftCtrlKey, Keyboard.current.upArrowKey});
        KeyboardShortcutManager.RunActionWithKeyCombination(() =>
            {
                if (GetSelectedIndex() < GetDropDownMenuItemMaxIndex())
                {
                    SelectDropDownMenuItem(GetSelectedIndex() + 1);
                }
            },
            new List<KeyControl>(){Keyboard.current.leftCtrlKey, Keyboard.current.downArrowKey});
        KeyboardShortcutManager.RunActionWithKeyCombination(MenuItemAddStart,
            new List<KeyControl>(){Keyboard.current.leftCtrlKey, Keyboard.current.nKey});
    }
    
    // If you need to disable a dropdown menu for some reason. Keep in mind this disables ALL functionality, including B/U/E buttons. This is a hard disable.
    public CanvasGroup dropdownCanvasGroup;
    public void SetInteractable(bool state)
    {
        dropdownCanvasGroup.interactable = state;
        dropdownCanvasGroup.blocksRaycasts = state;
        dropdownCanvasGroup.alpha = state? 1:0.2f;
    }
}
