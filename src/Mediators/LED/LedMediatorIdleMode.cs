using System;
using System.Collections.Generic;
using Mediators.LedRendering;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

namespace Mediators.LED
{
    [Serializable]
    public class LedMediatorIdleMode: SubPanelMediatorBase
    {
        [SerializeField]
        private SettingExplainerHandler idlePanelSettingsExplainer;
        [SerializeField]
        public DropDownMenuHandler idleMenuButton;
        [SerializeField]
        private GameObject simHubEnabledWarning;
        private bool deviceWithLeds;
        //dictionary detailing the idle effects so that its easy to get the correct item.
        private readonly Dictionary<int, DeviceIdleModeEffect> _idleDropDownEffectsDictionary =
            new Dictionary<int, DeviceIdleModeEffect>();
        
        public override void OnSubPanelEnable()
        {
            //Reset previous LED before loading Idle Mode LED's
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);
            // The menu is rebuilt on each enable, so effects can change between visits to the
            // panel.
            CreateIdleDropDownMenu(LedMediatorMaster.GetDeviceIdleEffects());
            // The warning is refreshed on each enable because the other tool can take or release
            // the wheel at any time.
            CheckSimHubState();
        }
        
        public override void OnSubPanelDisable() { }
        
        public override void Init()
        {
            //create the idle menu
            CreateIdleDropDownMenu(LedMediatorMaster.GetDeviceIdleEffects());
        }
        
        /// <summary>
        /// method to build the dropdown of idle effects. this needs to be contained seperately to that of the master mediator since it cares not what actual led sequences are used
        /// and rather, shows everything to the user.
        /// </summary>
        private void CreateIdleDropDownMenu(List<SerializableKeyValuePair<DeviceIdleModeEffect,GameObjectAndName>> idleEffectsList)
        {
            DropDownMenuHandler dropDown = idlePanelSettingsExplainer.dropdownObject;
            dropDown.DestroyAllDropDownMenuItems();
            //clear the dictionary
            _idleDropDownEffectsDictionary.Clear();
            // Dropdown indices match list positions, so the dictionary maps a selected index
            // straight back to its effect.
            for(int i = 0; i < idleEffectsList.Count; i++)
            {
                SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName> serKVP = idleEffectsList[i];
                dropDown.AddDropDownMenuItem(serKVP.Val.displayName, false, false);
                //add to the dictionary
                _idleDropDownEffectsDictionary.Add(i, serKVP.Key);
            }
            // The handler is added on every rebuild, and the menu is rebuilt from both Init and
            // each panel enable.
            dropDown.AddDropdownActionSelected(OnDropDownClicked);
            // A stored value outside the enum is replaced by Random and saved before any item is
            // selected.
            DeviceIdleModeEffect idlesetting = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            //the stored value may not be a known effect
            if(!Enum.IsDefined(typeof(DeviceIdleModeEffect), idlesetting))
            {
                //select the default option and save it.
                idlesetting = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, idlesetting);
            }
            // Only the first item whose effect matches is selected; if the saved effect is not in
            // the list, nothing is selected.
            foreach(KeyValuePair<int, DeviceIdleModeEffect> kvp in _idleDropDownEffectsDictionary)
            {
                if(idlesetting == kvp.Value)
                {
                    //select this setting; without the selected action, which would save the LED
                    //profile from values not loaded yet at start
                    dropDown.SelectDropDownMenuItem(kvp.Key, true);
                    return;
                }
            }
            
        }
        
        private void OnDropDownClicked(int index)
        {
            //get the corresponding option!
            _idleDropDownEffectsDictionary.TryGetValue(index, out DeviceIdleModeEffect newIdle);
            SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, newIdle);
            // Profiles are refreshed after saving so the device picks up the new idle effect.
            LedMediatorMaster.ProfilesUpdated();
        }
        
        public override void GetSavedSettings(){}
        
        public void CheckSimHubState()
        {
            simHubEnabledWarning.SetActive(LedMediatorSteeringWheel.IsSimHubHandlingSteeringWheel());
        }
    }
}
