/*
 * Builds the LED menu from a list of item attributes. Each attribute is either merged into an
 * existing row with the same game data identifier, or a new row is instantiated from the prefab
 * and filed under its display layout element type. The row's toggle for the attribute's device
 * type is enabled and synced to the attribute's state. It is wired so that switching it on runs
 * the attribute's own action and replays LED demos for matching attributes. After all items are
 * placed, every row rebuilds its LED selectors from its collected colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mediators.LedRendering;
using Newtonsoft.Json.Linq;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using QuavaVex.SimSportsDevices;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine.Localization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

public class LedPrefabFactory : SingletonMonoBehaviour<LedPrefabFactory>
{
    [SerializeField] private GameObject LEDMenuItemPrefab;

    public static void InstantiateMenuItems(
        List<LedMenuItemAttributes> itemList,
        List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, LocalizedString>> ledMenuItemTooltips,
        Transform parent,
        bool hideMenuItems,
        List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> ledMenuItemsList,
        Func<bool> isMasterAllToggled)
    {
        foreach (var menuItem in itemList)
        {
            // Tooltips are matched by game data identifier; when none matches, FirstOrDefault
            // yields null and the row gets no tooltip.
            var ledMenuItemTooltipForThisLedMenuItem = ledMenuItemTooltips.FirstOrDefault(x => x.Key == menuItem.gameDataIdentifier);
            if (ledMenuItemTooltipForThisLedMenuItem != null)
            {
                InstantiateMenuItem(menuItem, menuItem.title, menuItem.ItemColor, parent, hideMenuItems,
                    ledMenuItemsList, isMasterAllToggled, true, ledMenuItemTooltipForThisLedMenuItem.Val);
            }
            else
            {
                InstantiateMenuItem(menuItem, menuItem.title, menuItem.ItemColor, parent, hideMenuItems,
                    ledMenuItemsList, isMasterAllToggled);
            }
        }

        // Runs once after all items are merged so each row's selectors reflect its final color
        // list.
        UpdateLEDSelectors(ledMenuItemsList);
    }

    private static void OnToggleAction(bool state, LedMenuItemAttributes menuItemAttributes, LedMenuItemHandler ledMenuItem, Func<bool> isMasterAllToggled)
    {
        // The attribute's own action sees both on and off changes; the demo logic below runs only
        // on the switch to on.
        menuItemAttributes.itemStateAction(state);
        
        if (state) //Changed to a ON state
        {
            //Find all of the rest of the toggles for demo purposes
            var listOfActiveToggles = FindActiveToggleToDemo(menuItemAttributes);
            // Running effects are stopped and the mediator is switched to its game state before
            // the demos start.
            LEDEffectService.StopEffects(SimDeviceType.None);
            var isAllToggle = isMasterAllToggled();
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            
            // Each matching attribute demos for the row's demoTimer, 2 by default.
            foreach (var toggle in listOfActiveToggles)
            {
                //For demo purposes
                toggle.showDemo(true, ledMenuItem.demoTimer);

                // Flag lights are mirrored unless the identifier maps to FIA_Flags.Max or the
                // master toggle is on; with the master on, only the activated attribute shows a
                // red flag demo after the loop.
                var flagToggled = GameDataWrapper.GameDataMediator.GetFiaFlagsFromGameDataIdentifier(menuItemAttributes.gameDataIdentifier);

                //Where we can also mirror this demo onto the flags
                if (flagToggled != FIA_Flags.Max && !isAllToggle)
                {
                    toggle.showDemoFlagLights(flagToggled);
                }
            }

            if (isAllToggle)
            {
                menuItemAttributes.showDemoFlagLights(FIA_Flags.RedFlag);
            }
        }

    }

    /// <summary>
    /// Collects the attributes registered for the activated element type that share its game data
    /// identifier.
    /// </summary>
    private static List<LedMenuItemAttributes> FindActiveToggleToDemo(LedMenuItemAttributes activatedToggle)
    {
        List<LedMenuItemAttributes> list = new List<LedMenuItemAttributes>();
        foreach (var item in LedMediatorCarAssists.GetLedMenuItemAttributeList(activatedToggle.DisplayLayoutElementType))
        {

            if (item.DisplayLayoutElementType == activatedToggle.DisplayLayoutElementType &&
                item.gameDataIdentifier == activatedToggle.gameDataIdentifier)
            {
                list.Add(item);
            }

        }
        return list;
    }

    public static void InstantiateMenuItem(LedMenuItemAttributes menuItemAttributes, string title, List<Color> color, Transform parent, bool hideMenuItem, List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> existingItemHandlers, Func<bool> isMasterAllToggled, bool tooltip = false, LocalizedString tooltipText = null)
    {
        // Every existing row visited up to and including a match has its button made
        // non-interactable; when no row matches, that applies to all of them.
        foreach (var itemHandlerList in existingItemHandlers)
        {
            foreach (var ledMenuItem in itemHandlerList.Val)
            {
                ledMenuItem.ledMenuItemBtn.interactable = false;
                if (ledMenuItem.gameDataIdentifier == menuItemAttributes.gameDataIdentifier)
                {
                    ledMenuItem.AddToggleAction(menuItemAttributes.SimDeviceType, state =>
                        {
                            OnToggleAction(state, menuItemAttributes, ledMenuItem, isMasterAllToggled);
                        }
                    );
                    //actual ON/OFF state comes from simhub
                    SetMenuItemToggle(ledMenuItem, menuItemAttributes);
                    // A row keeps the longest color list seen: with 3 colors stored, a 2-color
                    // list is ignored and a 3- or 4-color one replaces it; the list object is
                    // assigned, not copied.
                    if(ledMenuItem.colorsToSet.Count <= color.Count)
                        ledMenuItem.colorsToSet = color;
                    // A match ends the method, so no new row is created for an identifier that
                    // already has one.
                    return;
                }
            }
        }
        var menuItem = Instantiate(Instance.LEDMenuItemPrefab, parent);
        // A hidden menu item starts inactive.
        menuItem.SetActive(!hideMenuItem);
        var ledMenuItemHandler = menuItem.GetComponent<LedMenuItemHandler>();
        ledMenuItemHandler.gameDataIdentifier = menuItemAttributes.gameDataIdentifier;
        ledMenuItemHandler.menuItemTitle.text = title;
        SetMenuItemToggle(ledMenuItemHandler, menuItemAttributes);

        if (tooltip)
        {
            ledMenuItemHandler.ToolTipInstantiator.toolTipEnabled = true;
            ledMenuItemHandler.ToolTipInstantiator.toolTipLocalizedString = tooltipText;
        }

        if(ledMenuItemHandler.colorsToSet.Count <= color.Count)
            ledMenuItemHandler.colorsToSet = color;
        
        ledMenuItemHandler.AddToggleAction(menuItemAttributes.SimDeviceType, state =>
            {
                OnToggleAction(state, menuItemAttributes, ledMenuItemHandler, isMasterAllToggled);
            }
        );
        
        var indexOfHandlerToAddTopo = (int)menuItemAttributes.DisplayLayoutElementType;
        // The list is indexed by the enum's numeric value, so it must hold one entry per element
        // type in enum order; a type with value 2 lands in existingItemHandlers[2].
        existingItemHandlers[indexOfHandlerToAddTopo].Val.Add(ledMenuItemHandler);
    }
    
    
    private static void UpdateLEDSelectors(List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> ledMenuItemsList)
    {
        foreach (var handler in ledMenuItemsList)
        {
            foreach(var item in handler.Val)
            {
                item.UpdateColorsOnLEDSelectorGroup();
            }
        }
    }

    /// <summary>
    /// Marks the device type as allowed (the first recording wins), makes it interactable, then
    /// sets its state with withoutNotify true.
    /// </summary>
    private static void SetMenuItemToggle(LedMenuItemHandler ledMenuItemHandler, LedMenuItemAttributes menuItemAttributes)
    {
        ledMenuItemHandler.SetToggleAllowedState(menuItemAttributes.SimDeviceType, true);
        ledMenuItemHandler.SetToggleInteractable(menuItemAttributes.SimDeviceType, true);
        ledMenuItemHandler.SetToggleState(menuItemAttributes.SimDeviceType, menuItemAttributes.State, true);
    }
}
