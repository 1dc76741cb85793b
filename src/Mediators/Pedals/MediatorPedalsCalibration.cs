/*
 * Runs the pedal calibration sub-panel. Each pedal pin has a serialized handler that shows live
 * input, deadzone sliders and calibration buttons. The mediator registers with
 * MediatorPedalsMaster for panel, new-pedal, input and device-property events, and sends slider
 * values to the current pedal's analog service. Calibration takes two clicks: the first enters
 * calibration mode for one pin, and the second reads that handler's captured min and max, applies
 * per-variant padding, writes them and saves. When the pedal supports a calibration-in-progress
 * state, entering and leaving first send that flag and wait for a queued dummy command.
 * _isCalibrating and _pedalBeingCalibrated hold the shared state. An automatic/manual toggle
 * disables the manual controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Handlers.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

// ReSharper disable PossibleLossOfFraction

namespace Mediators.Pedals
{
    [Serializable]
    public class MediatorPedalsCalibration : SubPanelMediatorBase
    {
        /// <summary>
        /// Upper bound for deadzone values. For example, a slider value of 60 is clamped to 45,
        /// written back to the slider, and 45 is what reaches the pedal.
        /// </summary>
        private const ushort MAX_DEADZONE_VALUE_UI = 45;
        /// <summary>
        /// This and the four constants below are used only by DefaultPedalRangeInfo, when no
        /// variant entry matches the pedal.
        /// </summary>
        private const float DEFAULT_MAX_CALIBRATION_RANGE = 1f;
        private const float DEFAULT_MIN_CALIBRATION_RANGE = 0f;
        private const float DEFAULT_TOTAL_CALIBRATION_RANGE_NEEDED = 100f;
        /// <summary>
        /// Padding subtracted from the captured max and added to the captured min when a
        /// calibration completes. The default is the same on both sides.
        /// </summary>
        private const int DEFAULT_MAX_CALIBRATION_OFFSET = 65;
        private const int DEFAULT_MIN_CALIBRATION_OFFSET = 65;

        /// <summary>
        /// Several methods index this list by position and treat the index as the PedalPin value,
        /// while others look entries up by Key. The list order must therefore match the PedalPin
        /// enum values.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>> listCalibrationHandlers = null;
        /// <summary>
        /// Each entry pairs a mechanical variant with a container that also carries a
        /// PedalPosition. GetPedalCalibrationRangeInfo takes the first entry matching both.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>> BrakeVariantCalibrationValuesPairs = null;
        [SerializeField] List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>> ThrottleVariantCalibrationValuesPairs = null;
        [SerializeField] List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>> ClutchVariantCalibrationValuesPairs = null;
        /// <summary>
        /// Suffix appended to the deadzone number in the slider text.
        /// </summary>
        [SerializeField] string calibrationBarValueEndString = null;
        [SerializeField] LocalizedString stringCalibration = null;
        [SerializeField] LocalizedString stringComplete = null;
        [SerializeField] LocalizedString stringCancel = null;
        [SerializeField] ToggleButtonHandler toggleCalibrationMode = null;
        [SerializeField] List<CanvasGroup> calibrationCanvasGroups = null;
        /// <summary>
        /// Dimmed and made non-interactive while automatic calibration mode is on.
        /// </summary>
        [SerializeField] List<CanvasGroup> calibrationButtonCanvasGroups = null;

        private PedalPin _pedalBeingCalibrated;
        private bool _isCalibrating;
        /// <summary>
        /// Given to every handler except the one being calibrated, so only that pin shows live
        /// input.
        /// </summary>
        private readonly PedalInputHolder _pedalInputHolderZero = new PedalInputHolder();
        /// <summary>
        /// Filled per pin by CopyCurrentPedalAnalogPins with each AnalogPin's
        /// GetCalibrationsAndDeadzone result.
        /// </summary>
        private Dictionary<PedalPin, ReadOnlyAnalogPin> _analogPinsDict = new Dictionary<PedalPin, ReadOnlyAnalogPin>();
        /// <summary>
        /// Set whenever a deadzone write differs from the stored value, and cleared at drag end.
        /// This limits saving to once per changed drag instead of once per slider step.
        /// </summary>
        private bool deadzoneValueChangedDuringDrag = false;

        /// <summary>
        /// Panel and pedal callbacks are registered with the master before the handlers are wired.
        /// </summary>
        public override void Init()
        {
            MediatorPedalsMaster.AddPanelEnableAction(OnPanelEnable);
            MediatorPedalsMaster.AddPanelDisableAction(OnPanelDisable);
            MediatorPedalsMaster.AddNewPedalAction(OnNewPedals);
            InitAndSubscribeToCalibrationDataHandlers();
        }

        /// <summary>
        /// Initializes each non-null handler with its pin key and routes its deadzone, drag-end,
        /// calibrate and cancel events to this mediator.
        /// </summary>
        private void InitAndSubscribeToCalibrationDataHandlers()
        {
            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                var handler = calibrationHandler.Val;
                if (handler == null) continue;
                var key = calibrationHandler.Key;
                handler.Init(key);
                handler.AddOnDeadzoneChangedAction(SetDeadzoneDataInBackend);
                handler.AddOnDeadzoneDragEndAction(OnDeadzoneSliderDragEnd);
                handler.AddCalibrationButtonOnClickAction(OnCalibrationButtonClick);
                handler.AddCancelButtonOnClickAction(OnCancelCalibrationButtonClick);
            }

            // This is just for in-game as null check.
            if (MediatorPedalsMaster.CurrentPedal != null)
            {
                // Fills the handlers from the pedal that is already current instead of waiting for
                // the new-pedal callback.
                OnNewPedals();
            }

            toggleCalibrationMode.AddToToggleButtonDelegate(OnToggleCalibrationMode);
        }

        /// <summary>
        /// Input and device-property events are subscribed only while the panel is enabled.
        /// OnPanelDisable removes the same two callbacks.
        /// </summary>
        public void OnPanelEnable()
        {
            MediatorPedalsMaster.AddInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.AddDeviceArgsChangedAction(OnNewDeviceArgsEvent);

            //This is a quick fix for a problem we where having where calibration was still NOT intractable when toggle was on.
            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }

        public void OnPanelDisable()
        {
            MediatorPedalsMaster.RemoveInputHolderChangedAction(OnNewPedalInputEvent);
            MediatorPedalsMaster.RemoveDeviceArgsChangedAction(OnNewDeviceArgsEvent);
        }


        public override void OnSubPanelEnable()
        {
            MediatorPedalsMaster.Move3DModelToFixedTransform();
        }

        /// <summary>
        /// The reset reads CurrentPedal, so nothing happens when no pedal was found.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            if (!MediatorPedalsMaster.pedalFound)
                return;
            ResetOnDisable();
        }

        /// <summary>
        /// Pushes each pin's stored analog settings into its handler before the pedal check, then
        /// does a full UI reset only when a pedal is present.
        /// </summary>
        public override void GetSavedSettings()
        {
            ResetCalibrationHandlers();
            //This makes sure the stick is moved to correct state if paused
            listCalibrationHandlers.First(x => x.Key == PedalPin.Brake).Val.SetMaxCalibrationSubTitleText(true);

            if (!MediatorPedalsMaster.pedalFound)
                return;
            ResetUiState();
        }

        private void OnNewPedals()
        {
            ResetCalibrationHandlers();
        }

        /// <summary>
        /// Every non-null handler receives the AnalogPins entry at its key's enum value, so
        /// AnalogPins must cover every key used in the list.
        /// </summary>
        private void ResetCalibrationHandlers()
        {
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> keyValuePair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler handler = keyValuePair.Val;
                if (handler == null) continue;
                handler.SetPedalCalibrationValues(pedal.analogSettings.AnalogPins[(int)keyValuePair.Key]);
            }
        }

        /// <summary>
        /// Order matters here. Deadzones are drawn first. Cancelling on Throttle then leaves
        /// calibration mode for every handler, not only throttle, because UnSetCalibrationModeInUi
        /// walks the whole list. Finally the toggle state decides whether the deadzone sliders stay
        /// visible.
        /// </summary>
        private void ResetUiState()
        {
            SetAllDeadzonesInUI();
            OnCancelCalibrationButtonClick(PedalPin.Throttle);
            SetUiClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
            CopyCurrentPedalAnalogPins();
            SetToggleCalibrationModeState();
        }

        /// <summary>
        /// Same refresh as ResetUiState, but it neither cancels calibration nor touches the mode
        /// toggle.
        /// </summary>
        private void ResetOnDisable()
        {
            SetAllDeadzonesInUI();
            SetUiClutchState(MediatorPedalsMaster.CurrentPedal.ClutchConnected);
            CopyCurrentPedalAnalogPins();
        }

        /// <summary>
        /// Walks every PedalPin value, so AnalogPins needs an entry for the largest enum value.
        /// </summary>
        private void CopyCurrentPedalAnalogPins()
        {
            AnalogPin[] analogPins = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins;
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                _analogPinsDict[pin] = analogPins[(int)pin].GetCalibrationsAndDeadzone();
            }
        }

        /// <summary>
        /// The clutch calibration bar is shown only while the clutch is reported connected.
        /// </summary>
        private void SetUiClutchState(bool state)
        {
            listCalibrationHandlers.First(x => x.Key == PedalPin.Clutch).Val.SetCalibrationBarGameObjectActive(state);
        }

        /// <summary>
        /// Writes the final slider value first, so a last step that changed the value is counted
        /// before the save check.
        /// </summary>
        private void OnDeadzoneSliderDragEnd(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            SetDeadzoneDataInBackend(type, pedalPin, value);

            if (deadzoneValueChangedDuringDrag == false)
                return;

            deadzoneValueChangedDuringDrag = false;
            MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
        }

        /// <summary>
        /// Ignores calibration types other than the two deadzones. It clamps the value, writes to
        /// the pedal only when the value differs from the stored one, then always refreshes the
        /// slider text.
        /// </summary>
        public void SetDeadzoneDataInBackend(PedalCalibration type, PedalPin pedalPin, ushort value)
        {
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            if (pedal == null)
                return;

            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
                return;


            // For example, 50 is above 45, so value becomes 45 and the slider is moved back to 45.
            // The comparisons below then use 45.
            bool valueTooHighTriggered = CheckIfDeadzoneValueTooHigh(value);
            if (valueTooHighTriggered)
                value = MAX_DEADZONE_VALUE_UI;
            if (valueTooHighTriggered)
                SetDeadzoneValueInUi(pedalPin, value, type);

            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    // Comparing before writing means an unchanged value sends no command and
                    // doesn't mark the drag as changed.
                    if (pedal.analogSettings.AnalogPins[(int)pedalPin].DeadzoneMinPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        pedal.analogService.SetDeadzoneMin((int)pedalPin, value);
                    }
                    break;
                case PedalCalibration.OuterDeadzone:
                    if (pedal.analogSettings.AnalogPins[(int)pedalPin].DeadzoneMaxPercent != value)
                    {
                        deadzoneValueChangedDuringDrag = true;
                        pedal.analogService.SetDeadzoneMax((int)pedalPin, value);
                    }
                    break;
            }

            // Looks up the handler by list position, unlike SetDeadzoneValueInUi, which searches
            // by key.
            SetDeadzoneTextOnPedalCalibrationDataHandler(listCalibrationHandlers[(int)pedalPin].Val, value, type);
        }

        private bool CheckIfDeadzoneValueTooHigh(ushort value)
        {
            return value > MAX_DEADZONE_VALUE_UI;
        }

        /// <summary>
        /// Input holders arrive in pin order, and each one goes to the handler at the same list
        /// index. While calibrating, for example the brake, every other index receives the default
        /// holder instead of its live input. The map warning is checked for every index either way.
        /// </summary>
        private void OnNewPedalInputEvent(PedalInputHolder[] inputHolders)
        {
            for (int index = 0; index < inputHolders.Length; index++)
            {
                PedalInputHolder inputHolder = inputHolders[index];
                // Extra holders beyond the number of handlers end processing.
                if (listCalibrationHandlers.Count <= index) return;

                if (_isCalibrating && index != (int)_pedalBeingCalibrated)
                {
                    listCalibrationHandlers[index].Val.SetInputData(_pedalInputHolderZero);
                }
                else
                {
                    listCalibrationHandlers[index].Val.SetInputData(inputHolder);
                }

                listCalibrationHandlers[index].Val.CheckPedalMapWarning(index);
            }
        }


        /// <summary>
        /// A profile load triggers a full UI reset. A clutch connection change only toggles the
        /// clutch bar, and args.value must hold a bool for the cast.
        /// </summary>
        private void OnNewDeviceArgsEvent(DevicePropertyEventArgs args)
        {
            if (args.property == DevicePropertyEventType.CurrentProfileLoaded)
            {
                ResetUiState();
                return;
            }

            if (args.property == DevicePropertyEventType.ClutchConnection)
            {
                SetUiClutchState((bool)args.value);
            }

        }

        private void SetDeadzoneValueInUi(PedalPin pedalPin, ushort value, PedalCalibration type)
        {
            listCalibrationHandlers.First(x => x.Key == pedalPin).Val.SetDeadzoneInUI(type, value);
        }

        /// <summary>
        /// Slider positions are set only in manual mode, where the sliders are visible. The text is
        /// refreshed in both modes from the pedal's stored percentages.
        /// </summary>
        public void SetAllDeadzonesInUI()
        {
            for (int i = 0; i < listCalibrationHandlers.Count; i++)
            {
                PedalCalibrationDataHandler handler = listCalibrationHandlers[i].Val;
                if (handler == null) continue;
                var analogPin = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins[i];
                if (!toggleCalibrationMode.GetButtonState())
                {
                    handler.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)analogPin.DeadzoneMinPercent);
                    handler.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)analogPin.DeadzoneMaxPercent);    
                }
                
                SetDeadzoneTextOnPedalCalibrationDataHandler(handler, analogPin.DeadzoneMinPercent, PedalCalibration.InnerDeadzone);
                SetDeadzoneTextOnPedalCalibrationDataHandler(handler, analogPin.DeadzoneMaxPercent, PedalCalibration.OuterDeadzone);
            }
        }

        /// <summary>
        /// The text is the number followed by calibrationBarValueEndString, for example 12 plus the
        /// suffix. The bool selects the outer-deadzone text.
        /// </summary>
        private void SetDeadzoneTextOnPedalCalibrationDataHandler(PedalCalibrationDataHandler pedalCalibrationDataHandler, int deadzone, PedalCalibration type)
        {
            pedalCalibrationDataHandler.SetDeadzoneSliderText(deadzone + calibrationBarValueEndString, type == PedalCalibration.OuterDeadzone);
        }

        /// <summary>
        /// Enters calibration mode. In calibration mode the pedal min max values are NOT checked. This is to allow the user to set
        /// the calibration to min max values on the pedal.
        /// </summary>
        private void OnCalibrationButtonClick(PedalPin pin)
        {
            // With the in-progress feature, a single coroutine handles both entering and
            // completing, based on _isCalibrating. Without it, the first click enters calibration
            // mode in the UI and the second click completes it.
            if (MediatorPedalsMaster.CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternal(CO_SetCalibrationMode(pin));
                return;
            }

            if (!_isCalibrating)
            {
                SetCalibrationModeInUi(pin);
            }
            else
            {
                CoroutineHandler.StartCoroutineExternal(CO_HandleCompletedCalibration(pin));
            }
        }

        /// <summary>
        /// Sends the opposite of the current _isCalibrating state as the in-progress flag, requests
        /// analog inputs, then queues a dummy command whose callback marks completion. The loop
        /// waits one frame at a time until that callback runs or the pedal disconnects.
        /// </summary>
        private IEnumerator CO_SetCalibrationMode(PedalPin pin)
        {
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            bool calibrationInProgressSet = false;
            pedal.analogService.SetPedalCalibrationInProgressWithAction(!_isCalibrating);
            pedal.analogService.GetAnalogInputsWithAction();
            pedal.analogService.AddDummyCommandToQueue(() =>
            {
                calibrationInProgressSet = true;
            });

            while (!calibrationInProgressSet && pedal != null && pedal.connected)
            {
                yield return new WaitForEndOfFrame();
            }

            if (pedal == null)
                yield break;

            // The pedal's reported flag must equal the requested one. Otherwise an error is
            // reported and the UI stays in its current mode.
            if (pedal.CalibrationInProgress != !_isCalibrating)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }

            // When entering, a short wait lets the pedal read its current position before the UI
            // switches to calibration mode.
            if (!_isCalibrating)
            {
                //Wait briefly to let the pedal take the current position in. Gets most the chance to get correct min position
                yield return new WaitForSeconds(0.05f);
                SetCalibrationModeInUi(pin);
            }
            else
            {
                yield return CO_HandleCompletedCalibration(pin);
            }
        }

        /// <summary>
        /// Records the pin and sets the calibrating state, and hides the mode toggle until
        /// calibration ends. The chosen handler gets the range info, the extended-values flag and
        /// the pin's current input holder. Its false-flag button shows the complete text and its
        /// true-flag button shows the cancel text. Its deadzone sliders are hidden and the
        /// calibration slider is shown. Every other handler is dimmed and fed the default input
        /// holder.
        /// </summary>
        private void SetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = true;
            _pedalBeingCalibrated = pin;
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            toggleCalibrationMode.gameObject.SetActive(false);

            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> pair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler handler = pair.Val;
                if (pair.Key == pin)
                {
                    handler.EnterCalibrationMode(GetPedalCalibrationRangeInfo(pin, pedal),
                        pedal.SupportedFeatures[PedalFeatureType.AnalogValuesExtended],
                        pedal.GetPedalInputHolder(pair.Key));
                    handler.SetCanvasGroupState(false);
                    handler.SetButtonActive(true, true);
                    handler.SetButtonInteractable(false, false);
                    handler.SetButtonText(stringComplete.GetLocalizedString(), false);
                    handler.SetButtonText(stringCancel.GetLocalizedString(), true);
                    handler.SetDeadzoneSliderActive(false, false);
                    handler.SetDeadzoneSliderActive(false, true);
                    handler.SetCalibrationInputSliderActive(true);
                    handler.SetInputTextActive(false);
                    handler.SetCurrentMaxValueTextActive(true);
                    handler.SetCalibrationInputSliderTextActive(true);
                    handler.SetDimnessMaxCalibrationSubTitleText(true);
                }
                else
                {
                    handler.SetCanvasGroupState(true);
                    handler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                    handler.SetInputData(_pedalInputHolderZero);
                }
            }
        }

        /// <summary>
        /// The toggle is shown again before the pedal check, so it reappears even when no pedal is
        /// current.
        /// </summary>
        private IEnumerator CO_HandleCompletedCalibration(PedalPin pin)
        {
            toggleCalibrationMode.gameObject.SetActive(true);

            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            if (pedal == null)
                yield break;

            PedalCalibrationDataHandler handler = listCalibrationHandlers.First(x => x.Key == pin).Val;
            PedalCalibrationRangeInfo rangeInfo = GetPedalCalibrationRangeInfo(pin, pedal);

            // Padding narrows the captured range inward. For example, a captured min of 1000 and
            // max of 60000 with the default padding of 65 are written as 1065 and 59935.
            ushort calibratedMin = (ushort)((int)handler.GetFirmwareData(PedalCalibration.MinCalibration) + rangeInfo.CalibrationPaddingMinVal);
            ushort calibratedMax = (ushort)((int)handler.GetFirmwareData(PedalCalibration.MaxCalibration) - rangeInfo.CalibrationPaddingMaxVal);

            MediatorPedalsMaster.CurrentPedal.analogService.SetCalibrationMin((int)pin, calibratedMin);
            MediatorPedalsMaster.CurrentPedal.analogService.SetCalibrationMax((int)pin, calibratedMax);
            handler.SetMaxCalibrationSubTitleText(false);
            // Saves only after both calibration writes have been queued, then returns every
            // handler to normal mode.
            MediatorPedalsMaster.SaveSettingsToCurrentPedalAfterDummyCommand();
            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Pedals with the in-progress feature must confirm the flag is cleared before the UI
        /// leaves calibration mode. Other pedals leave it immediately.
        /// </summary>
        private void OnCancelCalibrationButtonClick(PedalPin pin)
        {
            if (MediatorPedalsMaster.CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationInProgressState])
            {
                CoroutineHandler.StartCoroutineExternal(CO_UnSetCalibrationMode(pin));
                return;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Clears the in-progress flag and waits one frame at a time for the queued dummy command's
        /// callback. This loop waits only on that callback. If the pedal still reports calibration
        /// in progress afterwards, an error is reported and the UI stays in calibration mode.
        /// </summary>
        private IEnumerator CO_UnSetCalibrationMode(PedalPin pin)
        {
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            bool calibrationInProgressSet = false;
            pedal.analogService.SetPedalCalibrationInProgressWithAction(false);
            pedal.analogService.AddDummyCommandToQueue(() =>
            {
                calibrationInProgressSet = true;
            });

            while (!calibrationInProgressSet)
            {
                yield return new WaitForEndOfFrame();
            }

            if (pedal.CalibrationInProgress)
            {
                ErrorInformer.AddErrorMessage("Failed to set pedals calibration in progress");
                yield break;
            }

            UnSetCalibrationModeInUi(pin);
        }

        /// <summary>
        /// Resets every handler, not only the given pin. Buttons return to the calibrate text, the
        /// calibration slider is hidden and input text is shown again. Deadzone sliders come back
        /// only in manual mode.
        /// </summary>
        private void UnSetCalibrationModeInUi(PedalPin pin)
        {
            _isCalibrating = false;
            toggleCalibrationMode.gameObject.SetActive(true);

            foreach (SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler> pair in listCalibrationHandlers)
            {
                PedalCalibrationDataHandler handler = pair.Val;
                handler.StopCalibrationMode();
                handler.SetCanvasGroupState(false);
                handler.SetButtonInteractable(true, false);
                handler.SetButtonText(stringCalibration.GetLocalizedString(), false);
                handler.SetButtonText(stringCancel.GetLocalizedString(), true);
                handler.SetButtonActive(false, true);
                handler.SetCalibrationInputSliderActive(false);
                handler.SetInputTextActive(true);
                handler.SetCurrentMaxValueTextActive(false);
                handler.SetCalibrationInputSliderTextActive(false);
                handler.SetTitleMessageActive(false);
                handler.SetDimnessMaxCalibrationSubTitleText(false);
                if (!toggleCalibrationMode.GetButtonState())
                {
                    handler.SetDeadzoneSliderActive(true, false);
                    handler.SetDeadzoneSliderActive(true, true);
                }
            }
        }

        /// <summary>
        /// Picks the variant list by pin. It then takes the first entry whose key equals the
        /// pedal's actual mechanical variant and whose PedalPosition equals the pin's position. No
        /// match, or a pin outside these three, reports an error and falls back to the defaults.
        /// </summary>
        public PedalCalibrationRangeInfo GetPedalCalibrationRangeInfo(PedalPin pin, SimSportsPedal pedal)
        {
            CalibrationValuesContainer calibrationRangeValues = null;
            AnalogPin analogPin = pedal.analogSettings.AnalogPins[(int)pin];
            switch (pin)
            {
                case PedalPin.Clutch:
                    calibrationRangeValues = ClutchVariantCalibrationValuesPairs.FirstOrDefault(x => x.Key == pedal.ActualMechLayout.ClutchVariant && x.Val.PedalPosition == analogPin.PedalPosition)?.Val;
                    break;
                case PedalPin.Throttle:
                    calibrationRangeValues = ThrottleVariantCalibrationValuesPairs.FirstOrDefault(x => x.Key == pedal.ActualMechLayout.ThrottleVariant && x.Val.PedalPosition == analogPin.PedalPosition)?.Val;
                    break;
                case PedalPin.Brake:
                    calibrationRangeValues = BrakeVariantCalibrationValuesPairs.FirstOrDefault(x => x.Key == pedal.ActualMechLayout.BrakeVariant && x.Val.PedalPosition == analogPin.PedalPosition)?.Val;
                    break;
            }

            if (calibrationRangeValues == null)
            {
                ErrorInformer.AddErrorMessage($"Pedal variant {pin} not found in cal data. Using default data. {pedal.ActualMechLayout}");
                return DefaultPedalRangeInfo();
            }

            var info = new PedalCalibrationRangeInfo(calibrationRangeValues);
            return info;
        }

        // To be used if a variant is not found. 
        private PedalCalibrationRangeInfo DefaultPedalRangeInfo()
        {
            PedalCalibrationRangeInfo info = new PedalCalibrationRangeInfo
            {
                CalibrationRangeMax = DEFAULT_MAX_CALIBRATION_RANGE,
                CalibrationRangeMin = DEFAULT_MIN_CALIBRATION_RANGE,
                CalibrationRangeNeeded = DEFAULT_TOTAL_CALIBRATION_RANGE_NEEDED,
                CalibrationPaddingMaxVal = DEFAULT_MAX_CALIBRATION_OFFSET,
                CalibrationPaddingMinVal = DEFAULT_MIN_CALIBRATION_OFFSET,
            };

            return info;
        }

        /// <summary>
        /// On selects automatic mode and off selects manual. The mode is sent and saved before the
        /// controls are updated.
        /// </summary>
        void OnToggleCalibrationMode(bool state)
        {
            PedalCalibrationModeType pedalCalibrationType = state ? PedalCalibrationModeType.Automatic : PedalCalibrationModeType.Manual;

            MediatorPedalsMaster.CurrentPedal.analogService.SetPedalCalibrationModeWithAction(pedalCalibrationType);
            MediatorPedalsMaster.SaveSettingsToCurrentPedal();

            UpdateCalibrationInteractable(state);
        }

        /// <summary>
        /// The toggle is visible only when the pedal supports automatic mode and the app feature
        /// setting allows it. When visible, its state follows the pedal's stored mode. The controls
        /// then follow the toggle's state whether it is visible or not.
        /// </summary>
        void SetToggleCalibrationModeState()
        {
            SimSportsPedal pedal = MediatorPedalsMaster.CurrentPedal;
            bool isFeatureAvailable = ServicesAndManagers.FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode);
            bool isVisible = pedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] && isFeatureAvailable;
            toggleCalibrationMode.SetVisibility(isVisible);
            if (isVisible)
                toggleCalibrationMode.SetButtonState(pedal.CalibrationMode == PedalCalibrationModeType.Automatic, true);

            UpdateCalibrationInteractable(toggleCalibrationMode.GetButtonState());
        }
        /// <summary>
        /// Automatic mode dims the calibration buttons to 0.2 alpha, blocks interaction and
        /// raycasts, and zeroes and hides the deadzone sliders. Manual mode restores full alpha and
        /// redraws the sliders from the pedal's stored deadzones.
        /// </summary>
        void UpdateCalibrationInteractable(bool toggleState)
        {

            int count = 0;
            foreach (CanvasGroup canvasGroup in calibrationButtonCanvasGroups)
            {
                if (!toggleState)
                {
                    canvasGroup.alpha = 1;
                }
                else
                {
                    canvasGroup.alpha = 0.2f;
                }

                canvasGroup.interactable = !toggleState;
                canvasGroup.blocksRaycasts = !toggleState;
            }


            foreach (var calibrationHandler in listCalibrationHandlers)
            {
                if (!toggleState)
                {
                    // count walks AnalogPins in handler list order, so list position again stands
                    // for the pin number.
                    AnalogPin analogPin = MediatorPedalsMaster.CurrentPedal.analogSettings.AnalogPins[count];
                    calibrationHandler.Val.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, (ushort)analogPin.DeadzoneMinPercent);
                    calibrationHandler.Val.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, (ushort)analogPin.DeadzoneMaxPercent);
                    calibrationHandler.Val.SetDeadzoneSliderActive(true, false);
                    calibrationHandler.Val.SetDeadzoneSliderActive(true, true);
                }
                else
                {
                    calibrationHandler.Val.SetDeadzoneInUI(PedalCalibration.InnerDeadzone, 0);
                    calibrationHandler.Val.SetDeadzoneInUI(PedalCalibration.OuterDeadzone, 0);
                    calibrationHandler.Val.SetDeadzoneSliderActive(false, false);
                    calibrationHandler.Val.SetDeadzoneSliderActive(false, true);
                }

                count += 1;
            }

        }

    }
}
