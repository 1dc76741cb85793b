/*
 * Drives the car-assist and flag LED settings panel: it turns the LED effect identifiers from
 * LEDEffectService into per-item attribute records, has LedPrefabDataHandler build menu rows from
 * them, and stores user choices in the current LED profile. RebuildMenu is the hub; it runs on
 * profile changes and after a flag-mode change, refills two static attribute lists, recreates the
 * UI and then reapplies interactability and steering-wheel flag priorities. Device add/remove
 * events and the "edit non-connected" toggle decide which device toggles stay interactable,
 * combining connection state with LedMediatorMaster's per-device-class allowance. Separate
 * controls store the handbrake input flag and the shifter OSP mode and color, and a timed
 * coroutine briefly shows a demo flag on the steering wheel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Display.Profile;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Panel mediator; Init must run before any other member, because it wires every callback and
    /// restores the saved selections.
    /// </summary>
    [Serializable]
    public class LedMediatorCarAssists : SubPanelMediatorBase
    {
        [SerializeField] private Transform carAssistParentLedMenuItem;
        
        /// <summary>
        /// Parent under which flag effect and flag-light rows are instantiated;
        /// carAssistParentLedMenuItem takes the car effect rows.
        /// </summary>
        [SerializeField] private Transform flagsParentLedMenuItem;
        [SerializeField] private RadioButtonGroup ledFlagsRadioButtonGroup;
        /// <summary>
        /// Faded and blocked by UpdateRadioGroupTextColor when no steering wheel with flag-light
        /// LEDs is usable.
        /// </summary>
        [SerializeField] private CanvasGroup ledFlagsRadioButtonCanvasGroup;
        
        [FormerlySerializedAs("LedPrefabDataHandler")] [SerializeField] private LedPrefabDataHandler ledPrefabDataHandler;
        [SerializeField] private FoldoutMenuButton flagPageFoldoutMenuButton;

        [SerializeField] private List<ToolTipInstantiator> _toolTipsInBottom;
        
        /// <summary>
        /// When on, toggles for devices that are not connected stay interactable, so their settings
        /// can still be edited.
        /// </summary>
        [SerializeField] private ToggleButtonHandler editNonConnectedToggle;
        
        [SerializeField] private ToggleButtonHandler toggleHandbrakeInput;
        
        [SerializeField] private RadioButtonGroup radioButtonGroupShifterOSP;
        [SerializeField] private LEDSelectorGroup colorSelectorShifterOSP;
        /// <summary>
        /// Colors written into the shifter OSP selectors in Init, in selector order.
        /// </summary>
        [SerializeField] private List<Color> defaultColorGroup;
        
        /// <summary>
        /// Seconds a demo flag stays on the steering wheel before ResetFlagLedDemoAfterTime clears
        /// it.
        /// </summary>
        [SerializeField] private float flagDemoWaitTime = 2f;
        
        /// <summary>
        /// Tooltip text per game data identifier, handed to the prefab handler when menu rows are
        /// built.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, LocalizedString>> ledMenuItemTooltips;
        
        /// <summary>
        /// Static, so every instance and GetLedMenuItemAttributeList see the same list; holds both
        /// LEDEFFECTFLAG and LEDFLAGLIGHTS entries.
        /// </summary>
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListFlagEffect = new List<LedMenuItemAttributes>();
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListCarEffect = new List<LedMenuItemAttributes>();

        /// <summary>
        /// Static handle to the pending demo-reset coroutine; a new demo stops it, so only the
        /// latest timer resets the flag.
        /// </summary>
        private static Coroutine flagLedDemoResetCoroutine;
        
        /// <summary>
        /// True after the SimHub flag mode has been chosen; GetSavedSettings, RebuildMenu and
        /// OnNonConnectedToggle read it to keep steering-wheel flag lights out of the way.
        /// </summary>
        bool simhubMode = false;
        
        /// <summary>
        /// Order matters: the prefab handler is initialised before anything can rebuild the menu,
        /// the OSP selectors are rebuilt and colored before their action is added, and
        /// GetSavedSettings runs last, once every group it selects in is set up.
        /// </summary>
        public override void Init()
        {
            ledPrefabDataHandler.Init();
            // Every LED profile switch rebuilds the whole menu from the effect service.
            ProfileManagerHandler.LED.AddProfileChangeAction(RebuildMenu);
            
            SubscribeToFlagLedModeRadioBtn();
            
            // Static event; the handler is added here and no removal appears in this class.
            QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            
            flagPageFoldoutMenuButton.Init(flagsParentLedMenuItem);
            
            editNonConnectedToggle.AddToToggleButtonDelegate(OnNonConnectedToggle);
            
            toggleHandbrakeInput.AddToToggleButtonDelegate(OnToggleHandbrakeInput);
            
            radioButtonGroupShifterOSP.AddRadioButtonOnAction(OnRadioButtonGroupShifterOSP);
            
            colorSelectorShifterOSP.RebuildSelectors();
            colorSelectorShifterOSP.SetMultipleLEDSelectorColorsWithColorList(defaultColorGroup);
            colorSelectorShifterOSP.AddSelectorActionToGroup(OnLedSelectorShifterOSP);
            
            GetSavedSettings();
        }

        public override void OnSubPanelDisable()
        {
            
        }

        public override void OnSubPanelEnable()
        {
            // Opening this panel asks the LED master to switch to the Game mediator state.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
        }

        /// <summary>
        /// Restores panel controls from the current LED profile; TryGetIntKey returns
        /// Int32.MinValue when no int is stored, which each read treats as "missing".
        /// </summary>
        public override void GetSavedSettings()
        {
            int ledFlagRadioModeState = ProfileManagerHandler.LED.GetCurrentProfile().TryGetIntKey<CarAssistMenuStates>(CarAssistMenuStates.FLAGLEDMODEALL);

            // No int stored for the flag mode: the bool under the same key is read instead and
            // converted, false to 0 and true to 1.
            if (ledFlagRadioModeState == Int32.MinValue)
            {
                ledFlagRadioModeState =
                    Convert.ToInt32(ProfileManagerHandler.LED.GetCurrentProfile()
                        .GetBoolKey<CarAssistMenuStates>(CarAssistMenuStates.FLAGLEDMODEALL));
            }
            
            ledFlagsRadioButtonGroup.RadioButtonSelectWithIndex(ledFlagRadioModeState, true);
            
            bool handbrakeState = ProfileManagerHandler.LED.GetCurrentProfile().GetBoolKey<CarAssistMenuStates>(CarAssistMenuStates.HANDBRAKEINPUT);
            toggleHandbrakeInput.SetButtonState(handbrakeState, false);
            
            int shifterOSPState = ProfileManagerHandler.LED.GetCurrentProfile().TryGetIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSP);
            // A missing shifter OSP value falls back to index 0, and index 0 leaves the OSP off
            // (OnRadioButtonGroupShifterOSP treats only 1 as on).
            if (shifterOSPState == Int32.MinValue)
            {
                shifterOSPState = 0;
            }
            radioButtonGroupShifterOSP.RadioButtonSelectWithIndex(shifterOSPState, false);
            

            int shifterOSPColorState = ProfileManagerHandler.LED.GetCurrentProfile().TryGetIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSPCOLOR);
            if (shifterOSPColorState == Int32.MinValue)
            {
                shifterOSPColorState = 0;
            }
            colorSelectorShifterOSP.SelectLEDSelectorWithIndex(shifterOSPColorState, true);
            
            // SimHub mode keeps steering-wheel flag lights in their temporary off state after
            // settings are reapplied.
            if (simhubMode)
            {
                SetSimhubStateOnSteeringWheelEffects();
            }
        }

        /// <summary>
        /// Returns the live static list, not a copy, so callers see it cleared and refilled by
        /// RebuildMenu; LEDFLAGLIGHTS and any other type get a new empty list.
        /// </summary>
        public static List<LedMenuItemAttributes> GetLedMenuItemAttributeList(DisplayLayoutElementType displayLayoutElementType)
        {
            if (displayLayoutElementType == DisplayLayoutElementType.LEDEFFECTFLAG)
            {
                return ledMenuItemAttributesListFlagEffect;
            }
            if (displayLayoutElementType == DisplayLayoutElementType.LEDEFFECTCAR)
            {
                return ledMenuItemAttributesListCarEffect;
            }

            return new List<LedMenuItemAttributes>();
        }

        private void SubscribeToFlagLedModeRadioBtn()
        {
            // The clicked index is ignored; ChangeToFlagLeds reads the group's current index
            // itself.
            ledFlagsRadioButtonGroup.AddRadioButtonOnAction((index) =>
            {
                ChangeToFlagLeds();
            });
        }

        /// <summary>
        /// Saves the chosen flag mode index to the profile, then defers the demo and rebuild to a
        /// coroutine with the index cast to FlagModeStates.
        /// </summary>
        private void ChangeToFlagLeds()
        {
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> currentLEDProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            int flagModeState = ledFlagsRadioButtonGroup.GetCurrentIndex();
            currentLEDProfile.AddOrUpdateIntKey<CarAssistMenuStates>(CarAssistMenuStates.FLAGLEDMODEALL, flagModeState);
            ProfileManagerHandler.LED.UpdateOrAddProfile(currentLEDProfile, false);
            
            CoroutineHandler.StartCoroutineExternal(CO_SetTempStateAndRunDemo((FlagModeStates)flagModeState));
        }

        /// <summary>
        /// Waits two end-of-frame points, then picks an action from the mode: AllLeds or None with
        /// an enabled steering-wheel entry plays that entry's demo; SimHub puts wheel flag lights
        /// into temporary off; AllLeds or None without one only clears simhubMode. Each path ends
        /// in RebuildMenu.
        /// </summary>
        private IEnumerator CO_SetTempStateAndRunDemo(FlagModeStates flagMode)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            GameDataWrapper.GameDataIdentifier enabledSteeringWheelEffectIdentifier = FindFirstEnabledSteeringWheelEffectIdentifier();
            FlagModeStates checkButtonState = flagMode;
            
            if (enabledSteeringWheelEffectIdentifier != GameDataWrapper.GameDataIdentifier.None &&
                (checkButtonState == FlagModeStates.AllLeds || checkButtonState == FlagModeStates.None))
            {
                // The second argument is true only for AllLeds, which also plays the full LED
                // effect demo; None shows only the flag-light demo.
                PlaySteeringWheelDemoWithIdentifier(enabledSteeringWheelEffectIdentifier, checkButtonState == FlagModeStates.AllLeds);
                simhubMode = false;
            }
            else if (checkButtonState == FlagModeStates.SimHub)
            {
                SetSimhubStateOnSteeringWheelEffects();
                simhubMode = true;
            }
            else if (checkButtonState == FlagModeStates.AllLeds || checkButtonState == FlagModeStates.None)
            {
                simhubMode = false;
            }
            
            RebuildMenu();
        }

        /// <summary>
        /// Calls the temporary-state action with false on every steering-wheel flag-light entry,
        /// leaving their saved state in the profile untouched.
        /// </summary>
        private void SetSimhubStateOnSteeringWheelEffects()
        {
            foreach (LedMenuItemAttributes attributes in ledMenuItemAttributesListFlagEffect)
            {
                if (attributes.SimDeviceType == SimDeviceType.SteeringWheel &&
                    attributes.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS)
                {
                    attributes.itemTempStateAction.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Acts only on enabled steering-wheel entries matching the identifier; each one gets its
        /// flag shown on the wheel via showDemoFlagLights.
        /// </summary>
        private void PlaySteeringWheelDemoWithIdentifier(GameDataWrapper.GameDataIdentifier identifier, bool flagModeAll)
        {
            foreach (LedMenuItemAttributes attributes in ledMenuItemAttributesListFlagEffect)
            {
                if (attributes.gameDataIdentifier == identifier &&
                    attributes.SimDeviceType == SimDeviceType.SteeringWheel && attributes.State)
                {
                    if (flagModeAll)
                    {
                        // Demo on every device type for 2 seconds, independent of
                        // flagDemoWaitTime.
                        LEDEffectService.DemoEffect(attributes.gameDataIdentifier, SimDeviceType.None, 2f);
                    }

                    attributes.showDemoFlagLights.Invoke(GameDataMediator.GetFiaFlagsFromGameDataIdentifier(attributes.gameDataIdentifier));
                }
            }
        }
        
        /// <summary>
        /// Builds a throwaway attributes record for the green-flag light, not added to any list,
        /// only to run its flag demo; First throws when no LEDFLAGLIGHTS identifier has FlagGreen
        /// as its first game data identifier.
        /// </summary>
        public void PlaySteeringWheelGreenFlagDemo()
        {
            LedMenuItemAttributes greenFlagAttributes = CreateNewLedMenuItemAttributes(LEDEffectService.GetLEDEffectIdentifiers().First(x => x.Serializables.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS && x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen));
            greenFlagAttributes.showDemoFlagLights = OnShowDemoFlagLights;
            
            greenFlagAttributes.showDemoFlagLights.Invoke(GameDataMediator.GetFiaFlagsFromGameDataIdentifier(greenFlagAttributes.gameDataIdentifier));
        }

        public void SetGreenFlagState(bool state)
        {
            // Goes straight to the identifier's setStateAction rather than through the attribute
            // lists, so the lists keep their old State until the next rebuild.
            LEDEffectService.GetLEDEffectIdentifiers().First(x => x.Serializables.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS && x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen).setStateAction(state);
        }

        public bool GetGreenFlagState()
        {
            // Reads the rebuilt list, so it throws if RebuildMenu has not yet added a green
            // flag-light entry.
            return ledMenuItemAttributesListFlagEffect
                .First(x => x.gameDataIdentifier == GameDataWrapper.GameDataIdentifier.FlagGreen && x.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS).State;
        }

        /// <summary>
        /// The loop never breaks, so a later match replaces an earlier one: the result is the last
        /// enabled steering-wheel entry in list order, or None when there is none.
        /// </summary>
        private GameDataWrapper.GameDataIdentifier FindFirstEnabledSteeringWheelEffectIdentifier()
        {
            GameDataWrapper.GameDataIdentifier firstEnabledIdentifier = GameDataWrapper.GameDataIdentifier.None;
            foreach (LedMenuItemAttributes attributes in ledMenuItemAttributesListFlagEffect)
            {
                if (attributes.SimDeviceType == SimDeviceType.SteeringWheel &&
                    attributes.State)
                {
                    firstEnabledIdentifier = attributes.gameDataIdentifier;
                }
            }
            return firstEnabledIdentifier;
        }

        /// <summary>
        /// Rebuild the menu with the new profile, can be called externally, i.e. from event handler.
        /// </summary>
        private void RebuildMenu()
        {
            // Both static lists are emptied first, so entries from the previous profile never
            // survive a rebuild.
            ledMenuItemAttributesListFlagEffect.Clear();
            ledMenuItemAttributesListCarEffect.Clear();

            foreach (DisplayLayoutElementIdentifier identifier in LEDEffectService.GetLEDEffectIdentifiers())
            {
                LedMenuItemAttributes attributes = CreateNewLedMenuItemAttributes(identifier);
                attributes.showDemoFlagLights = OnShowDemoFlagLights;
                
                // Types other than these three are dropped and get no menu row.
                switch (identifier.Serializables.DisplayLayoutElementType)
                {
                    case DisplayLayoutElementType.LEDEFFECTCAR:
                        ledMenuItemAttributesListCarEffect.Add(attributes);
                        break;
                    case DisplayLayoutElementType.LEDEFFECTFLAG:
                        ledMenuItemAttributesListFlagEffect.Add(attributes);
                        break;
                    case DisplayLayoutElementType.LEDFLAGLIGHTS:
                        ledMenuItemAttributesListFlagEffect.Add(attributes);
                        break;
                }
            }

            // Old rows are destroyed before new ones are made; CheckDeviceLedAllowedState and the
            // toggle handlers below walk the handler's row collections, so they must run after
            // instantiation.
            ledPrefabDataHandler.DestroyOldMenuItems();
            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListCarEffect, ledMenuItemTooltips,
                carAssistParentLedMenuItem);
            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListFlagEffect, ledMenuItemTooltips,
                flagsParentLedMenuItem, flagPageFoldoutMenuButton.GetFoldOutState());

            foreach (LedMenuItemAttributes attributes in ledMenuItemAttributesListFlagEffect)
            {
                if (attributes.State &&
                    attributes.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    // Temporary state for each enabled steering-wheel flag entry: index 0 or
                    // SimHub mode passes false to the temp action, any other index passes true.
                    bool state = ledFlagsRadioButtonGroup.GetCurrentIndex() == 0;

                    if (simhubMode)
                    {
                        state = true;
                    }

                    attributes.itemTempStateAction.Invoke(!state);
                }
            }

            flagPageFoldoutMenuButton.SetAsLastSibling();
            // Pushes flag-light priorities to the steering wheel once the flag list is filled.
            CoroutineHandler.StartCoroutineExternal(OnFlagLightSetupChanged());

            // Reapplies device interactability to the freshly built rows using the toggle's
            // current state.
            OnNonConnectedToggle(editNonConnectedToggle.GetButtonState());
            
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Tooltips below the panel open under the cursor only while the flag foldout is open.
        /// </summary>
        private void SetTooltipPositions()
        {
            foreach (ToolTipInstantiator toolTipHandler in _toolTipsInBottom)
            {
                toolTipHandler.SetToolTipBelowCursor = flagPageFoldoutMenuButton.GetFoldOutState();
            }
        }
        
        /// <summary>
        /// Copies one effect identifier into a menu record; only the first game data identifier is
        /// used. The override name wins over the localized name; with no localized name the title
        /// stays null.
        /// </summary>
        private static LedMenuItemAttributes CreateNewLedMenuItemAttributes(
            DisplayLayoutElementIdentifier identifier)
        {
            LedMenuItemAttributes attributes = new LedMenuItemAttributes();

            if (identifier.overrideName != String.Empty)
            {
                attributes.title = identifier.overrideName;
            }
            else
            {
                LocalizedString localizedString =
                    GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier.Serializables
                        .GameDataIdentifiers[0]);
                if (localizedString != null)
                {
                    attributes.title = localizedString.GetLocalizedString();
                }
            }
            
            attributes.gameDataIdentifier = identifier.Serializables.GameDataIdentifiers[0];
            attributes.ItemColor = identifier.Serializables.Color;
            attributes.itemStateAction = identifier.setStateAction;
            attributes.itemTempStateAction = identifier.setStateTempAction;
            attributes.SimDeviceType = identifier.Serializables.SimDeviceType;
            attributes.State = identifier.Serializables.state;
            attributes.DisplayLayoutElementType = identifier.Serializables.DisplayLayoutElementType;
            attributes.showDemo = identifier.overrideDataAction;
            attributes.priorityLevel = identifier.priorityLevel;

            return attributes;
        }

        /// <summary>
        /// Only Added counts as connected; every other event type passes false for the affected
        /// device.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            bool state = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;

            switch (deviceChangedEventArgs.deviceIdentifier.DeviceType)
            {
                case SimDeviceType.SteeringWheel:
                    // Steering-wheel changes also resend flag-light priorities, since they go to
                    // whatever wheel is now current.
                    CoroutineHandler.StartCoroutineExternal(OnFlagLightSetupChanged());
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel(), state);
                    break;
                case SimDeviceType.Wheelbase:
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentSimSportsWheelbase(), state);
                    break;
                case SimDeviceType.Pedal:
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal, state);
                    break;
            }

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Both branches pass true for every device that is currently present; with the toggle off
        /// the devices are cached in locals first. Device types with no current device get their
        /// toggles set to the toggle state itself.
        /// </summary>
        private void OnNonConnectedToggle(bool state)
        {
            SimSportsPedal pedal = null;
            SimSportsWheelbase wheelbase = null;
            SimSportsSteeringWheel steeringWheel = null;

            if (!state)
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    pedal = MediatorPedalsMaster.CurrentPedal;
                }

                if (WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null)
                {
                    wheelbase = WheelbaseDataMediator.GetCurrentSimSportsWheelbase();
                }

                if (MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null)
                {
                    steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
                }


                if (pedal != null)
                {
                    CheckDeviceLedAllowedState(pedal, true);
                }

                if (wheelbase != null)
                {
                    CheckDeviceLedAllowedState(wheelbase, true);
                }

                if (steeringWheel != null)
                {
                    CheckDeviceLedAllowedState(steeringWheel, true);
                }
            }
            else
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal, true);
                }

                if (WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null)
                {
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentSimSportsWheelbase(), true);
                }

                if (MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null)
                {
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel(), true);
                }
            }

            // Absent devices: toggle on makes their rows editable, toggle off disables them.
            if (MediatorPedalsMaster.CurrentPedal == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Pedal, state);
            }

            if (WheelbaseDataMediator.GetCurrentSimSportsWheelbase() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Wheelbase, state);
            }

            if (MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.SteeringWheel, state);
            }

            // In SimHub mode with editing of absent devices off, steering-wheel toggles on
            // flag-light rows are disabled and those on other rows enabled.
            if (simhubMode && !editNonConnectedToggle.GetButtonState())
            {
                SetToggleInteractableState(SimDeviceType.SteeringWheel, DisplayLayoutElementType.LEDFLAGLIGHTS);
            }

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Updates the handbrake visuals first, then saves the flag to the profile.
        /// </summary>
        private void OnToggleHandbrakeInput(bool state)
        {
            LedMediatorHandbrake.SetHandbrakeInputVisualsState(state);
            
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> currentLEDProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            bool value = state;
            currentLEDProfile.AddOrUpdateBoolKey<CarAssistMenuStates>(CarAssistMenuStates.HANDBRAKEINPUT, value);
            ProfileManagerHandler.LED.UpdateOrAddProfile(currentLEDProfile, false);
        }

        /// <summary>
        /// Makes sure a color is selected before reading element 0, since the selected-handlers
        /// list would otherwise be empty; index 1 turns the OSP on, any other index off.
        /// </summary>
        private void OnRadioButtonGroupShifterOSP(int index)
        {
            if (colorSelectorShifterOSP.GetAllSelectedHandlers().Count == 0)
            {
                colorSelectorShifterOSP.SelectLEDSelectorWithIndex(0, true);
            }
            
            LedMediatorShifter.SetShifterOSPState(index == 1, colorSelectorShifterOSP.GetAllSelectedHandlers()[0].GetCurrentColor());
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> currentLEDProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            currentLEDProfile.AddOrUpdateIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSP, index);
            ProfileManagerHandler.LED.UpdateOrAddProfile(currentLEDProfile, false);
        }

        /// <summary>
        /// Picking a color clears other selections so only one stays selected, forces the OSP radio
        /// to index 1 (on), and saves both the mode and the color index.
        /// </summary>
        private void OnLedSelectorShifterOSP(Color color, int index)
        {
            colorSelectorShifterOSP.DeselectAllSelectors();
            colorSelectorShifterOSP.SelectLEDSelectorWithIndex(index, true);
            radioButtonGroupShifterOSP.RadioButtonSelectWithIndex(1, true);
            
            LedMediatorShifter.SetShifterOSPState(true, color);
            
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> currentLEDProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            currentLEDProfile.AddOrUpdateIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSP, 1);
            currentLEDProfile.AddOrUpdateIntKey<CarAssistMenuStates>(CarAssistMenuStates.SHIFTEROSPCOLOR, index);
            ProfileManagerHandler.LED.UpdateOrAddProfile(currentLEDProfile, false);
        }

        /// <summary>
        /// Applies the device's allowance to every row and master row; for a steering wheel it also
        /// enables the flag-mode radio group when editing of absent devices is on, or when the
        /// wheel has flag-light LEDs and is connected.
        /// </summary>
        private void
            CheckDeviceLedAllowedState(SimSportsDevice deviceIdentifier, bool stateOverride = true)
        {
            bool deviceConnectState = stateOverride;

            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> pair in
                     ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (LedMenuItemHandler ledMenuItemHandler in pair.Val)
                {
                    CheckDeviceLedAllowedStateOnAllMenuItems(ledMenuItemHandler, deviceIdentifier, deviceConnectState);
                }
            }

            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> pair in
                     ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                CheckDeviceLedAllowedStateOnAllMenuItems(pair.Val, deviceIdentifier, deviceConnectState);
            }

            if (deviceIdentifier.GetDeviceIdentifier().DeviceType == SimDeviceType.SteeringWheel)
            {
                SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
                UpdateRadioGroupTextColor((editNonConnectedToggle.GetButtonState()) || (steeringWheel.HasFlagLightsLeds() & deviceConnectState));
            }
        }
        
        /// <summary>
        /// Full opacity and input when usable; otherwise 0.2 alpha with clicks and raycasts
        /// blocked.
        /// </summary>
        public void UpdateRadioGroupTextColor(bool deviceConnectState)
        {
            if (deviceConnectState)
            {
                ledFlagsRadioButtonCanvasGroup.alpha = 1f;
            }
            else
            {
                ledFlagsRadioButtonCanvasGroup.alpha = .2f;
            }
                
            ledFlagsRadioButtonCanvasGroup.interactable = deviceConnectState;
            ledFlagsRadioButtonCanvasGroup.blocksRaycasts = deviceConnectState;
        }

        /// <summary>
        /// Pedals are looked up by the class from DeviceUpgradeMediator's override, other devices
        /// by their identifier's class.
        /// </summary>
        private void CheckDeviceLedAllowedStateOnAllMenuItems(LedMenuItemHandler menuItem,
            SimSportsDevice device, bool deviceConnectState)
        {
            bool allowedState;
            if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal)
            {
                allowedState = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(DeviceUpgradeMediator.FindPedalClassFromOverride((SimSportsPedal)device));
            }
            else
            {
                allowedState = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(device.GetDeviceIdentifier()
                    .DeviceClass);
            }
            
            // Example: a connected device whose class is not allowed gives false, but true once
            // editing of absent devices is on; the toggle overrides both checks.
            bool refinedState = (deviceConnectState && allowedState) || editNonConnectedToggle.GetButtonState();
            menuItem.SetToggleInteractable(device.GetDeviceIdentifier().DeviceType, refinedState);
        }

        /// <summary>
        /// Sets the given device type's toggle on every row and master row to the same state,
        /// regardless of row type.
        /// </summary>
        private void SetDisconnectedDeviceState(SimDeviceType simDeviceType, bool toggleState)
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> pair in
                     ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (LedMenuItemHandler ledMenuItemHandler in pair.Val)
                {
                    ledMenuItemHandler.SetToggleInteractable(simDeviceType, toggleState);
                }
            }

            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> pair in
                     ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                pair.Val.SetToggleInteractable(simDeviceType, toggleState);
            }
        }

        /// <summary>
        /// Only the given device type's toggles change: rows whose key matches the layout type are
        /// disabled, all other rows enabled.
        /// </summary>
        public void SetToggleInteractableState(SimDeviceType simDeviceType, DisplayLayoutElementType displayLayoutElementType)
        {
            bool toggleState;
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> pair in
                     ledPrefabDataHandler.LedMenuItemsList)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    toggleState = false;
                }
                else
                {
                    toggleState = true;
                }
                foreach (LedMenuItemHandler ledMenuItemHandler in pair.Val)
                {
                    ledMenuItemHandler.SetToggleInteractable(simDeviceType, toggleState);
                }
            }

            foreach (SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler> pair in
                     ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    toggleState = false;
                }
                else
                {
                    toggleState = true;
                }
                pair.Val.SetToggleInteractable(simDeviceType, toggleState);
            }
        }

        /// <summary>
        /// Keeps waiting while the flag list is empty, then sends the setup of each steering-wheel
        /// flag-light entry to the wheel mediator.
        /// </summary>
        private IEnumerator OnFlagLightSetupChanged()
        {
            yield return new WaitUntil(() => ledMenuItemAttributesListFlagEffect.Count != 0);
            for (int i = 0; i < ledMenuItemAttributesListFlagEffect.Count; i++)
            {
                LedMenuItemAttributes item = ledMenuItemAttributesListFlagEffect[i];

                if (item.DisplayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS &&
                    item.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    OnFlagLightSetupItemToggle(item, i, true);
                }
            }
        }

        /// <summary>
        /// Does nothing without a current steering wheel. Enabled entries register their flag with
        /// a six-color list and priority level; disabled ones remove it.
        /// </summary>
        private void OnFlagLightSetupItemToggle(LedMenuItemAttributes attributes, int index, bool noUpdate = false)
        {
            if (MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() == null)
            {
                return;
            }

            FIA_Flags flagEnum = GameDataMediator.GetFiaFlagsFromGameDataIdentifier(attributes.gameDataIdentifier);

            if (attributes.State)
            {
                List<Color> colorList = new List<Color>();

                int j = 0;
                // Repeats the item's colors in order until six are collected; ItemColor must hold
                // at least one entry. Example: [red, white] gives red, white, red, white, red,
                // white.
                while (colorList.Count < 6)
                {
                    Color color = attributes.ItemColor[j];
                    colorList.Add(color);
                    j++;
                    if (j >= attributes.ItemColor.Count)
                    {
                        j = 0;
                    }
                }

                LedMediatorSteeringWheel.SetFlagLedPriority(flagEnum, colorList, attributes.priorityLevel);
            }
            else
            {
                LedMediatorSteeringWheel.RemoveFlagLedPriority(flagEnum);
            }
        }

        /// <summary>
        /// Shows the flag at once and restarts the reset timer, so rapid demos extend the display
        /// instead of being cut short by an older timer.
        /// </summary>
        private void OnShowDemoFlagLights(FIA_Flags flag)
        {
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = flag;

            if (flagLedDemoResetCoroutine != null)
            {
                CoroutineHandler.StopCoroutineExternal(flagLedDemoResetCoroutine);
            }
            flagLedDemoResetCoroutine = CoroutineHandler.StartCoroutineExternal(ResetFlagLedDemoAfterTime(flagDemoWaitTime));
        }
        
        private IEnumerator ResetFlagLedDemoAfterTime(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            // Clears the demo by setting the identifier to FIA_Flags.Max.
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = FIA_Flags.Max;
        }

        /// <summary>
        /// True when any enabled entry for the device type exists in either list; empty lists give
        /// false.
        /// </summary>
        public bool GetDeviceAnyCarAssistsState(SimDeviceType deviceType)
        {
            bool carState = ledMenuItemAttributesListCarEffect.Any(x => x.SimDeviceType == deviceType && x.State);
            bool flagState = ledMenuItemAttributesListFlagEffect.Any(x => x.SimDeviceType == deviceType && x.State);

            return carState || flagState;
        }
    }

    /// <summary>
    /// Per-item record filled by CreateNewLedMenuItemAttributes and consumed by the menu rows and
    /// demos; State is a copy taken at rebuild time.
    /// </summary>
    [Serializable]
    public class LedMenuItemAttributes
    {
        public string title;
        public GameDataWrapper.GameDataIdentifier gameDataIdentifier;
        /// <summary>
        /// Defaults to one black entry, which keeps the six-color fill loop working when no list is
        /// assigned.
        /// </summary>
        public List<Color> ItemColor = new List<Color>() {Color.black};
        public SimDeviceType SimDeviceType;
        public DisplayLayoutElementType DisplayLayoutElementType;
        /// <summary>
        /// Persists the item's state; itemTempStateAction changes it only for the current session
        /// view.
        /// </summary>
        public Action<bool> itemStateAction;
        public Action<bool> itemTempStateAction;
        public Action<bool, float> showDemo;
        public Action<FIA_Flags> showDemoFlagLights;
        public bool State;
        public int priorityLevel;
    }
}
