/*
 * Drives the handbrake calibration panel. It connects per-pin calibration handlers, deadzone
 * sliders, an automatic/manual calibration toggle and an analog/button input-mode radio group to
 * the current handbrake that MediatorHandbrakeMaster exposes. Live input events feed the handlers,
 * and while one pin is being calibrated the other pins receive a zero input holder. Deadzone and
 * calibration edits go to the device through its analog service and are then saved. Devices that
 * report a calibration-in-progress state are switched in and out of calibration by coroutines that
 * wait for a queued dummy command before the UI changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using Handlers.Handbrake;
using Mediators.Pedals;
using Race_Hub_Scripts;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.Localization;
using Handlers;


namespace Mediators.Handbrake
{
    [Serializable]
    public class MediatorHandbrakeCalibration : SubPanelMediatorBase
    {
        /// <summary>
        /// Default holder passed to handlers whose pin is not the one being calibrated, so their
        /// bars and readouts show no input.
        /// </summary>
        readonly HandbrakeInputHolder _pedalInputHolderZero = new HandbrakeInputHolder();

        /// <summary>
        /// Pairs each pin with its UI handler. Several methods index this list and AnalogPins by
        /// the same position or by (int)pin, so the list order has to match the pin enumeration.
        /// </summary>
        [SerializeField]
        List<SerializableKeyValuePair<PedalPin, HandbrakeCalibrationDataHandler>> listCalibrationHandlers;

        /// <summary>
        /// Only the first entry of this list is read, by GetPedalCalibrationRangeInfo, and it
        /// supplies the range and padding used when calibrating any pin.
        /// </summary>
        [SerializeField]
        List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>> BrakeVariantCalibrationValuesPairs;

        [SerializeField]
        List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>> ThrottleVariantCalibrationValuesPairs;

        [SerializeField]
        List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>> ClutchVariantCalibrationValuesPairs;

        /// <summary>
        /// Suffix appended to the numeric deadzone value shown on slider labels.
        /// </summary>
        [SerializeField]
        string calibrationBarValueEndString;

        [SerializeField]
        HandbrakeButtonDataHandler buttonDataHandler;

        [SerializeField]
        LocalizedString stringCalibration;

        [SerializeField]
        LocalizedString stringComplete;

        [SerializeField]
        LocalizedString stringCancel;

        [SerializeField]
        ToggleButtonHandler toggleCalibrationMode;

        [SerializeField]
        List<CanvasGroup> calibrationCanvasGroups;

        [SerializeField]
        List<CanvasGroup> calibrationButtonCanvasGroups;

        [SerializeField]
        RadioButtonGroup radioInputModes;

        [SerializeField]
        GameObject analogInputObjects, buttonInputObjects;

        /// <summary>
        /// Valid only while _isCalibrating is true. OnNewPedalInputEvent uses it to decide which
        /// pin still gets live input.
        /// </summary>
        PedalPin _pedalBeingCalibrated;
        bool _isCalibrating;

        private Dictionary<PedalPin, Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.ReadOnlyAnalogPin> _analogPinsDict = new Dictionary<PedalPin, Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.ReadOnlyAnalogPin>();

        /// <summary>
        /// Set when a slider change actually altered a stored deadzone value.
        /// OnDeadzoneSliderDragEnd checks it so that one save happens per drag instead of one per
        /// value change.
        /// </summary>
        bool deadzoneValueChangedDuringDrag;

        #region Init and Disable. Subscribing and such..

        /// <summary>
        /// These subscriptions last for the lifetime of the mediator. Input and panel-state events
        /// are added separately in OnPanelEnable and removed in OnPanelDisable.
        /// </summary>
        public override void Init()
        {
            MediatorHandbrakeMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorHandbrakeMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorHandbrakeMaster.AddNewHandbrakeAction(OnNewHandbrake);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnDevicePropertyChanged);
            InitAndSubscribeToCalibrationDataHandlers();
        }

        /// <summary>
        /// Each handler is initialised with its pin before any callbacks are attached. Null
        /// handlers are skipped here, but later loops such as UnSetCalibrationModeInUi call every
        /// handler without a null check.
        /// </summary>
        void InitAndSubscribeToCalibrationDataHandlers()
        {
            foreach (var calibHandlerWithPin in listCalibrationHandlers)
            {
                var aHandler = calibHandlerWithPin.Val;

                if (aHandler == null)
                    continue;

                var pin = calibHandlerWithPin.Key;

                aHandler.Init(pin);
                aHandler.AddOnDeadzoneChangedAction(SetDeadzoneDataInBackend);
                aHandler.AddOnDeadzoneDragEndAction(OnDeadzoneSliderDragEnd);
                aHandler.AddCalibrationButtonOnClickAction(OnCalibrationButtonClick);
                aHandler.AddCancelButtonOnClickAction(OnCancelCalibrationButtonClick);
            }

            // If a handbrake is already connected when the panel initialises, its stored
            // calibration values are pushed into the handlers at once instead of waiting for the
            // new-handbrake event.
            if (MediatorHandbrakeMaster.CurrentHandbrake != null)
                OnNewHandbrake();

            toggleCalibrationMode.AddToToggleButtonDelegate(OnToggleCalibrationMode);
            radioInputModes.AddRadioButtonOnAction(OnRadioAnalogButtonToggle);
        }

        /// <summary>
        /// Called each time the panel is shown. The interactable state is refreshed from the toggle
        /// so the deadzone sliders match the current automatic/manual mode.
        /// </summary>
        public void OnPanelEnable()
        {
            MediatorHandbrakeMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorHandbrakeMaster.AddDevicePropertyChangedAction(OnNewDeviceArgsEvent);
            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }

        public void OnPanelDisable()
        {
            MediatorHandbrakeMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorHandbrakeMaster.RemoveDevicePropertyChangedAction(OnNewDeviceArgsEvent);
        }

        public override void OnSubPanelEnable() { }

        /// <summary>
        /// With no handbrake connected there are no analog pins to read, so the reset is skipped.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            if (!MediatorHandbrakeMaster.HandbrakeFound)
            {
                return;
            }

            ResetOnDisable();
        }

        /// <summary>
        /// The radio index is cast directly to HandbrakeInputModes, so the order of the radio
        /// buttons must follow the enum order. Choosing the mode that is already active does
        /// nothing, which also stops the device command and save from being sent again.
        /// </summary>
        void OnRadioAnalogButtonToggle(int index)
        {
            var newMode = (HandbrakeInputModes)index;
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (newMode == handbrake.InputMode)
                return;

            handbrake.HandbrakeGeneralFunctions.SetHandbrakeInputModeWithAction(newMode);
            HandleHandbrakeModeChanged(newMode);
            //Cancel calibration if we switch modes. Checking for Throttle is a little ridiculous, but cancels regardless.
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
        }

        /// <summary>
        /// Used when the device reports a mode change. The radio group is moved to match the device
        /// before the shared save and visibility update runs.
        /// </summary>
        void HandleHandbrakeModePropertyChanged(HandbrakeInputModes mode)
        {
            radioInputModes.RadioButtonSelectWithIndex((int)mode);
            HandleHandbrakeModeChanged(mode);
        }

        void HandleHandbrakeModeChanged(HandbrakeInputModes mode)
        {
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
            UpdateInputModeObjects(mode);
        }

        /// <summary>
        /// The analog and button object groups are mutually exclusive. Any other mode value hides
        /// both of them.
        /// </summary>
        void UpdateInputModeObjects(HandbrakeInputModes mode)
        {
            analogInputObjects.SetActive(mode == HandbrakeInputModes.Analog);
            buttonInputObjects.SetActive(mode == HandbrakeInputModes.Button);
        }

        /// <summary>
        /// Handler values are refreshed from the current handbrake's pins before HandbrakeFound is
        /// checked. The throttle handler's max-calibration subtitle is set each time saved settings
        /// load.
        /// </summary>
        public override void GetSavedSettings()
        {
            ResetCalibrationHandlers();
            listCalibrationHandlers.First(x => x.Key == PedalPin.Throttle).Val.SetMaxCalibrationSubTitleText(true);

            if (!MediatorHandbrakeMaster.HandbrakeFound)
                return;

            ResetUiState();
        }

        void OnNewHandbrake()
        {
            ResetCalibrationHandlers();
        }

        /// <summary>
        /// Only Mode events are handled here. If the radio group already shows the reported mode,
        /// the event is ignored, so a change made from this panel does not save a second time when
        /// the device echoes it back.
        /// </summary>
        void OnDevicePropertyChanged(DevicePropertyEventArgs args)
        {
            if (args.property != DevicePropertyEventType.Mode)
                return;

            var inputModeFeedback = (HandbrakeInputModes) args.value;
            var currentMode = radioInputModes.GetCurrentIndex();
            if (currentMode == (int) inputModeFeedback)
                return;

            HandleHandbrakeModePropertyChanged(inputModeFeedback);

        }

        /// <summary>
        /// Each handler receives the analog pin whose index equals the handler's pin value. For
        /// example, a handler keyed to PedalPin.Throttle reads AnalogPins[(int)PedalPin.Throttle].
        /// </summary>
        void ResetCalibrationHandlers()
        {
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            foreach (var calibrationHandlerPin in listCalibrationHandlers)
            {
                var caliHandler = calibrationHandlerPin.Val;
                caliHandler?.SetHandbrakeCalibrationValues(handbrake.analogSettings.AnalogPins[(int)calibrationHandlerPin.Key]);
            }
        }

        /// <summary>
        /// Runs in this order: deadzones go into the UI, any calibration in progress is cancelled
        /// (Throttle is passed only as a placeholder pin), the throttle pin snapshot is copied, and
        /// finally the toggle and input-mode widgets are set from the device.
        /// </summary>
        void ResetUiState()
        {
            SetAllDeadzonesInUI();
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
            CopyCurrentHandbrakeAnalogPins();
            SetToggleCalibrationModeState();
            SetInputModeState();
        }

        void ResetOnDisable()
        {
            SetAllDeadzonesInUI();
            CopyCurrentHandbrakeAnalogPins();
        }

        /// <summary>
        /// Keeps the calibration and deadzone data returned for the throttle pin only, keyed by
        /// PedalPin.Throttle.
        /// </summary>
        void CopyCurrentHandbrakeAnalogPins()
        {
            var aPins = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins;
            _analogPinsDict[PedalPin.Throttle] = aPins[(int) PedalPin.Throttle].GetCalibrationsAndDeadzone();
        }

        /// <summary>
        /// Shows or hides the clutch handler's calibration bar. It is called when the device
        /// reports a clutch connection change.
        /// </summary>
        void SetUiClutchState(bool state)
        {
            listCalibrationHandlers.First(x => x.Key == PedalPin.Clutch).Val.SetCalibrationBarGameObjectActive(state);
        }

        #endregion

        #region Deadzones

        /// <summary>
        /// Applies the final slider value first, so it is in the backend even if no intermediate
        /// change event arrived. A save follows only if this or an earlier call during the drag
        /// changed a stored value, and the flag is cleared afterwards.
        /// </summary>
        void OnDeadzoneSliderDragEnd(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            SetDeadzoneDataInBackend(type, pedalPin, value);

            if (!deadzoneValueChangedDuringDrag)
                return;

            deadzoneValueChangedDuringDrag = false;
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
        }

        /// <summary>
        /// Also runs for every intermediate slider change. Values are sent to the device right
        /// away, but saving waits for the end of the drag.
        /// </summary>
        public void SetDeadzoneDataInBackend(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (handbrake == null)
                return;

            // Only inner and outer deadzone events are acted on. Other calibration types return
            // without changing anything.
            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
                return;

            // Values above 45 are clamped to 45, and the slider is moved back to 45 so the UI
            // agrees with the backend. For example, dragging to 60 sends 45 and resets the slider.
            // A value of exactly 45 passes unchanged.
            var setUiData = CheckIfDeadzoneValueTooHigh(value);
            if (setUiData)
                value = 45;

            if (setUiData)
                SetDeadzoneValueInUi(pedalPin, value, type);


            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    // The device is written and the drag flag is set only when the value differs
                    // from the stored percentage. Repeated events carrying the same value
                    // therefore cause no device traffic and no save.
                    if (handbrake.analogSettings.AnalogPins[(int)pedalPin].DeadzoneMinPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        handbrake.analogService.SetDeadzoneMin((int)pedalPin, value);
                    }
                    break;
                case PedalCalibration.OuterDeadzone:
                    if (handbrake.analogSettings.AnalogPins[(int) pedalPin].DeadzoneMaxPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        handbrake.analogService.SetDeadzoneMax((int)pedalPin, value);
                    }
                    break;
            }

            // The label is updated even when nothing changed. The handler is found by list
            // position (int)pedalPin, whereas SetDeadzoneValueInUi looks it up by key.
            SetDeadzoneTextOnHandbrakeCalibrationDataHandler(listCalibrationHandlers[(int)pedalPin].Val, value, type);
        }

        bool CheckIfDeadzoneValueTooHigh(ushort value)
        {
            return value > 45;
        }

        /// <summary>
        /// Holders are matched to handlers by index. If more holders arrive than there are
        /// handlers, processing stops at the first index without a handler.
        /// </summary>
        void OnNewPedalInputEvent(HandbrakeInputHolder[] inputHolders)
        {
            for (var i = 0; i < inputHolders.Length; i++)
            {
                var aPedalInputHolder = inputHolders[i];
                if (listCalibrationHandlers.Count <= i)
                    return;

                // During calibration every pin except the one being calibrated is shown as zero
                // input. The button handler receives every holder that is not zeroed, in index
                // order. For example, with two holders and no calibration running, it receives
                // holder 0 and then holder 1, so holder 1 is the last one set.
                if (_isCalibrating && i != (int)_pedalBeingCalibrated)
                {
                    listCalibrationHandlers[i].Val.SetInputData(_pedalInputHolderZero);
                }
                else
                {
                    listCalibrationHandlers[i].Val.SetInputData(aPedalInputHolder);
                    buttonDataHandler.SetInputData(aPedalInputHolder);
                }

                // The pedal map warning is checked for each index processed, whether the handler
                // got live or zeroed input.
                listCalibrationHandlers[i].Val.CheckPedalMapWarning(i);
            }
        }

        /// <summary>
        /// A panel-state event resets the whole UI and returns. A clutch-connection event expects a
        /// bool value that toggles the clutch bar.
        /// </summary>
        void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            if (args.property == DevicePropertyEventType.PanelState)
            {
                ResetUiState();
                return;
            }

            if (args.property == DevicePropertyEventType.ClutchConnection)
                SetUiClutchState((bool)args.value);
        }

        void SetDeadzoneValueInUi(PedalPin pedalPin, ushort value, PedalCalibration type)
        {
            listCalibrationHandlers
                .First(x => x.Key == pedalPin)
                .Val.SetDeadzoneInUI(type, value);
        }

        /// <summary>
        /// Slider positions are restored only in manual mode, because automatic mode keeps the
        /// sliders at zero and hidden. The text labels are always refreshed. Handler i reads
        /// AnalogPins[i].
        /// </summary>
        public void SetAllDeadzonesInUI()
        {
            for (int i = 0; i < listCalibrationHandlers.Count; i++)
            {
                var aHandler = listCalibrationHandlers[i].Val;
                if (aHandler == null)
                    continue;

                var aPin = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins[i];

                if (!toggleCalibrationMode.GetButtonState())
                {
                    aHandler.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)aPin.DeadzoneMinPercent);
                    aHandler.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)aPin.DeadzoneMaxPercent);
                }

                SetDeadzoneTextOnHandbrakeCalibrationDataHandler(aHandler, aPin.DeadzoneMinPercent, PedalCalibration.InnerDeadzone);
                SetDeadzoneTextOnHandbrakeCalibrationDataHandler(aHandler, aPin.DeadzoneMaxPercent, PedalCalibration.OuterDeadzone);
            }
        }

        /// <summary>
        /// The label is the integer followed by the configured suffix. The bool argument is true
        /// only for the outer deadzone.
        /// </summary>
        void SetDeadzoneTextOnHandbrakeCalibrationDataHandler(HandbrakeCalibrationDataHandler HandbrakeCalibrationDataHandler, int deadzone, PedalCalibration type)
        {
            HandbrakeCalibrationDataHandler.SetDeadzoneSliderText(deadzone + calibrationBarValueEndString, type == PedalCalibration.OuterDeadzone);
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Devices that support a calibration-in-progress state switch that state through a
        /// coroutine on each click. Other devices use _isCalibrating alone: the first click enters
        /// calibration in the UI and the second click completes it.
        /// </summary>
        void OnCalibrationButtonClick(PedalPin pin)
        {
            if (MediatorHandbrakeMaster.CurrentHandbrake.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternal(CO_SetCalibrationMode(pin));
                return;
            }

            if (!_isCalibrating)
                SetCalibrationModeInUi(pin);
            else
                CoroutineHandler.StartCoroutineExternal(CO_HandleCompletedCalibration(pin));
        }

        /// <summary>
        /// Asks the device to flip its calibration-in-progress flag to the opposite of
        /// _isCalibrating, then requests analog inputs. The dummy command is queued after both, so
        /// its callback marks the point where the earlier commands have gone through the queue.
        /// Waiting stops early if the handbrake disconnects.
        /// </summary>
        IEnumerator CO_SetCalibrationMode(PedalPin pin)
        {
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            var calibrationInProgressSet = false;
            handbrake.analogService.SetPedalCalibrationInProgressWithAction(!_isCalibrating);
            handbrake.analogService.GetAnalogInputsWithAction();
            handbrake.analogService.AddDummyCommandToQueue(() => { calibrationInProgressSet = true; });

            while (!calibrationInProgressSet && handbrake != null && handbrake.connected)
                yield return new WaitForEndOfFrame();

            if (handbrake == null)
                yield break;

            // The device's reported state must now equal the requested one. If not, an error is
            // shown and the UI stays as it was.
            if (handbrake.CalibrationInProgress != !_isCalibrating)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }

            // When entering calibration, a short 0.05 s delay runs before the UI switches.
            if (!_isCalibrating)
            {
                yield return new WaitForSeconds(0.05f);
                SetCalibrationModeInUi(pin);
            }
            else
            {
                // The device has already left calibration; the recorded range is written and
                // saved, and the screen leaves calibration mode.
                yield return CO_HandleCompletedCalibration(pin);
            }
        }

        /// <summary>
        /// Records which pin is being calibrated and hides the automatic/manual toggle until
        /// calibration ends. The selected handler gets the range info, the extended-values flag and
        /// the current input holder. Every other handler is blanked with the zero holder.
        /// </summary>
        void SetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = true;
            _pedalBeingCalibrated = pin;
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            toggleCalibrationMode.gameObject.SetActive(false);

            foreach (var calibrationHandlerPin in listCalibrationHandlers)
            {
                var aHandler = calibrationHandlerPin.Val;

                var isBeingCalibrated = calibrationHandlerPin.Key == pin;

                if (isBeingCalibrated)
                {
                    aHandler.EnterCalibrationMode(GetPedalCalibrationRangeInfo(pin, handbrake), handbrake.SupportedFeatures[PedalFeatureType.AnalogValuesExtended], handbrake.GetHandbrakeInputHolder(calibrationHandlerPin.Key));

                    aHandler.SetCanvasGroupState(false);
                    aHandler.SetButtonActive(true, true);
                    aHandler.SetButtonInteractable(false, false);
                    // The bool argument picks the button: false gets the complete text and true
                    // gets the cancel text.
                    aHandler.SetButtonText(stringComplete.GetLocalizedString(), false);
                    aHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                    aHandler.SetDeadzoneSliderActive(false, false);
                    aHandler.SetDeadzoneSliderActive(false, true);
                    aHandler.SetCalibrationInputSliderActive(true);
                    aHandler.SetInputTextActive(false);
                    aHandler.SetCurrentMaxValueTextActive(true);
                    aHandler.SetCalibrationInputSliderTextActive(true);
                    aHandler.SetDimnessMaxCalibrationSubTitleText(true);
                }
                else
                {
                    aHandler.SetCanvasGroupState(true);
                    aHandler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                    aHandler.SetInputData(_pedalInputHolderZero);
                }
            }
        }

        /// <summary>
        /// The toggle is shown again before the null check, so it comes back even when no handbrake
        /// is present.
        /// </summary>
        IEnumerator CO_HandleCompletedCalibration(PedalPin pin)
        {
            toggleCalibrationMode.gameObject.SetActive(true);

            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            if (handbrake == null)
                yield break;

            var pedalHandler = listCalibrationHandlers.First(x => x.Key == pin).Val;

            var calibrationInfo = GetPedalCalibrationRangeInfo(pin, handbrake);

            // Padding narrows the recorded range on both ends. With the default padding of 65, a
            // recorded min of 1000 and max of 60000 become 1065 and 59935.
            var minValue = (ushort)(pedalHandler.GetFirmwareData(PedalCalibration.MinCalibration) + calibrationInfo.CalibrationPaddingMinVal);
            var maxValue = (ushort)(pedalHandler.GetFirmwareData(PedalCalibration.MaxCalibration) - calibrationInfo.CalibrationPaddingMaxVal);

            handbrake.analogService.SetCalibrationMin((int)pin, minValue);
            handbrake.analogService.SetCalibrationMax((int)pin, maxValue);
            pedalHandler.SetMaxCalibrationSubTitleText(false);

            // Min and max are sent before the save so the saved settings include the new range.
            // The UI then leaves calibration mode.
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrakeAfterDummyCommand();
            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// With a device that tracks calibration-in-progress, the device state is cleared first and
        /// the UI is reset only after confirmation. Otherwise the UI is reset immediately.
        /// </summary>
        void OnCancelCalibrationButtonClick(PedalPin pin)
        {
            if (MediatorHandbrakeMaster.CurrentHandbrake.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternal(CO_UnSetCalibrationMode(pin));
                return;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Sends a request to clear the calibration flag and waits for the queued dummy command
        /// callback. If the device still reports calibration in progress afterwards, an error is
        /// shown and the UI is not reset.
        /// </summary>
        IEnumerator CO_UnSetCalibrationMode(PedalPin pin)
        {
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            var calibrationInProgressSet = false;
            handbrake.analogService.SetPedalCalibrationInProgressWithAction(false);
            handbrake.analogService.AddDummyCommandToQueue(() => { calibrationInProgressSet = true; });

            while (!calibrationInProgressSet)
                yield return new WaitForEndOfFrame();

            if (handbrake.CalibrationInProgress)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Resets every handler, not only the one for the given pin. Deadzone sliders are shown
        /// again only in manual mode, because in automatic mode UpdateCalibrationInteractable keeps
        /// them hidden.
        /// </summary>
        void UnSetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = false;
            toggleCalibrationMode.gameObject.SetActive(true);
            foreach (var calibrationHandlerPin in listCalibrationHandlers)
            {
                var aHandler = calibrationHandlerPin.Val;

                aHandler.StopCalibrationMode();
                aHandler.SetCanvasGroupState(false);
                aHandler.SetButtonInteractable(true);
                aHandler.SetButtonText(stringCalibration.GetLocalizedString());
                aHandler.SetButtonText(stringCancel.GetLocalizedString(), true);
                aHandler.SetButtonActive(false, true);
                aHandler.SetCalibrationInputSliderActive(false);
                aHandler.SetInputTextActive(true);
                aHandler.SetCurrentMaxValueTextActive(false);
                aHandler.SetCalibrationInputSliderTextActive(false);
                aHandler.SetTitleMessageActive(false);
                aHandler.SetDimnessMaxCalibrationSubTitleText(false);

                if (toggleCalibrationMode.GetButtonState())
                    continue;

                aHandler.SetDeadzoneSliderActive(true);
                aHandler.SetDeadzoneSliderActive(true, true);
            }
        }

        /// <summary>
        /// The range info always comes from the first brake-variant entry, whatever pin or
        /// handbrake is passed. If the list is empty or that entry has no container, an error is
        /// shown and defaults are returned.
        /// </summary>
        public PedalCalibrationRangeInfo GetPedalCalibrationRangeInfo(PedalPin pin, SimSportsHandbrake handbrake)
        {
            CalibrationValuesContainer calibrationValuesContainer = null;
            calibrationValuesContainer = BrakeVariantCalibrationValuesPairs.FirstOrDefault()?.Val;

            if (calibrationValuesContainer == null)
            {
                ErrorInformer.AddErrorMessage($"Handbrake variant {pin} not found in cal data. Using default data.");
                return DefaultPedalRangeInfo();
            }

            return new PedalCalibrationRangeInfo(calibrationValuesContainer);
        }

        /// <summary>
        /// Fallback values: a range of 0 to 1, 100 needed, and 65 units of padding trimmed from
        /// each end of a completed calibration.
        /// </summary>
        PedalCalibrationRangeInfo DefaultPedalRangeInfo()
        {
            return new PedalCalibrationRangeInfo
            {
                CalibrationRangeMax = 1.0f,
                CalibrationRangeMin = 0.0f,
                CalibrationRangeNeeded = 100.0f,
                CalibrationPaddingMaxVal = 65,
                CalibrationPaddingMinVal = 65,
            };
        }

        #endregion

        #region Button stuff

        /// <summary>
        /// An on toggle selects automatic calibration and an off toggle selects manual. The mode is
        /// sent and saved before the UI is updated.
        /// </summary>
        void OnToggleCalibrationMode(bool state)
        {
            var calibrationMode = state ? PedalCalibrationModeType.Automatic : PedalCalibrationModeType.Manual;
            MediatorHandbrakeMaster.CurrentHandbrake.analogService.SetPedalCalibrationModeWithAction(calibrationMode);
            MediatorHandbrakeMaster.SaveSettingsToCurrentHandbrake();
            UpdateCalibrationInteractable(state);
        }

        /// <summary>
        /// The toggle is visible only when the device supports automatic calibration and the
        /// feature setting is enabled. When it is hidden, its button state is left unchanged, yet
        /// that state still drives the interactable update below.
        /// </summary>
        void SetToggleCalibrationModeState()
        {
            var handbrake = MediatorHandbrakeMaster.CurrentHandbrake;
            var isPedalModeActive = FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode);
            var shouldBeVisible = handbrake.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] && isPedalModeActive;
            toggleCalibrationMode.SetVisibility(shouldBeVisible);

            if (shouldBeVisible)
                toggleCalibrationMode.SetButtonState(handbrake.CalibrationMode == PedalCalibrationModeType.Automatic);

            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }

        /// <summary>
        /// The input mode shown comes from the handbrake's default profile, not from the live
        /// device mode.
        /// </summary>
        void SetInputModeState()
        {
            var profile = HandbrakeProfileManager.GetDefaultProfileForHandbrake(MediatorHandbrakeMaster.CurrentHandbrake);
            UpdateInputModeObjects(profile.inputMode);
            radioInputModes.RadioButtonSelectWithIndex((int) profile.inputMode, false);
        }

        /// <summary>
        /// In automatic mode (toggle on), the calibration buttons are dimmed to 0.2 alpha and stop
        /// receiving input, and the deadzone sliders are set to zero and hidden. In manual mode the
        /// buttons are restored to full alpha and the sliders show the stored deadzones again.
        /// </summary>
        void UpdateCalibrationInteractable(bool toggleState)
        {
            var pin = 0;
            foreach (var aCanvasGroup in calibrationButtonCanvasGroups)
            {
                if (!toggleState)
                    aCanvasGroup.alpha = 1.0f;
                else
                    aCanvasGroup.alpha = 0.2f;

                aCanvasGroup.interactable = !toggleState;
                aCanvasGroup.blocksRaycasts = !toggleState;
            }

            // The pin counter follows the list position, so handler n reads AnalogPins[n]. This
            // depends on the list order matching the pin order.
            foreach (var handlerWithPin in listCalibrationHandlers)
            {
                if (!toggleState)
                {
                    var apin = MediatorHandbrakeMaster.CurrentHandbrake.analogSettings.AnalogPins[pin];
                    handlerWithPin.Val.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)apin.DeadzoneMinPercent);
                    handlerWithPin.Val.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)apin.DeadzoneMaxPercent);
                    handlerWithPin.Val.SetDeadzoneSliderActive(true);
                    handlerWithPin.Val.SetDeadzoneSliderActive(true, true);
                }
                else
                {
                    handlerWithPin.Val.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, 0);
                    handlerWithPin.Val.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, 0);
                    handlerWithPin.Val.SetDeadzoneSliderActive(false);
                    handlerWithPin.Val.SetDeadzoneSliderActive(false, true);
                }

                pin++;
            }
        }

        #endregion
    }
}
