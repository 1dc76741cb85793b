using QuavaVex;
using QuavaVex.Services;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.Video;
using ServicesAndManagers;

/// <summary>
/// One row of a dropdown. Rename and trash are forwarded to the owning handler, which keeps the
/// list and the indices.
/// </summary>
public class DropDownMenuItem : MonoBehaviour
{
    public RectTransform rectTransform;
    private DropDownMenuHandler dropDownMenuHandler;
    
    //UI radio button style setup. There should be a background behind it. When pressed, change the background to clearly display which button was pressed.
    public TextMeshProUGUI menuItemText;
    public string menuItemTextString;
    public GameObject menuItemTrash;
    public GameObject menuItemEdit;
    public GameObject menuItemLogo;
    public GameObject background;
    public Button button;
    
    //This is the menu item's index in the menu list.
    public int buttonIndex;
    //Whether this menu item can be renamed and trashed.
    public bool canEdit;
    //Marks menu items that are edited from presets. The edited string is appended to the displayed name of such items.
    public bool edited;
    //Keep track if this menu item is "selected". This is used for visuals.
    private bool currentState;
    
    public ToolTipInstantiator EditToolTip;
    public ToolTipInstantiator trashToolTip;
    
    public Image leftSideLine;
    public ColorStyleNames leftSideLineInactive;
    public ColorStyleNames leftSideLineActive;
    
    
    
    /// <summary>
    /// Setup must run before use. dropDownMenuHandler is null until then, and the logo state reads
    /// useMiniLogo from it.
    /// </summary>
    public void Setup(string text, string textPure, bool editable, DropDownMenuHandler menuHandler)
    {
        //Enable edit and trash buttons for all editable items on the menu
        menuItemEdit.SetActive(editable);
        menuItemTrash.SetActive(editable);
        dropDownMenuHandler = menuHandler;
        menuItemLogo.SetActive(dropDownMenuHandler.useMiniLogo && !editable);
        UpdateButtonText(text, textPure);
        canEdit = editable;
        button.onClick.AddListener(() => { ErrorInformer.AddMessage("User clicked dropdown item: " + menuItemText.text + " In dropdown: " + ScenePathUtil.GetTransformScenePath(transform) ); });
    }

    /// <summary>
    /// The selected background is hidden whenever the row is disabled, such as when the selector
    /// closes.
    /// </summary>
    private void OnDisable()
    {
        background.SetActive(false);
    }

    private void UpdateButtonText(string textUI, string pureText)
    {
        menuItemText.text = textUI;
        menuItemTextString = pureText;
    }

    //UI menu calls these methods from it's main class when using editable options.
    //Rename or delete menu items. These call menu items main class in order to do the actual operations.
    public void MenuItemRenameStart()
    {
        dropDownMenuHandler.MenuItemRenameStart(buttonIndex);
    }
    
    public void MenuItemRename(string newName, string newNamePure)
    {
        if(newName == null) {
            ErrorInformer.AddErrorWithTrace("Attempted to rename Dropdown Menu item with a string set to null. This is not allowed.");
            return;
        }
        UpdateButtonText(newName, newNamePure);
    }

    /// <summary>
    /// Trashed actions run first, while buttonIndex still refers to this item. Removal and
    /// re-sorting then renumber the items that remain.
    /// </summary>
    public void MenuItemTrash() {
        if (canEdit) {
            dropDownMenuHandler.DropDownActions.RunTrashedActions(buttonIndex);
            dropDownMenuHandler.TrashDropDownMenuItem(this);
            dropDownMenuHandler.SortDropDownMenuItems();
        }
        else
        {
            ErrorInformer.AddMessage("User attempted to delete an uneditable dropdown menu item. This should not be possible");
        }
    }
    
    /// <summary>
    /// The active colour stays while the item is selected, so hover-out only reverts unselected
    /// items.
    /// </summary>
    public void PointerExit()
    {
        if (!currentState)
        {
            leftSideLine.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(leftSideLineInactive);
        }
    }
    public void PointerEnter()
    {
        leftSideLine.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(leftSideLineActive); 
    }

    //Each menu item keeps track if it's the selected one or not.
    public void MenuItemSelectState(bool state) {
        currentState = state;
        if (state)
        {
            leftSideLine.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(leftSideLineActive);
        }
        else
        {
            leftSideLine.color = SingletonMonoBehaviour<ColorStyleUtil>.Instance.GetColorFromStyle(leftSideLineInactive);
        }
    }

    public void EnableEditToolTip(LocalizedString toolTipString)
    {
        EditToolTip.toolTipLocalizedString = toolTipString;
        EditToolTip.gameObject.SetActive(true);
    }
    
    public void EnableTrashToolTip(LocalizedString toolTipString)
    {
        trashToolTip.toolTipLocalizedString = toolTipString;
        trashToolTip.gameObject.SetActive(true);
    }
}
