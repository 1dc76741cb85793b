/*
 * Keeps the shifter sub-panel in step with the connected shifter. It shows the pressed gear, and
 * it keeps the chosen input mode the same on the device, in the saved settings and in the mode
 * radio buttons. `Init` must run first, because it registers the callbacks for input changes,
 * device property changes and radio-button changes. A mode change from any source ends in
 * `HandleShifterModeChanged`. That method saves the settings and then shows either the H-pattern
 * view or the sequential view. Throughout, the radio-button index and the `ShifterInputModes`
 * integer value are treated as the same numbering.
 */
using QuavaVex.Services;
using Mediators.Shifter;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using ServicesAndManagers.ProfileManagers;
using System;
using UnityEngine;

namespace Mediators.Handlers.Shifter
{
    [Serializable]
    public class ShifterDataHandler : SubPanelMediatorBase
    {
        [SerializeField]
        private ShifterHandler Hshifter;
        [SerializeField]
        private ShifterHandler SequentialShifter;
        [SerializeField]
        private RadioButtonGroup inputModeRadioButtonGroup;
        [SerializeField]
        private ShifterGearLevels Gear;

        public override void Init()
        {
            MediatorShifterMaster.AddInputHolderChangedAction(OnInputHolderChanged);
            MediatorShifterMaster.AddDevicePropertyChangedAction(OnPropertyChanged);

            inputModeRadioButtonGroup.AddRadioButtonOnAction(OnRadioButtonToggleInputMode);
        }

        /// <summary>
        /// Takes the first button in the first holder whose value is exactly 1. For example,
        /// buttons {0,0,1,1} give index 2, and no pressed button gives -1. An empty holder array
        /// would throw.
        /// </summary>
        private void OnInputHolderChanged(ShifterInputHolder[] inputHolder)
        {
            int stateIndex = -1;

            for (int i = 0; i < inputHolder[0].buttons.Length; i++)
            {
                if (inputHolder[0].buttons[i] == 1)
                {
                    stateIndex = i;
                    break;
                }
            }

            SetShifterState(stateIndex);
        }

        private void OnPropertyChanged(DevicePropertyEventArgs args)
        {
            // Only mode changes matter here; every other device property is ignored.
            if (args.property != DevicePropertyEventType.Mode)
            {
                return;
            }

            int oldMode = inputModeRadioButtonGroup.GetCurrentIndex();
            ShifterInputModes newMode = (ShifterInputModes)args.value;

            // If the radio buttons already show the new mode, nothing is done, so an echo of this
            // panel's own change does not save the settings again.
            if (oldMode == (int)newMode)
            {
                return;
            }

            HandleShifterModePropertyChanged(newMode);
        }

        /// <summary>
        /// This is the user's path: the mode is pushed to the device first and then saved and
        /// shown.
        /// </summary>
        private void OnRadioButtonToggleInputMode(int index)
        {
            MediatorShifterMaster.CurrentShifter.ShifterGeneralFunctions.SetShifterInputModeWithAction((ShifterInputModes)index);
            HandleShifterModeChanged((ShifterInputModes)index);
        }

        private void HandleShifterModePropertyChanged(ShifterInputModes mode)
        {
            // Moves the radio buttons to match a mode that came from the device or the profile,
            // then goes through the same save-and-show step.
            inputModeRadioButtonGroup.RadioButtonSelectWithIndex((int)mode, true);
            HandleShifterModeChanged(mode);
        }

        private void HandleShifterModeChanged(ShifterInputModes mode)
        {
            MediatorShifterMaster.SaveSettingsToCurrentShifterAfterDummyCommand();
            UpdateInputModeObjects(mode);
        }

        private void UpdateInputModeObjects(ShifterInputModes mode)
        {
            // Modes other than HPattern and Sequential hide both views.
            Hshifter.gameObject.SetActive(mode == ShifterInputModes.HPattern);
            SequentialShifter.gameObject.SetActive(mode == ShifterInputModes.Sequential);
        }

        private void SetShifterState(int index)
        {
            // Index -1 (no button pressed) is cast as well, so the gear enum receives -1.
            ShifterGearLevels gear = (ShifterGearLevels)index;

            if (MediatorShifterMaster.CurrentShifter.InputMode == ShifterInputModes.HPattern)
            {
                SetHShifterState(gear);
                return;
            }

            // Every mode that is not HPattern is sent to the sequential view.
            SetSequentialGearState(gear);
        }

        void SetHShifterState(ShifterGearLevels gearLevel)
        {
            Hshifter.SetGearState(gearLevel);
        }

        void SetSequentialGearState(ShifterGearLevels gearLevel)
        {
            SequentialShifter.SetGearState(gearLevel);
        }

        public override void OnSubPanelDisable()
        {

        }

        public override void GetSavedSettings()
        {
            // Loads the profile of the current shifter and applies its stored mode only when the
            // radio buttons show a different one.
            var profile = ShifterProfileManager.GetProfile(MediatorShifterMaster.CurrentShifter.currentProfileGuid );
            var modePropertyDifference = inputModeRadioButtonGroup.GetCurrentIndex()    != (int)profile.inputMode;
            if (modePropertyDifference)
            {
                HandleShifterModePropertyChanged(profile.inputMode);
            }
        }
    }
}
