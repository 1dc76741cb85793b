using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using Mediators.LedRendering;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;

[Serializable]
public class LedPrefabDataHandler
{
    public List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> LedMenuItemsList;
    public List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>> LedMenuItemHandlerMaster;
    
    private bool _isMasterAllToggled;

    public void Init()
    {
        // Subscriptions come first, then the lists get one empty entry per enum value, in enum
        // order.
        SubscribeToMasterToggles();
        GenerateLedMenuItemLists();
    }

    private void GenerateLedMenuItemLists()
    {
        foreach (DisplayLayoutElementType displayLayoutElementType in Enum.GetValues(typeof(DisplayLayoutElementType)))
        {
            var list = new List<LedMenuItemHandler>();
            var data = new SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>
            {
                Key = displayLayoutElementType, Val = list
            };
            // Entries are appended, so calling this without clearing first gives duplicate keys.
            LedMenuItemsList.Add(data);
        }
    }

    private bool IsMasterToggled()
    {
        return _isMasterAllToggled;
    }

    public void InstantiateMenuItems(
        List<LedMenuItemAttributes> ledMenuItemAttributesList,
        List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>> ledMenuItemTooltips,
        Transform parentTransform,
        bool hideMenuItems = false
    )
    {
        // The factory fills LedMenuItemsList and gets IsMasterToggled, which reports whether a
        // change comes from a master toggle.
        LedPrefabFactory.InstantiateMenuItems(ledMenuItemAttributesList, ledMenuItemTooltips, parentTransform,
            hideMenuItems, LedMenuItemsList, IsMasterToggled);

        SortAllMenuItems();
        SetupSubscriptionToToggleButtons(ledMenuItemAttributesList);
    }

    private void SortAllMenuItems()
    {
        foreach (var keyValuePair in LedMenuItemsList)
        {
            SortMenuItems(keyValuePair.Val);
        }
    }

    private void SortMenuItems(List<LedMenuItemHandler> itemHandlers)
    {
        if (itemHandlers.Count == 0) return;
        // Moving each item to the last sibling in title order leaves the layout children sorted
        // alphabetically.
        foreach (var handler in itemHandlers.OrderBy(x => x.menuItemTitle.text).ToList())
        {
            handler.gameObject.transform.SetAsLastSibling();
        }
        
        // This could be any digestion as long as it is the last in the layoutgroup. Any order should work, as long as the flags are together.
        // Just ensure, for multiple digestions, you start at the first digestion and increment the prefab list element correctly. 
        SortFlagsTogether();
    }

    public void DestroyOldMenuItems()
    {
        foreach (var keyValuePair in LedMenuItemsList)
        {
            foreach (var itemHandler in keyValuePair.Val)
            {
                UnityEngine.Object.Destroy(itemHandler.gameObject);
            }
            
        }
        // Clearing and then regenerating keeps one empty list for each element type.
        LedMenuItemsList.Clear();
        GenerateLedMenuItemLists();
    }

    /// <summary>
    /// This function subscribes to all toggles to check if other toggles are toggled
    /// </summary>
    /// <param name="ledMenuItemAttributesList"></param>
    public void SetupSubscriptionToToggleButtons(List<LedMenuItemAttributes> ledMenuItemAttributesList)
    {
        foreach (var ledMenuItemAttribute in ledMenuItemAttributesList)
        {
            SubscribeToToggles(ledMenuItemAttribute);
        }
    }
    
    public void CheckLEDUIState(List<LedMenuItemAttributes> ledMenuItemAttributesList)
    {
        {
            // 1. check all submenu items
            if (ledMenuItemAttributesList.Count == 0)
            {
                return;
            }
        
            // go trough all submenu item in each menu
            foreach (var ledPrefab in LedMenuItemsList)
            {
                foreach (var submenu in ledPrefab.Val)
                {
                    // 1.a set all toggles to off
                    var state = false;

                    // go trough each toggle in the effect
                    foreach (var toggleButton in submenu.listOfToggles)
                    {
                        // exclude the master toggleButton
                        if (toggleButton.Key != SimDeviceType.None && toggleButton.Val.GetVisibility() && toggleButton.Val.button.interactable)
                        {
                            if (!toggleButton.Val.GetButtonState())
                            {
                                state = false;
                                break;
                            }
                            state = toggleButton.Val.GetButtonState();
                        }
                    }

                    // Index 0 of listOfToggles is treated as the item's "all" toggle.
                    if (submenu.listOfToggles[0].Val.button.interactable)
                    {
                        submenu.listOfToggles[0].Val.SetButtonState(state, true);    
                    }
                }
            }
            
        
            // 2. check all parent items
            // loop each effect in the list
            foreach (var ledMenuItemAttributes in ledMenuItemAttributesList)
            {
                CheckMasterToggleState(ledMenuItemAttributes.DisplayLayoutElementType, ledMenuItemAttributes.SimDeviceType);
            }
            
            // 3. Check the master on top
            CheckMasterAllToggle(ledMenuItemAttributesList[0].DisplayLayoutElementType);
        }
    }
    
    private void SubscribeToToggles(LedMenuItemAttributes ledMenuItemAttributes)
    {
        foreach (var keyValuePair in LedMenuItemsList)
        {
            if (keyValuePair.Key == ledMenuItemAttributes.DisplayLayoutElementType)
            {
                foreach (var ledMenuItemHandler in keyValuePair.Val)
                {
                    if(ledMenuItemHandler.gameDataIdentifier == ledMenuItemAttributes.gameDataIdentifier)
                    {
                        foreach (var keyValue in ledMenuItemHandler.listOfToggles)
                        {
                            // Subscribes once for each None entry in the item's toggles, so
                            // duplicate None entries subscribe more than once.
                            if (keyValue.Key == SimDeviceType.None)
                            {
                                ledMenuItemHandler.SubScribeToAllToggles();
                            }
                        }
                    }
                }
            }
        }
    }

    private void SubscribeToMasterToggles()
    {
        foreach (var masterToggle in LedMenuItemHandlerMaster)
        {
            foreach (var toggle in masterToggle.Val.listOfToggles)
            {
                //by default all toggle types are allowed
                masterToggle.Val.SetToggleAllowedState(toggle.Key, true);

                toggle.Val.AddToToggleButtonDelegate(state =>
                {
                    // for each toggle that is added -> check if master toggle has any the correct toggle types
                    MasterToggleClicked(masterToggle.Key, toggle.Key, state);
                });
            }
        }
    }

    private void MasterToggleClicked(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType,
        bool toggleState)
    {
        switch (deviceType)
        {
            case SimDeviceType.None:
                ToggleEveryThing(displayLayoutElementType, deviceType, toggleState);
                break;
            case SimDeviceType.SteeringWheel:
                ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                break;
            case SimDeviceType.Wheelbase:
                ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                break;
            case SimDeviceType.Pedal:
                ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                break;
            default:
                Debug.Log("Got the Wrong SimDeviceType");
                break;
        }
    }

    private void ToggleEveryThing(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType,
        bool toggleState)
    {
        SortFlagsTogether();

        SetStateOfAllEffectsOfType(displayLayoutElementType, toggleState);
        // Flag lights also switch the LEDEFFECTFLAG effects.
        if (displayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS)
        {
            SetStateOfAllEffectsOfType(DisplayLayoutElementType.LEDEFFECTFLAG, toggleState);
        }
        
        // Demo effects only play when switching on; switching off just sets the states.
        if (toggleState)
        {
            switch (displayLayoutElementType)
            {
                case DisplayLayoutElementType.LEDEFFECTIDLE:
                    break;
                case DisplayLayoutElementType.LEDEFFECTCAR:
                    LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
                    LEDEffectService.DemoEffect(GameDataIdentifier.AbsActive, SimDeviceType.None);
                    break;
                case DisplayLayoutElementType.LEDEFFECTFLAG:
                case DisplayLayoutElementType.LEDFLAGLIGHTS: // has to be included in LEDEFFECTFLAG as well
                    LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
                    LEDEffectService.DemoEffect(GameDataIdentifier.FlagGreen, SimDeviceType.None);
                    // Needs at least one LEDEFFECTFLAG attribute in the mediator list, or the [0]
                    // index throws.
                    LedMediatorCarAssists.GetLedMenuItemAttributeList(DisplayLayoutElementType.LEDEFFECTFLAG)[0].showDemoFlagLights(
                        Assets.Race_Hub_Scripts.Services.SimData.FIA_Flags.GreenFlag);
                    break;
            }
        }
    }

    /// <summary>
    /// Returns all toggles in the master toggle for this layout element that are allowed to be edited
    /// </summary>
    /// <returns></returns>
    private List<SimDeviceType> GetEditAllowedDeviceTypes()
    {
        List<SimDeviceType> editAllowedSimDeviceTypes = new ();
        foreach (var keyValuePair in LedMenuItemHandlerMaster[0].Val.listOfToggles)
        {
            if (keyValuePair.Val.button.interactable)
                editAllowedSimDeviceTypes.Add(keyValuePair.Key);
        }

        return editAllowedSimDeviceTypes;
    }

    private void SetStateOfAllEffectsOfType(DisplayLayoutElementType displayLayoutElementType, bool toggleState)
    {
        //Execute all subscribers
        List<DisplayLayoutElementIdentifier> displayLayoutElementIdentifiers = LEDEffectService.GetLEDEffectIdentifiers().ToList();

        foreach (var toggleID in displayLayoutElementIdentifiers)
        {
            if (toggleID.Serializables.DisplayLayoutElementType == displayLayoutElementType &&
                GetEditAllowedDeviceTypes().Contains(toggleID.Serializables.SimDeviceType))
            {
                toggleID.setStateAction(toggleState); //invoke every subscribed method currently in the toggle delegate
            }
        }
    }

    private void ClickedSimDeviceTypeToggle(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType,
        bool toggleState)
    {
        SortFlagsTogether();

        foreach (var keyValuePair in LedMenuItemsList)
        {
            if (keyValuePair.Key == displayLayoutElementType)
            {
                foreach (var ledMenuItemHandler in keyValuePair.Val)
                {
                    foreach (var toggleButtonItem in ledMenuItemHandler.listOfToggles)
                    {
                        // if you clicked on master check all other toggles of same device type
                        if (toggleButtonItem.Key == deviceType && toggleButtonItem.Val.button.interactable)
                        {
                            // Car effects go through their own demo path, and the return stops
                            // after the first matching toggle.
                            if (displayLayoutElementType == DisplayLayoutElementType.LEDEFFECTCAR)
                            {
                                DemoLedEffectCar(displayLayoutElementType, deviceType, toggleState);
                                return;
                            }
                            // The flag is raised only while the state is set, so handlers can tell
                            // a master-driven change from a user click.
                            _isMasterAllToggled = true;
                            toggleButtonItem.Val.SetButtonState(toggleState);
                            _isMasterAllToggled = false;
                        }
                    }
                }
            }
        }
    }

    private void DemoLedEffectCar(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType, bool toggleState)
    {
        if(toggleState)
        {
            LEDEffectService.DemoEffect(GameDataIdentifier.AbsActive, SimDeviceType.None);
        }
        
        //Execute all subscribers
        List<DisplayLayoutElementIdentifier> displayLayoutElementIdentifiers = LEDEffectService.GetLEDEffectIdentifiers().ToList();

        foreach (var toggleID in displayLayoutElementIdentifiers)
        {
            if (toggleID.Serializables.DisplayLayoutElementType == displayLayoutElementType
                && toggleID.Serializables.SimDeviceType == deviceType && GetEditAllowedDeviceTypes().Contains(toggleID.Serializables.SimDeviceType))
            {
                toggleID.setStateAction(toggleState); //invoke every subscribed method currently in the toggle delegate
            }
        }
    }

    /// <summary>
    /// Updates the master data structure so the flags are, what they are, a single unit. This is neede for refresh across the entire screen of different sim device types.
    /// </summary>
    private void SortFlagsTogether() //This is not optimal. Assumes the enum order stays the same.
    {
        foreach (var keyValuePair in LedMenuItemsList)
        {
            if (keyValuePair.Key == DisplayLayoutElementType.LEDEFFECTFLAG)
            {
                foreach (var item in keyValuePair.Val)
                {
                    int listIndex = 4;
                    // Items already present are skipped, so repeated calls keep one entry per flag
                    // item.
                    if (!LedMenuItemsList[listIndex].Val.Contains(item))
                        LedMenuItemsList[listIndex].Val.Add(item);
                }
            }
        }
    }

    private bool GetAllTogglesState(List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>> allToggles)
    {
        // All() returns true on an empty list, so a device type with no visible toggles shows its
        // master as on.
        return allToggles.All(x => x.Val.GetButtonState());
    }

    // checks if all toggle button states are true in this item LedMenuItemHandlerMaster
    private void CheckMasterToggleState(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType)
    {
        List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>> specificTypeToggles = new List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>>();
        
        foreach (var ledMenuItemHandler in LedMenuItemsList)
        {
            if (displayLayoutElementType == ledMenuItemHandler.Key)
            {
                //get all the toggle buttons of the given deviceType for this DisplayLayoutElementType
                foreach (var item in ledMenuItemHandler.Val)
                {
                    foreach (SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler> keyToggleButtonPair in item.listOfToggles)
                    {
                        if (keyToggleButtonPair.Key == deviceType && keyToggleButtonPair.Val.GetVisibility())
                        {
                            //add to the compilation of all toggles for the given deviceType and veriyfing their given state
                            specificTypeToggles.Add(keyToggleButtonPair);
                        }
                    }
                }
            }
        }
        
        bool toggleStateSpecifiedTypes = GetAllTogglesState(specificTypeToggles);

        // set the master toggle to the result for this DisplayLayoutElementType
        foreach (var item in LedMenuItemHandlerMaster)
        {
            if (item.Key == displayLayoutElementType)
            {
                foreach (var typeToggle in item.Val.listOfToggles)
                {
                    if (typeToggle.Key == deviceType)
                    {
                        typeToggle.Val.SetButtonState(toggleStateSpecifiedTypes, true);
                        // Only the first matching master toggle is updated.
                        return;
                    }
                }
            }
        }
    }

    // are all the given categories toggled? If so set MasterAllToggle
    // This is currently overcomplicated. We can probably get the same result with a single ell checking all items which are visible and interactable. Also just check if active rather than it having an explicit toggle
    private void CheckMasterAllToggle(DisplayLayoutElementType displayLayoutElementType)
    {
        bool allToggled = true;
        
        foreach (var flagMasterHandler in LedMenuItemHandlerMaster)
        {
            // Once one toggle is found off, the remaining masters are skipped.
            if (!allToggled) break;
            
            
            if (flagMasterHandler.Key == displayLayoutElementType)
            {
                foreach (var toggle in flagMasterHandler.Val.listOfToggles)
                {
                    // hack as All toggle is also active but not wanted to check
                    if (toggle.Key != SimDeviceType.None)
                    {
                        // check if toggle is active and the device is active (for example pedals can be disabled)
                        if (toggle.Val.button.interactable)
                        {
                            // check for state
                            if (!toggle.Val.GetButtonState())
                            {
                                allToggled = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        // Update button to state
        foreach (var flagMasterHandler in LedMenuItemHandlerMaster)
        {
            if (flagMasterHandler.Key == displayLayoutElementType)
            {
                // Index 0 is taken as the master's "all" toggle.
                flagMasterHandler.Val.listOfToggles[0].Val.SetButtonState(allToggled, true); // set all toggle state
            }
        }
    }
}
