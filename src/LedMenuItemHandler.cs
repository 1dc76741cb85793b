/*
 * Backs one LED menu row: a title, a button, an LED selector group and a list of toggles keyed by
 * device type. The entry keyed SimDeviceType.None acts as a master toggle for the rest. Callers
 * record per device type whether a toggle may be enabled, then set its interactability and state.
 * Every interactability change re-evaluates whether the master toggle stays usable. Colors
 * collected in colorsToSet are pushed into the selector group when UpdateColorsOnLEDSelectorGroup
 * is called.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;


public class LedMenuItemHandler : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI menuItemTitle;
    [SerializeField] public Button ledMenuItemBtn;
    [SerializeField] public LEDSelectorGroup ledSelectorGroup;
    public GameDataWrapper.GameDataIdentifier gameDataIdentifier;

    public List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>> listOfToggles;
    public List<Color> colorsToSet = new();
    public ToolTipInstantiator ToolTipInstantiator;

    //Set to 2 for demo purposes
    public float demoTimer = 2f;
    
    //Tracks if the toggles are allowed to be enabled or not allowed to be enabled
    private Dictionary<SimDeviceType, bool> toggleEnabled = new Dictionary<SimDeviceType, bool>();

    public void AddToggleAction(SimDeviceType simDeviceType, Action<bool> action)
    {
        foreach (var toggleSet in listOfToggles)
        {
            // Every toggle with a matching key gets the callback, so duplicate keys in
            // listOfToggles each fire it.
            if (simDeviceType == toggleSet.Key)
            {
                toggleSet.Val.AddToToggleButtonDelegate(state => { action( state); });
            }
        }
    }
    
    public void SetToggleAllowedState(SimDeviceType simDeviceType, bool allowed)
    {
        // TryAdd keeps the first value recorded per device type; a later call can still make the
        // toggle non-interactable but never changes the stored allowance.
        toggleEnabled.TryAdd(simDeviceType, allowed);

        if (allowed == false)
        {
            SetToggleInteractable(simDeviceType, false);
        }
    }

    public void SubScribeToAllToggles()
    {
        foreach (var toggle in listOfToggles)
        {
            // Only the master entry is wired, so clicking it fans its state out to the other
            // toggles through AllToggleClicked.
            if (toggle.Key is SimDeviceType.None)
            {
                toggle.Val.AddToToggleButtonDelegate(AllToggleClicked);
            }
        }
    }


    /// <summary>
    /// Sets all of the toggles to the same value given a "master" toggle that has been toggled
    /// </summary>
    /// <param name="state">The state to set the toggles to</param>
    void AllToggleClicked(bool state)
    {
        foreach (var toggle in listOfToggles)
        {
            //Set Toggle states if their parent toggle is interactable (Just some small optimization)
            //Don't set values of things that are system.none
            if(toggle.Val.button.interactable == false || toggle.Key == SimDeviceType.None)
                continue;
            
            // Passes false in the slot that SetToggleState fills from withoutNotify.
            toggle.Val.SetButtonState(state, false);
        }
    }

    public void SetToggleInteractable(SimDeviceType type, bool interactable)
    {
        foreach (var toggle in listOfToggles)
        {
            if (toggle.Key == type)
            {
                // A device type never passed to SetToggleAllowedState reads as false here, so its
                // toggle becomes non-interactable and hidden whatever the interactable argument
                // says.
                toggleEnabled.TryGetValue(type, out var toggleAllowedToBeEnabled);
                toggle.Val.SetInteractability(toggleAllowedToBeEnabled & interactable);
                if (toggleAllowedToBeEnabled == false)
                    toggle.Val.SetVisibility(false);
                // Only the first toggle with this key is updated.
                break;
            }
        }

        isAllToggleInteractable(type);

    }
    
    /// <summary>
    /// Keeps the master toggle interactable while a non-master toggle is still interactable, and
    /// makes it non-interactable when none is.
    /// </summary>
    private void isAllToggleInteractable(SimDeviceType simDeviceType)
    {
        bool allToggle = false;
        ToggleButtonHandler toggleToDisable = null;
        foreach (var toggle in listOfToggles)
        {
            if (toggle.Key == SimDeviceType.None)
                toggleToDisable = toggle.Val;
            else
            {
                if (toggle.Val.button.interactable)
                {
                    allToggle = true; //Found one that is still interactable
                    if(toggleToDisable)
                        toggleToDisable.SetInteractability(true);
                    break;
                }
            }
        }
        
        if (allToggle == false && toggleToDisable != null) 
            toggleToDisable.SetInteractability(false);
    }

    public void SetToggleState(SimDeviceType type, bool state, bool withoutNotify = false)
    {
        foreach (var toggle in listOfToggles)
        {
            if (toggle.Key == type)
            {
                toggle.Val.SetButtonState(state, withoutNotify);
            }
        }
    }

    public void UpdateColorsOnLEDSelectorGroup()
    {
        // The count is set before rebuilding so the group makes one selector per color, e.g. three
        // colors give three selectors, and the colors are applied only after the rebuild has
        // created them.
        ledSelectorGroup.numberOfSelectors =  colorsToSet.Count;
        ledSelectorGroup.rebuildOnStart = false;
        ledSelectorGroup.RebuildSelectors();
        ledSelectorGroup.SetMultipleLEDSelectorColorsWithColorList(colorsToSet);
    }
}
