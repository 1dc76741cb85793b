/*
 * Drives what the wheel display shows and keeps its settings in the current display profile. Every
 * layout is instantiated through SpawnCanvasLayout, under a canvas or 3D root. That method swaps
 * in the off layout when the backlight is off and turns on the override flag for external layouts.
 * Each frame, CheckAndUpdateMediatorState moves between IDLE, READY and GAME layouts from the
 * sim's run and connection state. It does nothing while the settings panel is open or an override
 * is set. Touch swipes, the layout dropdown and profile changes all reach the display through the
 * selector or OnDisplayLayoutSelected, which persists the choice. Flag and car-assist
 * notifications are spawned into overlay roots and tracked in lists shared by the static methods,
 * which reach all state through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Display;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.Services.SimData;
using Mediators;
using Mediators.Display;
using MyBox;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public class MediatorDisplayLayout : SingletonMonoBehaviour<MediatorDisplayLayout>, Mediators.IMasterMediator
{
    [SerializeField] private MediatorDisplaySettings mediatorDisplaySettings;
    [SerializeField] private DisplayLayoutSelector displayLayoutSelector;
    /// <summary>
    /// Parent of 2D layouts; DestroyExistingLayouts empties it together with display3DRender.
    /// </summary>
    [SerializeField] private Transform displayCanvasRender;
    /// <summary>
    /// Overlay parents used by GetOverlayParent: flags go here, car assists into the next field,
    /// and every demo notification into the demo root.
    /// </summary>
    [SerializeField] private Transform displayCanvasRenderOverlay;
    [SerializeField] private Transform displayCanvasRenderOverlayCarAssists;
    [SerializeField] private Transform displayCanvasRenderOverlayDemo;
    [SerializeField] private Transform display3DRender;

    [SerializeField] private ToggleButtonHandler rotationalElementsToggle;
    [SerializeField] private ToggleButtonHandler flagNotificationToggle;
    [SerializeField] private ToggleButtonHandler CarAssistNotificationToggle;
    [SerializeField] private ToggleButtonHandler ScreenOnOffToggle;

    [SerializeField] private List<SliderHandler> brightnessSliders;
    [SerializeField] private CanvasGroup displaySettingsCanvasGroup;

    /// <summary>
    /// Fixed layouts spawned for the idle, sim-not-connected and backlight-off screens; they are
    /// chosen directly and not through the selector index.
    /// </summary>
    [SerializeField] private DisplayLayout displayLayoutIdle, displayLayoutReady, displayLayoutOff, displayLayoutSimhub;
    /// <summary>
    /// Selectable layouts, indexed by displayLayoutSelector.GetCurrentIndex(); any index used
    /// against it must be within 0..Count-1.
    /// </summary>
    [SerializeField] private List<DisplayLayout> displayLayouts;

    /// <summary>
    /// Notification type to prefab map; SpawnDisplayNotification instantiates every pair whose key
    /// matches, so two pairs of one type would spawn two instances.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplayNotificationType, DisplayLayoutNotificationHandler>>
        notificationTypes;

    /// <summary>
    /// Live, non-demo notifications keyed by data identifier. StopDisplayNotification leaves
    /// entries here; only DestroyAllNotifications clears them.
    /// </summary>
    [SerializeField]
    private List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>>
        currentNotifications = new List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>>();

    /// <summary>
    /// Handlers currently playing, maintained through AddToCurrentlyActiveNotifications and
    /// RemoveFromCurrentlyActiveNotifications; holds no duplicates.
    /// </summary>
    private List<DisplayLayoutNotificationHandler>
        currentlyActiveNotifications = new List<DisplayLayoutNotificationHandler>();

    [SerializeField] private TweenPlaylist playlistShiftLayoutDown;
    [SerializeField] private TweenPlaylist playlistShiftLayoutOriginal;

    [SerializeField] private DisplayLayout currentDisplayLayout;

    /// <summary>
    /// Normalized touch zones (fractions of the display), compared with TouchPositionStart. The
    /// back zone spans x &lt;= touchAreaBack.x, the forward zone x &gt;= touchAreaForward.x, both
    /// with y at or below their own y.
    /// </summary>
    [SerializeField] private Vector2 touchAreaBack;
    [SerializeField] private Vector2 touchAreaForward;
    [SerializeField] private TouchAreaHandler touchAreaHandler;
    [SerializeField] private List<CanvasGroup> fadeOutCanvasGroups;

    /// <summary>
    /// Seconds a single touch must be held before the touch-area overlay is shown.
    /// </summary>
    [SerializeField] private float timeForTouchAreaOverlay = 3.0f;


    [SerializeField] private Button displayInfoButton;

    /// <summary>
    /// Every instantiated notification, demos included, paired with its object;
    /// SetNotificationAsLastChild searches it.
    /// </summary>
    public List<SerializableKeyValuePair<DisplayNotificationData, GameObject>> listOfNotification;
    private DisplayLayoutMediatorState currentState;
    private readonly List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();
    /// <summary>
    /// While true, CheckAndUpdateMediatorState returns at once, so the shown layout is not replaced
    /// by state changes.
    /// </summary>
    private bool overrideState;
    public static SimSportsDisplay display;

    private string displayInfoPath;
    /// <summary>
    /// Cleared at the start of SpawnCanvasLayout and set at its end;
    /// CO_SetDisplayCameraRenderAllowedState waits on it.
    /// </summary>
    private bool layoutSpawned;
    private bool menuEnabled;

    /// <summary>
    /// ID of the last touch that opened the overlay, so one long press opens it only once.
    /// </summary>
    private int lastTouchID = int.MinValue;

    private void Start()
    {
        // RTT display rendering starts blocked; ReactToNewDisplay and OnScreenToggle turn it on.
        CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTDisplay, false);

        _subPanelMediators.Add(mediatorDisplaySettings);

        // The idle layout is instantiated with no frame skip before any selection handler exists.
        SpawnCanvasLayout(displayLayoutIdle, true, true);
        displayLayoutSelector.AddLayoutNamesToDropdown();
        displayLayoutSelector.SetCurrentLayoutIndexToMediator();

        // Registered after the dropdown is filled and its index pushed, so those two steps run
        // before this mediator reacts to selections.
        displayLayoutSelector.AddSelectionAction(index =>
        {
            OnDisplayLayoutSelected(index, displayLayoutSelector.GetCurrentName());
        });

        rotationalElementsToggle.AddToToggleButtonDelegate(OnRotationalElementToggle);
        flagNotificationToggle.AddToToggleButtonDelegate(OnFlagNotificationToggle);
        CarAssistNotificationToggle.AddToToggleButtonDelegate(OnCarAssistNotificationToggle);
        
        //Callback events
        ProfileManagerHandler.Display.AddProfileChangeAction(OnProfileUpdated);
        GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;

        // The display is captured here only if the master already has one; otherwise
        // ReactToNewDisplay assigns it when a display device is added.
        if (MediatorDisplayMaster.SimSportsDisplay != null)
        {
            display = MediatorDisplayMaster.SimSportsDisplay;
            MediatorDisplayMaster.SubscribeToTouchInput(OnTouchInput);
        }

        foreach (var slider in brightnessSliders)
        {
            // While dragging, brightness only goes to the device; the drag-end delegate uses the
            // default save = true and writes it to the profile.
            slider.AddToSliderDelegate(f => OnBrightnessChanged(f, false));
            slider.AddToSliderDelegateDragEnd(f => OnBrightnessChanged(f));
        }

        GraphicsOptimization.AddFocusChangeAction(OnWindowFocusChange);

        //Initialize
        mediatorDisplaySettings.Init();

        ScreenOnOffToggle.AddToToggleButtonDelegate(OnScreenToggle);
        // Saved backlight state drives both the on/off toggle and whether the settings controls
        // are interactable.
        var state = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle()
            .displayBacklightState;
        ScreenOnOffToggle.SetButtonState(state, true);

        SetInteractableOnDisplaySettings(state);

        displayInfoPath = SoftwareUpdateService.GetCommonDataPath() + "Display_Layout_Info.pdf";
        displayInfoButton.onClick.AddListener(OnDisplayInfoButtonClick);

        // Hovering any tracked UI element shows the back/forward touch overlay, and leaving hides
        // it.
        MouseHoverOverUI.OnAnyMouseEnter += HandleMouseEnter;
        MouseHoverOverUI.OnAnyMouseExit += HandleMouseExit;

        // Needs the display resolution, so it is skipped with no display and repeated in
        // ReactToNewDisplay.
        SetTouchAreaVisualSizes();
    }

    /// <summary>
    /// Converts the normalized zones to pixel sizes. Example: resolution 800x480, back (0.2, 0.3),
    /// forward (0.8, 0.3) gives the right area 160x144 and the left area (1-0.8)*800 = 160 by 144.
    /// The top fade is (1-(0.2+0.2))*800 = 480 by 144, and the bottom fade is 800 by (1-0.3)*480 =
    /// 336.
    /// </summary>
    private void SetTouchAreaVisualSizes()
    {
        if (display == null)
        {
            return;
        }

        touchAreaHandler.touchAreaRight.rectTransform.sizeDelta = new Vector2(touchAreaBack.x * display.DisplayResolution.X,
            touchAreaBack.y * display.DisplayResolution.Y);

        touchAreaHandler.touchAreaLeft.rectTransform.sizeDelta = new Vector2((1.0f - touchAreaForward.x) * display.DisplayResolution.X,
            touchAreaForward.y * display.DisplayResolution.Y);

        touchAreaHandler.backgroundFadeTop.rectTransform.sizeDelta = new Vector2((1.0f - (touchAreaBack.x + (1.0f - touchAreaForward.x))) * display.DisplayResolution.X,
            touchAreaBack.y * display.DisplayResolution.Y);

        touchAreaHandler.backgroundFadeBottom.rectTransform.sizeDelta = new Vector2(display.DisplayResolution.X, (1.0f - touchAreaForward.y) * display.DisplayResolution.Y);
    }

    /// <summary>
    /// A mediator that is gone takes no more device events.
    /// </summary>
    private void OnDestroy()
    {
        GlobalDeviceManager.MediatorDeviceChangedEvent -= OnDeviceChangedEvent;
    }

    private void Update()
    {
        // The layout state is re-evaluated every frame; most frames return early because the state
        // has not changed.
        CheckAndUpdateMediatorState();
    }

    /// <summary>
    /// EDITOR state with menuEnabled set pauses the per-frame state machine while the panel is
    /// open; GetSavedSettings force-spawns the saved layout.
    /// </summary>
    public void OnPanelEnable()
    {
        currentState = DisplayLayoutMediatorState.EDITOR;
        menuEnabled = true;

        GetSavedSettings();

        UpdateRotationalToggleActiveState();
    }

    /// <summary>
    /// For a non-external layout, SetMediatorOverrideState(false) leaves currentState at OVERRIDE.
    /// The next Update then differs from every target state and spawns the idle, ready or game
    /// layout. An external layout keeps its override and stays shown.
    /// </summary>
    public void OnPanelDisable()
    {
        currentState = DisplayLayoutMediatorState.IDLE;
        menuEnabled = false;
        
        if (!currentDisplayLayout.externalLayout)
        {
            SetMediatorOverrideState(false);
        }
    }

    public void OnSubPanelEnable(GameObject subPanel)
    {
        // Forwards to each registered sub-panel mediator whose subPanel is the given object;
        // mediators without a subPanel are skipped.
        foreach (var subPanelMediator in _subPanelMediators)
        {
            if (subPanelMediator.subPanel == null) continue;
            if (!subPanelMediator.subPanel.Equals(subPanel)) continue;
            subPanelMediator.OnSubPanelEnable();
        }
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {
        foreach (var subPanelMediator in _subPanelMediators)
        {
            if (subPanelMediator.subPanel == null) continue;
            if (!subPanelMediator.subPanel.Equals(subPanel)) continue;
            subPanelMediator.OnSubPanelDisable();
        }
    }

    private void GetSavedSettings()
    {
        // Without a connected display nothing is loaded, not even sub-panel settings.
        if (display == null) return;


        // Forced, so the saved layout is spawned even in IDLE or READY.
        OnProfileUpdated(true);
        
        // The device's own brightness, with 1 and 1000 as the raw range bounds, overrides the
        // slider values set from the profile just above. This happens only when the backlight is
        // on and the value differs.
        var savedBrightnessValue = NormalizationUtil.GetNormalizedValue(display.Brightness, 1f, 1000f, true, false);
        if (display.BacklightState == true && !Mathf.Approximately(savedBrightnessValue, brightnessSliders[0].SliderValue))
        {
            foreach (var sl in brightnessSliders) sl.SetSliderValue(savedBrightnessValue, true, false);
        }

        foreach (var mediator in _subPanelMediators) mediator.GetSavedSettings();
    }

    /// <summary>
    /// Profile-change callback; it does not force a spawn, so idle and ready screens stay up.
    /// </summary>
    private void OnProfileUpdated()
    {
        OnProfileUpdated(false);
    }

    /// <summary>
    /// Applies the current profile to the selector, sliders and toggles. A stored layout name takes
    /// precedence over the stored index.
    /// </summary>
    private void OnProfileUpdated(bool forceSpawn)
    {
        //Get data
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        
        //Set layout
        if (settings.layoutName.IsNullOrEmpty())
            SetCurrentLayout(settings.layoutIndex);
        else
            SetCurrentLayoutWithString(settings.layoutName);

        //Brightness
        foreach (var sl in brightnessSliders) sl.SetSliderValue(settings.displayBrightness, true, false);

        // GAME, OVERRIDE and EDITOR respawn the selected layout at once. IDLE and READY respawn
        // only when forceSpawn is set, so a profile change does not replace those screens.
        switch (currentState)
        {
            case DisplayLayoutMediatorState.GAME:
            case DisplayLayoutMediatorState.OVERRIDE:
            case DisplayLayoutMediatorState.EDITOR:
                SpawnCanvasLayout(Instance.displayLayouts[Instance.displayLayoutSelector.GetCurrentIndex()]);
                break;

            default:
                if (forceSpawn)
                    SpawnCanvasLayout(Instance.displayLayouts[Instance.displayLayoutSelector.GetCurrentIndex()]);
                break;
        }

        //Advanced
        rotationalElementsToggle.SetButtonState(settings.rotationalElements, true);
        flagNotificationToggle.SetButtonState(settings.flagNotifications, true);
        CarAssistNotificationToggle.SetButtonState(settings.carAssistNotifications, true);
    }

    private void OnScreenToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        // The profile is saved before any spawn, because SpawnCanvasLayout reads
        // displayBacklightState from it to decide whether to swap in the off layout.
        settings.displayBacklightState = state;
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
        SetInteractableOnDisplaySettings(state);
        if (state)
        {
            // Turning on restores the saved normalized brightness as a raw value with bounds 1 and
            // 1000, then shows the selected layout and re-enables RTT rendering.
            var brightnessRaw = (ushort)NormalizationUtil.GetRawValue(settings.displayBrightness, 1f, 1000f, true);
            display.SetBrightness(brightnessRaw);

            SpawnCurrentlySelectedLayout();

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTDisplay, true);
        }
        else
        {
            SetDisplayStateOff();
        }

        // The device backlight is switched last, after the on-screen layout matches the new state.
        display.DisplayCommunicationService.SetDisplayBacklightStateWithAction(state);
    }

    /// <summary>
    /// Clears live and demo notifications and spawns the off layout at once. RTT rendering is then
    /// stopped by the coroutine once the spawn has completed.
    /// </summary>
    private void SetDisplayStateOff()
    {
        DestroyAllNotifications();
        DestroyAllDemoNotifications();
        SpawnCanvasLayout(displayLayoutOff, true, true);
        CoroutineHandler.StartCoroutineExternal(CO_SetDisplayCameraRenderAllowedState(false));
    }

    private IEnumerator CO_SetDisplayCameraRenderAllowedState(bool state)
    {
        // SpawnCanvasLayout has already set the flag before this coroutine starts. Resetting it
        // here means a later wait needs a fresh spawn.
        yield return new WaitUntil(() => layoutSpawned);
        layoutSpawned = false;
        CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTDisplay, state);
    }

    private string OnBrightnessChanged(float value, bool save = true)
    {
        if (display != null)
        {
            // The normalized slider value goes to the device as a raw ushort, with 1 and 1000 as
            // the bounds given to NormalizationUtil.
            var rawValue = (ushort)NormalizationUtil.GetRawValue(value, 1f, 1000f, true);
            display.DisplayCommunicationService.SetDisplayBrightnessWithAction(rawValue);
        }

        if (!save) return string.Empty; //Don't save if ongoing drag, only on end.
        
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        // The stored value never drops below 0.001: a drag ending at 0 saves 0.001.
        value = Mathf.Clamp(value, 0.001f, 1.0f);
        settings.displayBrightness = value;
        profile.ReplaceSerializablesSingle(settings);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);

        return string.Empty;
    }

    /// <summary>
    /// Only persisted; the toggle state is read back through GetRotationalModeEnabled.
    /// </summary>
    private void OnRotationalElementToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        settings.rotationalElements = state;
        profile.ReplaceSerializablesSingle(settings);

        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
    }

    private void OnFlagNotificationToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        settings.flagNotifications = state;
        profile.ReplaceSerializablesSingle(settings);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
        // The demo respects the new state: IsNotificationTypeAllowed reads this toggle, so turning
        // it off only clears the demo overlay and spawns nothing.
        SpawnNotificationDemoOfType(DisplayNotificationType.FLAG);
    }

    private void OnCarAssistNotificationToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        settings.carAssistNotifications = state;
        profile.ReplaceSerializablesSingle(settings);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
        SpawnNotificationDemoOfType(DisplayNotificationType.CARASSIST);
    }

    private void OnDisplayInfoButtonClick()
    {
        Application.OpenURL(displayInfoPath);
    }

    /// <summary>
    /// Existing demo children are destroyed first. No demo is spawned while a sim is running or
    /// when no notification of the type is defined.
    /// </summary>
    private void SpawnNotificationDemoOfType(DisplayNotificationType type)
    {
        var notificationData = DisplayNotificationHandler.GetFirstNotificationOfType(type);
        foreach (Transform child in displayCanvasRenderOverlayDemo)
        {
            Destroy(child.gameObject);
        }
        
        if (notificationData != null && !GlobalData.IsASimRunning)
        {
            // The data's own type selects both the prefab and the overlay parent; demo mode sends
            // it to the demo root and plays its demo sequence.
            SpawnDisplayNotification(notificationData, notificationData.type, true);
        }
    }

    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {
        // Wheelbase presence only changes whether the rotational-elements toggle is usable.
        if (deviceChangedEventArgs.deviceIdentifier.DeviceType == SimDeviceType.Wheelbase)
        {
            switch (deviceChangedEventArgs.eventType)
            {
                case DeviceChangedEventType.Added:
                    SetRotationalToggleActiveState(true);
                    break;
                case DeviceChangedEventType.Removed:
                    SetRotationalToggleActiveState(false);
                    break;
            }
        }

        // Everything after this handles display devices only.
        if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Display)
        {
            return;
        }

        if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
        {
            GetSavedSettings();

            ReactToNewDisplay();
        }
        else
        {
            //Stop RTT Display render, otherwise we will have stutter while attaching a new display
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTDisplay, false);
            // On any non-Added display event, layouts are destroyed, touch input is dropped and
            // the override is cleared. The static display reference is reset only if the event's
            // device matches it.
            DestroyExistingLayouts();
            MediatorDisplayMaster.UnsubscribeFromTouchInput(OnTouchInput);
            SetMediatorOverrideState(false);
            if (display != null && deviceChangedEventArgs.deviceId == display?.GetDeviceHashId())
            {
                display = null;
            }
        }
    }

    /// <summary>
    /// Sets up a newly attached display: RTT on, IDLE state and intro video reset. The idle layout
    /// is spawned with a two-frame RTT skip, and the off screen follows if the device reports its
    /// backlight off.
    /// </summary>
    private void ReactToNewDisplay()
    {
        CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTDisplay, true);
        display = MediatorDisplayMaster.SimSportsDisplay;
        currentState = DisplayLayoutMediatorState.IDLE;

        WheelDisplayVideoHandler.ResetIntroPlayState();
        SpawnCanvasLayout(displayLayoutIdle, true, false);

        if (MediatorDisplayMaster.SimSportsDisplay.BacklightState == false)
            SetDisplayStateOff();

        SetTouchAreaVisualSizes();

        MediatorDisplayMaster.SubscribeToTouchInput(OnTouchInput);
    }

    private void OnTouchInput(TouchInput touchInput)
    {
        // Touches are ignored unless the shown layout is the selector's layout, compared by name.
        // Idle, ready and off screens therefore never react.
        var currentIndex = displayLayoutSelector.GetCurrentIndex();
        var currentLayoutName = displayLayouts[currentIndex].LayoutName;
        if (currentDisplayLayout.LayoutName != currentLayoutName)
        {
            return;
        }

        // Check if the touch input duration is greater than the overlay time and ID did not change
        if (touchInput.TouchDuration > timeForTouchAreaOverlay && touchInput.TouchID != lastTouchID)
        {
            lastTouchID = touchInput.TouchID; // Update last treated touchInput ID

            touchAreaButtonOnClick(true); // Execute the same action as clicking the button
        }
        
        // Release or drag end always hides the overlay, even after a long press opened it in the
        // same touch.
        if (touchInput.TouchInputType == TouchInputType.ButtonUp || touchInput.TouchInputType == TouchInputType.DragStop)
        {
            touchAreaButtonOnClick(false);
        }

        if (touchInput.TouchInputType != TouchInputType.ButtonUp)
        {
            return;
        }

        #region Backwards, Forwards

        // back marks a hit in either zone, and forward picks the direction. Example: with forward
        // (0.8, 0.3), a release whose touch started at (0.9, 0.1) sets both, so the index goes up
        // by one.
        var back = false;
        var forward = false;

        if (touchInput.TouchPositionStart.x <= touchAreaBack.x && touchInput.TouchPositionStart.y <= touchAreaBack.y)
            back = true;
        else if (touchInput.TouchPositionStart.x >= touchAreaForward.x &&
                 touchInput.TouchPositionStart.y <= touchAreaForward.y)
        {
            back = true;
            forward = true;
        }

        if (!back) return;

        ChangeToNextDisplayLayout(forward, currentIndex);

        #endregion
    }

    private void UpdateRotationalToggleActiveState()
    {
        SetRotationalToggleActiveState(WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null);
    }

    /// <summary>
    /// Wraps around both ends. With 5 layouts, index 4 forward gives 0 and index 0 backward gives
    /// 4. The new index is applied through the selector.
    /// </summary>
    private void ChangeToNextDisplayLayout(bool direction, int currentIndex)
    {
        var newIndex = currentIndex + (direction ? 1 : -1);
        //if we exceed the boundries, restart at the beginning of the list -> the last layout can be evaluated like a circular list (same for negative overflow)
        if (newIndex >= displayLayouts.Count) newIndex = 0;
        if (newIndex < 0) newIndex = displayLayouts.Count - 1;
        displayLayoutSelector.SelectLayoutWithIndex(newIndex, false);
    }

    private void OnWindowFocusChange(bool focus)
    {
        // If display panel is not active, do nothing
        if (!menuEnabled) return;

        // Otherwise, skip two frames of rendering so it doesn't hang the program
        CameraRenderer.SkipFrameForCamera(CameraRendererCameraIdentifier.RTTDisplay, 2);
    }

    /// <summary>
    /// Each state branch fires only on a change, so a layout is spawned once per transition, not
    /// every frame.
    /// </summary>
    private void CheckAndUpdateMediatorState()
    {
        if (overrideState)
        {
            return;
        }

        if (menuEnabled)
        {
            return;
        }

        // A selected external layout is spawned with the override set, so following frames return
        // at the first check.
        if (displayLayouts[displayLayoutSelector.GetCurrentIndex()].externalLayout) // if this is set as an external layout, set it as such
        {
            SpawnIdleOrExternalLayout();
        }

        // Sim running and connected gives GAME with the selected layout; running but not connected
        // gives READY; no sim gives IDLE.
        if (GlobalData.IsASimRunning && GlobalData.ConnectionInfo == ConnectionState.Connected &&
            currentState != DisplayLayoutMediatorState.GAME)
        {
            currentState = DisplayLayoutMediatorState.GAME;
            SpawnCurrentlySelectedLayout();
        }
        else if (GlobalData.IsASimRunning && GlobalData.ConnectionInfo != ConnectionState.Connected &&
                 currentState != DisplayLayoutMediatorState.READY)
        {
            currentState = DisplayLayoutMediatorState.READY;
            SpawnCanvasLayout(displayLayoutReady, true, true);
        }
        else if (!GlobalData.IsASimRunning && currentState != DisplayLayoutMediatorState.IDLE)
        {
            currentState = DisplayLayoutMediatorState.IDLE;
            SpawnIdleOrExternalLayout();
        }
    }

    /// <summary>
    /// External layouts are shown with the override on; otherwise the idle layout is shown and
    /// state and override are reset to IDLE and false.
    /// </summary>
    private void SpawnIdleOrExternalLayout()
    {
        var layout = displayLayouts[displayLayoutSelector.GetCurrentIndex()];
        if (layout.externalLayout)
        {
            // if this is set as an external layout, set it as such
            SpawnCanvasLayout(layout);
            SetMediatorOverrideState(true);
        }
        else
        {
            SpawnCanvasLayout(displayLayoutIdle, true, true);
            currentState = DisplayLayoutMediatorState.IDLE;
            overrideState = false;
        }
    }

    /// <summary>
    /// Releases a timed override. currentState stays OVERRIDE, so the next Update switches to
    /// whichever state applies.
    /// </summary>
    private IEnumerator HandleMediatorOverrideState(float overrideTime)
    {
        yield return new WaitForSeconds(overrideTime);
        overrideState = false;
    }

    private static void SettingsChanged()
    {
        SingletonMonoBehaviour<DisplayLayoutService>.Instance.BuildProfileFromCurrentSetup();
    }

    #region public

    /// <summary>
    /// Always sets OVERRIDE, even when clearing, which makes the next unblocked Update re-evaluate.
    /// A positive overrideTime also schedules automatic release; zero or below keeps the override
    /// until something clears it.
    /// </summary>
    public static void SetMediatorOverrideState(bool state, float overrideTime = -1f)
    {
        Instance.overrideState = state;
        Instance.currentState = DisplayLayoutMediatorState.OVERRIDE;
        if (overrideTime <= 0) return;
        CoroutineHandler.StartCoroutineExternal(Instance.HandleMediatorOverrideState(overrideTime));
    }

    /// <summary>
    /// Renders the selector's current layout without a frame skip and re-saves its index and name
    /// to the profile.
    /// </summary>
    public static void SpawnCurrentlySelectedLayout()
    {
        OnDisplayLayoutSelected(Instance.displayLayoutSelector.GetCurrentIndex(),
            Instance.displayLayoutSelector.GetCurrentName(), true);
    }

    /// <summary>
    /// Spawns the layout at the given index and saves both index and name. OnProfileUpdated prefers
    /// the name when it reloads. index must be valid for displayLayouts.
    /// </summary>
    public static void OnDisplayLayoutSelected(int index, string name, bool renderInstantly = false)
    {
        SpawnCanvasLayout(Instance.displayLayouts[index], renderInstantly: renderInstantly);
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var settings = profile.GetSerializablesSingle();
        settings.layoutIndex = index;
        settings.layoutName = name;
        profile.ReplaceSerializablesSingle(settings);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, true);
    }

    public static DisplayLayout SpawnCanvasLayout(DisplayLayout layout, bool destroyExisting = true, bool renderInstantly = false)
    {
        // Cleared for the duration of the spawn; see CO_SetDisplayCameraRenderAllowedState.
        Instance.layoutSpawned = false;
        // With the backlight off, whatever layout the caller asks for is replaced by the off
        // layout.
        if (ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle()
            .displayBacklightState == false)
            layout = Instance.displayLayoutOff;

        if (!renderInstantly)
        {
            // Skip RTT Display frames, otherwise we will have stutter while the layout changes
            CameraRenderer.SkipFrameForCamera(CameraRendererCameraIdentifier.RTTDisplay, 2);
        }
        
        // Each spawn clears the override; external layouts set it again below.
        Instance.overrideState = false;
        // Unity's Destroy takes effect at the end of the frame, so old and new layouts exist
        // together until then.
        if (destroyExisting) Instance.DestroyExistingLayouts();

        DisplayLayout currentLayout;
        if (layout.layout3D)
        {
            currentLayout = Instantiate(layout, Instance.display3DRender);
        }
        else
        {
            currentLayout = Instantiate(layout, Instance.displayCanvasRender);
        }
        
        // Fade canvas groups take effect only for external layouts. The rotational toggle's group
        // is touched only when a wheelbase is present.
        foreach (var canvasGroup in Instance.fadeOutCanvasGroups)
        {
            canvasGroup.enabled = currentLayout.externalLayout;
        }

        if (WheelbaseDataMediator.GetCurrentSimSportsWheelbase() != null)
            Instance.rotationalElementsToggle.canvasGroup.enabled = currentLayout.externalLayout;
        if (currentLayout.externalLayout)
            SetMediatorOverrideState(true);
        
        // Stored instance is what OnTouchInput and GetCurrentLayoutIndex compare against by
        // LayoutName.
        Instance.currentDisplayLayout = currentLayout;
        Instance.layoutSpawned = true;

        return currentLayout;
    }

    /// <summary>
    /// This list, and the tooltip and editable-state lists below, share displayLayouts order, so
    /// index i refers to the same layout in each.
    /// </summary>
    public static List<string> GetLayoutNames()
    {
        var nameList = new List<string>();
        foreach (var displayLayout in Instance.displayLayouts)
        {
            nameList.Add(displayLayout.LayoutName);
        }

        return nameList;
    }

    public static List<LocalizedString> GetLayoutTooltipTexts()
    {
        var nameList = new List<LocalizedString>();
        foreach (var displayLayout in Instance.displayLayouts)
        {
            nameList.Add(displayLayout.TooltipText);
        }

        return nameList;
    }

    public static List<bool> GetLayoutNamesEditableState()
    {
        var editableList = new List<bool>();
        foreach (var displayLayout in Instance.displayLayouts)
        {
            editableList.Add(displayLayout.GetEditableState());
        }

        return editableList;
    }

    /// <summary>
    /// Matches by name because currentDisplayLayout is an instantiated copy, and the first name
    /// match wins. If nothing is spawned or the name is in none of displayLayouts, an error is
    /// logged and -1 returned.
    /// </summary>
    public static int GetCurrentLayoutIndex()
    {
        for (var i = 0; i < Instance.displayLayouts.Count; i++)
        {
            if (Instance.currentDisplayLayout != null &&
                Instance.currentDisplayLayout.LayoutName == Instance.displayLayouts[i].LayoutName)
                return i;
        }

        ErrorInformer.AddErrorMessage("Active layout couldn't be found, are you sure you've instantiated one?");
        return -1;
    }

    private void DestroyExistingLayouts()
    {
        foreach (Transform child in displayCanvasRender)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in display3DRender)
        {
            Destroy(child.gameObject);
        }
    }

    public static void SetCurrentLayout(int index)
    {
        Instance.displayLayoutSelector.SelectLayoutWithIndex(index, true);
    }

    public static void SetCurrentLayoutWithString(string layoutName)
    {
        Instance.displayLayoutSelector.SelectLayoutWithString(layoutName, true);
    }

    /// <summary>
    /// Clears the live overlays and both tracking lists; demo overlays are left to
    /// DestroyAllDemoNotifications.
    /// </summary>
    public static void DestroyAllNotifications()
    {
        var tFlags = GetOverlayParent(DisplayNotificationType.FLAG, false);
        var tCarAssists = GetOverlayParent(DisplayNotificationType.CARASSIST, false);
        foreach (Transform child in tFlags.transform) Destroy(child.gameObject);
        foreach (Transform child in tCarAssists.transform) Destroy(child.gameObject);
        
        Instance.listOfNotification.Clear();
        Instance.currentNotifications.Clear();
    }

    public static void DestroyAllDemoNotifications()
    {
        // With demo set, GetOverlayParent returns the demo root for both types.
        var tFlags = GetOverlayParent(DisplayNotificationType.FLAG, true);
        var tCarAssists = GetOverlayParent(DisplayNotificationType.CARASSIST, true);
        foreach (Transform child in tFlags.transform) Destroy(child.gameObject);
        foreach (Transform child in tCarAssists.transform) Destroy(child.gameObject);
    }

    /// <summary>
    /// Demo takes precedence over type; any type other than FLAG and CARASSIST falls back to the
    /// flag overlay.
    /// </summary>
    private static Transform GetOverlayParent(DisplayNotificationType type, bool demo)
    {
        if (demo) return Instance.displayCanvasRenderOverlayDemo;
        switch (type)
        {
            case DisplayNotificationType.FLAG:
                return Instance.displayCanvasRenderOverlay;
            case DisplayNotificationType.CARASSIST:
                return Instance.displayCanvasRenderOverlayCarAssists;
        }

        return Instance.displayCanvasRenderOverlay;
    }

    public static void SpawnDisplayNotification(DisplayNotificationData notificationData, DisplayNotificationType notificationType, bool demo = false)
    {
        // Nothing is spawned while the backlight is off, when the type's toggle is off, or when a
        // live notification with the same identifier and type exists. Demos are never in
        // currentNotifications, so they never block a later spawn.
        if (!ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle().displayBacklightState)
            return;
        
        if (!IsNotificationTypeAllowed(notificationData.type) ||
            NotificationExists(notificationData.identifier, notificationData.type)) return;

        DoesHigherPriorityNotificationOfTypeExist(notificationData);

        // The parent comes from the data's type, while the prefab comes from the notificationType
        // argument.
        var parent = GetOverlayParent(notificationData.type, demo);

        foreach (var notification in Instance.notificationTypes)
        {
            if (notification.Key != notificationType) continue;
            SpawnNotification(notification.Val, notificationData, parent, demo);
        }
    }

    private static void SpawnNotification(DisplayLayoutNotificationHandler notificationObject,
        DisplayNotificationData notificationData, Transform parent, bool demo = false)
    {
        // Instantiate the notification prefab with all the rest of it's data and settings
        var notificationInstance = InstantiateNotification(notificationObject, notificationData, parent, demo);

        if (notificationInstance == null)
        {
            ErrorInformer.AddErrorMessage(
                "DisplayLayoutNotificationHandler instantiation failed. Make sure it's built correctly in the editor.");
            return;
        }
        
        // Only demos are played here; live instances are started by PopPermanentNotification.
        if (demo)
        {
            notificationInstance.PlayDemo();
        }
    }
    
    private static DisplayLayoutNotificationHandler InstantiateNotification(
        DisplayLayoutNotificationHandler notificationObject, DisplayNotificationData notificationData, Transform parent, bool demo)
    {
        // Each missing input logs an error and returns null, which SpawnNotification reports
        // again.
        if (notificationObject == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but handler was null.");
            return null;
        }

        if (notificationData == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but DisplayNotificationData was null.");
            return null;
        }

        if (parent == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but parent was null.");
            return null;
        }

        var notificationName = notificationData.GetDataName();
        var nameForObject = "Display Notification " + notificationName;
        
        var notificationInstance = Instantiate(notificationObject, parent);
        
        var newPair = new SerializableKeyValuePair<DisplayNotificationData, GameObject>
        {
            Key = notificationData, Val = notificationInstance.gameObject
        };

        // Demos are recorded here too, but only live instances go into currentNotifications below.
        Instance.listOfNotification.Add(newPair);

        notificationInstance.SetNotificationText(notificationName, "");
        notificationInstance.SetColor(notificationData.GetColor());
        notificationInstance.SetSprite(notificationData.sprite);
        notificationInstance.SetNonTintedSprite(notificationData.spriteNonTint);
        // Title and current value come from GameDataMediator for the data identifier, with DEFAULT
        // and -1 as the lookup arguments.
        notificationInstance.SetText(GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(notificationData.identifier),
            GameDataMediator.GetGameDataString(notificationData.identifier, DictEnums.DEFAULT, -1));
        notificationInstance.priority = notificationData.priority;
        
        var currentNotification =
            new SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>(
                notificationData.identifier,
                notificationInstance);
        
        if (!demo) Instance.currentNotifications.Add(currentNotification);
        
        notificationInstance.gameObject.name = nameForObject;
        return notificationInstance;
    }

    /// <summary>
    /// True only for a live notification of the same type with strictly higher priority that has
    /// not reached END; equal priority gives false.
    /// </summary>
    public static bool DoesHigherPriorityNotificationOfTypeExist(DisplayNotificationData notificationData)
    {
        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Val.priority > notificationData.priority &&
                notification.Val.type == notificationData.type &&
                notification.Val.currentState != LayoutNotificationStates.END) return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the toggle buttons, which OnProfileUpdated keeps in line with the profile; other types
    /// are always allowed.
    /// </summary>
    private static bool IsNotificationTypeAllowed(DisplayNotificationType type)
    {
        switch (type)
        {
            case DisplayNotificationType.FLAG:
                return GetFlagNotificationsEnabled();
            case DisplayNotificationType.CARASSIST:
                return GetCarAssistNotificationsEnabled();
            default:
                return true;
        }
    }

    /// <summary>
    /// Every live entry with this identifier gets its text refreshed and is replayed from START.
    /// When requested, the text is the localized override string with the current value.
    /// </summary>
    public static void PopPermanentNotification(DisplayNotificationData displayNotificationData)
    {
        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Key != displayNotificationData.identifier) continue;

            if (displayNotificationData.overrideNotificationDataTextString)
                notification.Val.SetNotificationText(displayNotificationData.overrideDataTextString.GetLocalizedString(),
                    GameDataMediator.GetGameDataString(displayNotificationData.identifier, DictEnums.DEFAULT, -1));
            else
                notification.Val.SetNotificationText(displayNotificationData.identifier);

            notification.Val.Play(LayoutNotificationStates.START, true);
        }
    }

    /// <summary>
    /// Ends the flag notifications with this identifier and resumes the highest-priority active
    /// flag among the rest, but only if it ranks below the ended one. Example: end priority 5 with
    /// active others at 2 and 3 resumes 3; an active other at 7 is not resumed. Non-flag entries
    /// are skipped.
    /// </summary>
    public static void StopDisplayNotification(GameDataIdentifier identifier)
    {
        var endNotificationList = new List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>>();

        DisplayLayoutNotificationHandler lowerHandlerPriority = null;
        var priorityInt = 0;
        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Val.type != DisplayNotificationType.FLAG)
            {
                continue;
            }

            //check if its being ended
            if (notification.Key == identifier)
            {
                priorityInt = notification.Val.priority;
                endNotificationList.Add(notification);
                notification.Val.Play(LayoutNotificationStates.END, false);
                continue;
            }

            // Keeps the highest-priority active candidate seen so far; an equal priority does not
            // replace it.
            if (lowerHandlerPriority != null && lowerHandlerPriority.priority >= notification.Val.priority)
            {
                continue;
            }
            
            if (Instance.currentlyActiveNotifications.Contains(notification.Val))
            {
                lowerHandlerPriority = notification.Val;
            }
        }

        if (lowerHandlerPriority != null && lowerHandlerPriority.priority < priorityInt)
        {
            lowerHandlerPriority.PlayResumeState();
        }
        
        // Ended notifications stay listed, so a flag that comes back plays its ended instance
        // again. The layout shifts back once every listed notification has ended.
        if (Instance.currentNotifications.All(n => n.Val.currentState == LayoutNotificationStates.END))
        {
            Instance.playlistShiftLayoutDown.Stop();
            Instance.playlistShiftLayoutOriginal.Play();
        }
    }

    public static void ShowPermanentNotification(GameDataIdentifier identifier)
    {
    }

    /// <summary>
    /// Matches both identifier and type; demo instances are never found.
    /// </summary>
    public static bool NotificationExists(GameDataIdentifier identifier, DisplayNotificationType type)
    {
        var result = GetNotificationIfExists(identifier, type);
        return result != null;
    }

    public static DisplayLayoutNotificationHandler GetNotificationIfExists(GameDataIdentifier identifier, DisplayNotificationType type)
    {
        foreach (var notification in Instance.currentNotifications)
        {
            if (identifier == notification.Key && type == notification.Val.type)
                return notification.Val;
        }

        return null;
    }

    /// <summary>
    /// SPEED uses the distance unit string; any unlisted setting returns an empty string.
    /// </summary>
    public static string GetCurrentStringForUnit(DisplayDefaultSettings settingUnit)
    {
        var settings = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle();
        switch (settingUnit)
        {
            case DisplayDefaultSettings.SPEED:
                return Instance.mediatorDisplaySettings.GetCurrentDistanceUnitString(settings.DistanceUnit);
            case DisplayDefaultSettings.FUEL:
                return Instance.mediatorDisplaySettings.GetCurrentFuelUnitString(settings.FuelUnit);
            case DisplayDefaultSettings.PRESSURE:
                return Instance.mediatorDisplaySettings.GetCurrentPressureUnitString(settings.PressureUnit);
            case DisplayDefaultSettings.TEMPERATURE:
                return Instance.mediatorDisplaySettings.GetCurrentTemperatureUnitString(settings.TemperatureUnit);
            case DisplayDefaultSettings.TIME:
                return Instance.mediatorDisplaySettings.GetCurrentTimeUnitString(settings.TimeUnit);
        }

        return string.Empty;
    }

    /// <summary>
    /// These read the UI toggle state, not the profile directly.
    /// </summary>
    public static bool GetRotationalModeEnabled()
    {
        return Instance.rotationalElementsToggle.GetButtonState();
    }

    public static bool GetFlagNotificationsEnabled()
    {
        return Instance.flagNotificationToggle.GetButtonState();
    }

    public static bool GetCarAssistNotificationsEnabled()
    {
        return Instance.CarAssistNotificationToggle.GetButtonState();
    }

    /// <summary>
    /// Collects identifiers from the selectable layouts only and drops duplicates, keeping
    /// first-seen order.
    /// </summary>
    public static List<GameDataIdentifier> GetAllUsedGameDataIdentifiersInLayouts()
    {
        var listOfIdentifierLists = new List<List<GameDataIdentifier>>();
        foreach (var displayLayout in Instance.displayLayouts)
        {
            listOfIdentifierLists.Add(displayLayout.GetAllUsedIdentifiers());
        }
        
        //distribute list establishing a unique list
        var identifiersList = new List<GameDataIdentifier>();
        foreach (var l in listOfIdentifierLists)
        {
            foreach (var identifier in l)
            {
                if (!identifiersList.Contains(identifier))
                    identifiersList.Add(identifier);
            }
        }

        return identifiersList;
    }

    /// <summary>
    /// Uses the first entry with the identifier, demos included. As the last sibling it is drawn
    /// over the other notifications under the same parent.
    /// </summary>
    public static void SetNotificationAsLastChild(DisplayNotificationData data)
    {
        if (Instance.listOfNotification.IsNullOrEmpty()) return;
        
        var obj = Instance.listOfNotification.FirstOrDefault(x => x.Key.identifier == data.identifier)?.Val;
        if (obj != null) obj.transform.SetAsLastSibling();
    }

    /// <summary>
    /// The canvas group is enabled only when the screen is off, so its interactable = false blocks
    /// the settings; when on, the disabled group has no effect.
    /// </summary>
    private void SetInteractableOnDisplaySettings(bool state)
    {
        displayLayoutSelector.SetInteractable(state);
        displaySettingsCanvasGroup.enabled = !state;
        displaySettingsCanvasGroup.interactable = state;
        foreach (var sl in brightnessSliders) sl.SetInteractable(state);
    }

    private void HandleMouseEnter()
    {
        touchAreaButtonOnClick(true);
    }
    
    private void HandleMouseExit()
    {
        touchAreaButtonOnClick(false);
    }

    /**
     * <summary> Show or hide the touch area for back and forward </summary>
     **/
    public void touchAreaButtonOnClick(bool state)
    {
        touchAreaHandler.gameObject.SetActive(state);
    }

    // Changes the active state for the rotational toggle indicating whether it's clickable or not
    private void SetRotationalToggleActiveState(bool state)
    {
        // The value is passed inverted: a present wheelbase sends false to SetToggleActiveState.
        rotationalElementsToggle.SetToggleActiveState(!state);
    }

    #endregion

    /// <summary>
    /// Adding an existing handler is ignored, so each handler appears at most once.
    /// </summary>
    public static void AddToCurrentlyActiveNotifications(DisplayLayoutNotificationHandler handler)
    {
        if (!Instance.currentlyActiveNotifications.Contains(handler))
            Instance.currentlyActiveNotifications.Add(handler);
    }

    public static void RemoveFromCurrentlyActiveNotifications(DisplayLayoutNotificationHandler handler)
    {
        // Removing an absent handler does nothing.
        Instance.currentlyActiveNotifications.Remove(handler);
    }

    /// <summary>
    /// Only the first live entry with the identifier is checked; without one the result is false.
    /// </summary>
    public static bool IsNotificationWithIdentifierPlaying(GameDataIdentifier identifier)
    {
        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Key == identifier)
                return Instance.currentlyActiveNotifications.Contains(notification.Val);
        }

        return false;
    }
}
