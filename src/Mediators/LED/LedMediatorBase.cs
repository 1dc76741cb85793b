/*
 * Shows LED settings only for the connected devices that report LEDs. A shared dictionary records,
 * for each of the four device types, whether that device is connected and has LEDs. It is rebuilt
 * by polling the device masters on init, on sub-panel enable and on each device-added event, and
 * patched directly on removal. UpdateUI then counts the true entries and picks one of three
 * layouts: no LED menu panel, a single device panel with the toggle group hidden, or a toggle
 * group offering each LED device. SetPossibleDevicesState makes only the matching toggle button
 * and panel visible.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using Mediators.Handbrake;
using Mediators.LedRendering;
using Mediators.Pedals;
using Mediators.Shifter;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;

namespace Mediators.LED
{
    [Serializable]
    public class LedMediatorBase : SubPanelMediatorBase
    {
        [SerializeField] private ToggleGroupHandler _toggleGroupHandler;
        /// <summary>
        /// Keyed by device type; for a given type SetPossibleDevicesState activates only the
        /// matching entries and deactivates every other one.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<SimDeviceType, GameObject>> toggleButtonHandlers;
        [SerializeField] private List<SerializableKeyValuePair<SimDeviceType, GameObject>> objectHandlers;
        
        /// <summary>
        /// One entry per device type, true only when that device is present, connected and has
        /// LEDs. UpdateUI counts the true values to choose the layout.
        /// </summary>
        private ConcurrentDictionary<SimDeviceType, bool> deviceTypeHasLeds = new ConcurrentDictionary<SimDeviceType, bool>();
        private bool SubPanelActivated;
        private Vector3 toggleStartPos;
        
        /// <summary>
        /// Toggle setup must come first, because the toggle action and UpdateUI both resolve
        /// toggles by device type.
        /// </summary>
        public override void Init()
        {
            SetupBigToggleButton();
            _toggleGroupHandler.AddToggleAction(OnPanelToggle);

            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;

            // Make sure currently connected devices are shown
            RebuildHasLedsDict();
            UpdateUI();
        }

        private void SetupBigToggleButton()
        {
            // Needs at least four toggle handlers in the group. Their index order fixes which
            // device each toggle stands for.
            _toggleGroupHandler.toggleButtonHandlers[0].enumType = SimDeviceType.Wheelbase;
            _toggleGroupHandler.toggleButtonHandlers[1].enumType = SimDeviceType.Pedal;
            _toggleGroupHandler.toggleButtonHandlers[2].enumType = SimDeviceType.GearShifter;
            _toggleGroupHandler.toggleButtonHandlers[3].enumType = SimDeviceType.Handbrake;
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            var deviceType = deviceChangedEventArgs.deviceIdentifier.DeviceType;
            
            // Shifter and handbrake events are ignored here. Their LED state only changes through
            // a full rebuild, when another device is added or the sub-panel is enabled.
            if (deviceType == SimDeviceType.GearShifter || deviceType == SimDeviceType.Handbrake)
                return;

            // Types not yet in the dictionary are ignored, so events arriving before the first
            // rebuild have no effect.
            if (!deviceTypeHasLeds.ContainsKey(deviceChangedEventArgs.deviceIdentifier.DeviceType))
                return;

            ShowConnectedDevice(deviceChangedEventArgs);
        }

        private void AddOrUpdateHasLedsDict(SimDeviceType deviceType, bool hasLeds)
        {
            // The same value is used for both insert and update, so the latest state always wins.
            deviceTypeHasLeds.AddOrUpdate(deviceType, hasLeds, (k, v) => hasLeds);
        }

        private void UpdateUI()
        {
            // Example: pedal and wheelbase with LEDs gives 2. ShowNone(false) keeps the menu
            // panel, ShowOne(false) activates the group and hides it, and ShowTwoOrMore(true)
            // shows it again. The call order matters because the last call decides the group's
            // visibility.
            var numberOfDevicesWithLeds = deviceTypeHasLeds.Count(x => x.Value);

            ShowNone(numberOfDevicesWithLeds == 0);
            ShowOne(numberOfDevicesWithLeds == 1);
            ShowTwoOrMore(numberOfDevicesWithLeds > 1);
        }

        private void RebuildHasLedsDict()
        {
            // Each check short-circuits, so a null device is never asked whether it is connected
            // or has LEDs.
            var hasPedals = MediatorPedalsMaster.CurrentPedal != null &&
                            MediatorPedalsMaster.CurrentPedal.connected &&
                            MediatorPedalsMaster.CurrentPedal.HasLEDs();

            var hasWheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null &&
                               WheelbaseDataMediator.GetCurrentSimSportsWheelbase().connected &&
                               WheelbaseDataMediator.GetCurrentSimSportsWheelbase().HasLEDs();

            var hasHandbrake   = MediatorHandbrakeMaster.CurrentHandbrake != null &&
                                 MediatorHandbrakeMaster.CurrentHandbrake.connected &&
                                 MediatorHandbrakeMaster.CurrentHandbrake.HasLeds();

            var hasShifter  = MediatorShifterMaster.CurrentShifter != null &&
                              MediatorShifterMaster.CurrentShifter.connected &&
                              MediatorShifterMaster.CurrentShifter.HasLeds();

            AddOrUpdateHasLedsDict(SimDeviceType.Pedal, hasPedals);
            AddOrUpdateHasLedsDict(SimDeviceType.Wheelbase, hasWheelbase);
            AddOrUpdateHasLedsDict(SimDeviceType.Handbrake, hasHandbrake);
            AddOrUpdateHasLedsDict(SimDeviceType.GearShifter, hasShifter);
        }
        
        private void ShowNone(bool state)
        {
            LedMediatorMaster.Instance.UpdateMenuPanel(!state);
        }

        private void ShowOne(bool state)
        {
            // With exactly one LED device the whole toggle group object is deactivated. Otherwise
            // it stays active and only its visibility is reset, leaving ShowTwoOrMore to decide.
            _toggleGroupHandler.gameObject.SetActive(!state);

            if (!state)
            {
                _toggleGroupHandler.SetToggleGroupVisibilityState(false);
            }
        }

        private void ShowTwoOrMore(bool state)
        {
            _toggleGroupHandler.SetToggleGroupVisibilityState(state);

            if (state)
            {
                // Hides the toggles of devices without LEDs, so only selectable devices remain.
                foreach (var kvp in deviceTypeHasLeds)
                {
                    _toggleGroupHandler.SetToggleEnumVisibilityState(kvp.Key, kvp.Value);
                }

                // The first device with LEDs, in dictionary enumeration order, becomes the default
                // selection. Its toggle is set disabled as the selected one and its panel is
                // shown.
                var deviceCurrentlyDisplayed = deviceTypeHasLeds.FirstOrDefault(x => x.Value == true);
                
                _toggleGroupHandler.SetToggleEnumEnabled(deviceCurrentlyDisplayed.Key, false);
                SetPossibleDevicesState(deviceCurrentlyDisplayed.Key);
            }
            else
            {
                // In the one-device layout this picks that single LED device's panel.
                var device = deviceTypeHasLeds.FirstOrDefault(x => x.Value == true);
                SetPossibleDevicesState(device.Key);
            }
        }
        
        private void ShowConnectedDevice(DeviceChangedEventArgs deviceChangedEventArgs)
        {
            // A removal marks only that type as having no LEDs, without polling the masters again.
            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Removed)
            {
                AddOrUpdateHasLedsDict(deviceChangedEventArgs.deviceIdentifier.DeviceType, false);
                UpdateUI();
            }
            else
            {
                // An added or changed device triggers a full poll, since another device's state
                // may also have changed.
                RebuildHasLedsDict();
                UpdateUI();

                // Make sure we update the correct panel
                if (deviceTypeHasLeds.TryGetValue(deviceChangedEventArgs.deviceIdentifier.DeviceType, out var eventDeviceHasLeds) && eventDeviceHasLeds)
                {
                    _toggleGroupHandler.SetToggleEnumEnabled(deviceChangedEventArgs.deviceIdentifier.DeviceType, false);
                    SetPossibleDevicesState(deviceChangedEventArgs.deviceIdentifier.DeviceType);
                }
                
                CheckPedalState();
            }
        }
        
        private void OnPanelToggle(int index)
        {
            // The clicked toggle is set disabled so the active device cannot be reselected. Its
            // enum then selects which panel to show.
            _toggleGroupHandler.SetToggleIndexEnabled(index, false);
            
            SetPossibleDevicesState((SimDeviceType)_toggleGroupHandler.GetToggleEnum());

            CheckPedalState();
        }
        
        private void CheckPedalState()
        {
            // Only moves the 3D model when the pedal panel is the one currently shown.
            var sub = objectHandlers.FirstOrDefault(x => x.Key == SimDeviceType.Pedal);

            if (sub != null && sub.Val.activeSelf) // Prevent the pedal from hiding UI components
            {
                MediatorPedalsMaster.Move3DModelToFixedTransform();
            }
        }
        
        private void SetPossibleDevicesState(SimDeviceType type)
        {
            foreach (var button in toggleButtonHandlers)
            {
                // If the type has no entry in a list, every item in that list ends up inactive.
                button.Val.SetActive(type == button.Key);
            }

            foreach (var panel in objectHandlers)
            {
                panel.Val.SetActive(type == panel.Key);
            }
        }

        public override void OnSubPanelEnable()
        {
            RebuildHasLedsDict();
            UpdateUI();
            
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
            SubPanelActivated = true;
            CheckPedalState();
        }

        public override void OnSubPanelDisable()
        {
            SubPanelActivated = false;
        }

        public override void GetSavedSettings()
        {
            
        }
    }
}
