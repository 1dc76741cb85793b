/*
 * Drives one pedal's calibration bar UI and keeps that pedal's calibration values as 0..1
 * fractions in a dictionary keyed by PedalCalibration. Init binds the pin, creates the deadzone
 * areas and hooks bar events. After that, SetInputData is fed each input sample and sends it
 * either to the regular display, which draws the deadzones and the output percentage, or, between
 * EnterCalibrationMode and StopCalibrationMode, to a learning pass that widens the recorded
 * minimum and maximum. Slider and button events update the dictionary and then call listener lists
 * registered through the Add methods, passing deadzones as whole percentages. GetFirmwareData and
 * GetUIData read the same dictionary back as 0..65535 or 0..100 integers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.Utils;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Handlers;
using Mediators.DataObjects;
using Mediators.Pedals;
using MyBox;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DictionaryUtils = Assets.Race_Hub_Scripts.Utils.DictionaryUtil;

namespace Handlers.Pedals
{
    /// <summary>
    /// Plain serializable class, so Unity stores it inline in its owning component, where
    /// calibrationBarHandler is assigned; it does nothing on its own and acts only when its owner
    /// calls it.
    /// </summary>
    [Serializable]
    public class PedalCalibrationDataHandler
    {
        /// <summary>
        /// Fractions 0..1 for each PedalCalibration; later code indexes it directly, so Init must
        /// fill the missing keys before any read.
        /// </summary>
        private Dictionary<PedalCalibration, float> _normalizedCalibrationDict =
            new Dictionary<PedalCalibration, float>();

        /// <summary>
        /// Callbacks told of deadzone changes while a slider moves, with the pin and the deadzone
        /// as a rounded whole percentage.
        /// </summary>
        private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderChangedActionList =
            new List<Action<PedalCalibration, PedalPin, ushort>>();

        /// <summary>
        /// Same shape, but called when a deadzone slider drag ends.
        /// </summary>
        private List<Action<PedalCalibration, PedalPin, ushort>> _deadzoneSliderDragEndActionList =
            new List<Action<PedalCalibration, PedalPin, ushort>>();

        /// <summary>
        /// Listeners for the calibrate button; each receives this handler's pin.
        /// </summary>
        private List<Action<PedalPin>> _calibrationButtonOnClickActionList =
            new List<Action<PedalPin>>();

        /// <summary>
        /// Listeners for the cancel button, given this handler's pin.
        /// </summary>
        private List<Action<PedalPin>> _cancelButtonOnClickActionList = new List<Action<PedalPin>>();

        [SerializeField]
        private CalibrationBarHandler calibrationBarHandler;

        private bool initialized;
        private PedalPin pedalPin;

        /// <summary>
        /// Maps each bar area to the index AddArea returned; the two deadzone areas follow Primary.
        /// </summary>
        private Dictionary<PedalInputArea, int> dictInputAreaIndex =
            new Dictionary<PedalInputArea, int>();

        /// <summary>
        /// Lowest and highest positions seen in the current calibration window, including the
        /// starting span added in EnterCalibrationMode; they bound the moving input dot.
        /// </summary>
        private float _calibrationRangeMin;
        private float _calibrationRangeMax;
        /// <summary>
        /// Threshold for the extended area; it starts one needed range above the calibration start
        /// and can move up to _calibrationRangeMax in SetCalibrationData.
        /// </summary>
        private float _calibrationRangeMinForExtendedArea;
        /// <summary>
        /// Span that MaxCalibration minus MinCalibration must reach before calibration counts as
        /// successful.
        /// </summary>
        private float _calibrationRangeNeeded;

        private bool _isCalibrating;
        /// <summary>
        /// While calibrating, true selects filtered input plus sensor-limit checks instead of raw
        /// input.
        /// </summary>
        private bool _extendedAnalogValues;

        /// <summary>
        /// Scratch fields reused by GetInputPercentageText.
        /// </summary>
        private int _inputThousandsPercentage;
        private float _inputTempPercentage;
        private string _inputString;

        /// <summary>
        /// Holds the last MaxCalibration drawn for the brake; -1 means nothing has been drawn since
        /// the last reset, which forces the next redraw.
        /// </summary>
        private float _lastValueNorm = -1f; // This is needed due to a Unity bug https://issuetracker.unity3d.com/issues/material-changes-are-not-reverted-when-state-changes


        /// <summary>
        /// Binds the pin, fills missing dictionary entries, adds the two deadzone areas to the bar
        /// and subscribes to its events. Calling it again adds two more areas and registers every
        /// callback a second time.
        /// </summary>
        public void Init(PedalPin pin)
        {
            pedalPin = pin;
            DictionaryUtils.PopulateMissingEnumEntriesWithDefault(_normalizedCalibrationDict);
            initialized = true;

            dictInputAreaIndex[PedalInputArea.Primary] = 0; // Main bar, always exists at index 0
            dictInputAreaIndex[PedalInputArea.DeadzoneLow] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);
            dictInputAreaIndex[PedalInputArea.DeadzoneHigh] = calibrationBarHandler.AddArea(ColorStyleNames.PRIMARYBACKGROUND);

            foreach (KeyValuePair<PedalInputArea, int> kvPair in dictInputAreaIndex)
            {
                // Collapses every area to zero width until the first input sample sizes them.
                calibrationBarHandler.SetArea(kvPair.Value, 0, 0);
            }

            SubscribeToCalibrationBarHandlerEvents();
        }

        /// <summary>
        /// Loads stored calibration from an analog pin. The unpadded bounds go to
        /// _calibrationRangeMin/Max, while MinCalibration and MaxCalibration are widened by the
        /// padding. The padding comes from pedalPin set in Init, not from the pin argument.
        /// Example: CalibrationMin 10000 with padding 1000 stores 9000 scaled against 0..65535.
        /// </summary>
        public void SetPedalCalibrationValues(AnalogPin pin)
        {
            var rangeInfo = GetPinRangeInfo(pedalPin);

            _calibrationRangeMin = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin, 0, 65535);
            _calibrationRangeMax = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax, 0, 65535);
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] =
                NormalizationUtil.GetNormalizedValue(pin.CalibrationMin - rangeInfo.CalibrationPaddingMinVal, 0,
                    65535);
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] =
                NormalizationUtil.GetNormalizedValue(pin.CalibrationMax + rangeInfo.CalibrationPaddingMaxVal, 0, 65535);

        }

        /// <summary>
        /// The device this bar shows, read from its master mediator: the pedals' here, another
        /// device's in a twin of this handler.
        /// </summary>
        protected virtual AnalogSettings CurrentAnalogSettings => MediatorPedalsMaster.CurrentPedal.AnalogSettings;

        /// <summary>
        /// False when there is no current pedal, so the unit is then left off the value text.
        /// </summary>
        protected virtual bool CurrentDeviceUsesBar => MediatorPedalsMaster.CurrentPedal?.UsesBar() ?? false;

        /// <summary>
        /// Virtual so a twin handler can supply another device's range info.
        /// </summary>
        protected virtual PedalCalibrationRangeInfo GetPinRangeInfo(PedalPin pin) => MediatorPedalsMaster.Instance.GetPedalPinRangeInfo(pin);

        /// <summary>
        /// The bottom slider maps to InnerDeadzone and the top slider to OuterDeadzone.
        /// </summary>
        private void SubscribeToCalibrationBarHandlerEvents()
        {
            calibrationBarHandler.AddCalibrationBarChangedAction(OnDeadzoneLowSliderChanged);
            calibrationBarHandler.AddCalibrationBarTopChangedAction(OnDeadzoneHighSliderChanged);
            calibrationBarHandler.AddCalibrationBarOnDragEndAction(OnDeadzoneLowSliderDragEnd);
            calibrationBarHandler.AddCalibrationBarTopOnDragEndAction(OnDeadzoneHighSliderDragEnd);
            calibrationBarHandler.AddButtonCalibrationClickedAction(OnCalibrationButtonOnClick);
            calibrationBarHandler.AddButtonCancelClickedAction(OnCancelButtonOnClick);


            // Both buttons also reset _lastValueNorm, so the brake max text and slider redraw on
            // the first calibration sample.
            calibrationBarHandler.AddButtonCalibrationClickedAction(ResetCurrentCalibrationMaxValue);
            calibrationBarHandler.AddButtonCancelClickedAction(ResetCurrentCalibrationMaxValue);
        }

        /// <summary>
        /// Stores the live bottom slider fraction and notifies change listeners with it as a whole
        /// percentage.
        /// </summary>
        private void OnDeadzoneLowSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            _deadzoneSliderChangedActionList.RunActionListWithArguments(PedalCalibration.InnerDeadzone, pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }

        private void OnDeadzoneHighSliderChanged(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            _deadzoneSliderChangedActionList.RunActionListWithArguments(PedalCalibration.OuterDeadzone, pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }

        /// <summary>
        /// Same storage as the live handler, but notifies the drag-end listeners.
        /// </summary>
        private void OnDeadzoneLowSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.InnerDeadzone] = value;
            _deadzoneSliderDragEndActionList.RunActionListWithArguments(PedalCalibration.InnerDeadzone, pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.InnerDeadzone));
        }

        private void OnDeadzoneHighSliderDragEnd(float value)
        {
            _normalizedCalibrationDict[PedalCalibration.OuterDeadzone] = value;
            _deadzoneSliderDragEndActionList.RunActionListWithArguments(PedalCalibration.OuterDeadzone, pedalPin,
                GetFirmwareDeadzoneData(PedalCalibration.OuterDeadzone));
        }

        /// <summary>
        /// Notifies listeners, then shows the calibration message with its title; the warning stays
        /// until SetCalibrationData sees enough range.
        /// </summary>
        private void OnCalibrationButtonOnClick()
        {
            _calibrationButtonOnClickActionList.RunActionListWithArguments(pedalPin);
            SetWarningMessageActive(true);
            SetTitleMessageActive(true);
        }

        private void OnCancelButtonOnClick()
        {
            _cancelButtonOnClickActionList.RunActionListWithArguments(pedalPin);
            // Deactivating the warning hides the whole message object, title included.
            SetWarningMessageActive(false);
        }

        /// <summary>
        /// Takes a percentage 0..100 and stores it as a fraction, so 25 becomes 0.25. Only the
        /// deadzones move a slider; min and max calibration are just stored. Any other type is
        /// stored first and then throws.
        /// </summary>
        public void SetDeadzoneInUI(PedalCalibration type, ushort value)
        {
            var normVal = NormalizationUtil.GetNormalizedValue(value, 0, 100);
            _normalizedCalibrationDict[type] = normVal;

            switch (type)
            {
                case PedalCalibration.InnerDeadzone:
                    calibrationBarHandler.SetValue(normVal);
                    break;
                case PedalCalibration.OuterDeadzone:
                    calibrationBarHandler.SetValue(normVal, topValue: true);
                    break;
                case PedalCalibration.MinCalibration:
                    break;
                case PedalCalibration.MaxCalibration:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Starts learning from the current position: the window runs from the present input to the
        /// present input plus the needed range times CalibrationStartRangeScale. MinCalibration is
        /// seeded with that high end and MaxCalibration with 0, so the first sample sets both to
        /// itself. Example: input 0.2, needed 0.3 and scale 1.5 give a window of 0.2..0.65, and
        /// calibration succeeds once the input reaches 0.5.
        /// </summary>
        public void EnterCalibrationMode(PedalCalibrationRangeInfo rangeInfo, bool extendedAnalogValues,
            PedalInputHolder pedalInputHolder)
        {
            _extendedAnalogValues = extendedAnalogValues;
            var inputValue = _extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw;
            var normalized = NormalizationUtil.GetNormalizedValue(inputValue, 0f, ushort.MaxValue);
            _calibrationRangeNeeded =
                NormalizationUtil.GetNormalizedValue(rangeInfo.CalibrationRangeNeeded, 0f, ushort.MaxValue);

            _calibrationRangeMin = normalized;
            _calibrationRangeMax = _calibrationRangeMin + _calibrationRangeNeeded * rangeInfo.CalibrationStartRangeScale;
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] = _calibrationRangeMax;
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0f;

            _calibrationRangeMinForExtendedArea = _calibrationRangeMin + _calibrationRangeNeeded;

            _isCalibrating = true;
        }

        /// <summary>
        /// Clears the extended area and sends later samples to SetRegularInput.
        /// </summary>
        public void StopCalibrationMode()
        {
            calibrationBarHandler.SetExtendedAreaFactor(0);
            _isCalibrating = false;
        }

        public void SetInputData(PedalInputHolder pedalInputHolder)
        {
            if (_isCalibrating)
                SetCalibrationData(pedalInputHolder);
            else
                SetRegularInput(pedalInputHolder);
        }

        /// <summary>
        /// Draws the bar outside calibration. innerDeadzone holds the gamepad output as a fraction,
        /// and outerDeadzone holds the point where the top deadzone starts; an OuterDeadzone of 0.1
        /// gives 0.9.
        /// </summary>
        private void SetRegularInput(PedalInputHolder pedalInputHolder)
        {
            var innerDeadzone = NormalizationUtil.GetNormalizedValue(pedalInputHolder.gamepad, 0, ushort.MaxValue);
            var outerDeadzone = 1f - _normalizedCalibrationDict[PedalCalibration.OuterDeadzone];

            float curveStartValueBasedOnDeadzone = innerDeadzone;
            // Zero output leaves the primary area empty; otherwise the output goes through
            // GetRawValue with the two deadzone bounds.
            if (innerDeadzone > 0)
                curveStartValueBasedOnDeadzone = NormalizationUtil.GetRawValue(innerDeadzone,
                    _normalizedCalibrationDict[PedalCalibration.InnerDeadzone], outerDeadzone,
                    false);

            // The primary area starts at the inner deadzone and never ends below it.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary],
                 _normalizedCalibrationDict[PedalCalibration.InnerDeadzone],
                 Mathf.Max(curveStartValueBasedOnDeadzone, _normalizedCalibrationDict[PedalCalibration.InnerDeadzone])
                );

            // The calibrated input drives the deadzone areas, while the gamepad output drives the
            // primary area and the text.
            float rawValue = NormalizationUtil.GetNormalizedValue(pedalInputHolder.calibrated, 0, ushort.MaxValue);

            // The low area fills with input only up to the inner deadzone.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0,
                Mathf.Min(_normalizedCalibrationDict[PedalCalibration.InnerDeadzone], rawValue));

            // The top area grows past its start only when the gamepad output is full; otherwise it
            // keeps zero width.
            if (innerDeadzone >= 1)
            {
                calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], outerDeadzone,
                    Mathf.Max(outerDeadzone, rawValue));
            }
            else
            {
                calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], outerDeadzone,
                    outerDeadzone);
            }

            SetInputTextString(GetInputPercentageText(innerDeadzone));
        }

        /// <summary>
        /// Formats a 0..1 fraction as a percent string. Values strictly between 0% and 1%, or
        /// between 99% and 100%, get one decimal so they never read as 0% or 100%; all others are
        /// truncated to a whole percent. Examples: 0.995 gives 99.5%, 0.0004 gives 0.1% after the
        /// bump, and 0.5 gives 50%.
        /// </summary>
        private string GetInputPercentageText(float percentage)
        {
            _inputTempPercentage = percentage * 100;
            _inputThousandsPercentage = (int) (percentage * 1000);

            // Bit more complicated than needed, but we don't want allocations.
            if (_inputTempPercentage is > 99 and < 100 or
                < 1 and > 0)
            {
                // We don't want to show exact 0% or 100%
                if (_inputThousandsPercentage == 0)
                    _inputThousandsPercentage++;

                // Invariant culture keeps a dot as the decimal separator.
                _inputString = (_inputThousandsPercentage / 10f).ToString(CultureInfo.InvariantCulture) + "%";
            }
            else
            {
                _inputString = ( (int)_inputTempPercentage).ToString() + "%";
            }

            return _inputString;
        }

        /// <summary>
        /// Handles one calibration sample: an optional sensor-limit reset, then widening of the
        /// window and of the learned min and max. Reaching the needed span enables the button and
        /// hides the warning; nothing here disables them again.
        /// </summary>
        public void SetCalibrationData(PedalInputHolder pedalInputHolder)
        {
            if (_extendedAnalogValues)
                CheckSensorValuesForCalibration(pedalInputHolder);

            var inputValue = _extendedAnalogValues ? pedalInputHolder.filtered : pedalInputHolder.raw;
            var normalized =
                NormalizationUtil.GetNormalizedValue(inputValue, 0f, ushort.MaxValue);

            // The window bounds the moving dot, while MinCalibration and MaxCalibration hold only
            // values actually reached.
            if (normalized < _calibrationRangeMin)
                _calibrationRangeMin = normalized;
            if (normalized > _calibrationRangeMax)
                _calibrationRangeMax = normalized;

            if (normalized < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] = normalized;
            if (normalized > _normalizedCalibrationDict[PedalCalibration.MaxCalibration])
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = normalized;

            bool calibrationSuccessfull = _normalizedCalibrationDict[PedalCalibration.MaxCalibration] -
                                          _normalizedCalibrationDict[PedalCalibration.MinCalibration] >=
                                          _calibrationRangeNeeded;
            if (calibrationSuccessfull)
            {
                SetButtonInteractable(true);
                SetWarningMessageActive(false);
            }


            // Input area (mooving dot) and setting current maximum calibration value indicator (divider) 
            var inputPosition = NormalizationUtil.GetNormalizedValue(normalized,
                _normalizedCalibrationDict[PedalCalibration.MinCalibration],
                _calibrationRangeMax,
                true);

            // Position of the learned maximum inside the same window, used for the primary area
            // and the max slider.
            var maxCalibrationPosition = NormalizationUtil.GetNormalizedValue(
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration],
                _normalizedCalibrationDict[PedalCalibration.MinCalibration], _calibrationRangeMax, true);

            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.Primary], 0,
                maxCalibrationPosition);
            // The deadzone areas are hidden during calibration.
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneLow], 0, 0);
            calibrationBarHandler.SetArea(dictInputAreaIndex[PedalInputArea.DeadzoneHigh], 0, 0);

            // When the input's position relative to the threshold is below the needed span, the
            // threshold moves up to the window top.
            if (NormalizationUtil.GetNormalizedValue(normalized, _calibrationRangeMinForExtendedArea, 1,
                    true) < _calibrationRangeNeeded)
                _calibrationRangeMinForExtendedArea = _calibrationRangeMax;

        

            SetCalibrationInputSliderValue(inputPosition);
            SetCalibrationInputSliderTextRangeValue(inputPosition, maxCalibrationPosition);

            // Only the brake shows pressure text and the learned maximum.
            if (pedalPin == PedalPin.Brake)
            {
                SetBrakePressureText(normalized);
                // The -1 start makes this pass right after a reset; after that it redraws when the
                // recorded value falls below the current max or below the slider position.
                if (_lastValueNorm < _normalizedCalibrationDict[PedalCalibration.MaxCalibration] ||
                    _lastValueNorm < maxCalibrationPosition || maxCalibrationPosition < _normalizedCalibrationDict[PedalCalibration.MinCalibration])
                {
                    SetCurrentMaxCalibrationText(_normalizedCalibrationDict[PedalCalibration.MaxCalibration]);
                    SetCurrentCalibrationMaxValue(maxCalibrationPosition);

                    _lastValueNorm = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];
                }
                
            }
        }

        /// <summary>
        /// When the device reports a different sensor limit, the learned value on that side is
        /// reset to its extreme so it is learned again: max goes to 0 and min to 1. The comparison
        /// is exact float equality.
        /// </summary>
        private void CheckSensorValuesForCalibration(PedalInputHolder pedalInputHolder)
        {
            var sensorMax = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMax, 0f, ushort.MaxValue);

            if (_normalizedCalibrationDict[PedalCalibration.SensorMax] != sensorMax)
            {
                _normalizedCalibrationDict[PedalCalibration.SensorMax] = sensorMax;
                _normalizedCalibrationDict[PedalCalibration.MaxCalibration] = 0f;
            }

            var sensorMin = NormalizationUtil.GetNormalizedValue(pedalInputHolder.sensorMin, 0f, ushort.MaxValue);

            if (_normalizedCalibrationDict[PedalCalibration.SensorMin] != sensorMin)
            {
                _normalizedCalibrationDict[PedalCalibration.SensorMin] = sensorMin;
                _normalizedCalibrationDict[PedalCalibration.MinCalibration] = 1f;
            }
        }


        /// <summary>
        /// Shows the learned MaxCalibration in brake units in the subtitle.
        /// </summary>
        public void SetMaxCalibrationSubTitleText(bool init = false)
        {
            float normalizedInput = _normalizedCalibrationDict[PedalCalibration.MaxCalibration];


            string subTextToDisplay = GetInputValueString(normalizedInput);
            calibrationBarHandler.subTitleInputText.text = subTextToDisplay;
        }

        /// <summary>
        /// Dim picks the subtle text style; otherwise the normal style is used.
        /// </summary>
        public void SetDimnessMaxCalibrationSubTitleText(bool dim)
        {
            calibrationBarHandler.subTitleInputText.color = dim ? ColorStyleUtil.Instance.GetColorFromStyle(ColorStyleNames.TEXTSUBTLE) : ColorStyleUtil.Instance.GetColorFromStyle(ColorStyleNames.TEXTNORMAL);
        }
        
        private float GetMaxCalibration()
        {
            // Hardcoded to only handle one pin for this stuff.
            return NormalizationUtil.GetNormalizedValue(MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins
                    .First(x => x.pinNumber == 1)
                    .CalibrationMax,
                0, ushort.MaxValue);
        }

        private float GetMinCalibration()
        {
            return NormalizationUtil.GetNormalizedValue(MediatorPedalsMaster.CurrentPedal.AnalogSettings.AnalogPins
                    .First(x => x.pinNumber == 1)
                    .CalibrationMin,
                0, ushort.MaxValue);
        }

        public void SetBrakePressureText(float normalizedInput)
        {
            calibrationBarHandler.valueInputSliderText.text = GetInputValueString(normalizedInput);
        }

        public void SetCurrentMaxCalibrationText(float normalizedInput)
        {
            calibrationBarHandler.currentMaxCalibrationText.text = GetInputValueString(normalizedInput);
        }

        /// <summary>
        /// Turns a fraction into a whole number within the range info's span, rounding half up and
        /// clamping negatives to 0. There is no upper clamp, so values above the span exceed 100.
        /// Example: 0.5 in 0.1..0.9 gives 50.5, returned as 50. A null rangeInfo is loaded for pin.
        /// </summary>
        private int GetNormalizedValueOfRange(float normalizedInput, PedalPin pin,
            PedalCalibrationRangeInfo rangeInfo = null)
        {
            if (rangeInfo == null)
                rangeInfo = MediatorPedalsMaster.Instance.GetPedalPinRangeInfo(pin);

            float value = ((normalizedInput - rangeInfo.CalibrationRangeMin) /
                           (rangeInfo.CalibrationRangeMax - rangeInfo.CalibrationRangeMin) * 100f) + 0.5f;

            if (value < 0)
                value = 0;

            return ((int) value);
        }

        /// <summary>
        /// Always uses the brake's range info. If the learned low bound is below its minimum, the
        /// range shifts down by the difference and keeps its width, so 0.1..0.9 with a learned low
        /// of 0.05 becomes 0.05..0.85. Appends " bar" for devices that use it.
        /// </summary>
        private string GetInputValueString(float normalizedInput)
        {
            var rangeInfo = GetPinRangeInfo(PedalPin.Brake);
            float paddingPart = 0f;
            if (_calibrationRangeMin < rangeInfo.CalibrationRangeMin)
            {
                paddingPart = rangeInfo.CalibrationRangeMin - _calibrationRangeMin;
                rangeInfo.CalibrationRangeMin = _calibrationRangeMin;
            }

            rangeInfo.CalibrationRangeMax -= paddingPart;

            bool usesUnit = CurrentDeviceUsesBar;

            return string.Format("{0}",
                GetNormalizedValueOfRange(normalizedInput, PedalPin.Brake, rangeInfo)) +
            (usesUnit ? " bar" : "");
        }

        /// <summary>
        /// The argument is an index into AnalogPins. The warning shows when a response curve is
        /// active and its last point is below 65535. Last throws on an empty curve.
        /// </summary>
        public void CheckPedalMapWarning(int pedalPin)
        {
            var responseCurveActive = CurrentAnalogSettings.AnalogPins[pedalPin].ResponseCurveActive;
            var lastPedalMapValue = CurrentAnalogSettings.AnalogPins[pedalPin].ResponseCurve.Last();

            if (responseCurveActive && lastPedalMapValue < ushort.MaxValue)
            {
                SetPedalMapsWarningActive(true);
                return;
            }

            SetPedalMapsWarningActive(false);
        }
        
        private void SetPedalMapsWarningActive(bool state)
        {
            calibrationBarHandler.SetPedalMapsWarningActive(state);
        }

        private void SetCalibrationInputSliderValue(float value)
        {
            calibrationBarHandler.SetInputSliderValue(value);
        }

        private void SetCalibrationInputSliderTextRangeValue(float value, float maxRange)
        {
            calibrationBarHandler.SetInputSliderValueTextFadeRange(value, maxRange);
        }

        private void ResetCurrentCalibrationMaxValue()
        {
            _lastValueNorm = -1f;
        }

        private void SetCurrentCalibrationMaxValue(float value)
        {
            calibrationBarHandler.SetCurrentMaxCalibrationSliderValue(value);
        }

        public void SetCanvasGroupState(bool state)
        {
            calibrationBarHandler.SetCanvasGroupState(state);
        }

        public void SetButtonText(string text, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonText(text, cancelButton);
        }


        public void SetInputTextActive(bool state)
        {
            calibrationBarHandler.SetInputValueTextActive(state);
        }

        public void SetCurrentMaxValueTextActive(bool state)
        {
             // Only the brake shows the current max text.
             if (pedalPin == PedalPin.Brake)
                 calibrationBarHandler.SetCurrentMaxCalibrationTextActive(state);
        }

        private void SetInputTextString(string s)
        {
            calibrationBarHandler.SetInputValueString(s);
        }

        public void SetButtonActive(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonActive(state, cancelButton);
        }

        public void SetButtonInteractable(bool state, bool cancelButton = false)
        {
            calibrationBarHandler.SetButtonInteractable(state, cancelButton);
        }

        public void SetDeadzoneSliderText(string str, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetValueString(str, deadzoneMaxSlider);
        }

        public void SetDeadzoneSliderActive(bool state, bool deadzoneMaxSlider = false)
        {
            calibrationBarHandler.SetSliderActive(state, deadzoneMaxSlider);
        }

        public void SetCalibrationInputSliderActive(bool state)
        {
            calibrationBarHandler.SetInputSliderActive(state);
        }

        public void SetCalibrationInputSliderTextActive(bool state)
        {
            // Its fine if the indicator is active, but we don't want the text of it
             if (pedalPin == PedalPin.Brake)
                calibrationBarHandler.SetInputSliderTextActive(state);
        }


        /// <summary>
        /// Shows or hides the whole message object; the extra text appears only for a brake on a
        /// pedal that uses bar. Hiding also hides the title.
        /// </summary>
        public void SetWarningMessageActive(bool state)
        {
            calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);


            if (state && pedalPin == PedalPin.Brake && MediatorPedalsMaster.CurrentPedal.UsesBar())
            {
                //text that tells how far is mechanical zone non bar and bar pedals
                calibrationBarHandler.calibrationMessageHandler.messageText.gameObject.SetActive(true);
                return;
            }

            //text that tells how far is mechanical zone non bar and bar pedals
            calibrationBarHandler.calibrationMessageHandler.messageText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Toggles the shared message object as well, so turning the title off also hides the
        /// warning.
        /// </summary>
        public void SetTitleMessageActive(bool state)
        {
            calibrationBarHandler.calibrationMessageHandler.gameObject.SetActive(state);

            if (state)
            {
                calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(true);
                return;
            }

            calibrationBarHandler.calibrationMessageHandler.titleText.gameObject.SetActive(false);
        }

        /// <summary>
        /// Handles deadzones only, as a percent rounded half up, so 0.127 gives 13; other types
        /// give 0.
        /// </summary>
        private ushort GetFirmwareDeadzoneData(PedalCalibration type)
        {
            if (type != PedalCalibration.InnerDeadzone && type != PedalCalibration.OuterDeadzone)
                return 0;

            return (ushort) ((_normalizedCalibrationDict[type] * 100) + 0.5f);
        }

        /// <summary>
        /// Scales to 0..65535, rounding half up, so 0.5 gives 32768.
        /// </summary>
        public ushort GetFirmwareData(PedalCalibration type)
        {
            return (ushort)((_normalizedCalibrationDict[type] * ushort.MaxValue) + 0.5f);
        }

        /// <summary>
        /// Truncates to a percent, so 0.129 gives 12.
        /// </summary>
        public int GetUIData(PedalCalibration type)
        {
            return (int) (_normalizedCalibrationDict[type] * 100);
        }

        public void SetCalibrationBarGameObjectActive(bool state)
        {
            calibrationBarHandler.gameObject.SetActive(state);
        }

        /// <summary>
        /// Listeners are kept in the order they were added, with no removal; duplicates are kept.
        /// </summary>
        public void AddOnDeadzoneChangedAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderChangedActionList.Add(action);
        }

        public void AddOnDeadzoneDragEndAction(Action<PedalCalibration, PedalPin, ushort> action)
        {
            _deadzoneSliderDragEndActionList.Add(action);
        }

        public void AddCalibrationButtonOnClickAction(Action<PedalPin> action)
        {
            _calibrationButtonOnClickActionList.Add(action);
        }

        public void AddCancelButtonOnClickAction(Action<PedalPin> action)
        {
            _cancelButtonOnClickActionList.Add(action);
        }
    }
}
