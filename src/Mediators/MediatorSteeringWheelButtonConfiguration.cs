/*
 * Drives the steering wheel button configuration panel. Clicks on an on-screen wheel layout, the
 * mode radio groups, the LED colour palettes, a brightness slider and a clutch calibration bar
 * become calls on the current wheel's LED data and communication service, and each edit is
 * followed by a save of the wheel's current profile. Init wires every control and registers with
 * the master mediator, whose new-wheel callbacks first build a fresh wheel button selector and
 * then read the wheel's stored colours, modes and clutch state back into it. Selecting a group of
 * on-screen buttons goes through WheelButtonGroupSelection, which opens the matching sub-panel and
 * mirrors the selection's shared mode and colours in the radio groups and palettes. Most handlers
 * read the wheelButtonSelectorHandler field and index its selections, so they expect a selector to
 * exist.
 */
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Mediators.LedRendering;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;
using MyBox;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using AbsoluteEncoderMode = Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode;

namespace Mediators
{
    [System.Serializable]
    public class MediatorSteeringWheelButtonConfiguration : SubPanelMediatorBase
    {
        #region Serialized Private Vars

        [SerializeField]
        MediatorSteeringWheelMaster mediatorSteeringWheelMaster;

        /// <summary>
        /// Not serialized: assigned at runtime from the instantiator, either by
        /// SubscribeToGroupSelectionAction or by GenerateNewWheelButtonSelector. Nearly every
        /// handler below reads it without a null check.
        /// </summary>
        WheelButtonSelectorHandler wheelButtonSelectorHandler;

        [SerializeField]
        WheelButtonSelectorInstantiator wheelButtonSelectorInstantiator;

        /// <summary>
        /// Main bitepoint bar used in Range mode. It is the only bar whose drag-end and
        /// value-changed events are subscribed.
        /// </summary>
        [SerializeField]
        CalibrationBarHandler calibrationBarHandler;

        /// <summary>
        /// The two split bars show left and right paddle input in Split mode. SetupCalibrationBars
        /// hides their value text and value graphics.
        /// </summary>
        [SerializeField]
        CalibrationBarHandler calibrationBarHandlerSplitR;

        [SerializeField]
        CalibrationBarHandler calibrationBarHandlerSplitL;

        /// <summary>
        /// Upper end of the number printed on the Range bar: the normalised bitepoint 0..1 is
        /// scaled onto 0..this value, and calibrationBarValueEndString is appended.
        /// </summary>
        [SerializeField]
        float calibrationBarValueMaxScale;

        [SerializeField]
        string calibrationBarValueEndString;

        [SerializeField]
        ToggleButtonHandler calibrationPaddleButtonToggleGraphicsL;

        [SerializeField]
        ToggleButtonHandler calibrationPaddleButtonToggleGraphicsR;

        [SerializeField]
        RadioButtonGroup radioButtonButtons;

        [SerializeField]
        RadioButtonGroup radioButtonRotaries;

        [SerializeField]
        RadioButtonGroup radioButtonPaddles;

        [SerializeField]
        LEDSelectorGroup LEDGroupButtons;

        [SerializeField]
        LEDSelectorGroup LEDGroupButtonsPressed;

        [SerializeField]
        LEDSelectorGroup LEDGroupRotaries;

        [SerializeField]
        Button deselectButton;

        [SerializeField]
        SliderHandler sliderBrightness;

        /// <summary>
        /// Palette applied to all three LED selector groups at Init.
        /// </summary>
        [SerializeField]
        List<Color> defaultGroupColors;

        [SerializeField]
        ToggleGroupHandler toggleGroupHandler;

        [SerializeField]
        SubPanelSelector<WheelButtonType> subPanelSelector;

        [SerializeField]
        SubPanelSelector<PaddleMode> subPanelSelectorPaddleCalibration;

        [SerializeField]
        GenericToggleGameobjectsWithIdentifier<SteeringWheelClutchSetupVariations> paddleCalibrationGameObjectStates;

        /// <summary>
        /// Lowest LED brightness the slider produces. Slider 0 maps to this factor and slider 1
        /// maps to full brightness.
        /// </summary>
        [SerializeField]
        float brightnessMinFactor = 0.3f;

        // Sets the minimum distance between the ends and the setting.
        [SerializeField]
        float bitepointMin = 0.05f;
        [SerializeField]
        float bitepointMax = 0.95f;

        /// <summary>
        /// Records which colour state the selectors currently display, so SwapColorMode knows which
        /// state to switch to.
        /// </summary>
        private SteeringWheelColorMode currentColorMode;

        [SerializeField]
        TextMeshProUGUI buttonColorModeText;

        [SerializeField]
        LocalizedString colorModePressedString;

        [SerializeField]
        LocalizedString colorModeUnpressedString;

        [SerializeField]
        Button buttonColorModeSwap;

        [SerializeField]
        Button inGameAdjustmentsButton;

        [SerializeField]
        LocalizedString inGameAdjustmentsDialogTitle;
        [SerializeField]
        LocalizedString inGameAdjustmentsDialogText;
        /// <summary>
        /// Passed to the dialog as plain strings, while the title and text go through localization.
        /// </summary>
        [SerializeField]
        List<string> inGameAdjustmentsDialogInfoList;


        #endregion Serialized Private Vars

        /// <summary>
        /// The group-selection subscription may run before the instantiator is ready. For that
        /// reason it is also re-run on every selector change through the action added below.
        /// </summary>
        public override void Init()
        {
            InitCalibrationBarHandlers();
            SubscribeToGroupSelectionAction();
            SubscribeToCalibrationBarActions();
            SubscribeToRadioButtonActions();
            SetLEDSelectorGroupDefaultColors();
            SubscribeToLEDSelectorGroupActions();
            SubscribeToDeselectButtonEvent();
            SubscribeToSliderBrightness();
            SubscribeToColorModeButtons();

            inGameAdjustmentsButton.onClick.AddListener(SpawnInGameAdjustmentsDialog);

            wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(SubscribeToGroupSelectionAction);
            wheelButtonSelectorInstantiator.AddWheelButtonSelectorChangedAction(OnWheelButtonSelectorChanged);
            mediatorSteeringWheelMaster.AddPanelEnableAction(OnPanelEnable);
            // Order matters here. GetSavedSettings iterates wheelButtonSelectorHandler, so the
            // selector for the new wheel must be generated before it runs.
            mediatorSteeringWheelMaster.AddNewSteeringWheelAction(GenerateNewWheelButtonSelector);
            mediatorSteeringWheelMaster.AddNewSteeringWheelAction(GetSavedSettings);
        }

        /// <summary>
        /// Periodic refresh path. It passes noSave true so that polling live paddle input redraws
        /// the bar without requesting a profile save on each call.
        /// </summary>
        public void OnRefresh()
        {
            // Avoid important periodic updates if we have a simple frame graphics update coming.
            if (GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }

            // Update the calibration bar.
            UpdateCalibrationBar(true);
        }

        #region HeaderCalibration

        /// <summary>
        /// Unlike the restore in OnSubPanelEnable, this lets the registered slider handlers run, so
        /// the new value reaches the stored LED brightness.
        /// </summary>
        public void SetSliderBrightness(float value)
        {
            sliderBrightness.SetSliderValue(value, donotCallHandlers: false);
        }

        /// <summary>
        /// Toggle 0 stands for the unpressed colour mode and toggle 1 for pressed. Only a toggle
        /// being switched on acts, so the off events the group raises for the other toggle are
        /// ignored. The id is compared with the toggle instance ids captured in
        /// SubscribeToColorModeButtons.
        /// </summary>
        void ToggleSelectedColorMode(bool toggleState, int id)
        {
            if (id == toggleGroupHandler.toggleButtonHandlers[0].GetInstanceID() && toggleState == true)
            {
                toggleGroupHandler.SetToggleState(false);
                SelectColorMode(SteeringWheelColorMode.Unpressed);
            }
            else if (id == toggleGroupHandler.toggleButtonHandlers[1].GetInstanceID() && toggleState == true)
            {
                toggleGroupHandler.SetToggleState(true);
                SelectColorMode(SteeringWheelColorMode.Pressed);
            }
        }
        #endregion // HeaderCalibration

        #region UIBehaviour

        private void OnPanelEnable()
        {
            _ = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().GetDeviceIdentifier().DeviceClass;
        }

        /// <summary>
        /// Restores the slider from the shared brightness without running its handlers, so nothing
        /// is written back. If a selector exists, it then pushes the wheel's current input into it
        /// and starts the per-frame status polling that OnSubPanelDisable stops.
        /// </summary>
        public override void OnSubPanelEnable()
        {
            sliderBrightness.SetSliderValue(LedMediatorSteeringWheel.brightnessButtonLeds, true);

            if (wheelButtonSelectorHandler == null)
            {
                return;
            }
            wheelButtonSelectorHandler.OnHIODeviceInputChanged(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().HIODevice);
            MediatorSteeringWheelMaster.Instance.GetStatusEveryFrameCoroutine();
        }

        public override void OnSubPanelDisable()
        {
            MediatorSteeringWheelMaster.Instance.SetStopStatusUpdateState(true);
        }

        private void OnNewSteeringWheel()
        {
            GetSavedSettings();
        }


        /// <summary>
        /// Re-reads stored colours, modes and clutch state whenever the instantiator reports a new
        /// selector.
        /// </summary>
        public void OnWheelButtonSelectorChanged()
        {
            GetSavedSettings();
        }

        /// <summary>
        /// Builds the selector matching the current wheel's class, manufacturer, wheel type and
        /// display flag. The previous selector is unsubscribed from device input first so it stops
        /// receiving updates. The new one is subscribed and fed the current input at once, so it
        /// does not wait for the next input change.
        /// </summary>
        private void GenerateNewWheelButtonSelector()
        {
            // A cast through object compiles for any identifier type. At run time it succeeds only
            // when the wheel's identifier is a SimSportsSteeringWheelIdentifier; otherwise it
            // throws InvalidCastException.
            SimSportsSteeringWheelIdentifier identifier = (SimSportsSteeringWheelIdentifier)(object)MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().GetDeviceIdentifier();

            if (wheelButtonSelectorHandler != null)
            {
                mediatorSteeringWheelMaster.RemoveHIODeviceInputChangedAction(wheelButtonSelectorHandler.OnHIODeviceInputChanged);
            }

            wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.InstantiateWheelButtonSelector(
                identifier.DeviceClass, 
                identifier.DeviceManufacturer, 
                identifier.SteeringWheelType, 
                identifier.HasDisplay
                );
            mediatorSteeringWheelMaster.AddHIODeviceInputChangedAction(wheelButtonSelectorHandler.OnHIODeviceInputChanged);
            wheelButtonSelectorHandler.OnHIODeviceInputChanged(MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().HIODevice);
        }

        /// <summary>
        /// Copies the wheel's stored LED colours onto the on-screen selectors and refreshes latched
        /// graphics. When the wheel has clutches, it also updates paddle availability and the split
        /// bars. It returns early when there is no wheel.
        /// </summary>
        public override void GetSavedSettings()
        {
            SimSportsSteeringWheel currentWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();

            if (currentWheel == null)
            {
                return;
            }

            HIO_Device hIO_Device = currentWheel.HIODevice;

            // Get individual states from current steering wheel.
            Color[] buttonColors = hIO_Device.Buttons.Select((HIO_Button x) => x.ColorDefault).ToArray();
            Color[] buttonColorsPressed = hIO_Device.Buttons.Select((HIO_Button x) => x.ColorPressed).ToArray();
            Color[] rockerColors = hIO_Device.RockerSwitches.Select((HIO_RockerSwitch x) => x.ColorDefault).ToArray();
            Color[] rockerColorsPressed = hIO_Device.RockerSwitches.Select((HIO_RockerSwitch x) => x.ColorPressed).ToArray();
            Color[] rotaryColors = hIO_Device.AbsoluteEncoders.Select((HIO_AbsoluteEncoder x) => x.ColorDefault).ToArray();

            foreach (SelectorButtonHandler selectorButton in wheelButtonSelectorHandler.SelectorButtons)
            {
                // We skip the no color type, and if this button is inactive.
                if (selectorButton.noColor == true || !selectorButton.gameObject.activeSelf)
                {
                    continue;
                }

                // PADDLE and NONE selectors match no case and keep their colours.
                switch (selectorButton.selectorType)
                {
                    case WheelButtonType.BUTTON:
                        selectorButton.SetButtonColor(buttonColors[selectorButton.buttonIndex], buttonColorsPressed[selectorButton.buttonIndex]);
                        break;
                    case WheelButtonType.ROTARY:
                        // Rotaries have only a default colour, so the same colour is used for both
                        // the unpressed and the pressed display.
                        selectorButton.SetButtonColor(rotaryColors[selectorButton.buttonIndex], rotaryColors[selectorButton.buttonIndex]);
                        break;
                    case WheelButtonType.ROCKERSWITCH:
                        selectorButton.SetButtonColor(rockerColors[selectorButton.buttonIndex], rockerColorsPressed[selectorButton.buttonIndex]);
                        break;
                }
            }
            UpdateAllLatchedButtonStates();

            // The clutch steps below read clutches by index, so they are skipped on wheels with no
            // clutches.
            if (hIO_Device.Clutches.Count == 0)
            {
                return;
            }
            CheckClutchAvailability();
            SetupCalibrationBars();
        }
        #endregion UIBehaviour

        #region Subscriptions and Initialization

        void InitCalibrationBarHandlers()
        {
            // Each of the three bars gets an area styled with the primary background colour.
            calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
            calibrationBarHandlerSplitL.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
            calibrationBarHandlerSplitR.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
        }

        private void SubscribeToColorModeButtons()
        {
            buttonColorModeSwap.onClick.AddListener(SwapColorMode);
            for (int i = 0; i < toggleGroupHandler.toggleButtonHandlers.Count; i++)
            {
                // btnNr copies i because a for-loop variable is shared across iterations.
                // Capturing i directly would make every listener see the final count and index
                // past the end of the list.
                int btnNr = i;
                toggleGroupHandler.toggleButtonHandlers[i].toggleButton.onValueChanged.AddListener(
                    delegate (bool toggleState)
                    {
                        ToggleSelectedColorMode(toggleState, toggleGroupHandler.toggleButtonHandlers[btnNr].GetInstanceID());
                    });
            }
        }

        /// <summary>
        /// Returns quietly while the instantiator is not ready or has no selector. Otherwise it
        /// adopts the current selector, then resets it to no selected group and clears all selector
        /// colours.
        /// </summary>
        private void SubscribeToGroupSelectionAction()
        {
            if (!wheelButtonSelectorInstantiator.Ready())
            {
                return;
            }

            wheelButtonSelectorHandler = wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector();

            // If no wheel button selector, do nothing.
            if (wheelButtonSelectorHandler == null)
            {
                return;
            }

            // Removing before adding keeps the handler from being attached twice when the same
            // selector comes back on a later call.
            wheelButtonSelectorHandler.RemoveGroupSelectionAction(WheelButtonGroupSelection);
            wheelButtonSelectorHandler.AddGroupSelectionAction(WheelButtonGroupSelection);

            wheelButtonSelectorHandler.SelectGroupNone();
            wheelButtonSelectorHandler.ClearAllSelectorColors();
        }

        private void SubscribeToCalibrationBarActions()
        {
            // Drag end sends the final bitepoint and saves the profile. Each value change sends
            // the bitepoint and redraws the bar.
            calibrationBarHandler.AddCalibrationBarOnDragEndAction(PaddleCalibrationDragEnd);
            calibrationBarHandler.AddCalibrationBarChangedAction(PaddleCalibrationValueChanged);
            calibrationBarHandler.ClearAreas();
        }

        private void SubscribeToRadioButtonActions()
        {
            radioButtonButtons.AddRadioButtonOnAction(RadioButtonButtonOn);
            radioButtonRotaries.AddRadioButtonOnAction(RadioButtonRotaryOn);
            radioButtonPaddles.AddRadioButtonOnAction(RadioButtonPaddleOn);
        }

        private void SubscribeToLEDSelectorGroupActions()
        {
            // After storing the unpressed colour, the selectors switch to unpressed display and
            // toggle 0 is turned on. Only the clicked swatch stays highlighted in this palette.
            LEDGroupButtons.AddSelectorActionToGroup((Color color, int index) => {
                ButtonLEDColorSet(color, index, SteeringWheelColorMode.Unpressed);

                SelectColorMode(SteeringWheelColorMode.Unpressed);
                LEDGroupButtons.DeselectAllSelectors();
                toggleGroupHandler.toggleButtonHandlers[0].toggleButton.isOn = true;
                LEDGroupButtons.SelectLEDSelectorWithIndex(index, true);
            });
            // Same flow as the unpressed palette, using the pressed mode and toggle 1.
            LEDGroupButtonsPressed.AddSelectorActionToGroup((Color color, int index) => {
                ButtonLEDColorSet(color, index, SteeringWheelColorMode.Pressed);

                SelectColorMode(SteeringWheelColorMode.Pressed);
                LEDGroupButtonsPressed.DeselectAllSelectors();
                toggleGroupHandler.toggleButtonHandlers[1].toggleButton.isOn = true;
                LEDGroupButtonsPressed.SelectLEDSelectorWithIndex(index, true);
            });
            LEDGroupRotaries.AddSelectorActionToGroup(RotaryLEDColorSet);
        }

        private void SubscribeToSliderBrightness()
        {
            // Live drags only update the shared brightness, while the drag end also tells the LED
            // mediator that profiles changed. Each delegate returns null because the slider's
            // delegate type expects a return value.
            sliderBrightness.AddToSliderDelegateDragEnd((float val) => { OnSliderBrightnessChanged(); LedMediatorMaster.ProfilesUpdated(); return null; });
            sliderBrightness.AddToSliderDelegate((float val) => { OnSliderBrightnessChanged(); return null; });
        }

        private void SubscribeToDeselectButtonEvent()
        {
            deselectButton.onClick.AddListener(OnDeselectButton);
        }
        #endregion Subscriptions and Initialization

        #region Getters
        /// <summary>
        /// Asks the master mediator to save the current wheel's active profile by its GUID, and
        /// does nothing when there is no wheel. Most edit paths call this after each change.
        /// </summary>
        private void SaveToCurrentProfile()
        {
            SimSportsSteeringWheel currentWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (currentWheel == null)
            {
                return;
            }

            mediatorSteeringWheelMaster.StartSaveRoutine(currentWheel.currentProfileGuid);
        }

        #endregion Getters

        #region CallbackEvents
        private void OnSliderBrightnessChanged()
        {
            if (MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() == null)
            {
                return;
            }
            // Slider value 0..1 is mapped onto brightnessMinFactor..1 and stored in the static
            // field that OnSubPanelEnable reads back.
            LedMediatorSteeringWheel.brightnessButtonLeds = NormalizationUtil.GetRawValue(sliderBrightness.sliderValue, brightnessMinFactor, 1f, false);
        }

            #endregion CallbackEvents

            #region GraphicsSetting

        /// <summary>
        /// Set the color on the selected led.
        /// </summary>
        private void ButtonLEDColorSet(Color color, int index, SteeringWheelColorMode mode)
        {
            // Only the state being edited takes the new colour; the other state keeps the
            // selector's current colour. For example, a selector showing white unpressed and blue
            // pressed, given red in Pressed mode, sends pressed red and unpressed white. Push
            // buttons and rocker switches write to the wheel's LED data. Other selected types
            // still get the on-screen colour but no LED data.
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                Color colorPressed = selector.GetColorPressed();
                Color colorUnpressed = selector.GetColorUnpressed();

                if (mode == SteeringWheelColorMode.Pressed)
                {
                    colorPressed = color;
                }
                else
                {
                    colorUnpressed = color;
                }

                if (selector.selectorType == WheelButtonType.BUTTON)
                {
                    steeringWheel.LedDataHolder.SetPushButtonLedColor(selector.buttonIndex, colorPressed, colorUnpressed);
                }
                else if (selector.selectorType == WheelButtonType.ROCKERSWITCH)
                {
                    steeringWheel.LedDataHolder.SetSwitchLedColor(selector.buttonIndex, colorPressed, colorUnpressed);
                }
                SetWheelButtonColor(selector, colorUnpressed, colorPressed);
            }
            SaveToCurrentProfile();
        }

        /// <summary>
        /// Hides the value text and value graphics of both split bars, leaving only their areas to
        /// show Split-mode input.
        /// </summary>
        private void SetupCalibrationBars()
        {
            calibrationBarHandlerSplitL.SetValueTextActive(false);
            calibrationBarHandlerSplitR.SetValueTextActive(false);
            calibrationBarHandlerSplitL.SetValueGraphicsActive(false);
            calibrationBarHandlerSplitR.SetValueGraphicsActive(false);
        }

        /// <summary>
        /// Rotary color set.
        /// </summary>
        private void RotaryLEDColorSet(Color color, int index)
        {
            // Rotaries take one colour, which is written as an LedColor for each selected ROTARY
            // selector and painted on the selection for both states. The profile save is requested
            // before the palette highlight moves to the clicked swatch.
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            LedColor ledColor = new LedColor();
            ledColor.color = color;

            foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                if (selector.selectorType == WheelButtonType.ROTARY)
                {
                    steeringWheel.LedDataHolder.SetAbsoluteEncoderLedsColor(selector.buttonIndex, ledColor);
                }
            }
            SaveToCurrentProfile();
            SetSelectedWheelButtonsColor(color, color);
            LEDGroupRotaries.DeselectAllSelectors();
            LEDGroupRotaries.SelectLEDSelectorWithIndex(index, true);
        }

        private void SetLEDSelectorGroupDefaultColors()
        {
            // Selectors are rebuilt before the default colours are applied, so each group's
            // selector list is current when the palette is set.
            LEDGroupButtons.RebuildSelectors();
            LEDGroupButtonsPressed.RebuildSelectors();
            LEDGroupRotaries.RebuildSelectors();
            LEDGroupButtons.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
            LEDGroupButtonsPressed.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
            LEDGroupRotaries.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
        }

        #endregion GraphicsSetting

        #region RadioButtons
        /// <summary>
        /// Actions for when buttons in the radio button group are activated/clicked.
        /// </summary>
        /// <param name="index"> index of the active radio button.</param>

        private void RadioButtonButtonOn(int index)
        {
            if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
            {
                ErrorInformer.AddErrorMessage("Attempted to change steering wheel button mode, but there was no wheel button selector." +
                    "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
                return;
            }

            // The radio index is cast to SteeringWheelButtonModes and then, through byte, to the
            // device's ButtonMode, so both enums are read by their numeric values.
            SteeringWheelButtonModes buttonMode = (SteeringWheelButtonModes)index;
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();

            foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                ButtonMode mode = (ButtonMode)(byte)buttonMode;

                // Each selected button or rocker switch gets the mode sent to the wheel. Its
                // latched graphics are turned on only for Constant mode. Any other selected type
                // is logged as an error and skipped, and the save runs once after the loop.
                if (selector.selectorType == WheelButtonType.BUTTON)
                {
                    HIO_Button hIO_Button = steeringWheel.HIODevice.Buttons[selector.buttonIndex];
                    steeringWheel.CommunicationService.SetPushButtonModeWithAction(hIO_Button, mode);

                    bool latchedMode = buttonMode == SteeringWheelButtonModes.Constant; // Special latch mode.
                    selector.SetLatchedMode(latchedMode);
                    continue;
                }
                else if (selector.selectorType == WheelButtonType.ROCKERSWITCH)
                {
                    HIO_RockerSwitch hIO_RockerSwitch = steeringWheel.HIODevice.RockerSwitches[selector.buttonIndex];
                    steeringWheel.CommunicationService.SetRockerSwitchModeWithAction(hIO_RockerSwitch, mode);

                    bool latchedMode = buttonMode == SteeringWheelButtonModes.Constant; // Special latch mode.
                    selector.SetLatchedMode(latchedMode);

                    continue;
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace(string.Format(
                        "Attempted to set Steering Wheel button configuration button enum to an invalid index: {0}", index));

                    continue;  
                }
            }
            SaveToCurrentProfile();
            ErrorInformer.AddMessage($"Steering Wheel Button mode changed to {buttonMode} for indexes:" + 
                string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
        }

        /// <summary>
        /// Actions for when buttons in the radio button group are activated/clicked.
        /// </summary>
        /// <param name="index"> index of the selected option (which rotary mode was clicked on).</param>
        private void RadioButtonRotaryOn(int index)
        {
            if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
            {
                ErrorInformer.AddErrorMessage("Attempted to change steering wheel rotary mode, but there was no wheel button selector." +
                    "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
                return;
            }

            // The index text is parsed as a numeric encoder mode. On success the mode is sent for
            // every selected selector's buttonIndex and saved. An unparsable index is logged as an
            // error. The summary message is logged in both cases.
            bool parsed = AbsoluteEncoderMode.TryParse(index.ToString(), out AbsoluteEncoderMode absoluteMode);
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();

            if (parsed)
            {
                // For each selected button, set its rotary mode.
                foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
                {
                    steeringWheel.CommunicationService.SetAbsoluteRotaryModeWithAction(selector.buttonIndex, absoluteMode);
                }
                SaveToCurrentProfile();
            }
            else
            {
                ErrorInformer.AddErrorWithTrace(string.Format(
                    "Attempted to set Steering Wheel button configuration rotary enum to an invalid index: {0}", index));
            }
            ErrorInformer.AddMessage($"Steering Wheel Rotary mode changed to {absoluteMode} for indexes:" +
                string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
        }

        private void RadioButtonPaddleOn(int index)
        {
            if (wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector() == null)
            {
                ErrorInformer.AddErrorMessage("Attempted to change steering wheel paddle mode, but there was no wheel button selector." +
                    "Is the Steering wheel button configuration UI enabled? Is there a wheel connected?");
                return;
            }

            bool parsed = PaddleMode.TryParse(index.ToString(), out PaddleMode paddleMode);
            // The calibration sub-panel follows the chosen mode before the wheel is checked.
            subPanelSelectorPaddleCalibration.SetPanelActive(paddleMode);
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }

            if (!parsed)
            {
                ErrorInformer.AddErrorWithTrace("Attempted to set Steering Wheel paddle mode to an invalid index: " + index);
            }

            List<HIO_PaddleClutch> clutches = steeringWheel.HIODevice.Clutches;
            // Every clutch gets the new mode while keeping its own connection state and raw
            // bitepoint. A profile save is requested once per clutch.
            for (int i = 0; i < clutches.Count; i++)
            {
                HIO_PaddleClutch clutch = clutches[i];
                steeringWheel.CommunicationService.SetClutchSettingsWithAction(i, clutch.ConnectionState, paddleMode, (byte)clutch.BitePointRaw);
                SaveToCurrentProfile();
            }

            ErrorInformer.AddMessage("Steering Wheel Paddle mode changed to " + paddleMode.ToString() + " for indexes:" +
              string.Join(";", wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().GetCurrentlySelectedIndexes()));
        }

        private void PaddleCalibrationDragEnd(float value)
        {
            SetBitepointsOnSteeringWheel(value);
            SaveToCurrentProfile();
        }

        private void PaddleCalibrationValueChanged(float value)
        {
            SetBitepointsOnSteeringWheel(value);
            UpdateCalibrationBar();
        }

        /// <summary>
        /// Clamps the value to bitepointMin..bitepointMax, shows the clamped value on the bar and
        /// writes it to every clutch in 0..100 form. With the defaults, 0.02 becomes 0.05 and 5,
        /// 0.5 becomes 50, and 0.99 becomes 0.95 and 95.
        /// </summary>
        private void SetBitepointsOnSteeringWheel(float value)
        {
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }

            // Ensure that we don't go outside working zone of the bitepoint.
            float clampedValue = Mathf.Clamp(value, bitepointMin, bitepointMax);

            // Set bitepoits to the calibration bar.
            calibrationBarHandler.SetValue(clampedValue, playAnimation: true);

            // Multiply by 100 to get to valid max/min bitepoint range(0-100). 
            // We round here, because we don't want to get any decimals.
            byte valueInByteRange = (byte)NormalizationUtil.GetRawValue(clampedValue, 0f, 100f, true);

            // Set bitepoints to all clutches.
            List<HIO_PaddleClutch> clutches = steeringWheel.HIODevice.Clutches;
            for (int i = 0; i < clutches.Count; i++)
            {
                HIO_PaddleClutch clutch = clutches[i];
                // Only the bitepoint changes, both in the local clutch model and on the wheel.
                // Connection state and mode are sent back unchanged.
                clutch.SetBitePointRaw(valueInByteRange);
                steeringWheel.CommunicationService.SetClutchSettingsWithAction(
                    i, clutch.ConnectionState, clutch.Mode, valueInByteRange);
            }
        }


        /// <summary>
        /// Check the current clutch settings, and update the calibration bar to match.
        /// </summary>
        private void UpdateCalibrationBar(bool noSave = false)
        {
            // Clutch 0 stands for all clutches here. Calling without noSave, as the value-changed
            // path does, also requests a profile save.
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }
            List<HIO_PaddleClutch> clutches = steeringWheel.HIODevice.Clutches;
            if (clutches.Count == 0)
            {
                return;
            }
            HIO_PaddleClutch setting = clutches[0];

            // Set the bitepoint on the calibration bar. The method clamps within 0 to 1.
            calibrationBarHandler.SetValue(setting.BitePointNorm, playAnimation: true);

            if (!noSave)
            {
                SaveToCurrentProfile();
            }
            float bitepoint = setting.BitePointNorm;
            PaddleMode mode = setting.Mode;
            Vector2 wheelInput = GetWheelInputClutch();

            // Set the area of the calibration bar to visualize the bitepoint.
            if (mode == PaddleMode.Range)
            {
                // Range mode: area 0 fills from 0 up to the input but stops at the bitepoint, and
                // area 1 fills from the bitepoint up to the input. With bitepoint 0.4, input 0.7
                // gives 0..0.4 and 0.4..0.7, while input 0.2 gives 0..0.2 and an empty 0.4..0.4.
                calibrationBarHandler.SetArea(0, 0, Mathf.Clamp(wheelInput.x, 0f, bitepoint));
                calibrationBarHandler.SetArea(1, bitepoint, Mathf.Clamp(wheelInput.x, bitepoint, 1f));

                float valueScaledToChosenTargetRange = 0f;
                // The label is the bitepoint scaled to 0..calibrationBarValueMaxScale with
                // rounding. With a scale of 100, a bitepoint of 0.4 shows as 40 followed by the
                // end string.
                valueScaledToChosenTargetRange = NormalizationUtil.GetRawValue(
                    bitepoint, 0f, calibrationBarValueMaxScale, true);

                string bitepointRaw = valueScaledToChosenTargetRange.ToString() + calibrationBarValueEndString;
                calibrationBarHandler.SetValueString(bitepointRaw);
            }
            else if (mode == PaddleMode.Split)
            {
                // Split mode: the left bar shows paddle 0 input and the right bar shows paddle 1.
                // Their second areas are collapsed to zero length.
                calibrationBarHandlerSplitL.SetArea(0, 0, wheelInput.x);
                calibrationBarHandlerSplitL.SetArea(1, 0, 0);
                calibrationBarHandlerSplitR.SetArea(0, 0, wheelInput.y);
                calibrationBarHandlerSplitR.SetArea(1, 0, 0);
            }
            else if (mode == PaddleMode.Button)
            {
                // Button mode reads the pressed state of the first two clutches for the left and
                // right toggle graphics.
                calibrationPaddleButtonToggleGraphicsL.SetButtonState(clutches[0].Pressed);
                calibrationPaddleButtonToggleGraphicsR.SetButtonState(clutches[1].Pressed);
            }
        }

        private Vector2 GetWheelInputClutch()
        {
            // Reads both paddle values from the master mediator's HIO device. Any count other than
            // exactly two is logged and yields (0, 0), which draws empty input areas.
            List<HIO_PaddleClutch> clutchPaddles  = mediatorSteeringWheelMaster.GetHioDevice().Clutches;

            if (clutchPaddles.Count != 2)
            {
                ErrorInformer.AddErrorWithTrace(
                    "Get Wheel Input failed because the amount of clutch paddles was incorrect: " + clutchPaddles.Count);
                return Vector2.zero;
            }

            return new Vector2(clutchPaddles[0].Value, clutchPaddles[1].Value);
        }

        /// <summary>
        /// Selects the settings tab corresponding to the group of buttons selected.
        /// This creates a bad dependency since it needs a lot of/a specific type of buttons here to be able to work, but it's neat
        /// </summary>
        /// <param name="type">Wheel Button Group Type that has been selected.</param>
        private void WheelButtonGroupSelection(WheelButtonType type)
        {
            // Open the chosen subpanel(panel for buttons, rotaries, paddles or none)
            // Display active button type and settings for the selected buttons.
            subPanelSelector.SetPanelActive(type);
            // The deselect button is usable only while some group is selected.
            if (type == WheelButtonType.NONE)
            {
                deselectButton.interactable = false;
            }
            else
            {
                deselectButton.interactable = true;
            }

            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }

            // Rotary selection
            if (type == WheelButtonType.ROTARY)
            {
                // If only 1 selected...
                int index = wheelButtonSelectorHandler.SelectorButtonsSelected[0].buttonIndex;

                // The first selected rotary's mode is the reference, so a rotary selection needs
                // at least one selected selector. Any selected encoder whose mode differs from it
                // sets modesDiffer.
                bool modesDiffer = false;

                List<HIO_AbsoluteEncoder> absoluteEncoders = steeringWheel.HIODevice.AbsoluteEncoders;
                AbsoluteEncoderMode compareType = absoluteEncoders[index].Mode;

                // Check for differing modes
                foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
                {
                    if (absoluteEncoders[selector.buttonIndex].Mode != compareType)
                    {
                        modesDiffer = true;
                        break;
                    }
                }

                if (modesDiffer)
                {
                    // Index -1 leaves no rotary option highlighted for a mixed selection. For
                    // example, rotaries in modes 0 and 1 give -1, while two rotaries in mode 1
                    // highlight option 1.
                    radioButtonRotaries.RadioButtonSelectWithIndex(-1, toggleAction: true);
                }
                else   // But if multiple selected..
                {
                    AbsoluteEncoderMode adsoluteEncoderMode = absoluteEncoders[index].Mode;
                    radioButtonRotaries.RadioButtonSelectWithIndex((byte)adsoluteEncoderMode, toggleAction: true);
                }

            }

            // If Paddle selected in main group radio button select.
            if (type == WheelButtonType.PADDLE)
            {
                // The first clutch's mode and bitepoint represent all paddles in the radio group,
                // the calibration sub-panel and the bar.
                HIO_PaddleClutch paddleClutch = steeringWheel.HIODevice.Clutches[0];
                PaddleMode mode = paddleClutch.Mode;
                radioButtonPaddles.RadioButtonSelectWithIndex((byte)mode, toggleAction: true);

                subPanelSelectorPaddleCalibration.SetPanelActive(mode);

                // Only 1 per group at a time supported right now.
                calibrationBarHandler.SetValue(paddleClutch.BitePointNorm, playAnimation: true);
            }

            // Button or rocker switch on radio button select -Buttons
            if (type == WheelButtonType.BUTTON || type == WheelButtonType.ROCKERSWITCH)
            {
                // If only 1 selected, get the current mode
                SelectorButtonHandler selector = wheelButtonSelectorHandler.SelectorButtonsSelected[0];
                List<HIO_Button> buttons = steeringWheel.HIODevice.Buttons;
                List<HIO_RockerSwitch> rockers = steeringWheel.HIODevice.RockerSwitches;

                // For a mix of buttons and rocker switches, the first selector's mode is the
                // reference, read from the list matching its type. Both lists hold ButtonMode
                // values, so modes compare directly across the two types.
                ButtonMode mode;
                if (selector.selectorType == WheelButtonType.BUTTON)
                {
                    mode = buttons[selector.buttonIndex].Mode;
                }
                else
                {
                    mode = rockers[selector.buttonIndex].Mode;
                }

                bool modesDiffer = false;

                // Checks whether buttons in the selection have the same mode or not
                foreach (SelectorButtonHandler compareSelector in wheelButtonSelectorHandler.SelectorButtonsSelected)
                {
                    WheelButtonType compareType = compareSelector.selectorType;

                    if (compareType == WheelButtonType.BUTTON && buttons[compareSelector.buttonIndex].Mode != mode)
                    {
                        modesDiffer = true;
                        break;
                    }
                    if (compareType == WheelButtonType.ROCKERSWITCH && rockers[compareSelector.buttonIndex].Mode != mode)
                    {
                        modesDiffer = true;
                        break;
                    }
                }

                if (modesDiffer)
                {
                    // -1 clears the highlight for mixed modes; otherwise the shared ButtonMode
                    // value picks the radio option.
                    radioButtonButtons.RadioButtonSelectWithIndex(-1, toggleAction: true);
                }
                else   // But if multiple selected..
                {
                    radioButtonButtons.RadioButtonSelectWithIndex((byte)mode, toggleAction: true);
                }

            }
            // Runs for every group type, NONE included.
            CheckAndSelectRelevantLEDColorsInUI();
        }

        /// <summary>
        /// Called from WheelButtonGroupSelection, before this the button group selection for button selection
        /// is called, which clears all selected LED-buttons in the palette. The next step in the flow is
        /// either to move to flow of WheelButtonGroupSelection or to make new selections of color on the 
        /// palette. |n First this methods analyses the current LED colors on the selected buttons in the group.
        /// Secondly it checks whether all selectors in the selected buttons group have the same colors.
        /// Thirdly if they have, than the palette is cleared of selections, and the color is
        /// selected in the palette.
        /// </summary>
        private void CheckAndSelectRelevantLEDColorsInUI()
        {
            // First "analyse"
            List<Color> buttonColors = new List<Color>();
            // buttonColors collects each selector's pressed colour and buttonColorsPressed its
            // unpressed colour. Accordingly, allEqual drives the pressed palette below, and
            // allEqualPressed drives the unpressed and rotary palettes.
            List<Color> buttonColorsPressed = new List<Color>();
            foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtonsSelected)
            {
                buttonColors.Add(selector.GetColorPressed());
                buttonColorsPressed.Add(selector.GetColorUnpressed());
            }

            bool allEqual = ColorCompareUtil.CheckColorListEqual(buttonColors);
            bool allEqualPressed = ColorCompareUtil.CheckColorListEqual(buttonColorsPressed);

            // With nothing selected it returns before clearing the palettes, so their current
            // highlights stay.
            if (wheelButtonSelectorHandler.SelectorButtonsSelected.Count == 0)
            {
                return;
            }

            LEDGroupButtonsPressed.DeselectAllSelectors();
            LEDGroupButtons.DeselectAllSelectors();
            LEDGroupRotaries.DeselectAllSelectors();

            //Color mode pressed.
            if (allEqual == true)
            {
                Color color = wheelButtonSelectorHandler.SelectorButtonsSelected[0].GetColorPressed();
                // Highlights every swatch equal to the shared colour. Three selectors that are all
                // pressed red highlight red in the pressed palette, while a mix of red and blue
                // leaves that palette cleared.
                LEDGroupButtonsPressed.SelectLEDSelectorsWithColor(color, true);
            }

            // Color mode unpressed on unpressed, pressed on pressed.
            if (allEqualPressed == true)
            {
                Color color = wheelButtonSelectorHandler.SelectorButtonsSelected[0].GetColorUnpressed();
                LEDGroupButtons.SelectLEDSelectorsWithColor(color, true);
                LEDGroupRotaries.SelectLEDSelectorsWithColor(color, true);
            }
        }
        #endregion RadioButtons

        #region LatchedButtonStateScanning

        /// <summary>
        /// This function iterates through all connected buttons of all HIO types on the wheel and its modes to present the correct graphics for them.
        /// </summary>
        private void UpdateAllLatchedButtonStates()
        {
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }
            List<HIO_Button> buttons = steeringWheel.HIODevice.Buttons;
            List<HIO_RockerSwitch> rockerSwitches = steeringWheel.HIODevice.RockerSwitches;

            // Iterate through all selector buttons and check their mode
            foreach (SelectorButtonHandler selector in wheelButtonSelectorHandler.SelectorButtons)
            {
                // Only visible selectors are scanned. Selectors that are neither BUTTON nor
                // ROCKERSWITCH keep their latched graphics.
                if (selector.gameObject.activeSelf)
                {
                    bool didNotFindButton = true;
                    ButtonMode mode = ButtonMode.Push;

                    // Checking their mode so that we know if it's a latched one or one that's been toggled by the user before.

                    // It's worth noting that all buttons and all rocker switches are stored in the same array on the wheel, the button class on the MAG device side
                    // is just used to separate between them to make the API clearer. As long as the button index is used for the latched button and that
                    // the latched buttons are added last we are good.
                    if (selector.selectorType == WheelButtonType.BUTTON)
                    {
                        mode = buttons[selector.buttonIndex].Mode;
                        didNotFindButton = false;
                    }
                    else if (selector.selectorType == WheelButtonType.ROCKERSWITCH)
                    {
                        mode = rockerSwitches[selector.buttonIndex].Mode;
                        didNotFindButton = false;
                    }
                    if (!didNotFindButton)
                    {
                        // In this scan only Toggle mode turns on latched graphics.
                        bool toggleMode = mode == ButtonMode.Toggle ? true : false;
                        selector.SetLatchedMode(toggleMode);
                    }
                }
            }
        }
        #endregion LatchedButtonStateScanning

        #region WheelButtonColoring
        /// <summary>
        /// Set wheel button color to the selector
        /// </summary>
        private void SetWheelButtonColor(int index, Color color, Color colorPressed)
        {
            wheelButtonSelectorHandler.SetSelectorColor(index, color, colorPressed);
        }
        private void SetWheelButtonColor(SelectorButtonHandler selector, Color color, Color colorPressed)
        {
            wheelButtonSelectorHandler.SetSelectorColor(selector, color, colorPressed);
        }
        private void SetSelectedWheelButtonsColor(Color color, Color colorPressed)
        {
            // Used by RotaryLEDColorSet to paint every selected selector with the same colours.
            wheelButtonSelectorHandler.SetSelectorColorOnSelectedIndexes(color, colorPressed);
        }
        private void SetColorsOnWheelButtons(List<Color> colors, List<Color> colorsPressed)
        {
            wheelButtonSelectorHandler.SetAllSelectorColorWithColorList(colors, colorsPressed);
        }
        private void SetColorOnAllWheelButtons(Color color, Color colorPressed)
        {
            wheelButtonSelectorHandler.SetAllSelectorsToOneColor(color, colorPressed);
        }

        #endregion WheelButtonColoring

        #region Deselection
        /// <summary>
        /// Deselect button behaviour
        /// </summary>
        public void OnDeselectButton()
        {
            // Sets every selector to unselected.
            wheelButtonSelectorHandler.SetAllSelectorsToState(false);
        }

        #endregion Deselection
        #region ClutchInteraction



        /// <summary>
        /// Reached from GetSavedSettings only once the wheel has at least one clutch. Updates the
        /// paddle calibration layout, then shows each paddle selector only while its clutch reports
        /// CONNECTED. For example, with clutch 0 connected and clutch 1 not, only paddle selector 0
        /// is shown.
        /// </summary>
        public void CheckClutchAvailability()
        {
            SimSportsSteeringWheel steeringWheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();
            if (steeringWheel == null)
            {
                return;
            }

            List<HIO_PaddleClutch> clutchPaddles = steeringWheel.HIODevice.Clutches;
            UpdateClutchPaddleUIState(clutchPaddles);

            for (int i = 0; i < clutchPaddles.Count; i++)
            {
                HIO_PaddleClutch clutchPaddle = clutchPaddles[i];
                SetClutchAvailability(clutchPaddle.ConnectionState == ANALOG_CONNECTION.CONNECTED, i);
            }
        }

        public void SetClutchAvailability(bool availability, int index)
        {
            // index is the clutch position, forwarded so the selector shows or hides the paddle
            // selector with that index.
            wheelButtonSelectorInstantiator.GetCurrentWheelButtonSelector().SetSelectorOfTypeActive(WheelButtonType.PADDLE, availability, index);
        }


        #endregion

        #region ClutchPaddleUI

        private void UpdateClutchPaddleUIState(List<HIO_PaddleClutch> clutchPaddles)
        {
            // Reads clutches 0 and 1, so the list needs at least two entries. Clutch 0 counts as
            // left and clutch 1 as right; for example, only the left connected gives Left, and
            // neither connected gives None.
            bool clutchLeftActive = false;
            bool clutchRightActive = false;

            SteeringWheelClutchSetupVariations variation = SteeringWheelClutchSetupVariations.None;
            if (clutchPaddles[0].ConnectionState == ANALOG_CONNECTION.CONNECTED)
            {
                clutchLeftActive = true;
            }
            if (clutchPaddles[1].ConnectionState == ANALOG_CONNECTION.CONNECTED)
            {
                clutchRightActive = true;
            }

            if (clutchRightActive && clutchLeftActive)
            {
                variation = SteeringWheelClutchSetupVariations.Both;
            }
            else if (clutchRightActive == true)
            {
                variation = SteeringWheelClutchSetupVariations.Right;
            }
            else if (clutchLeftActive == true)
            {
                variation = SteeringWheelClutchSetupVariations.Left;
            }

            // Set to button mode if only one side.
            if (variation != SteeringWheelClutchSetupVariations.Both)
            {
                if (clutchPaddles[0].Mode == PaddleMode.Range)
                {
                    radioButtonPaddles.RadioButtonSelectWithIndex((int)PaddleMode.Button, toggleAction: false);
                }
            }
            else
            {
                radioButtonPaddles.RadioButtonSelectWithIndex((byte)clutchPaddles[0].Mode, toggleAction: false);
            }

            // The variation picks which calibration objects are active.
            paddleCalibrationGameObjectStates.SetActiveWithIdentifier(variation);
        }

        #endregion

        #region ColorButtonModeSwap
        /// <summary>
        /// Switches every selector between showing pressed and unpressed colours, sets the mode
        /// label from the localized strings and records the mode for SwapColorMode.
        /// </summary>
        private void SelectColorMode(SteeringWheelColorMode mode)
        {
            CheckColorPressedStateOnSelectorHandler(mode);

            switch (mode)
            {
                case SteeringWheelColorMode.Unpressed:
                    buttonColorModeText.text = colorModeUnpressedString.GetLocalizedString();
                    break;
                case SteeringWheelColorMode.Pressed:
                    buttonColorModeText.text = colorModePressedString.GetLocalizedString();
                    break;
            }
            currentColorMode = mode;
        }


        private void CheckColorPressedStateOnSelectorHandler(SteeringWheelColorMode mode)
        {
            if (mode == SteeringWheelColorMode.Pressed)
            {
                wheelButtonSelectorHandler.SetShowPressedOnAll(true);
                return;
            }
            wheelButtonSelectorHandler.SetShowPressedOnAll(false);
        }

        /// <summary>
        /// Flips between the two modes. Any recorded mode other than Unpressed switches to
        /// Unpressed.
        /// </summary>
        public void SwapColorMode()
        {
            if (currentColorMode == SteeringWheelColorMode.Unpressed)
            {
                SelectColorMode(SteeringWheelColorMode.Pressed);
                return;
            }
            SelectColorMode(SteeringWheelColorMode.Unpressed);
        }
        #endregion ColorButtonModeSwap

        #region InGameAdjustmentsDialog
        /// <summary>
        /// Shows a numbered confirmation dialog with the localized title and text and the
        /// configured info entries.
        /// </summary>
        void SpawnInGameAdjustmentsDialog()
        {
            DialogBoxHandler.SpawnNumberedListConfirmationDialog(
                    inGameAdjustmentsDialogTitle.GetLocalizedString(),
                    inGameAdjustmentsDialogInfoList,
                    inGameAdjustmentsDialogText.GetLocalizedString(),
                    "");
        }

        #endregion
    }
}
