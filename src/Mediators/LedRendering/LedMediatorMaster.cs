/*
 * Decides each frame which state the LED output is in and drives idle effects and LED camera
 * rendering from that state. Update first derives the current state from the quit flag, whether a
 * sim is running, window focus, the desired state and the chosen idle effect. It then turns idle
 * effect GameObjects on or off and toggles rendering on the LED cameras only when the allowed flag
 * changes. UI panel calls set the desired state and pass sub-panel enable and disable calls on to
 * four sub-panel mediators that are initialised in Start. Idle brightness goes from the slider
 * into a static field, and on drag end the Default LED profile is rebuilt. Static members read
 * through Instance, so they need the singleton to exist.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using Display.Profile;
using Assets.Race_Hub_Scripts.Services.SimData;
using Mediators.LED;
using MyBox;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Serialization;


namespace Mediators.LedRendering
{
    /// <summary>
    /// Singleton that the LED config panel and other code reach through static members. It also
    /// implements IMasterMediator for panel and sub-panel events.
    /// </summary>
    public class LedMediatorMaster : SingletonMonoBehaviour<LedMediatorMaster>, IMasterMediator
    {
        [SerializeField] ContentPanelHandler _contentPanelHandler;
        
        [FormerlySerializedAs("ledCarAssistsMediator")] [SerializeField] LedMediatorCarAssists ledMediatorCarAssists;
        [SerializeField] Mediators.LED.LedMediatorBase ledMediatorBase;
        [SerializeField] Mediators.LED.LedMediatorBrightness ledMediatorBrightness;
        [SerializeField] Mediators.LED.LedMediatorIdleMode ledMediatorIdleMode;
        
        /// <summary>
        /// These two flags only feed isRunning. One applies in builds and the other in the editor.
        /// </summary>
        [SerializeField] bool useLEDRenderingInBuild;
        [SerializeField] bool useLEDRenderingInEditor;
        
        [SerializeField] DeviceIdleModeEffect deviceIdleModeEffect;
        /// <summary>
        /// Each entry pairs an idle effect with the GameObject that shows it. For Random, the index
        /// is drawn with the integer Random.Range, so the list order matters.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> idleEffects;
        /// <summary>
        /// Recomputed every frame by CheckMediatorState. Any value set in the inspector is
        /// overwritten on the first Update.
        /// </summary>
        [SerializeField] LedMediatorState _mediatorStateCurrent;
        /// <summary>
        /// The state the UI asks for. CheckMediatorState only uses it when no quit, running sim,
        /// focus loss or None effect takes priority.
        /// </summary>
        [SerializeField] LedMediatorState mediatorStateDesired = LedMediatorState.Idle;
        /// <summary>
        /// Written each frame in CheckMediatorAndLedRenderStates. It is true only while playing and
        /// the build or editor flag for the current environment is set.
        /// </summary>
        public static bool isRunning;
        /// <summary>
        /// Set by OnSettingChanged and cleared at the end of every Update, so a setting change is
        /// acted on in a single frame.
        /// </summary>
        bool deviceLedIdleModeChanged = false;
        /// <summary>
        /// Tracks whether idle effects were last activated or deactivated. This keeps
        /// CheckMediatorAndLedRenderStates from switching them again every frame.
        /// </summary>
        bool deviceLedIdleRunning = false;
        public static LedMediatorState MediatorStateCurrent
        {
            get => Instance._mediatorStateCurrent;
            private set => Instance._mediatorStateCurrent = value;
        }
        public static bool RenderIdleMode { get; private set; }

        [SerializeField] SliderHandler idleModeBrightnessSlider;
        /// <summary>
        /// Holds a raw brightness value within ledMediatorBrightness.rawRangeMin to rawRangeMax,
        /// not the normalized 0 to 1 slider value.
        /// </summary>
        public static float    IdleModeBrightness = 1.0f;
        
        [SerializeField] List<SimDeviceClass> deviceClassesLedAllowed;
        [SerializeField] List<CameraRendererCameraIdentifier> ledRenderCameras;
        /// <summary>
        /// Starts true, so the first Update only touches the cameras if rendering should be off.
        /// </summary>
        private bool ledRenderAllowed = true;

        /// <summary>
        /// Set to true by CO_waitForColorOnQuit two end-of-frame waits after that coroutine starts.
        /// </summary>
        public bool hasSetColorOnQuit = false;
        
        readonly List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();
        
        /// <summary>
        /// Passed to SetStartIndex in UpdateMenuPanel so the content panel knows whether the LED
        /// panel is open.
        /// </summary>
        [SerializeField, ReadOnly] bool panelActivated;
        
        
        void Awake()
        {
            panelActivated = false;
        }
        
        
        /// <summary>
        /// Setting subscriptions, slider delegates and sub-panel Init all happen here. Sub-panel
        /// events before Start find an empty list.
        /// </summary>
        void Start()
        {
            LEDEffectService.AddEffectUpdatedAction(ProfilesUpdated);

            deviceIdleModeEffect = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            // A stored value that is not a defined member of the enum falls back to Random and is
            // written back to settings.
            if (!System.Enum.IsDefined(typeof(DeviceIdleModeEffect), deviceIdleModeEffect))
            {
                deviceIdleModeEffect = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, deviceIdleModeEffect);
            }
            
            // The returned string is the slider label. The int cast truncates, so 0.456 shows as
            // "45%".
            idleModeBrightnessSlider.AddToSliderDelegate((float value) =>
            {
                OnIdleModeBrightnessSliderDrag(value);
                return $"{(int) (value * 100)}%";
            });
            idleModeBrightnessSlider.AddToSliderDelegateDragEnd((float value) =>
            {
                OnIdleModeBrightnessSliderDragEnd(value);
                return $"{(int) (value * 100)}%";
            });
            
            SettingsManager.RaceHubSettingChangedEvent += OnSettingChanged;
            
            // Turns off every idle effect object and clears deviceLedIdleRunning. The first Update
            // in the Idle state then activates the chosen effect.
            DeactivateDeviceLedIdleMode();
            
            _subPanelMediators.Clear();
            _subPanelMediators.Add(ledMediatorBase);
            _subPanelMediators.Add(ledMediatorBrightness);
            _subPanelMediators.Add(ledMediatorCarAssists);
            _subPanelMediators.Add(ledMediatorIdleMode);

            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                subPanelMediator.Init();
            }
            // The order here sets the order in which GetSavedSettings and the sub-panel event
            // loops visit the mediators.
            mediatorStateDesired = LedMediatorState.Idle;
            
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            
            QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += DeviceChanged;
        }
        
        
        void DeviceChanged(object sender, DeviceChangedEventArgs e)
        {
            CheckIdleModeActiveState();
        }
        
        
        void Update()
        {
            // Runs first so the idle-mode change check and the render flag below use this frame's
            // state.
            CheckMediatorAndLedRenderStates();

            // If the idle mode effect has changed check if LEDs are in idle and need an update. Otherwise, deactivate any effects that are running.
            if (deviceLedIdleModeChanged && deviceIdleModeEffect != DeviceIdleModeEffect.None && MediatorStateCurrent == LedMediatorState.Idle)
                ActivateDeviceLedIdleMode();
            else if (deviceLedIdleModeChanged && deviceIdleModeEffect == DeviceIdleModeEffect.None)
                DeactivateDeviceLedIdleMode();

            deviceLedIdleModeChanged = false;
            // Camera rendering is allowed in Game, or in Idle with an effect other than None.
            // IdleNoEffects and Quitting turn it off.
            bool newState = ((MediatorStateCurrent == LedMediatorState.Idle && deviceIdleModeEffect != DeviceIdleModeEffect.None) || MediatorStateCurrent == LedMediatorState.Game);
            if (newState != ledRenderAllowed)
            {
                ledRenderAllowed = newState;
                CameraRenderer.SetRenderAllowedStateForCameras(ledRenderCameras, ledRenderAllowed);
            }
        }
        
        
        /// <summary>
        /// While the panel is open the desired state becomes IdleNoEffects, so idle effects stop
        /// while the user edits LEDs.
        /// </summary>
        public void OnPanelEnable()
        {
            panelActivated = true;
            ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
            GetSavedSettings();

            // The idle button is made interactable as soon as a connected device with LEDs is
            // found. Each earlier device without LEDs sets it false first. With no connected
            // devices the loop body never runs and the button keeps its previous state.
            foreach (var deviceKeyValue in QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.ConnectedSimSportsDevices)
            {
                if (deviceKeyValue.Value.HasLeds())
                {
                    ledMediatorIdleMode.idleMenuButton.SetInteractable(true);
                    return;
                }
                ledMediatorIdleMode.idleMenuButton.SetInteractable(false);
            }
        }
        
        
        public void OnPanelDisable()
        {
            panelActivated = false;
            ChangeDesiredMediatorState(LedMediatorState.Idle);
        }
        
        
        /// <summary>
        /// Matches the shown GameObject against each sub-panel mediator's subPanel. Mediators with
        /// no subPanel are skipped.
        /// </summary>
        public void OnSubPanelEnable(GameObject subPanel)
        {
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                if (subPanelMediator.subPanel == null)
                    continue;
                
                if (subPanelMediator.subPanel.Equals(subPanel))
                    subPanelMediator.OnSubPanelEnable();
            }
        }
        
        
        public void OnSubPanelDisable(GameObject subPanel)
        {
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                if (subPanelMediator.subPanel == null)
                    continue;
                
                if (subPanelMediator.subPanel.Equals(subPanel))
                    subPanelMediator.OnSubPanelDisable();
            }
        }
        
        
        void GetSavedSettings()
        {
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                subPanelMediator.GetSavedSettings();
            }
        }
        
        
        /// <summary>
        /// Chooses which LED sub-panel the LEDCONFIG content panel opens on.
        /// </summary>
        public void UpdateMenuPanel(bool defaultLEDActive)
        {
            MenuPanel newPanel = defaultLEDActive ? MenuPanel.LEDBase : MenuPanel.LEDBrightness; // LEDBase is for the default LED config + Rev strip, 
                                                                                                 // while LEDBrightness is for everything else
            _contentPanelHandler.SetStartIndex(ContentPanelType.LEDCONFIG, newPanel.EnumToInt(), panelActivated);
        }
        
        
        /// <summary>
        /// Called when LEDEffectService reports an effect update and when a brightness drag ends.
        /// It rebuilds a profile from the current setup under the id "Default", stores it, then
        /// makes it both current and default.
        /// </summary>
        public static void ProfilesUpdated()
        {
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> profile = LEDEffectService.Instance.BuildProfileFromCurrentSetup();
            profile.id = "Default";
            ProfileManagerHandler.LED.UpdateOrAddProfile(profile, false);
            
            ProfileManagerHandler.LED.SetCurrentProfile(0); // Set the current profile to the default
            ProfileManagerHandler.LED.SetDefaultProfileToCurrent();
        }
        
        
        void OnProfileChange()
        {
            SetIdleModeBrightness();
            SetIdleModeBrightnessSlider();
        }
        
        
        /// <summary>
        /// If the current profile has no single serializables, or they report null,
        /// IdleModeBrightness keeps its previous value.
        /// </summary>
        void SetIdleModeBrightness()
        {
            var profile = ProfileManagerHandler.LED.GetCurrentProfile();

            DefaultLEDSerializables serializables = profile.GetSerializablesSingle();
            
            if (serializables == null || serializables.IsNull())
                return;
            
            IdleModeBrightness = serializables.idleModeBrightness;
        }
        
        
        void SetIdleModeBrightnessSlider()
        {
            // Converts the raw brightness back to the slider's normalized scale. The slider is
            // disabled while the idle effect is None.
            var normalizedValue = NormalizationUtil.GetNormalizedValue(IdleModeBrightness, ledMediatorBrightness.rawRangeMin, ledMediatorBrightness.rawRangeMax);
            idleModeBrightnessSlider.SetInteractable(deviceIdleModeEffect != DeviceIdleModeEffect.None);
            idleModeBrightnessSlider.SetSliderValue(normalizedValue);
        }
        
        
        /// <summary>
        /// Updates the live value while dragging without touching the profile. Saving is left to
        /// drag end.
        /// </summary>
        void OnIdleModeBrightnessSliderDrag(float brightness)
        {
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
        }
        
        
        void OnIdleModeBrightnessSliderDragEnd(float brightness)
        {
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
            ProfilesUpdated();
        }
        
        
        void CheckMediatorAndLedRenderStates()
        {
            CheckMediatorState();
            
            // Quitting matches none of these branches, so idle effects stay as they were when
            // quitting began.
            if (MediatorStateCurrent == LedMediatorState.Game && deviceLedIdleRunning)
                DeactivateDeviceLedIdleMode();
            else if (MediatorStateCurrent == LedMediatorState.Idle && !deviceLedIdleRunning)
                ActivateDeviceLedIdleMode();
            else if(MediatorStateCurrent == LedMediatorState.IdleNoEffects && deviceLedIdleRunning)
                DeactivateDeviceLedIdleMode();
            
            if ((useLEDRenderingInBuild && !Application.isEditor) || (Application.isEditor && useLEDRenderingInEditor))
            {
                if (Application.isPlaying)
                    isRunning = true;
                else
                    isRunning = false;
            }
            else
                isRunning = false;
        }
        
        
        /// <summary>
        /// Stops running LED effects and switches every idle object off before one is turned on.
        /// deviceLedIdleRunning is set even when no entry matches the current effect.
        /// </summary>
        void ActivateDeviceLedIdleMode()
        {
            LEDEffectService.StopEffects();
            DeactivateDeviceLedIdleMode();
            
            foreach (var effectKVPair in idleEffects)
            {
                if (effectKVPair.Key == deviceIdleModeEffect)
                {
                    if (deviceIdleModeEffect == DeviceIdleModeEffect.Random)
                    {
                        // The integer overload excludes the max, so with five entries this picks
                        // index 1, 2 or 3.
                        int randomEffectIndex = Random.Range(1, idleEffects.Count-1);
                        idleEffects[randomEffectIndex].Val.gameObject.SetActive(true);
                        break;
                    }
                    
                    effectKVPair.Val.gameObject.SetActive(true);
                    break;
                }
            }

            deviceLedIdleRunning = true;
        }
        
        
        void DeactivateDeviceLedIdleMode()
        {
            foreach (var effectKVPair in idleEffects)
            {
                effectKVPair.Val.gameObject.SetActive(false);
            }

            deviceLedIdleRunning = false;
        }
        
        
        /// <summary>
        /// Checks run in priority order: quitting, then a running sim, then lost focus, then the
        /// desired state. For example, an unfocused window with the effect None gives Quitting, and
        /// with any other effect gives IdleNoEffects.
        /// </summary>
        void CheckMediatorState()
        {
            if (ApplicationQuitManager.IsQuitting == true)
                MediatorStateCurrent = LedMediatorState.Quitting;
            else if (GlobalData.IsASimRunning)
                MediatorStateCurrent = LedMediatorState.Game;
            else if (Application.isFocused == false)
                MediatorStateCurrent = deviceIdleModeEffect != DeviceIdleModeEffect.None ? LedMediatorState.IdleNoEffects : LedMediatorState.Quitting;
            else if (mediatorStateDesired == LedMediatorState.Idle && deviceIdleModeEffect == DeviceIdleModeEffect.None)
                MediatorStateCurrent = LedMediatorState.IdleNoEffects;
            else
                MediatorStateCurrent = mediatorStateDesired; // We are in whatever state is desired.
            
            
            // Idle is only reached when the effect is not None, because Idle with None was mapped
            // to IdleNoEffects above.
            RenderIdleMode = MediatorStateCurrent == LedMediatorState.Idle && deviceIdleModeEffect != DeviceIdleModeEffect.None;
        }


        /// <summary>
        /// Once the desired state is Quitting, later requests are ignored, so the app cannot leave
        /// quitting through the UI.
        /// </summary>
        public static void ChangeDesiredMediatorState(LedMediatorState newState)
        {
            if(Instance.mediatorStateDesired == LedMediatorState.Quitting)
                return;
            
            Instance.mediatorStateDesired = newState;
        }


        /// <summary>
        /// Takes an int so UI events can call it. The int is cast straight to LedMediatorState.
        /// </summary>
        public void ChangeDesiredMediatorStateFromUI(int newState)
        {
            ChangeDesiredMediatorState((LedMediatorState) newState);
        }
        
        
        /// <summary>
        /// Ignores other settings and values equal to the current effect. Otherwise it records the
        /// new effect and flags Update to act on it.
        /// </summary>
        void OnSettingChanged(object sender, RaceHubSettingChangedEventArgs args)
        {
            if (!args.Setting.Equals(RaceHubSettingsEnum.LedIdleMode))
                return;
            
            DeviceIdleModeEffect newValue = (DeviceIdleModeEffect) args.Value;
            
            if (newValue == deviceIdleModeEffect)
                return;
            
            deviceIdleModeEffect = newValue;
            deviceLedIdleModeChanged = true;
        }
        
        
        public static List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> GetDeviceIdleEffects()
        {
            return Instance.idleEffects;
        }


        /// <summary>
        /// Linear search of the inspector list. It returns false when the list is empty or the
        /// class is not in it.
        /// </summary>
        public static bool CheckIfDeviceLEDEffectAllowed(SimDeviceClass simDeviceClass)
        {
            bool isDeviceLEDEffectAllowed = false;
            foreach (var deviceClass in Instance.deviceClassesLedAllowed)
            {
                if (simDeviceClass == deviceClass)
                {
                    isDeviceLEDEffectAllowed = true;
                    break;
                }
            }
            
            return isDeviceLEDEffectAllowed;
        }
        /// <summary>
        /// Same LED device scan as in OnPanelEnable, run whenever the device manager reports a
        /// mediator device change.
        /// </summary>
        void CheckIdleModeActiveState()
        {
            foreach (var deviceKeyValue in QuavaVex.SimSportsDevices.Manager.GlobalDeviceManager.ConnectedSimSportsDevices)
            {
                if (deviceKeyValue.Value.HasLeds())
                {
                    ledMediatorIdleMode.idleMenuButton.SetInteractable(true);
                    return;
                }
                ledMediatorIdleMode.idleMenuButton.SetInteractable(false);
            }
        }
        
        public static bool GetDeviceAnyAssistsState(SimDeviceType deviceType)
        {
            return Instance.ledMediatorCarAssists.GetDeviceAnyCarAssistsState(deviceType);
        }


        public bool GetFlagDemoState()
        {
            return ledMediatorCarAssists.GetGreenFlagState();
        }


        public void SetFlagDemoState(bool state)
        {
            ledMediatorCarAssists.SetGreenFlagState(state);
        }
        
        
        public void PlaySteeringWheelFlagDemo()
        {
            ledMediatorCarAssists.PlaySteeringWheelGreenFlagDemo();
        }


        public static DeviceIdleModeEffect GetCurrentIdleEffect()
        {
            return Instance.deviceIdleModeEffect;
        }
        
        
        /// <summary>
        /// Waits for the end of two frames before setting hasSetColorOnQuit on the singleton
        /// instance.
        /// </summary>
        public IEnumerator CO_waitForColorOnQuit()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Instance.hasSetColorOnQuit = true;
        }
    }


    [System.Serializable]
    public class GameObjectAndName
    {
        public GameObject gameObject;
        public string displayName;
    }
}
