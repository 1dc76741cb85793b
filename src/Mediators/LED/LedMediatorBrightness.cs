/*
 * Runs a settings sub-panel of brightness sliders, one row per LED zone (wheelbase, pedals,
 * steering wheel buttons, shift lights, flag lights, handbrake, shifter, idle mode). Init hooks
 * each slider's change and drag-end callbacks to a list of actions that receives the zone and an
 * end-of-drag flag, and it registers UpdateBrightness in that list. A slider move then writes a
 * raw brightness into a static field of the matching LED mediator, switches the LED master into a
 * state that shows the change and, at drag end, calls ProfilesUpdated. In the other direction, a
 * profile change reloads every slider from the current LED profile, or from the mediators' live
 * values, and a device change shows or hides rows by what is connected. Enabling the panel saves
 * the flag demo state and forces it on; disabling restores it and stops any running demo timer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Display.Profile;
using Mediators.Handbrake;
using Mediators.LedRendering;
using Mediators.Shifter;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.Localization;

namespace Mediators.LED
{
    /// <summary>
    /// Rows are looked up by zone with First, so every zone a method touches needs an entry in
    /// settingExplainerHandlers, or First throws InvalidOperationException.
    /// </summary>
    [System.Serializable]
    public class LedMediatorBrightness : SubPanelMediatorBase
    {
        /// <summary>
        /// Actions called with (zone, isOnEnd) on slider events: isOnEnd is false while the value
        /// changes and true when a drag ends. AddOnBrightnessUpdatedAction appends to this list.
        /// </summary>
        private System.Collections.Generic.List<System.Action<BrightnessZone, bool>> brightnessUpdatedActions =
            new System.Collections.Generic.List<System.Action<BrightnessZone, bool>>();

        /// <summary>
        /// Inspector-set map from zone to the UI row holding its slider. A duplicated key gets
        /// callbacks registered twice in Init, but lookups with First only ever reach the first
        /// entry.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler>>
            settingExplainerHandlers;

        /// <summary>
        /// Raw brightness range behind the 0..1 sliders. Loading normalizes stored values against
        /// these bounds, and CalculateBrightnessValue converts slider values back, so changing
        /// either bound moves where a stored value lands on the slider.
        /// </summary>
        public float rawRangeMin = 0.1f;
        public float rawRangeMax = 1f;

        /// <summary>
        /// Button row title used when the current wheel has no absolute encoders; WheelButtonTitle
        /// is used otherwise.
        /// </summary>
        [SerializeField] private LocalizedString InitiumWheelButtonTitle;

        [SerializeField] private LocalizedString WheelButtonTitle;

        /// <summary>
        /// Flag demo state captured when the panel opens, so closing the panel can put it back.
        /// </summary>
        private bool greenFlagState;

        /// <summary>
        /// Handle of the 5 second shift light demo timer; kept so a new slider event can stop the
        /// running timer before starting another, and so disable can end the demo.
        /// </summary>
        private Coroutine shiftlightDemo;
        private Coroutine idleModeDemo;

        public override void Init()
        {
            // On each value change, notifies the actions with isOnEnd false and returns the slider
            // label. The int cast truncates: 0.456 gives (int)45.6 = 45, shown as "45%", and 0.999
            // shows "99%".
            foreach (var handler in settingExplainerHandlers)
                handler.Val.sliderObject.GetComponent<SliderHandler>().AddToSliderDelegate((value) =>
                {
                    // The foreach variable is a fresh variable per iteration, so each lambda keeps
                    // its own row's zone.
                    brightnessUpdatedActions.RunActionListWithArguments(handler.Key, false);

                    return ((int)(value * 100)) + "%";
                });

            // Same callback for the end of a drag; passing true makes the update methods call
            // ProfilesUpdated once instead of on every intermediate value.
            foreach (var handler in settingExplainerHandlers)
                handler.Val.sliderObject.GetComponent<SliderHandler>().AddToSliderDelegateDragEnd((value) =>
                {
                    brightnessUpdatedActions.RunActionListWithArguments(handler.Key, true);

                    return ((int)(value * 100)) + "%";
                });


            // Registers this panel's handler that applies slider values to the LED mediators.
            AddOnBrightnessUpdatedAction(UpdateBrightness);

            // Every LED profile change reloads all sliders through OnProfileChange.
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // Any device change rechecks which zone rows are visible and which button row title
            // applies.
            QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;
        }

        /// <summary>
        /// Puts the saved flag demo state back and ends the demos so LEDs do not keep showing them
        /// after the panel closes. Stopping the shift light timer early skips its own StopAutoRpm
        /// call, so StopAutoRpm is called here directly.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            LedMediatorMaster.Instance.SetFlagDemoState(greenFlagState);
            if (shiftlightDemo != null)
            {
                CoroutineHandler.StopCoroutineExternal(shiftlightDemo);
                MediatorSteeringWheelMaster.GetShiftLightsMediator().StopAutoRpm();
                shiftlightDemo = null;
            }

            // Stopping the idle timer means its switch back to IdleNoEffects does not run from
            // here.
            if (idleModeDemo != null)
                CoroutineHandler.StopCoroutineExternal(idleModeDemo);
        }

        public override void OnSubPanelEnable()
        {
            // Read before forcing the state on, otherwise disable would restore true instead of
            // the real prior value.
            greenFlagState = LedMediatorMaster.Instance.GetFlagDemoState();
            LedMediatorMaster.Instance.SetFlagDemoState(true);

            // The panel starts in IdleNoEffects; slider events then switch to Game, Menu or Idle
            // to show the zone being changed.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
        }

        /// <summary>
        /// Does nothing; slider values are loaded in OnProfileChange.
        /// </summary>
        public override void GetSavedSettings()
        {
        }

        /// <summary>
        /// Every row is rechecked on each event, not only the changed device; the event arguments
        /// are not read.
        /// </summary>
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            SetWheelbaseBrightnessState();
            SetPedalsBrightnessState();
            SetSteeringWheelButtonsBrightnessState();
            SetSteeringWheelShiftLightsBrightnessState();
            SetSteeringWheelFlagLightsBrightnessState();
            SetWheelButtonBrightnessTitle();
            SetHandbrakeBrightnessState();
            SetShifterBrightnessState();
        }

        void SetWheelButtonBrightnessTitle()
        {
            // Uses FirstOrDefault, unlike the First lookups elsewhere, and returns early when the
            // row or the current wheel is null.
            var handler = settingExplainerHandlers
                .FirstOrDefault(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Val;
            var wheel = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel();

            if (handler == null || wheel == null)
                return;

            // A wheel with an empty AbsoluteEncoders list gets the alternate title; any encoder
            // count above zero gets WheelButtonTitle.
            if (wheel.HIODevice.AbsoluteEncoders.Count == 0)
            {
                handler.SetTitle(InitiumWheelButtonTitle);
                return;
            }

            handler.SetTitle(WheelButtonTitle);
        }

        void SetWheelbaseBrightnessState()
        {
            // The row is shown only when a wheelbase exists, is connected and has LEDs; && stops
            // at the first false, so a null wheelbase never reaches the member calls.
            var showBrightness = WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null
                                 && WheelbaseDataMediator.GetCurrentSimSportsWheelbase().connected
                                 && WheelbaseDataMediator.GetCurrentSimSportsWheelbase().HasLEDs();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.WHEELBASE).Val.gameObject
                .SetActive(showBrightness);
        }

        void SetPedalsBrightnessState()
        {
            // Same three-step test for the current pedal set.
            var showBrightness = MediatorPedalsMaster.CurrentPedal != null
                                 && MediatorPedalsMaster.CurrentPedal.connected
                                 && MediatorPedalsMaster.CurrentPedal.HasLEDs();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.PEDALS).Val.gameObject
                .SetActive(showBrightness);
        }

        void SetHandbrakeBrightnessState()
        {
            var showBrightness = MediatorHandbrakeMaster.CurrentHandbrake != null &&
                                 MediatorHandbrakeMaster.CurrentHandbrake.connected &&
                                 MediatorHandbrakeMaster.CurrentHandbrake.HasLeds();
            // The handbrake row is deactivated in every case, whatever the device state.
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.HANDBRAKE).Val.gameObject
                .SetActive(false);
        }

        void SetShifterBrightnessState()
        {
            var showBrightness = MediatorShifterMaster.CurrentShifter != null &&
                                 MediatorShifterMaster.CurrentShifter.connected &&
                                 MediatorShifterMaster.CurrentShifter.HasLeds();
            // The shifter row is likewise deactivated in every case.
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.SHIFTER).Val.gameObject
                .SetActive(false);
        }

        void SetSteeringWheelButtonsBrightnessState()
        {
            // Same null, connected and LED test on the current steering wheel, using its button
            // LED check.
            var showBrightness = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().connected
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel()
                                     .HasButtonLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Val.gameObject
                .SetActive(showBrightness);
        }

        void SetSteeringWheelShiftLightsBrightnessState()
        {
            // Same test using the wheel's shift light LED check.
            var showBrightness = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().connected
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel()
                                     .HasShiftLightLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Val.gameObject
                .SetActive(showBrightness);
        }

        void SetSteeringWheelFlagLightsBrightnessState()
        {
            // Same test using the wheel's flag light LED check.
            var showBrightness = MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel() != null
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel().connected
                                 && MediatorSteeringWheelMaster.GetCurrentSimSportsSteeringWheel()
                                     .HasFlagLightsLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Val.gameObject
                .SetActive(showBrightness);
        }

        /// <summary>
        /// Reloads each configured row; zones with no case in SetSliderValue are left unchanged.
        /// </summary>
        void OnProfileChange()
        {
            foreach (var handler in settingExplainerHandlers)
                SetSliderValue(handler.Key);
        }

        /// <summary>
        /// Dispatches to the per-zone loader; the four device zones share the overload below, the
        /// others read wheel or idle fields.
        /// </summary>
        void SetSliderValue(BrightnessZone zone)
        {
            switch (zone)
            {
                case BrightnessZone.WHEELBASE:
                    SetSliderValueWheelbase();
                    break;
                case BrightnessZone.PEDALS:
                    SetSliderValuePedals();
                    break;
                case BrightnessZone.STEERINGWHEEL_BUTTONS:
                    SetSliderValueSteeringwheelButtons();
                    break;
                case BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS:
                    SetSliderValueSteeringwheelShiftLights();
                    break;
                case BrightnessZone.STEERINGWHEEL_FLAGLIGHTS:
                    SetSliderValueSteeringwheelFlagLights();
                    break;
                case BrightnessZone.SHIFTER:
                    SetSliderValueShifter();
                    break;
                case BrightnessZone.HANDBRAKE:
                    SetSliderValueHandbrake();
                    break;
                case BrightnessZone.IDLE_MODE:
                    SetSliderValueIdleMode();
                    break;
            }
        }

        /// <summary>
        /// Takes the profile's idleModeBrightness when the profile has data, else the live
        /// LedMediatorMaster value, and normalizes it against the raw range.
        /// </summary>
        private void SetSliderValueIdleMode()
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.IDLE_MODE).Val.sliderObject.GetComponent<SliderHandler>();
            var data = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            var brightnessFloat = LedMediatorMaster.IdleModeBrightness;
            if (data != null && !data.IsNull())
                brightnessFloat = data.idleModeBrightness;

            var normalizedValue = NormalizationUtil
                .GetNormalizedValue(brightnessFloat, rawRangeMin, rawRangeMax, false);
            BrightnessSlider.SetSliderValue(normalizedValue, true, false);
            
            var desiredState = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode); 
            // The slider stays visible but is not interactable while the idle mode setting is OFF.
            BrightnessSlider.SetInteractable(desiredState != DeviceIdleModeEffect.OFF);
        }

        private void SetSliderValueSteeringwheelFlagLights()
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Val.sliderObject
                .GetComponent<SliderHandler>();
            var data = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            // The live mediator value is the fallback when the profile holds no data.
            var brightnessFloat = LedMediatorSteeringWheel.brightnessFlagLeds;
            if (data != null && !data.IsNull())
                brightnessFloat = data.steeringwheelBrightnessZoneFlag;

            var normalizedValue = NormalizationUtil
                .GetNormalizedValue(brightnessFloat, rawRangeMin, rawRangeMax, false);
            BrightnessSlider.SetSliderValue(normalizedValue, true, false);
        }

        private void SetSliderValueSteeringwheelShiftLights()
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Val.sliderObject
                .GetComponent<SliderHandler>();
            var data = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            // Same fallback pattern for the shift light LEDs.
            var brightnessFloat = LedMediatorSteeringWheel.brightnessRpmLeds;
            if (data != null && !data.IsNull())
                brightnessFloat = data.steeringwheelBrightnessZoneRev;

            var normalizedValue = NormalizationUtil
                .GetNormalizedValue(brightnessFloat, rawRangeMin, rawRangeMax, false);
            BrightnessSlider.SetSliderValue(normalizedValue, true, false);
            // Unlike the flag light loader, this also pushes the normalized value to the wheel
            // master.
            MediatorSteeringWheelMaster.Instance.SetShiftLightBrightness(normalizedValue);
        }

        private void SetSliderValueSteeringwheelButtons()
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Val.sliderObject
                .GetComponent<SliderHandler>();
            var data = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            var brightnessFloat = LedMediatorSteeringWheel.brightnessButtonLeds;
            if (data != null && !data.IsNull())
                brightnessFloat = data.steeringwheelBrightnessZoneButtons;

            var normalizedValue = NormalizationUtil
                .GetNormalizedValue(brightnessFloat, rawRangeMin, rawRangeMax, false);
            BrightnessSlider.SetSliderValue(normalizedValue, true, false);
            // The button loader also pushes the normalized value to the wheel master.
            MediatorSteeringWheelMaster.Instance.SetButtonBrightness(normalizedValue);
        }

        private void SetSliderValueWheelbase()
        {
            SetSliderValue(BrightnessZone.WHEELBASE, SimDeviceType.Wheelbase, LedMediatorWheelbase.BrightnessLeds);
        }

        private void SetSliderValuePedals()
        {
            SetSliderValue(BrightnessZone.PEDALS, SimDeviceType.Pedal, LedMediatorPedals.BrightnessLeds);
        }

        private void SetSliderValueHandbrake()
        {
            SetSliderValue(BrightnessZone.HANDBRAKE, SimDeviceType.Handbrake, LedMediatorHandbrake.BrightnessLeds);
        }

        private void SetSliderValueShifter()
        {
            SetSliderValue(BrightnessZone.SHIFTER, SimDeviceType.GearShifter, LedMediatorShifter.BrightnessLeds);
        }

        /// <summary>
        /// Loader shared by wheelbase, pedals, handbrake and shifter. Without profile data the
        /// mediator's value is used. With data, a missing entry for the device type leaves the
        /// nullable null and it becomes 1, not the mediator value: a profile with no Pedal entry
        /// loads the slider at the normalized position of raw 1.
        /// </summary>
        private void SetSliderValue(BrightnessZone brightnessZone, SimDeviceType deviceType,
            float mediatorBrightness)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == brightnessZone).Val.sliderObject
                .GetComponent<SliderHandler>();
            var data = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            float? brightnessFloat = mediatorBrightness;

            if (data != null && !data.IsNull())
                brightnessFloat = data.deviceDefaultBrightness.FirstOrDefault(x => x.Key == deviceType)?.Val;

            if (brightnessFloat == null)
                brightnessFloat = 1;

            var normalizedValue = NormalizationUtil
                .GetNormalizedValue(brightnessFloat.Value, rawRangeMin, rawRangeMax, false);
            BrightnessSlider.SetSliderValue(normalizedValue, true, false);

            // The null-conditional covers a null data object; null data or no entry for the device
            // type makes the toggle default to true.
            bool? ledToggleDesired = data?.deviceDefaultLedToggle.FirstOrDefault(x => x.Key == deviceType)?.Val;
            if (ledToggleDesired == null)
                ledToggleDesired = true;

            var deviceIsFlying = LedMediatorMaster.GetDeviceAnyAssistsState(deviceType);

            // Interactable when LEDs are toggled on or any assist is active for the device type:
            // toggle false with assist true still gives an interactable slider.
            BrightnessSlider.SetInteractable(ledToggleDesired.Value || deviceIsFlying);
        }

        /// <summary>
        /// Receives every slider event. Each branch writes the raw value into a mediator field,
        /// picks an LED state that shows the change, and calls ProfilesUpdated when isOnEnd is
        /// true. A zone with no case here has no effect.
        /// </summary>
        public void UpdateBrightness(BrightnessZone zone, bool isOnEnd)
        {
            switch (zone)
            {
                case BrightnessZone.WHEELBASE:
                    UpdateBrightnessWheelbase(isOnEnd);
                    break;
                case BrightnessZone.PEDALS:
                    UpdateBrightnessPedals(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_BUTTONS:
                    UpdateBrightnessSteeringwheelButtons(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS:
                    UpdateBrightnessSteeringwheelShiftLights(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_FLAGLIGHTS:
                    UpdateBrightnessSteeringwheelFlagLights(isOnEnd);
                    break;
                case BrightnessZone.HANDBRAKE:
                    UpdateBrightnessHandbrake(isOnEnd);
                    break;
                case BrightnessZone.IDLE_MODE:
                    UpdateBrightnessIdleMode(isOnEnd);
                    break;
            }
        }

        private void UpdateBrightnessIdleMode(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.IDLE_MODE).Val.sliderObject.GetComponent<SliderHandler>();
            // Converts the slider's 0..1 value back to the raw range before storing it.
            LedMediatorMaster.IdleModeBrightness = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            // Shows the Idle state and restarts the 5 second timer on every event, so during a
            // drag the demo lasts until 5 seconds after the last change.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);
            if (idleModeDemo != null)
                CoroutineHandler.StopCoroutineExternal(idleModeDemo);
            idleModeDemo = CoroutineHandler.StartCoroutineExternal(IdleModeDemoTimer());

            // Only the drag-end event calls ProfilesUpdated.
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Returns the LEDs to IdleNoEffects once the 5 seconds pass without a newer event
        /// restarting the timer.
        /// </summary>
        IEnumerator IdleModeDemoTimer()
        {
            yield return new WaitForSeconds(5f);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
        }

        private void UpdateBrightnessSteeringwheelFlagLights(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Val.sliderObject
                .GetComponent<SliderHandler>();
            // Written to a static field, so the value is shared beyond this panel instance.
            LedMediatorSteeringWheel.brightnessFlagLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            // Switches to Game and replays the flag demo on each event so the new flag brightness
            // is visible.
            LedMediatorMaster.Instance.PlaySteeringWheelFlagDemo();
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        private void UpdateBrightnessSteeringwheelShiftLights(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Val.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorSteeringWheel.brightnessRpmLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            // Menu state plus automatic RPM makes the shift lights run; the timer below stops the
            // RPM 5 seconds after the latest event.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Menu);
            MediatorSteeringWheelMaster.GetShiftLightsMediator().StartAutoRpm();
            if (shiftlightDemo != null)
                CoroutineHandler.StopCoroutineExternal(shiftlightDemo);
            shiftlightDemo = CoroutineHandler.StartCoroutineExternal(ShiftlightDemoTimer());
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Ends the automatic RPM demo; OnSubPanelDisable calls StopAutoRpm itself when it cancels
        /// this timer.
        /// </summary>
        IEnumerator ShiftlightDemoTimer()
        {
            yield return new WaitForSeconds(5f);
            MediatorSteeringWheelMaster.GetShiftLightsMediator().StopAutoRpm();
        }

        private void UpdateBrightnessSteeringwheelButtons(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Val.sliderObject
                .GetComponent<SliderHandler>();
            // Buttons only switch the state to Game; no demo or timer runs for them.
            LedMediatorSteeringWheel.brightnessButtonLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        public void UpdateBrightnessWheelbase(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.WHEELBASE).Val.sliderObject.GetComponent<SliderHandler>();
            // Same write-then-Game pattern for the wheelbase.
            LedMediatorWheelbase.BrightnessLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        public void UpdateBrightnessPedals(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.PEDALS).Val.sliderObject.GetComponent<SliderHandler>();
            // Same write-then-Game pattern for the pedals.
            LedMediatorPedals.BrightnessLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);

            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        public void UpdateBrightnessHandbrake(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.HANDBRAKE).Val.sliderObject.GetComponent<SliderHandler>();
            LedMediatorHandbrake.BrightnessLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

            // Reapplies the current base color through SetBaseColor after the brightness field
            // changes.
            LedMediatorHandbrake.SetBaseColor(LedMediatorHandbrake.BaseColor);

            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        public void UpdateBrightnessShifter(bool isOnEnd)
        {
            var BrightnessSlider = settingExplainerHandlers
                .First(x => x.Key == BrightnessZone.SHIFTER).Val.sliderObject.GetComponent<SliderHandler>();
            LedMediatorShifter.BrightnessLeds = CalculateBrightnessValue(BrightnessSlider.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

            // Same base color reapply for the shifter.
            LedMediatorShifter.SetBaseColor(LedMediatorShifter.BaseColor);

            if (isOnEnd)
                LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Converts a 0..1 slider value into the rawRangeMin..rawRangeMax range through
        /// NormalizationUtil; every update method stores its result.
        /// </summary>
        public float CalculateBrightnessValue(float normalizedSliderValue)
        {
            return NormalizationUtil.GetRawValue(normalizedSliderValue, rawRangeMin, rawRangeMax);
        }

        /// <summary>
        /// Lets other code react to slider events with the zone and end flag; this class has no way
        /// to remove an added action.
        /// </summary>
        public void AddOnBrightnessUpdatedAction(System.Action<BrightnessZone, bool> action)
        {
            brightnessUpdatedActions.Add(action);
        }
    }
}
