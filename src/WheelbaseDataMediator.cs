/*
 * Drives the wheelbase settings screen as a Unity singleton. It binds the first initialized
 * wheelbase reported by GlobalDeviceManager to sliders, toggles, a profile dropdown, warning
 * panels and the firmware, save and reset buttons, and writes user edits back through the
 * wheelbase and its CommunicationService. A coroutine started in Start polls the connection,
 * unsaved-settings and fault bits. Device events only set flags or enqueue arguments, and Update
 * and OnGUI act on those later in the frame loop. Slider refreshes are requested through
 * forceSliderUpdateOnGUI and done at end of frame, while save and reset waits lock input and share
 * currentlySaving and timeOutTimeCurrent.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.Services.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using MenuHandling.DialogBoxes;
using Mediators;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Wheelbase;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;
using Application = UnityEngine.Application;

/// <summary>
/// Instance comes from the SingletonMonoBehaviour base. The static helpers below read its fields,
/// so they need the scene object to exist.
/// </summary>
public class WheelbaseDataMediator : SingletonMonoBehaviour<WheelbaseDataMediator>, IMasterMediator
{
    /// <summary>
    /// Honoured only in the editor or in debug builds, because Awake clears it otherwise. Together
    /// with a debug build it makes CheckAndUpdateWarningStates show a follow-error motor warning
    /// without a real fault.
    /// </summary>
    [SerializeField]
    private bool TestMode;

    /// <summary>
    /// Seconds before a reset or save wait gives up. CheckForTimeout uses it directly, and
    /// SaveConfirmedWait uses it unless a non-negative override is passed. With 15, a reset whose
    /// flash-reload event never arrives is abandoned after about 15 s of accumulated frame time.
    /// </summary>
    public float timeOutTime = 15f;

    public DropDownDataHandler dropDownDataHandler = new DropDownDataHandler();
    public CenterCalibrationHandler centerCalibrationHandler = new CenterCalibrationHandler();

    /// <summary>
    /// Localized texts for dialogs and labels. Some are handed to DialogBoxHandler as
    /// LocalizedString values and others are resolved with GetLocalizedString where they are used.
    /// </summary>
    public LocalizedString newProfileNameDialogText;
    public LocalizedString highTorqueWarningTitle;
    public LocalizedString highTorqueWarningSubTitle;
    public LocalizedString highTorqueWarningContentTitle;
    public LocalizedString highTorqueWarningContent;
    public LocalizedString highTorqueWarningCheckText;
    public LocalizedString advancedToggleWarningTitle;
    public LocalizedString advancedToggleWarningText;
    public LocalizedString advancedToggleYesText;
    public LocalizedString advancedToggleNoText;
    public LocalizedString safetyTorqueWarningTitle;
    public LocalizedString safetyTorqueWarningContent;
    public LocalizedString firmwareUpdateOkButtonText;
    public LocalizedString firmwareUpdateCancelButtonText;
    public LocalizedString firmwareUpdateTitle;
    public LocalizedString firmwareUpdateDialogText;
    public LocalizedString updateWithArgs;
    public LocalizedString isUpToDateWithArgs;
    public LocalizedString localizedStringWheelbase;
    public LocalizedString localizedStringVersion;

    [SerializeField]
    private LocalizedString fileBrowserImportTitleText;

    [SerializeField]
    private LocalizedString userDialogAskCancelText;

    [SerializeField]
    private LocalizedString userDialogAskAcceptText;

    [SerializeField]
    private LocalizedString userDialogAskWarningText;

    /// <summary>
    /// Snapshot of every profile's settings, taken at initialization and after each profile change.
    /// ResetCurrentProfile restores the current profile from it by the same index, so it must line
    /// up with simSportsWheelbase.Profiles.
    /// </summary>
    private List<WheelbaseProfile> currentProfilesCopy = new List<WheelbaseProfile>();
    /// <summary>
    /// Scratch copy used only by SaveProfileAs. Renaming an entry here touches neither the reset
    /// snapshot nor the live profiles.
    /// </summary>
    private List<WheelbaseProfile> currentProfilesCopySave = new List<WheelbaseProfile>();

    public Button buttonSaveChanges;
    public Button buttonSaveChangesNew;
    public Button buttonSaveAsNew;
    public Button buttonCopy;
    public Button buttonReset;
    public GameObject infoIconButtonPresetAfterUpgrade;
    public GameObject infoWarningPresetUnsaved;

    public Button buttonDefaultPreset;
    public RadioButtonGroup radioButtonDefaultPreset;

    public Button buttonAddProfileAsOverride;
    public Button buttonAddProfileAsNew;
    public Button buttonExportProfile;
    public Button buttonDownloadPresets;

    public Text PanelMenuTitleText;
    public TMP_Text textFirmwareVersion;
    public TMP_Text textFirmwareVersionTitle;
    public Button buttonUpdateFirmware;
    /// <summary>
    /// FormerlySerializedAs keeps values that scenes and prefabs saved under the earlier field
    /// name.
    /// </summary>
    [FormerlySerializedAs("updateFirmwareInfoArea")]
    public GameObject infoBoxWarningArea;
    public TextMeshProUGUI leftPanelStatusText;
    public ToolTipInstantiator leftPanelStatusTooltip;
    public LocalizedString leftPanelStatusHighTorque;
    public LocalizedString leftPanelStatusLowTorque;
    public LocalizedString leftPanelStatusStandby;
    public LocalizedString leftPanelStatusTorqueOff;

    /// <summary>
    /// Elapsed-time counter shared by two methods. CheckTimeout overwrites it with the time since a
    /// start value, and CheckForTimeout adds deltaTime to it, so callers reset it to zero before a
    /// wait starts.
    /// </summary>
    public float timeOutTimeCurrent;

    public ToggleButtonDataHandler toggleButtonHighTorque;
    public ToggleGroupHandler toggleButtonAdvancedTorque;
    public ToggleButtonDataHandler toggleButtonNotificationDeviceStart;
    public ToggleButtonDataHandler toggleButtonNotificationTorqueClipping;
    public ToggleButtonDataHandler toggleButtonNotificationResonanceReduction;
    public ToggleButtonDataHandler toggleButtonNotificationAll;
    public ToggleButtonDataHandler toggleButtonNotificationLed;

    public List<CanvasGroup> torqueCanvasGroups;

    /// <summary>
    /// Slider groups filled by ForceUpdateAllSliders and wired to the device in
    /// SubscribeToSliderEvents. Plain handlers map to one profile setting each; the holders carry
    /// several handlers and report raw values per setting.
    /// </summary>
    public SliderDataHandler<WheelbaseProfileSettings>[] sliderDataHandlersProfile;
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersMultiProfile;
    public SliderDataHandlerMultiHolderWithIdenfication<WheelbaseProfileSettings, WheelbaseProfile.SimpleUISetting>[] sliderDataHandlersMultiProfileSimple;
    [SerializeField]
    private SliderDataHandlerMultiHolder<SafetySliderSetting>[] sliderDataHandlerSafetySettings;
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersOverallForce;

    [SerializeField]
    private RangeIndicator rangeIndicator;

    /// <summary>
    /// Lets other classes see that a save, save-as or reset wait is in progress.
    /// </summary>
    public static bool CurrentlySaving
    {
        get { return SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.currentlySaving; }
    }

    public ContentPanelHandler contentPanelHandler;

    private SimSportsWheelbase simSportsWheelbase;
    private List<SimSportsWheelbase> simSportsWheelbaseList;

    /// <summary>
    /// Number of built-in profiles at the start of the profile list, read from the latest packet.
    /// Indexes below it are read-only: slider writes are skipped, mode switching and overriding are
    /// refused, and the dropdown marks them as not editable. Example: with 4, profiles 0 to 3 are
    /// fixed and index 4 onward are user profiles.
    /// </summary>
    private int wheelbaseDefaultProfilesCount;

    private Action<int> currentSelectAction;
    private Action<int> currentTrashAction;
    private Action<int, string> currentRenameAction;
    private Action<string> currentAddAction;

    /// <summary>
    /// Callbacks registered by other components. The new list runs at the end of InitializeMediator
    /// and the remove list runs once in Update after the wheelbase stops being usable. Both lists
    /// are only appended to, so an action stays registered for every later wheelbase.
    /// </summary>
    private List<Action> newWheelbaseActions = new List<Action>();
    private List<Action> removeWheelbaseActions = new List<Action>();

    /// <summary>
    /// Flags raised by device event handlers. profileChanged and hightorqueChanged are consumed in
    /// Update and wheelbaseHasChanged in CheckWheelBaseChanged, so the UI work runs on the Unity
    /// update loop instead of inside the event callback.
    /// </summary>
    private bool profileChanged = false;
    private bool wheelbaseHasChanged = false;
    private bool currentlySaving = false;
    /// <summary>
    /// Set when a profile is selected or the mediator initializes. CheckSliderValueDirtyState uses
    /// it to refresh the sliders once for a dirty read-only profile.
    /// </summary>
    private bool newProfileSelection = false;

    /// <summary>
    /// Mirrors which slider panel is shown, with true meaning advanced. SetTorqueSliderMenuState
    /// skips all work when asked for the state it already has.
    /// </summary>
    private bool lastTorqueSliderMenuState;
    /// <summary>
    /// advancedModeHasChanged is raised whenever the panel switches.
    /// simpleModeSliderShouldBeApplied is raised only after the user confirms switching to simple
    /// mode. ForceUpdateAllSliders needs both before it applies the simple slider values, then
    /// clears both.
    /// </summary>
    private bool advancedModeHasChanged;
    private bool simpleModeSliderShouldBeApplied;

    /// <summary>
    /// Guards the one-time UI subscriptions in InitializeMediator, which runs again whenever a
    /// different wheelbase is found. Subscribing twice would run each handler twice per click or
    /// drag.
    /// </summary>
    private bool subscribedToUIEvents;

    private bool hightorqueChanged;

    public static bool WheelbaseUiActive;

    /// <summary>
    /// Request for a full slider refresh. Many paths set it, and OnGUI services it by starting
    /// ForceSliderUpdateRoutine.
    /// </summary>
    private bool forceSliderUpdateOnGUI;
    /// <summary>
    /// Asks the next slider refresh to also realign the advanced toggle and panel with the current
    /// profile. It is set after a profile change.
    /// </summary>
    private bool forceTorqueSliderMenuStateUpdate;

    /// <summary>
    /// Last hands-off sensitivity value other than the slider minimum. It restores the slider when
    /// the user cancels the zero-sensitivity warning, and it prevents asking again for a value
    /// already confirmed.
    /// </summary>
    private int prevRawValue;

    /// <summary>
    /// Wheelbase property events are only queued here, and RunPropertyChangedQueue drains them from
    /// Update. ConcurrentQueue allows enqueue and dequeue from different threads without extra
    /// locking.
    /// </summary>
    private ConcurrentQueue<DevicePropertyEventArgs> _propertyChangedEventQueue = new ConcurrentQueue<DevicePropertyEventArgs>();

    void Awake()
    {
        SetTorqueSliderMenuState(false, false);
        
        // Outside the editor and debug builds the serialized TestMode value is ignored.
        if (!Application.isEditor && !Debug.isDebugBuild) {
            TestMode = false;
        }
    }

    void Start()
    {
        // All status and warning UI stays hidden until the polling coroutine has a connected
        // wheelbase to report on.
        warningUIHandlerHighTorque.WarningDisable();
        leftPanelStatusText.text = "";
        leftPanelStatusText.gameObject.SetActive(false);
        leftPanelStatusTooltip.toolTipEnabled = false;

        // The polling loop runs for the object's whole life, whether or not the panel is visible.
        // It only slows down when the app is unfocused or the UI is hidden.
        StartCoroutine(PeriodicStatusUpdateRequest());
        // The handler is removed in OnDestroy so the static event stops calling into a destroyed
        // mediator.
        WheelbaseProfileManager.profileAddedEvent += OnWheelbaseProfileAdded;
    }

    void OnDestroy()
    {
        WheelbaseProfileManager.profileAddedEvent -= OnWheelbaseProfileAdded;
    }

    void Update()
    {
        // Nothing is driven while there is no wheelbase or no communication service, or while the
        // device is initializing or waiting for firmware data after an update. Queued property
        // events stay queued until then.
        if (simSportsWheelbase == null || simSportsWheelbase.CommunicationService == null || simSportsWheelbase.initializingCurrently ||
            simSportsWheelbase.AwaitingFirmwareDataAfterUpdate)
        {
            // _runRemovedActions makes the remove callbacks fire once per loss of a usable
            // wheelbase. It is cleared here and set again only on a frame where the wheelbase is
            // usable. It starts true, so a first frame without a wheelbase also runs them.
            if(_runRemovedActions){ ActionUtil.RunActionList(removeWheelbaseActions); _runRemovedActions = false; }
            return;
        }

        _runRemovedActions = true;
        UpdateCenterCalibrationGraphics();
        // The profile and high-torque checks act only if an event handler raised their flag since
        // the last frame. Both end by requesting the OnGUI slider refresh.
        CheckProfileChanged();
        CheckHighTorqueChanged();
        RunPropertyChangedQueue();
    }

    // Wait until after all slider update code has been run before setting non locked slider rotation values
    void OnGUI()
    {
        // The whole method is skipped when the graphics optimization says no redraw is needed,
        // which leaves forceSliderUpdateOnGUI set for a later frame.
        if (GraphicsOptimization.graphicsUpdateNotNeeded) return;

        if (forceSliderUpdateOnGUI)
        {
            if (simSportsWheelbase == null)
            {
                ErrorInformer.AddErrorMessage($"No wheelbase found. Can't do a slider update.");
                forceSliderUpdateOnGUI = false;
                return;
            }

            // The flag is cleared before the coroutine starts, so the several OnGUI calls Unity
            // can make in one frame start only one refresh.
            forceSliderUpdateOnGUI = false;

            StartCoroutine(ForceSliderUpdateRoutine());
        }
    }

    /// <summary>
    /// Both overloads mark the UI active, which switches the polling coroutine to per-frame updates
    /// and lets imported profiles be applied. noWarning is passed on to GetFirstWheelbase.
    /// </summary>
    public void OnPanelEnable(bool noWarning = false)
    {
        WheelbaseUiActive = true;
        CheckForWheelbaseAndSetUpUI(noWarning);
    }
    
    public void OnPanelEnable()
    {
        WheelbaseUiActive = true;
        CheckForWheelbaseAndSetUpUI();
    }

    /// <summary>
    /// Marking the UI inactive slows polling to every 0.25 s and makes OnWheelbaseProfileAdded
    /// ignore imports. The device event handlers are detached, but the wheelbase reference is kept.
    /// </summary>
    public void OnPanelDisable()
    {
        WheelbaseUiActive = false;
        UnsubscribeFromWheelbase();
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {

    }

    public void OnSubPanelEnable(GameObject subPanel)
    {

    }

    /// <summary>
    /// Drains every queued event each usable frame. Only FlashReload is acted on: it marks the
    /// reset as confirmed, which ends CheckTimeoutForResetEvent, and it starts the post-reset
    /// rebuild. Other property types are dequeued and dropped.
    /// </summary>
    void RunPropertyChangedQueue()
    {
        while (_propertyChangedEventQueue.Count > 0)
        {
            if (_propertyChangedEventQueue.TryDequeue(out DevicePropertyEventArgs args))
            {
                if (args.property == DevicePropertyEventType.FlashReload)
                {
                    _receivedFlashReloadEvent = true;
                    StartCoroutine(ResetButtonConfirmedWait());
                }
            }
        }
    }

    /// <summary>
    /// Static entry point that does nothing without a bound wheelbase. The null-conditional chain
    /// also skips a missing communication service.
    /// </summary>
    public static void Set360HzStateInWheelbase(bool state)
    {
        if(SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.simSportsWheelbase == null)
        {
            return;
        }

        SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.simSportsWheelbase?
            .CommunicationService?.Set360HzStateWithAction(state);
    }

    /// <summary>
    /// Order matters here. The wheelbase must be found and, if it differs from the last one,
    /// initialized before any UI reads from it. A missing or disconnected device stops here and
    /// leaves the UI untouched.
    /// </summary>
    void CheckForWheelbaseAndSetUpUI(bool noWarning = false)
    {
        GetFirstWheelbase(noWarning);
        CheckWheelBaseChanged();

        if (simSportsWheelbase == null || !simSportsWheelbase.connected)
        {
            return;
        }

        var currentWheelbaseProfile = GetCurrentWheelbaseProfile();
        // The panel is chosen from the profile's simple flag. For a dirty profile the dropdown
        // entry is also marked as edited.
        SetTorqueSliderMenuState(!currentWheelbaseProfile.IsSimple, currentWheelbaseProfile.Dirty);

        CheckToggleStates();
        CheckButtonDirtyState();

        PanelMenuTitleText.text = simSportsWheelbase.GetDeviceUiName();
        // Upgraded hardware gets a plus sign after its display name.
        if(simSportsWheelbase.IsUpgraded())
        {
            PanelMenuTitleText.text += " +";
        }

        RePopulateDropDownProfiles();

        // Unsubscribe happens in OnPanelDisable, after a reset, and right here before subscribing,
        // so repeated calls never attach the handlers twice.
        UnsubscribeFromWheelbase();
        simSportsWheelbase.ProfileChangedEvent += OnProfileChanged;
        simSportsWheelbase.HighTorqueModeChangedEvent += OnHighTorqueChangedEvent;
        simSportsWheelbase.PropertyChangedEvent += OnPropertyChangedEvent;
        
        CheckButtonAddProfileState();
    }

    /// <summary>
    /// May be called at any time by the device. It only enqueues, so coroutines and UI changes
    /// always start from Update.
    /// </summary>
    public void OnPropertyChangedEvent(object sender, DevicePropertyEventArgs args)
    {
        _propertyChangedEventQueue.Enqueue(args);
    }

    public void AddNewWheelbaseAction(Action action)
    {
        newWheelbaseActions.Add(action);
    }
    
    public void AddRemoveWheelbaseAction(Action action)
    {
        removeWheelbaseActions.Add(action);
    }

    /// <summary>
    /// Can be called repeatedly: removing a delegate that is not attached leaves the event
    /// unchanged.
    /// </summary>
    private void UnsubscribeFromWheelbase()
    {
        if(simSportsWheelbase == null)
        {
            return;
        }

        simSportsWheelbase.ProfileChangedEvent -= OnProfileChanged;
        simSportsWheelbase.HighTorqueModeChangedEvent -= OnHighTorqueChangedEvent;
        simSportsWheelbase.PropertyChangedEvent -= OnPropertyChangedEvent;
        
    }
    
    public static SimSportsWheelbase GetCurrentSimSportsWheelbase()
    {
        return SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.simSportsWheelbase;
    }

    /// <summary>
    /// Runs when GetFirstWheelbase reports a different wheelbase. It reads the default profile
    /// count from the latest packet first, so the wheelbase must be bound and must have received a
    /// packet before this is called.
    /// </summary>
    void InitializeMediator()
    {
        wheelbaseDefaultProfilesCount = simSportsWheelbase.latestPacket.Item1.defaultProfilesCount;

        // The UI handlers capture the mediator rather than a particular wheelbase, so they are
        // attached only once for the lifetime of the object.
        if (!subscribedToUIEvents)
        {
            SubscribeToToggleButtonActions();
            SubscribeToDropdownActions();
            SubscribeToSliderEvents();
            SubscribeToButtonActions();
            subscribedToUIEvents = true;
        }

        if (simSportsWheelbase == null)
        {
            return;
        }

        // Firmware that is too new or too old, unless it is flagged as a debug version, makes the
        // mediator drop the wheelbase. So does a missing communication service. The polling
        // coroutine then sees null and tries to bind again on its next pass.
        if (((simSportsWheelbase.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooNew ||
              simSportsWheelbase.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooOld) && 
             !simSportsWheelbase.FirmwareVersion.IsDebugVersion) || simSportsWheelbase.CommunicationService == null)
        {
            simSportsWheelbase = null;
            return;
        }

        // Slider ranges are set before the dropdown is rebuilt and the sliders refresh, because
        // ForceUpdateAllSliders normalizes against rawRangeMinCustom and rawRangeMaxCustom.
        SetOverallForceSliderRange();
        SetSlewRateSliderRange();

        // Treated as a fresh selection, so CheckSliderValueDirtyState refreshes the sliders even
        // for a dirty read-only profile.
        newProfileSelection = true;
        RePopulateDropDownProfiles();
        // Renamed profile names are limited to 32 characters.
        dropDownDataHandler.SetRenameActionCharacterLimit(32);

        CheckSliderValueDirtyState();
        CheckButtonDirtyState();
        // The snapshot is taken after setup, so Reset can later restore the settings as they were
        // when this wheelbase was bound.
        CopyProfiles(simSportsWheelbase.Profiles, currentProfilesCopy);
        SetFirmwareUpdateButtonState();
        
        // High torque is switched on automatically only when the auto-enable setting is on and the
        // device is not already in that mode. The setting is written by the high-torque dialog's
        // checkbox.
        if (!simSportsWheelbase.HighTorqueModeOn && 
            SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque))
        {
            simSportsWheelbase.CommunicationService?.ActivateHighTorqueWithAction();
        }

        // On the Smoothing simple slider, the slew-rate handler's custom maximum and its first
        // preset are set to the device's slew-rate maximum, so preset 0 equals that maximum.
        foreach (var holderWithIdentification in sliderDataHandlersMultiProfileSimple)
        {
            if (holderWithIdentification.identification != WheelbaseProfile.SimpleUISetting.Smoothing) continue;
            foreach (var dataHandler in holderWithIdentification.holder.dataHandlers)
            {
                if (dataHandler.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit) continue;
                var slewRateMax = (int)simSportsWheelbase.GetSlewRateMax();
                dataHandler.rawRangeMaxCustom = slewRateMax;
                dataHandler.presets[0] = slewRateMax;
            }
        }
        
        // Other systems learn of the wheelbase only after it has passed the firmware check. The
        // matching Removed notice is sent by the polling coroutine when the device disconnects.
        GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsWheelbase, DeviceChangedEventType.Added);

        ActionUtil.RunActionList(newWheelbaseActions);

    }

    /// <summary>
    /// Waiting for end of frame lets every slider's own update code run first. The values from the
    /// current profile are then pushed over them.
    /// </summary>
    IEnumerator ForceSliderUpdateRoutine()
    {
        yield return new WaitForEndOfFrame();

        if(simSportsWheelbase == null)
        {
            yield break;
        }

        ForceUpdateAllSliders(simSportsWheelbase.CurrentProfile);
        forceSliderUpdateOnGUI = false;

        // The toggle is realigned here so it follows the same profile the sliders were just filled
        // from.
        if (forceTorqueSliderMenuStateUpdate)
        {
            SetTorqueSliderMenuStateBasedOnCurrentProfile();
            forceTorqueSliderMenuStateUpdate = false;
        }
    }

    /// <summary>
    /// Poll loop: it runs every frame while the app has focus and the wheelbase UI is shown,
    /// otherwise every 0.25 s. It skips its work during a firmware update and ends only when the
    /// application is quitting.
    /// </summary>
    IEnumerator PeriodicStatusUpdateRequest()
    {
        while (true)
        {
            if (ApplicationQuitManager.IsQuitting)
                yield break;

            if (Application.isFocused && WheelbaseUiActive)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitForSeconds(0.25f);
            }
            
            if (SoftwareUpdateService.IsUpdatingFirmware) continue;

            // With no wheelbase, all warnings and the status line are cleared, then a device is
            // bound quietly with noWarning set to true.
            if (simSportsWheelbase == null)
            {
                warningUIHandler.WarningDisable();
                infoBoxWarningArea.SetActive(false);
                warningUIHandlerHighTorque.WarningDisable();
                leftPanelStatusText.gameObject.SetActive(false);
                CheckForWheelbaseAndSetUpUI(true);
            }
            else if (!simSportsWheelbase.connected)
            {
                // On disconnect the removal is announced and the reference is dropped. The next
                // pass takes the null branch and looks for a device again.
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsWheelbase, DeviceChangedEventType.Removed);
                simSportsWheelbase = null;
                warningUIHandler.WarningDisable();
                infoBoxWarningArea.SetActive(false);
                warningUIHandlerHighTorque.WarningDisable();
                leftPanelStatusText.gameObject.SetActive(false);
            }
            else if(simSportsWheelbase.CommunicationService == null)
            {
                // While the device is present but has no communication service, only the status
                // line is hidden and the rest stays as it is.
                leftPanelStatusText.gameObject.SetActive(false);
            }
            else
            {
                CheckAddAllowedState();
                
                // The buttons are reset on every poll, and the save buttons are enabled again
                // while the device reports unsaved settings. Their state therefore follows the
                // device bit, not local edits.
                if (simSportsWheelbase[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status)
                {
                    ResetButtonState();
                    EnableSaveButtons();
                }
                else
                {
                    ResetButtonState();
                }

                CheckAndUpdateWarningStates();
                UpdateWheelbaseStatusText();
                CheckAndUpdateDefaultProfile();
            }
        }
    }

    /// <summary>
    /// The radio button shows whether the selected profile is also the wheelbase's default profile.
    /// </summary>
    private void CheckAndUpdateDefaultProfile()
    {
        bool currentIsDefault = simSportsWheelbase.CurrentProfile == simSportsWheelbase.DefaultProfileIndex;
        radioButtonDefaultPreset.radioButtons[0].SetRadioButtonStateWithBool(currentIsDefault);
    }

    /// <summary>
    /// Precedence: torque forced off, then standby, then high or low torque. Forced off and standby
    /// also enable the tooltip. For the device class excluded below, with neither fault set, the
    /// status line is hidden.
    /// </summary>
    private void UpdateWheelbaseStatusText()
    {
        var highTorque = simSportsWheelbase.HighTorqueModeOn;
        var standby = simSportsWheelbase.statusBitsDict[WheelbaseValravoStatusBits.SERVO_STANDBY_BIT].Status;
        var torqueOff = simSportsWheelbase.motorFaultBitsDict[WheelbaseMotorFaultBits.FLT_PSTAGE_FORCED_OFF].Status;

        leftPanelStatusText.gameObject.SetActive(true);

        if (torqueOff)
        {
            leftPanelStatusText.text = leftPanelStatusTorqueOff.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = true;
        }
        else if (standby)
        {
            leftPanelStatusText.text = leftPanelStatusStandby.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = true;
        }
        else if (highTorque && simSportsWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            leftPanelStatusText.text = leftPanelStatusHighTorque.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = false;
        }
        else if (simSportsWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            leftPanelStatusText.text = leftPanelStatusLowTorque.GetLocalizedString();
            leftPanelStatusTooltip.toolTipEnabled = false;
        }
        else
        {
            leftPanelStatusText.text = "";
            leftPanelStatusTooltip.toolTipEnabled = false;
            leftPanelStatusText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// An update is offered when the firmware or bootloader is outdated, and in every debug build.
    /// Listeners are cleared before one is added, so repeated initializations leave a single click
    /// handler.
    /// </summary>
    private void SetFirmwareUpdateButtonState()
    {
        if (simSportsWheelbase.FirmwareVersion != null)
        {
            var canUpdateFirmware = simSportsWheelbase.FirmwareVersion.UpdateState == UpdateState.OutDated ||
                                    simSportsWheelbase.BootloaderVersion.UpdateState == UpdateState.OutDated ||
                                    Debug.isDebugBuild;

            if (canUpdateFirmware)
            {
                textFirmwareVersionTitle.text = updateWithArgs.GetLocalizedString(localizedStringWheelbase.GetLocalizedString());
            }
            else
            {
                textFirmwareVersionTitle.text = isUpToDateWithArgs.GetLocalizedString(localizedStringWheelbase.GetLocalizedString());
            }

            textFirmwareVersion.text = localizedStringVersion.GetLocalizedString() + simSportsWheelbase.FirmwareVersion.PresentableString;

            buttonUpdateFirmware.interactable = canUpdateFirmware;
            buttonUpdateFirmware.onClick.RemoveAllListeners();
            buttonUpdateFirmware.onClick.AddListener(UpdateFirmwareOnCurrentWheelbase);
        }
        else
        {
            buttonUpdateFirmware.interactable = false;
        }
    }

    private void UpdateFirmwareOnCurrentWheelbase()
    {
        UpdateFirmwareOnWheelbase(simSportsWheelbase);
    }

    /// <summary>
    /// The polling coroutine skips its work while SoftwareUpdateService reports a firmware update
    /// in progress.
    /// </summary>
    private void UpdateFirmwareOnWheelbase(SimSportsWheelbase wheelbase)
    {
        if (wheelbase == null) return;
        SoftwareUpdateManager.UpdateDeviceFirmware(wheelbase);
    }

    /// <summary>
    /// Rebuilds both warning areas from the device's current bits on each poll. The high-torque
    /// area looks only at the high-torque bit, and only outside the excluded device class.
    /// </summary>
    private void CheckAndUpdateWarningStates()
    {
        bool anyHighTorqueWarning = false;
        // high torque warnings
        if (simSportsWheelbase[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status && simSportsWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            anyHighTorqueWarning = UpdateWarningState(warningStatusBitsHighTorque, WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT, warningUIHandlerHighTorque);
        }

        bool anyDeviceWarning = false;
        bool anyMotorWarning = false;
        bool anySMPWarning = false;

        // other warnings
        foreach (var statusBit in simSportsWheelbase.statusBitsDict)
        {
            // The info area is shown as soon as any bit is set. It is hidden again at the end
            // unless at least one configured warning object matched, so a set bit with no
            // configured warning shows nothing.
            if (!statusBit.Value.Status) continue;
            infoBoxWarningArea.SetActive(true);
            if (UpdateWarningState(warningStatusBits, statusBit.Key, warningUIHandler))
            {
                anyDeviceWarning = true;
            }
        }

        // motor warnings
        foreach (var statusBit in simSportsWheelbase.motorFaultBitsDict)
        {
            if (!statusBit.Value.Status) continue;
            infoBoxWarningArea.SetActive(true);
            if (UpdateWarningState(warningMotorFaults, statusBit.Key, warningUIHandler))
            {
                anyMotorWarning = true;
            }
        }

        // SMP warnings
        foreach (var statusBit in simSportsWheelbase.SMPFaultsDict)
        {
            if (!statusBit.Value.Status) continue;
            infoBoxWarningArea.SetActive(true);
            if (UpdateWarningState(warningSMPFaults, statusBit.Key, warningUIHandler))
            {
                anySMPWarning = true;
            }
        }

        // Debug-only test hook that shows the follow-error motor warning without a real fault.
        if (Debug.isDebugBuild && TestMode)
        {
            infoBoxWarningArea.SetActive(true);
            if (UpdateWarningState(warningMotorFaults, WheelbaseMotorFaultBits.FLT_FOLLOWERROR, warningUIHandler))
            {
                anyMotorWarning = true;
            }
        }

        // WarningDisable runs only when nothing matched, so the warnings enabled earlier in this
        // pass stay visible.
        if (!anyDeviceWarning && !anyMotorWarning && !anySMPWarning)
        {
            infoBoxWarningArea.SetActive(false);
            warningUIHandler.WarningDisable();
        }

        if (!anyHighTorqueWarning)
        {
            warningUIHandlerHighTorque.WarningDisable();
        }
    }

    /// <summary>
    /// Handles a profile change reported by the device. It rebuilds the dropdown, locks the mode
    /// toggle highlight for read-only profiles, requests a slider and toggle refresh, discards any
    /// pending simple-mode apply and retakes the reset snapshot. If the current profile is
    /// unavailable it returns with profileChanged still set and retries next frame.
    /// </summary>
    void CheckProfileChanged()
    {
        if(profileChanged)
        {
            dropDownDataHandler.DestroyAllMenuItems();
            PopulateDropDownProfiles();

            if(GetCurrentWheelbaseProfile() == null)
            {
                ErrorInformer.AddErrorWithTrace("Current profile is null. Do you need to wait for the wheelbase to be ready?");
                return;
            }

            if(simSportsWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
            {
                toggleButtonAdvancedTorque.DisableTogglesHighlight(0);
            } 
            else
            {
                toggleButtonAdvancedTorque.EnableAllToggles();
            }
            forceSliderUpdateOnGUI = true;
            forceTorqueSliderMenuStateUpdate = true;
            simpleModeSliderShouldBeApplied = false;

            CheckSliderValueDirtyState();
            CopyProfiles(simSportsWheelbase.Profiles, currentProfilesCopy);

            profileChanged = false;
        }
    }

    /// <summary>
    /// A high-torque change alters the allowed force range, so the overall force slider range is
    /// recomputed before the refresh.
    /// </summary>
    void CheckHighTorqueChanged()
    {
        if(hightorqueChanged)
        {
            SetOverallForceSliderRange();
            forceSliderUpdateOnGUI = true;
            hightorqueChanged = false;
        }
    }

    void CheckWheelBaseChanged()
    {
        if (wheelbaseHasChanged)
        {
            InitializeMediator();
            wheelbaseHasChanged = false;
        }
    }

    /// <summary>
    /// Clears the target and adds one new profile per source profile, copying only the Settings
    /// entries one by one. Later edits to the live profiles do not reach the copy, and names and
    /// other profile members are not copied.
    /// </summary>
    void CopyProfiles(List<WheelbaseProfile> copyFrom, List<WheelbaseProfile> copyTo)
    {
        copyTo.Clear();

        foreach(var simSportsProfile in copyFrom)
        {
            var copiedProfile = new WheelbaseProfile();

            foreach (var setting in simSportsProfile.Settings.Keys)
            {
                copiedProfile.SetSetting(setting, simSportsProfile.Settings[setting]);
            }

            copyTo.Add(copiedProfile);
        }
    }

    /// <summary>
    /// Only raises a flag. CheckProfileChanged does the work on the next usable Update.
    /// </summary>
    void OnProfileChanged(object sender, int index)
    {
        profileChanged = true;
    }

    /// <summary>
    /// Events from any wheelbase other than the bound one are ignored.
    /// </summary>
    void OnHighTorqueChangedEvent(object sender, bool state)
    {
        if (sender != simSportsWheelbase)
        {
            return;
        }
        hightorqueChanged = true;
    }

    /// <summary>
    /// This only clears the buttons. Enabling them is left to the poll loop's unsaved-bit check.
    /// </summary>
    void CheckButtonDirtyState()
    {
        if(!GetCurrentWheelbaseProfile().Dirty)
        {
            ResetButtonState();
        }
    }

    /// <summary>
    /// Looks only at the first wheelbase the device manager returns. If it is not initialized, or
    /// is waiting for firmware data after an update, the binding and wheelbaseHasChanged stay as
    /// they were. Otherwise the flag is true when nothing was bound or the hash ids differ, so
    /// rebinding the same device does not reinitialize it.
    /// </summary>
    void GetFirstWheelbase(bool noWarning = false)
    {
        simSportsWheelbaseList = GlobalDeviceManager.GetAllDevicesOfType<SimSportsWheelbase>();

        if (simSportsWheelbaseList.Count > 0)
        {
            var wheelbase = simSportsWheelbaseList[0];

            if(!wheelbase.Initialized)
            {
                return;
            }

            if(wheelbase.AwaitingFirmwareDataAfterUpdate)
            {
                return;
            }

            if(simSportsWheelbase != null)
            {
                wheelbaseHasChanged = simSportsWheelbase.GetDeviceHashId() != wheelbase.GetDeviceHashId();
            }
            else
            {
                wheelbaseHasChanged = true;
            }

            simSportsWheelbase = wheelbase;
        }
    }

    /// <summary>
    /// Registers a transform that is rotated with the wheel. The call is ignored when the display
    /// layout's rotational mode is off.
    /// </summary>
    public static void AddCenterCalibrationRotationObject(GameObject gameObject, bool rotX, bool rotY, bool rotZ, bool invertRot)
    {
        if (!MediatorDisplayLayout.GetRotationalModeEnabled()) return;
        WheelbaseRotationObject cObj = new WheelbaseRotationObject(gameObject.transform, rotX, rotY, rotZ, invertRot);
        SingletonMonoBehaviour<WheelbaseDataMediator>.Instance.centerCalibrationHandler.AddRotationObject(cObj);
    }

    /// <summary>
    /// Called on every usable frame. Devices without LEDs get a status request each frame, plus a
    /// HID input read on CAN devices, which keeps the position values used below current.
    /// </summary>
    void UpdateCenterCalibrationGraphics()
    {
        if(simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"WheelbaseDataMediator - attempted to update center calibration graphics - simSportsWheelbase is null");
            return;
        }

        if(!simSportsWheelbase.HasLEDs())
        {
            simSportsWheelbase.CommunicationService
                .RequestStatusUpdateWithAction(0u, true, 100);
            if (simSportsWheelbase.UsesCan)
            {
                simSportsWheelbase.CommunicationService.ReadHidInputWithAction(true);
            }
        }
        
        var lastGamePos = (int) simSportsWheelbase.InputGamepad;
        var maxAngle = simSportsWheelbase.GetProfileSetting(simSportsWheelbase.CurrentProfile,
            WheelbaseProfileSettings.addr_max_angle);
        var actualPos = simSportsWheelbase.InputActual;

        centerCalibrationHandler.SetWheelRotation(lastGamePos, maxAngle, !WheelbaseUiActive);

        int endStopOffset = simSportsWheelbase.GetProfileSetting(simSportsWheelbase.CurrentProfile,
            WheelbaseProfileSettings.addr_endstop_offset);

        // Worked example: maxAngle 900 with endStopOffset 45 gives fullRange = maxLock = 810, a
        // positive fill of 1, a negative fill of 810 normalized over 0..900, and center =
        // actualPos / 900 * 2. With endStopOffset 0 both are 900, the negative fill is 1 and
        // center = actualPos / 900 * 2.
        int fullRange = maxAngle;
        int maxLock = (maxAngle - (endStopOffset * 2));
        
        float positiveFill = 0;
        float negativeFill = 0;
        float center = 0;

        if (endStopOffset > 0)
        {
            fullRange -= endStopOffset * 2;
            positiveFill = 1;

            negativeFill = 
                NormalizationUtil.GetNormalizedValue(fullRange, 0, maxAngle, false, false);

            center = (actualPos / (float)maxAngle) * 2;
        }
        else
        {
            positiveFill = NormalizationUtil.
                GetNormalizedValue(fullRange, 0, maxLock, false, false);

            negativeFill = 1;

            center = (actualPos / (float)maxLock) * 2;
        }

        // The indicator is updated only when both fills exceed 0.01, or when maxAngle lies between
        // 1 and 180. Otherwise it keeps its last values.
        if (negativeFill > 0.01f && positiveFill > 0.01f || maxAngle < 181 && maxAngle > 0)
        {
            rangeIndicator.UpdateText(maxLock, maxAngle);
            rangeIndicator.UpdateRange(negativeFill, positiveFill, center);
        }
    }

    /// <summary>
    /// Never hands callers a null wheelbase state. With no wheelbase it returns a new placeholder
    /// profile that belongs to no list, so changes to it go nowhere. With an out-of-range index it
    /// returns the first profile.
    /// </summary>
    WheelbaseProfile GetCurrentWheelbaseProfile()
    {
        if(simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Wheelbase Mediator can't get current wheelbase profile" +
                $" - Wheelbase is null - Returning fake profile.");
            return new WheelbaseProfile { Name = "Profile not found" };
        }

        if(simSportsWheelbase.Profiles.Count <= simSportsWheelbase.CurrentProfile)
        {
            ErrorInformer.AddErrorWithTrace($"Current wheelbase profile is out of range. Can't get it. returning first profile.");
            return simSportsWheelbase.Profiles[0];
        }

        return simSportsWheelbase.Profiles[simSportsWheelbase.CurrentProfile];
    }

    /// <summary>
    /// The high-torque toggle is shown only when the device supports the feature. The advanced
    /// toggle is set from the profile's simple flag, and the slider panel then follows the toggle.
    /// </summary>
    void CheckToggleStates()
    {
        toggleButtonHighTorque.SetToggleGameObjectState(simSportsWheelbase.SupportedFeatures[WheelbaseFeatureType.HighTorqueMode]);

        bool highTorqueMode = simSportsWheelbase[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status;
        toggleButtonHighTorque.SetToggleValue(highTorqueMode, true);
        bool notificationsState = simSportsWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA].Status;
        toggleButtonNotificationDeviceStart.SetToggleValue(notificationsState, true);
        toggleButtonNotificationResonanceReduction.SetToggleValue(simSportsWheelbase.ResonanceReductionEnabled, true);
        toggleButtonNotificationTorqueClipping.SetToggleValue(simSportsWheelbase.TorqueSaturationSoundEnabled, true);

        var currentWheelbaseProfile = GetCurrentWheelbaseProfile();

        if(simSportsWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            toggleButtonAdvancedTorque.DisableTogglesHighlight(0);
        } 
        else
        {
            toggleButtonAdvancedTorque.EnableAllToggles();
        }

        toggleButtonAdvancedTorque.SetToggleState(!currentWheelbaseProfile.IsSimple, true);
        forceSliderUpdateOnGUI = true;
        SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleStateAsBool(), currentWheelbaseProfile.Dirty);

        var ledBool = simSportsWheelbase.LedSetting;
    }

    /// <summary>
    /// Turning high torque off also clears the auto-enable setting, so InitializeMediator will not
    /// switch it back on for the next wheelbase. Turning it on leaves that setting alone; only the
    /// dialog checkbox sets it.
    /// </summary>
    public void SetHighTorqueState(bool highTorqueEnabled)
    {
        if (simSportsWheelbase == null)
            return;

        if (highTorqueEnabled)
        {
            simSportsWheelbase.CommunicationService.ActivateHighTorqueWithAction();
        }
        else
        {
            simSportsWheelbase.CommunicationService.DisableHighTorqueModeWithAction();
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
        }

    }

    /// <summary>
    /// Enabling high torque from the toggle always goes through this dialog. Accepting switches the
    /// mode on, declining resets the toggle, and the checkbox writes the auto-enable setting only
    /// when it differs.
    /// </summary>
    public void InitializeHighTorqueDialog()
    {
        void CheckBoxAction(bool state)
        {
            if(SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque) != state)
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, state);
            }
        }

        DialogBoxHandler.SpawnWarningUserAskDialog(
            () =>
            {
                SetHighTorqueState(true);
            },
            () =>
            {
                toggleButtonHighTorque.SetToggleValue(false, true);
            },
            CheckBoxAction,
            highTorqueWarningTitle,
            highTorqueWarningSubTitle,
            highTorqueWarningContentTitle,
            highTorqueWarningContent,
            highTorqueWarningCheckText
        );
    }

    /// <summary>
    /// Adds one dropdown item per profile up to the dropdown's maximum index. Indexes at or above
    /// the default count are marked editable, and each item gets its profile's dirty flag. An
    /// out-of-range current index falls back to item 0. With no wheelbase, a single placeholder
    /// item is shown.
    /// </summary>
    void PopulateDropDownProfiles()
    {
        if(simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Wheelbase Mediator can't populate dropdown profiles. Wheelbase is null");
            dropDownDataHandler.DropDownMenuItemAdd(GetCurrentWheelbaseProfile().Name, false, false);
            dropDownDataHandler.SelectMenuItem(0, false);
            return;
        }

        for (var profileIndex = 0; profileIndex < simSportsWheelbase.Profiles.Count; profileIndex++)
        {
            // Example: with a maximum allowed index of 9, profiles 0 to 9 are listed and an
            // eleventh profile stops the loop.
            if (profileIndex > dropDownDataHandler.GetMaxIndexAllowedInDropdown())
            {
                ErrorInformer.AddErrorMessage(
                    $"Wheelbase contains more profiles than the dropdown supports. No more presets will be added to dropdown");
                break;
            }
            
            var profile = simSportsWheelbase.Profiles[profileIndex];
            string name = profile.Name;
                
            dropDownDataHandler.DropDownMenuItemAdd(name, (profileIndex >= wheelbaseDefaultProfilesCount), profile.Dirty);
        }

        if(simSportsWheelbase.CurrentProfile >= simSportsWheelbase.Profiles.Count || 
           simSportsWheelbase.CurrentProfile > dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            ErrorInformer.AddErrorWithTrace($"Wheelbase profile is out of range. Selecting first profile instead | serial num: " + simSportsWheelbase.SerialNumber);
            dropDownDataHandler.SelectMenuItem(0, false);
        }
        else
        {
            dropDownDataHandler.SelectMenuItem(simSportsWheelbase.CurrentProfile, true);
            // The torque canvas groups are enabled only while a read-only profile is selected.
            SetTorqueInteractableState((dropDownDataHandler.GetDropDownSelectedIndex() < wheelbaseDefaultProfilesCount));
        }

        CheckButtonAddProfileState();
    }

    void RePopulateDropDownProfiles()
    {
        dropDownDataHandler.DestroyAllMenuItems();
        PopulateDropDownProfiles();
    }

    /// <summary>
    /// An enabled CanvasGroup applies its alpha, interactable and raycast settings from the scene,
    /// and a disabled one has no effect. The groups therefore act as a lock that is active only for
    /// read-only profiles.
    /// </summary>
    void SetTorqueInteractableState(bool state)
    {
        foreach(CanvasGroup canvasGroup in torqueCanvasGroups)
        {
            canvasGroup.enabled = state;
        }
    }

    /// <summary>
    /// Hides the save controls and disables reset. The copy button is shown only while the dropdown
    /// has room below its maximum index, the same test that CheckAddAllowedState uses.
    /// </summary>
    void ResetButtonState()
    {
        buttonSaveChanges.gameObject.SetActive(false);
        buttonSaveChangesNew.interactable = false;
        infoWarningPresetUnsaved.SetActive(false);
        buttonSaveAsNew.gameObject.SetActive(false);
        buttonReset.interactable = false;

        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() > dropDownDataHandler.GetDropDownMenuItemMaxIndex() )
        {
            buttonCopy.gameObject.SetActive(true);
        }
        else
        {
            buttonCopy.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handler for the mode toggle, where index 0 means simple and any higher index means advanced.
    /// Read-only profiles snap the toggle back. The switch continues only when the requested state
    /// equals the profile's IsSimple flag, so asking for advanced on a simple profile proceeds.
    /// Switching to simple asks for confirmation first, and only the confirmed path raises
    /// simpleModeSliderShouldBeApplied.
    /// </summary>
    void ToggleAdvancedTorqueSettingsStart(int index)
    {
        var state = index > 0;

        if (simSportsWheelbase != null && simSportsWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            ErrorInformer.AddMessage("Mode change isn't possible with a read-only profile.");
            toggleButtonAdvancedTorque.SetToggleState(!GetCurrentWheelbaseProfile().IsSimple, true);
            return;
        }

        // With no wheelbase the null-conditional yields null, which never equals a bool, so the
        // method returns here.
        if (simSportsWheelbase?.Profiles[simSportsWheelbase.CurrentProfile].IsSimple != state) 
            return;

        if (!state)
        {
            DialogBoxHandler.SpawnUserAskDialog
                (advancedToggleWarningTitle.GetLocalizedString(), 
                    advancedToggleWarningText.GetLocalizedString(),
                    () =>
                    {
                        simpleModeSliderShouldBeApplied = true;
                        ToggleAdvancedTorqueSettings(state);
                    },
                    advancedToggleYesText,
                    advancedToggleNoText
                );
        }
        else
        {
            ToggleAdvancedTorqueSettings(state);
        }
    }

    /// <summary>
    /// The panel and toggle change before the device check. The profile's simple flag is stored as
    /// the inverse of the advanced state.
    /// </summary>
    void ToggleAdvancedTorqueSettings(bool state)
    {
        SetTorqueSliderMenuState(state, true);
        toggleButtonAdvancedTorque.SetToggleState(state, true);

        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"No wheelbase found when attempting to toggle from/to simple/advanced mode.");
            return;
        }
        simSportsWheelbase.SetProfileSimpleState(simSportsWheelbase.CurrentProfile, !state);
        forceSliderUpdateOnGUI = true;
    }

    void SubscribeToToggleButtonActions()
    {
        // Switching the high-torque toggle on only opens the confirmation dialog. The mode changes
        // when the user accepts.
        toggleButtonHighTorque.AddToggleButtonDelegate(toggleState =>
            {
                if(toggleState)
                {
                    InitializeHighTorqueDialog();
                }
                else
                {
                    SetHighTorqueState(false);
                }
            }
        );

        toggleButtonAdvancedTorque.AddToggleAction(ToggleAdvancedTorqueSettingsStart);

        // Device-start notifications are stored as a hardware settings bit, and a sample sound
        // plays when they are switched on.
        toggleButtonNotificationDeviceStart.AddToggleButtonDelegate(toggleState =>
        {
            if (simSportsWheelbase == null)
            {
                ErrorInformer.AddErrorMessage($"No wheelbase found. Can't change setting.");
                return;
            }

            var statusHolder = new StatusHolderBool(toggleState);
            simSportsWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA] = statusHolder;
            
            if(toggleState)
            {
                simSportsWheelbase.CommunicationService
                    .PlaySoundWithAction(WheelbaseSoundEffectId.Sound_TorqueActiveWhileIdling);
            }
        }
        );

        toggleButtonNotificationResonanceReduction.AddToggleButtonDelegate(toggleState =>
        {
            if (simSportsWheelbase == null)
            {
                ErrorInformer.AddErrorMessage($"No wheelbase found. Can't change setting.");
                return;
            }

            simSportsWheelbase.ResonanceReductionEnabled = toggleState;
        }
        );

        toggleButtonNotificationTorqueClipping.AddToggleButtonDelegate(toggleState =>
        {
            if (simSportsWheelbase == null)
            {
                ErrorInformer.AddErrorMessage($"No wheelbase found. Can't change setting.");
                return;
            }

            simSportsWheelbase.TorqueSaturationSoundEnabled = toggleState;
        }
        );

        // Clearing the master notification toggle switches the three individual toggles off. It
        // also passes its own state to their active state.
        toggleButtonNotificationAll.AddToggleButtonDelegate(toggleState =>
            {
                if (!toggleState)
                {
                    toggleButtonNotificationDeviceStart.SetToggleValue(false, true);
                    toggleButtonNotificationResonanceReduction.SetToggleValue(false, true);
                    toggleButtonNotificationTorqueClipping.SetToggleValue(false, true);
                }

                toggleButtonNotificationDeviceStart.SetToggleActiveState(toggleState);
                toggleButtonNotificationResonanceReduction.SetToggleActiveState(toggleState);
                toggleButtonNotificationTorqueClipping.SetToggleActiveState(toggleState);
            }
        );
    }

    /// <summary>
    /// Subscribes to the actions from the dropdown class.
    /// </summary>
    void SubscribeToDropdownActions()
    {
        // Selecting a profile sends the change to the device. The dropdown rebuild happens in
        // CheckProfileChanged once the wheelbase raises ProfileChangedEvent.
        currentSelectAction = index =>
        {
            simSportsWheelbase.CommunicationService.SetActiveProfileWithAction(index);
            SetTorqueInteractableState((index < wheelbaseDefaultProfilesCount));
            newProfileSelection = true;

            CheckAndUpdateDefaultProfile();
            CheckButtonAddProfileState();
        };

        currentTrashAction = index =>
        {
            // Example of the reselect below: with profile 5 active, deleting 2 reselects 4 and
            // deleting 7 reselects 5. Deleting the active profile reselects nothing.
            var currentProfile = simSportsWheelbase.CurrentProfile;
            simSportsWheelbase.CommunicationService.DeleteProfileWithAction(index);
            if (currentProfile != index)
            {
                // Workaround: the wheelbase sets the current profile index to '0' after deleting a profile,
                // so the previously active profile is selected again here, at its shifted index.
                simSportsWheelbase.CommunicationService.SetActiveProfileWithAction(index < currentProfile ? currentProfile - 1 : currentProfile);
            }

            CheckAddAllowedState();
            CheckButtonAddProfileState();
        };

        // A rename is sent to the wheelbase and the dropdown item is marked as edited.
        currentRenameAction = (index, str) =>
        {
            simSportsWheelbase.ProfileRename(index,str);
            dropDownDataHandler.SetDropDownItemAsEdited(index);
        };

        currentAddAction = str =>
        {
            SaveProfileAs(str);
            CheckButtonAddProfileState();
        };

        dropDownDataHandler.AddDropDownActionsAll(
            currentSelectAction, 
            currentTrashAction, 
            currentRenameAction, 
            currentAddAction);
    }

    /// <summary>
    /// Wires each slider group to the device. Plain sliders write on drag end. The holders report
    /// raw values per setting through their raw-range callback, which writes only to user profiles
    /// but still requests a refresh, so a drag on a read-only profile is redrawn from the stored
    /// values.
    /// </summary>
    void SubscribeToSliderEvents()
    {
        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            dataHandler.AddSliderValueChangedDummyAction();
            dataHandler.AddSliderDragEndAction(() =>
            {
                SliderChanged(dataHandler);
                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            dataHandlerHolder.Init();

            dataHandlerHolder.AddToSliderDragEndDelegate(rawValue =>
            {
                if (simSportsWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage($"No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                // Simple sliders write one simple-UI value for the current profile on drag end,
                // chosen by the holder's identification.
                simSportsWheelbase.SetProfileSimpleUISetting(simSportsWheelbase.CurrentProfile,
                    dataHandlerHolder.identification, rawValue);
                dropDownDataHandler.SetDropDownItemAsEdited(-1);
            });

            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (simSportsWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage($"No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                if (simSportsWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                {
                    SetRawNumber(simSportsWheelbase.CurrentProfile, setting, rawValue);
                }

                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            dataHandlerHolder.Init();

            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (simSportsWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage($"No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                if (simSportsWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                {
                    SetRawNumber(simSportsWheelbase.CurrentProfile, setting, rawValue);
                }

                dropDownDataHandler.SetDropDownItemAsEdited(-1);
                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            dataHandlerHolder.Init();

            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (simSportsWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage($"No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                if (simSportsWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                {
                    SetRawNumber(simSportsWheelbase.CurrentProfile, setting, rawValue);
                }

                dropDownDataHandler.SetDropDownItemAsEdited(-1);
                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlerSafetySettings)
        {
            dataHandlerHolder.Init();

            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                // Moving hands-off sensitivity to 0 from a different value asks for confirmation
                // before writing. Accepting writes 0 and records it, while cancelling puts the
                // slider back to prevRawValue. Example: previous value 2, drag to 0, cancel: the
                // slider returns to 2 and the device keeps 2.
                if (rawValue == 0 &&
                   setting == SafetySliderSetting.HandsOffSensitivity &&
                   rawValue != prevRawValue)
                {
                    DialogBoxHandler.SpawnUserAskDialog(
                        safetyTorqueWarningTitle.GetLocalizedString(),
                        safetyTorqueWarningContent.GetLocalizedString(),
                        () =>
                        {
                            SetSafetySetting(rawValue, setting);
                            forceSliderUpdateOnGUI = true;
                            prevRawValue = rawValue;
                        },
                        advancedToggleYesText,
                        advancedToggleNoText,
                        () =>
                        {
                            dataHandlerHolder.SetRawValueOnSlider(prevRawValue, SafetySliderSetting.HandsOffSensitivity);
                        }
                    );
                }
                else
                {
                    SetSafetySetting(rawValue, setting);
                }

                // prevRawValue follows every value except the slider minimum, so it holds the last
                // non-minimum level to restore after a cancel.
                if (setting == SafetySliderSetting.HandsOffSensitivity &&
                    rawValue != (int)dataHandlerHolder.GetRawMinValueFromDataHandler(SafetySliderSetting.HandsOffSensitivity))
                {
                    prevRawValue = rawValue;
                }
            });
        }
    }

    void SubscribeToButtonActions()
    {
        radioButtonDefaultPreset.AddRadioButtonOnAction(SetDefaultProfileToCurrentSelected);
        
        buttonAddProfileAsNew.onClick.AddListener(OnButtonAddProfileAsNew);
        buttonAddProfileAsOverride.onClick.AddListener(OnButtonAddProfileAsOverride);
        buttonExportProfile.onClick.AddListener(OnButtonExportProfile);
        buttonDownloadPresets.onClick.AddListener(OnButtonDownloadPresets);
    }

    /// <summary>
    /// The radio index argument is not used. The dropdown's selected profile becomes the default,
    /// and nothing is sent if it already is the default.
    /// </summary>
    void SetDefaultProfileToCurrentSelected(int index)
    {
        if (simSportsWheelbase.DefaultProfileIndex == dropDownDataHandler.GetDropDownSelectedIndex())
        {
            return;
        }

        simSportsWheelbase.CommunicationService.SetDefaultProfileWithAction(dropDownDataHandler.GetDropDownSelectedIndex());
    }

    /// <summary>
    /// Values are clamped before writing: the hands-off level to 0..3, centering strength and the
    /// standby setting to 0..100. For example, 120 for centering strength is written as 100. An
    /// unknown setting throws.
    /// </summary>
    void SetSafetySetting(int rawValue, SafetySliderSetting setting)
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"No wheelbase found for multi setting slider. Can't set raw variable.");
            return;
        }

        switch (setting)
        {
            case SafetySliderSetting.HandsOffSensitivity:
                simSportsWheelbase.HandsOffDetectionLevel = Math.Clamp(rawValue,0,3);
                break;
            case SafetySliderSetting.AutomaticCenteringStrength:
                simSportsWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain] = (uint) Math.Clamp(rawValue, 0, 100);
                break;
            case SafetySliderSetting.SafeMode:
                simSportsWheelbase[WheelbaseHardwareSettings.addr_standbys_settings] = (uint) Math.Clamp(rawValue, 0, 100);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(setting), setting, null);
        }
    }

    /// <summary>
    /// Only a real change swaps the normal and advanced panels, raises advancedModeHasChanged and
    /// requests a refresh. Repeated calls with the same state do nothing, not even mark the
    /// dropdown.
    /// </summary>
    void SetTorqueSliderMenuState(bool advancedStateOn, bool setDropdownAsEdited = true)
    {
        if(advancedStateOn == lastTorqueSliderMenuState)
        {
            return;
        }

        lastTorqueSliderMenuState = advancedStateOn;
        advancedModeHasChanged = true;

        slidersNormalPanel.SetActive(!advancedStateOn);
        slidersAdvancedPanel.SetActive(advancedStateOn);

        if(setDropdownAsEdited)
        {
            dropDownDataHandler.SetDropDownItemAsEdited(-1);
        }

        forceSliderUpdateOnGUI = true;
    }

    void SetTorqueSliderMenuStateBasedOnCurrentProfile()
    {
        var currentWheelbaseProfile = GetCurrentWheelbaseProfile();
        toggleButtonAdvancedTorque.SetToggleState(!currentWheelbaseProfile.IsSimple, true);
        SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleStateAsBool(), currentWheelbaseProfile.Dirty);
    }

    /// <summary>
    /// The dropdown's add entry is enabled only while its highest item index is below the maximum
    /// allowed index.
    /// </summary>
    void CheckAddAllowedState()
    {
        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            dropDownDataHandler.SetDropDownAddButtonState(false);
        }
        else
        {
            dropDownDataHandler.SetDropDownAddButtonState(true);
        }
    }

    /// <summary>
    /// Computes the overall force slider's raw percent range and pip count. The max motor current
    /// is the hardware setting divided by 1000, or is derived from MaxTorqueNm when that setting is
    /// 0. Example: raw 20000 and torque constant 1.2 give 20 and 24; MinTorqueNm 1 gives minPercent
    /// 1 / 1.2 / 20 * 100 = 4.2 after rounding to one decimal.
    /// </summary>
    void SetOverallForceSliderRange()
    {
        var hardwareSettingMaxCurrent = simSportsWheelbase[WheelbaseHardwareSettings.addr_max_motor_current];
        float wbTorqueConstant = simSportsWheelbase.GetTorqueConstant();

        float maxMotorCurrent = 0.0f;
        float maxTorqueNm = 0.0f;
        float maxTorqueNmAbsolute = 0.0f;
        if (hardwareSettingMaxCurrent != 0)
        {
            maxMotorCurrent = (float)hardwareSettingMaxCurrent / 1000.0f;
            maxTorqueNm = maxMotorCurrent * wbTorqueConstant;
        }
        else
        {
            ErrorInformer.AddMessage($"no max current found on wheelbase using fallback");
            maxTorqueNm = simSportsWheelbase.MaxTorqueNm;
            maxMotorCurrent = simSportsWheelbase.MaxTorqueNm / wbTorqueConstant;
        }

        float minPercent = (float)Math.Round((simSportsWheelbase.MinTorqueNm / wbTorqueConstant / maxMotorCurrent * 100.0f), 1);
        int maxPercent = 100;
        int pips = 0;
        // When high torque is supported but off, the maximum is capped at the safe torque. In the
        // example above, MaxSafeTorqueNm 12 gives ceil(12 / 1.2 / 20 * 100) = 50 percent.
        // Otherwise the maximum stays at 100 percent and the full torque is shown.
        if (simSportsWheelbase.SupportedFeatures[WheelbaseFeatureType.HighTorqueMode] &&
            !simSportsWheelbase[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status)
        {
            maxTorqueNmAbsolute = simSportsWheelbase.MaxSafeTorqueNm;
            maxPercent = (int) Math.Ceiling(maxTorqueNmAbsolute / wbTorqueConstant / maxMotorCurrent * 100.0f);
        } else {
            // Show base torque wheel even w/o HT enabled
            maxTorqueNmAbsolute = maxTorqueNm;
            maxTorqueNm = Race_Hub_Scripts.Utils.RoundingUtil.RoundWithFactor(maxTorqueNm, 0.5f);
        }

        float humanFriendlyMaxValue = Race_Hub_Scripts.Utils.RoundingUtil.RoundWithFactor(maxTorqueNmAbsolute, 0.5f);
        // Two pips per unit of torque plus one, counted from the minimum torque. A rounded maximum
        // of 12 and a minimum of 1 give (12 - 1) * 2 + 1 = 23.
        pips = (int)((humanFriendlyMaxValue - simSportsWheelbase.MinTorqueNm) * 2.0f) + 1;

        // Every handler in a holder must be a main-gain handler. The first holder that fails this
        // stops the whole loop, so the pip count and display limits of that holder and all later
        // holders are left unchanged.
        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            var foundForceSlider = true;
            foreach (var dataHandler in dataHandlerHolder.dataHandlers)
            {
                if (dataHandler.backEndEnum != WheelbaseProfileSettings.addr_main_gain)
                {
                    foundForceSlider = false;
                    break;
                }
                else
                {
                    dataHandler.rawRangeMaxCustom = maxPercent;
                    dataHandler.rawRangeMinCustom = minPercent;
                }
            }
            if (foundForceSlider == false)
            {
                break;
            }
            dataHandlerHolder.slider.pipCount = pips;
            dataHandlerHolder.normalizedToHumanFriendlyMaxVal = humanFriendlyMaxValue;
            // The display minimum is maxTorqueNm scaled by the minimum percent. When high torque
            // is off, maxTorqueNm is the unrounded full torque; otherwise it is the value rounded
            // with factor 0.5 above.
            dataHandlerHolder.normalizedToHumanFriendlyMinVal = 
                Race_Hub_Scripts.Utils.RoundingUtil.RoundWithFactor(maxTorqueNm * dataHandlerHolder.dataHandlers[0].rawRangeMinCustom / 100.0f, 0.5f);
        }
    }

    /// <summary>
    /// Slew-rate limits come from the device, or from the matching upgrade-list entry for upgraded
    /// hardware; if several entries match, the last one wins. Raw limits go to every handler of a
    /// holder that contains a slew-rate handler. The advanced holders also get display limits
    /// divided by 1000, so 8000 is shown as 8.
    /// </summary>
    void SetSlewRateSliderRange()
    {
        float slewRateMax = simSportsWheelbase.GetSlewRateMax();
        if (simSportsWheelbase.IsUpgraded())
        {
            foreach (var pair in DeviceUpgradeMediator.GetUpgradeList())
            {
                if(pair.Key == simSportsWheelbase.GetWheelbaseHardwareType())
                {
                    slewRateMax = pair.Val;
                }
            }
        }
            
        float normalizedAbsoluteMax = slewRateMax / 1000F;

        float slewRateMin = simSportsWheelbase.GetSlewRateMin();
        float normalizedAbsoluteMin = slewRateMin / 1000F;

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            if (dataHandlerHolder.dataHandlers.All(x => x.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit))
            {
                continue;
            }

            foreach (var dataHandler in dataHandlerHolder.dataHandlers)
            {
                dataHandler.rawRangeMinCustom = slewRateMin;
                dataHandler.rawRangeMaxCustom = slewRateMax;
            }

            dataHandlerHolder.normalizedToHumanFriendlyMaxVal = normalizedAbsoluteMax;
            dataHandlerHolder.normalizedToHumanFriendlyMinVal = normalizedAbsoluteMin;
        }

        foreach (var holder in sliderDataHandlersMultiProfileSimple)
        {
            if (holder.holder.dataHandlers.All(x => x.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit))
            {
                continue;
            }

            foreach (var dataHandler in holder.holder.dataHandlers)
            {
                dataHandler.rawRangeMinCustom = slewRateMin;
                dataHandler.rawRangeMaxCustom = slewRateMax;
            }
        }
    }

    /// <summary>
    /// Converts the slider's normalized position to a raw value through its normalization range.
    /// The value is written only for a user profile and only if it differs from the stored setting,
    /// then the handler's updated display string is returned. The early return still updates that
    /// string when no wheelbase is bound.
    /// </summary>
    string SliderChanged(SliderDataHandler<WheelbaseProfileSettings> dataHandler)
    {
        var rawValue = (int)NormalizationUtil.GetRawValueWithRangeEnum(
            dataHandler.GetSliderValueNormalized(), dataHandler.normalizationRange);

        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Wheelbase Mediator Slider Changed event - Wheelbase is null");
            return dataHandler.SliderValueUpdated();
        }

        if (simSportsWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount &&
            simSportsWheelbase.Profiles[simSportsWheelbase.CurrentProfile].Settings[dataHandler.backEndEnum] != rawValue)
        {
            SetRawNumber(simSportsWheelbase.CurrentProfile, dataHandler.backEndEnum, rawValue);
            dropDownDataHandler.SetDropDownItemAsEdited(-1);
        }
        CheckSliderValueDirtyState();

        return dataHandler.SliderValueUpdated();
    }

    /// <summary>
    /// These stay on only while the device reports unsaved settings. Otherwise the next poll hides
    /// them again through ResetButtonState.
    /// </summary>
    void EnableSaveButtons()
    {
        buttonSaveChangesNew.interactable = true;
        infoWarningPresetUnsaved.SetActive(true);
        buttonReset.interactable = true;
    }

    /// <summary>
    /// All slider writes to profile settings pass through this single call.
    /// </summary>
    void SetRawNumber(int index, WheelbaseProfileSettings setting, int value)
    {
        simSportsWheelbase.SetProfileSetting(index, setting, value);
    }

    /// <summary>
    /// Requests a slider refresh when the current profile is dirty and is either a user profile or
    /// was just selected. newProfileSelection is cleared only in the dirty case, so after a clean
    /// selection it stays raised for the next check.
    /// </summary>
    void CheckSliderValueDirtyState()
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Wheelbase Mediator dirty state check - Wheelbase is null");
            return;
        }

        var profile = simSportsWheelbase.CurrentProfile;
        if (profile >= simSportsWheelbase.Profiles.Count)
        {
            ErrorInformer.AddErrorWithTrace($"Current wheelbase profile is out of range. Can't check slider dirty state");
            return;
        }

        if(simSportsWheelbase.Profiles[profile].Dirty)
        {
            if(simSportsWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount || newProfileSelection)
            {
                forceSliderUpdateOnGUI = true;
            }
            
            newProfileSelection = false;
        }
    }

    /// <summary>
    /// Pushes one profile's stored values into every slider group. It returns without changes for
    /// an empty profile list or an index past its end.
    /// </summary>
    void ForceUpdateAllSliders(int profileIndex)
    {
        if (simSportsWheelbase.Profiles.Count == 0)
        {
            return;
        }

        if (simSportsWheelbase.Profiles.Count - 1 < profileIndex)
        {
            return;
        }

        float sliderValueNormalized;

        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            int rawValue = simSportsWheelbase.Profiles[profileIndex].Settings[dataHandler.backEndEnum];
            UpdateSliderValue(dataHandler, rawValue);
        }

        foreach (var dataHandlerHolder in sliderDataHandlerSafetySettings)
        {
            switch (dataHandlerHolder.dataHandlers[0].backEndEnum)
            {
                case SafetySliderSetting.HandsOffSensitivity:
                    sliderValueNormalized = NormalizationUtil.GetNormalizedValue(
                        simSportsWheelbase.HandsOffDetectionLevel, 0, 3);
                    dataHandlerHolder.slider.SetSliderValue(sliderValueNormalized, false, false);
                    break;
                case SafetySliderSetting.AutomaticCenteringStrength:
                    sliderValueNormalized = NormalizationUtil.GetNormalizedValue(
                        (float) simSportsWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain],
                        0,
                        100);
                    dataHandlerHolder.slider.SetSliderValue(sliderValueNormalized, false, false);
                    break;
                case SafetySliderSetting.SafeMode:
                    // The standby slider's scale ends at its last preset value, while centering
                    // strength uses a fixed 0..100 scale.
                    int maxStandbyRawValue = dataHandlerHolder.dataHandlers[0].presets[^1];
                    sliderValueNormalized = NormalizationUtil.GetNormalizedValue(
                        (float) simSportsWheelbase[WheelbaseHardwareSettings.addr_standbys_settings],
                        0,
                        maxStandbyRawValue);
                    dataHandlerHolder.slider.SetSliderValue(sliderValueNormalized, false, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            sliderValueNormalized = NormalizationUtil.GetNormalizedValue(
                simSportsWheelbase.Profiles[profileIndex].GetSimpleUISetting(dataHandlerHolder.identification),
                dataHandlerHolder.normalizationRangeMin, dataHandlerHolder.normalizationRangeMax);
            dataHandlerHolder.holder.slider.SetSliderValue(sliderValueNormalized, false, false);
        }

        // After a confirmed switch to simple mode, each simple slider's pointer-up handler is
        // called with the values just loaded. This happens once, because both flags are then
        // cleared.
        if (advancedModeHasChanged && simpleModeSliderShouldBeApplied)
        {
            if (!toggleButtonAdvancedTorque.GetToggleStateAsBool())
            {
                foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
                {
                    dataHandlerHolder.holder.slider.OnSliderValueChangedPointerUp();
                }
            }
            advancedModeHasChanged = false;
            simpleModeSliderShouldBeApplied = false;
        }

        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            float maxRawValue = dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom;
            float minRawValue = dataHandlerHolder.dataHandlers[0].rawRangeMinCustom;
            float rawValue = simSportsWheelbase.Profiles[profileIndex].Settings[WheelbaseProfileSettings.addr_main_gain];
            
            // this if is required for HT == off, when the wheelbase still reports value that are above force limit
            rawValue = rawValue > maxRawValue ? (int)maxRawValue : rawValue;
            
            // there is sometimes flickering, correction for value near soft min, so it does not flicker around min
            if (Mathf.Abs(rawValue - minRawValue) < 0.5f)
            {
                rawValue = minRawValue;
            }
            
            var sliderValue = NormalizationUtil.GetNormalizedValue(
                rawValue,
                dataHandlerHolder.dataHandlers[0].rawRangeMinCustom, 
                maxRawValue);
            dataHandlerHolder.slider.SetSliderValue(sliderValue, false, true);
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            sliderValueNormalized = NormalizationUtil.GetNormalizedValue(
                simSportsWheelbase.Profiles[profileIndex].Settings[WheelbaseProfileSettings.addr_slew_rate_limit],
                dataHandlerHolder.dataHandlers[0].rawRangeMinCustom,
                dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom);

            dataHandlerHolder.slider.SetSliderValue(sliderValueNormalized, false, true);
        }
    }

    /// <summary>
    /// Writes only when the slider's current position maps to a different raw value, so a slider
    /// already showing the value is not set again.
    /// </summary>
    void UpdateSliderValue<T>(SliderDataHandler<T> dataHandler, int value) where T : Enum
    {
        if (value != (int) NormalizationUtil.GetRawValueWithRangeEnum(
                dataHandler.GetSliderValueNormalized(), dataHandler.normalizationRange))
        {
            dataHandler.SetSliderValue(value);
        }
    }
    
    /// <summary>
    /// Restores each profile setting of the current profile from the snapshot at the same index,
    /// clears Dirty and resends the profile. The snapshot dates from the last initialization or
    /// profile change, so edits made since then are undone. The snapshot must hold every
    /// WheelbaseProfileSettings key.
    /// </summary>
    public void ResetCurrentProfile()
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Couldn't find wheelbase when resetting a profile. Returning.");
            return;
        }

        var currentProfile = GetCurrentWheelbaseProfile();

        foreach (WheelbaseProfileSettings setting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
        {
            int original = currentProfilesCopy[simSportsWheelbase.CurrentProfile].Settings[setting];
            currentProfile.SetSetting(setting, original);
        }

        currentProfile.Dirty = false;
        simSportsWheelbase?.CommunicationService?.SendProfileWithAction(simSportsWheelbase.CurrentProfile, false);
        CheckSliderValueDirtyState();
    }

    /// <summary>
    /// Refused while another save or reset is running. The save itself starts only if the device
    /// reports unsaved settings or the caller asks to wait for that bit.
    /// </summary>
    public void SaveButtonPressed(bool waitForUnsavedSettingsTrue = false)
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Save Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage($"Save Button was pressed, but we are currently already saving. Returning.");
            return;
        }

        SaveToWheelbaseWithLocker(simSportsWheelbase, waitForUnsavedSettingsTrue);
    }

    /// <summary>
    /// Public so that a wheelbase other than the bound one can be saved. During the wait,
    /// RequestStatusUpdateIfNotMediatorWheelbase asks such a device for status updates.
    /// </summary>
    public void SaveToWheelbaseWithLocker(SimSportsWheelbase wheelbase,
        bool waitForUnsavedSettingsTrue = false, float timeoutTimeOverride = -1, string inputLockerText = null)
    {
        if (wheelbase[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status ||
            waitForUnsavedSettingsTrue)
        {
            wheelbase.SaveSettings(waitForUnsavedSettingsTrue);
            StartCoroutine(SaveConfirmedWait(wheelbase, waitForUnsavedSettingsTrue, timeoutTimeOverride, inputLockerText));
        }
    }

    /// <summary>
    /// Capacity is checked before asking for a name, and the dialog starts with the current
    /// profile's name.
    /// </summary>
    public void SaveAsButtonPressed()
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"SaveAs Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage($"Save As Button was pressed, but we are currently already saving. Returning.");
            return;
        }

        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            dropDownDataHandler.SpawnTooManyItemsDialog();
            return;
        }

        DialogBoxHandler.SpawnTextEnterDialog(newProfileNameDialogText.GetLocalizedString(),
            profileName =>
            {
                SaveProfileAs(profileName);
                CheckAddAllowedState();
            }, 
            GetCurrentWheelbaseProfile().Name
        );
    }
    
    /// <summary>
    /// Saves the current profile's settings as a new, added profile under the given name. A fresh
    /// copy of all profiles is taken, so only the renamed entry is sent.
    /// </summary>
    public void SaveProfileAs(string profileName)
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Couldn't find a wheelbase when trying to save profile as.");
            return;
        }
        
        CopyProfiles(simSportsWheelbase.Profiles, currentProfilesCopySave);
        
        currentProfilesCopySave[simSportsWheelbase.CurrentProfile].Name = profileName;

        simSportsWheelbase.CommunicationService.AddProfileWithAction(currentProfilesCopySave[simSportsWheelbase.CurrentProfile],true, true);
        StartCoroutine(SaveAsConfirmedWait());
        ResetButtonState();
    }

    /// <summary>
    /// The active profile index is remembered across a reset so that ResetButtonConfirmedWait can
    /// select it again.
    /// </summary>
    private int _profileIndexBeforeReset;

    /// <summary>
    /// Starts a device settings reset: input is locked, the flash-reload flag is cleared, and
    /// CheckTimeoutForResetEvent waits for it. The FlashReload property event, drained in Update,
    /// sets the flag and starts ResetButtonConfirmedWait, which rebuilds the UI and unlocks input.
    /// </summary>
    public void ResetButtonPressed()
    {
        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Reset Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        _profileIndexBeforeReset = simSportsWheelbase.CurrentProfile;
        timeOutTimeCurrent = 0;
        currentlySaving = true;
        _receivedFlashReloadEvent = false;
        simSportsWheelbase.ResetSettings();
        InputLockerManager.EnableInputLocker();
        StartCoroutine(CheckTimeoutForResetEvent());
    }

    /// <summary>
    /// Ends when the flash-reload event arrives, or when CheckForTimeout reaches timeOutTime
    /// seconds of accumulated frame time; the timeout also unlocks input and closes the panels.
    /// </summary>
    IEnumerator CheckTimeoutForResetEvent()
    {
        while (!_receivedFlashReloadEvent)
        {
            if (CheckForTimeout()) 
                yield break;
            yield return new WaitForEndOfFrame();
        }
    }

    public void CenterCalibrationButtonPressed()
    {
        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage($"Center calibration operation was called while saving. This should not be possible.");
            return;
        }

        if (simSportsWheelbase == null)
        {
            ErrorInformer.AddErrorMessage($"Center calibration operation was called, but no wheelbase was found.");
            return;
        }

        // Tells the device to take the wheel's current position as its center.
        simSportsWheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.set_wheel_center_here, 0, 0, 0);
        
    }

    /// <summary>
    /// Finishes in its first step. It locks and unlocks input within the same call and requests a
    /// slider refresh; no device confirmation is awaited.
    /// </summary>
    IEnumerator SaveAsConfirmedWait()
    {
        currentlySaving = true;
        InputLockerManager.EnableInputLocker();
        
        forceSliderUpdateOnGUI = true;
        
        currentlySaving = false;
        
        InputLockerManager.DisableInputLocker();
        
        yield break;
    }

    /// <summary>
    /// Two-phase save wait. If asked, it first waits for the unsaved bit to become true, then waits
    /// for it to become false, resending the save every 2 s when none is queued. Each phase has its
    /// own timeout, handled by CheckTimeout's dialog and cleanup. Afterwards the dropdown and
    /// buttons are refreshed only if the wheelbase is still the bound one.
    /// </summary>
    IEnumerator SaveConfirmedWait(SimSportsWheelbase wheelbase, 
        bool waitForUnsavedSettingsTrue = false, float timeoutTimeOverride = -1f, string inputLockerText = null)
    {
        timeOutTimeCurrent = 0f;
        float timeStart = Time.time;
        float timeLastSaveAttempt = Time.time;
        // A negative override, the default, means timeOutTime is used.
        float timeToTimeOut = timeoutTimeOverride < 0 ? timeOutTime : timeoutTimeOverride;
        float saveAttemptWaitTime = 2f;
        
        RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);

        currentlySaving = true;
        InputLockerManager.EnableInputLocker();
        if (!string.IsNullOrEmpty(inputLockerText))
        {
            InputLockerManager.SetMessageTextString(inputLockerText);
            InputLockerManager.SetMessageTextEnable(true);
        }

        if (waitForUnsavedSettingsTrue)
        {
            ErrorInformer.AddMessage("Waiting for wheelbase unsaved bit to be true");
            while (!wheelbase[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status)
            {
                // CheckTimeout returns true while time remains, so the true branch keeps waiting.
                if (CheckTimeout(timeStart, timeToTimeOut))
                {
                    RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    ErrorInformer.AddMessage("Timeout while waiting for wheelbase unsaved bit to be true");
                    yield break;
                }
            }

            // timeOutTimeCurrent holds the elapsed time last written by CheckTimeout.
            ErrorInformer.AddMessage($"Waiting for wheelbase unsaved bit to be true took: {timeOutTimeCurrent}");
        }

        // The second phase gets its own timeout window.
        timeStart = Time.time;

        ErrorInformer.AddMessage("Waiting for wheelbase unsaved bit to be false");

        while (wheelbase[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status)
        {
            if (!wheelbase.SaveCommandInQueue && Time.time - timeLastSaveAttempt > saveAttemptWaitTime)
            {
                ErrorInformer.AddMessage("No save command in queue - adding command");
                timeLastSaveAttempt = Time.time;
                wheelbase.SaveSettings();
            }
            
            if (CheckTimeout(timeStart, timeToTimeOut))
            {
                RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);
                yield return new WaitForEndOfFrame();
            }
            else
            {
                ErrorInformer.AddMessage("Timeout while waiting for wheelbase unsaved bit to be false");
                yield break;
            }
        }

        if (wheelbase == simSportsWheelbase)
        {
            RePopulateDropDownProfiles();
            ResetButtonState();
            forceSliderUpdateOnGUI = true;
        }
        
        currentlySaving = false;
        InputLockerManager.DisableInputLocker();
    }

    void RequestStatusUpdateIfNotMediatorWheelbase(SimSportsWheelbase wheelbase)
    {
        if (wheelbase != simSportsWheelbase)
            wheelbase.CommunicationService
                .RequestStatusUpdateWithAction(0u, true, 100);
    }

    /// <summary>
    /// Writes the time elapsed since timeStart to timeOutTimeCurrent. It returns true while within
    /// the limit. Once the limit is reached it shows a timeout dialog, unlocks input, clears
    /// currentlySaving, closes all content panels and returns false.
    /// </summary>
    bool CheckTimeout(float timeStart, float timeToTimeOut)
    {
        timeOutTimeCurrent = (Time.time - timeStart);

        if (timeOutTimeCurrent >= timeToTimeOut)
        {
            DialogBoxHandler.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.", "Ok");
            InputLockerManager.DisableInputLocker();
            currentlySaving = false;
            contentPanelHandler.PanelDeactivateAll();
            contentPanelHandler.leftPanelHandler.ButtonStateAllOff();
            return false;
        }

        return true;
    }

    private bool _receivedFlashReloadEvent = false;

    /// <summary>
    /// Post-reset rebuild started by the FlashReload event. It waits for the wheelbase to finish
    /// initializing, bounded by CheckForTimeout, then rebinds and resets the UI and clears
    /// currentlySaving. It reselects the profile that was active before the reset if that index
    /// still exists, then unlocks input.
    /// </summary>
    IEnumerator ResetButtonConfirmedWait()
    {
        while (simSportsWheelbase?.initializingCurrently ?? false)
        {
            yield return new WaitForEndOfFrame();
            if (CheckForTimeout()) yield break;
        }

        if (simSportsWheelbase == null)
        {
            InputLockerManager.DisableInputLocker();
        }

        UnsubscribeFromWheelbase();
        CheckForWheelbaseAndSetUpUI(true);

        ResetButtonState();

        forceSliderUpdateOnGUI = true;

        currentlySaving = false;

        if (simSportsWheelbase != null && _profileIndexBeforeReset < simSportsWheelbase.Profiles.Count)
        {
            simSportsWheelbase.CommunicationService.SetActiveProfileWithAction(_profileIndexBeforeReset);
            yield return new WaitForEndOfFrame();
        }
        InputLockerManager.DisableInputLocker();
    }

    /// <summary>
    /// Opposite return sense to CheckTimeout. It adds the frame time to timeOutTimeCurrent and
    /// returns true once timeOutTime is reached, after the same dialog and cleanup.
    /// </summary>
    bool CheckForTimeout()
    {
        timeOutTimeCurrent += Time.deltaTime;

        if (timeOutTimeCurrent >= timeOutTime)
        {
            DialogBoxHandler.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.", "Ok");
            InputLockerManager.DisableInputLocker();
            currentlySaving = false;
            contentPanelHandler.PanelDeactivateAll();
            contentPanelHandler.leftPanelHandler.ButtonStateAllOff();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Enables every warning object whose identifier matches, unless the device's current motor
    /// fault location id is in that object's ignore list. Each enabled object gets that id as
    /// ErrorId. Returns whether any object was enabled.
    /// </summary>
    bool UpdateWarningState<T>(List<WarningUIObject<T>> warningUIObjects, T identifier, WarningUIHandler handler) where T : Enum
    {
        bool anyWarning = false;

        foreach (var warningObject in warningUIObjects)
        {
            uint errorId = simSportsWheelbase.MotorFaultLocationID;

            if (!EqualityComparer<T>.Default.Equals(warningObject.warningIdentifier, identifier))
                continue;

            if (warningObject.errorIdsToIgnore.Contains(errorId))
                continue;

            warningObject.ErrorId = errorId;
            handler.WarningEnable(warningObject, true);
            anyWarning = true;
        }

        return anyWarning;
    }

    private bool _runRemovedActions = true;
    private void SubscribeToLEDColorActions()
    {

    }

    /// <summary>
    /// Warnings configured in the scene per fault type. An entry is shown only when its identifier
    /// matches a set bit.
    /// </summary>
    public List<WarningUIObject<WheelbaseMotorFaultBits>> warningMotorFaults;
    public List<WarningUIObject<WheelbaseSMPFaults>> warningSMPFaults;
    public List<WarningUIObject<WheelbaseSystemStatus>> warningSystemFaults;
    public List<WarningUIObject<WheelbaseValravoStatusBits>> warningStatusBits;
    public List<WarningUIObject<WheelbaseValravoStatusBits>> warningStatusBitsHighTorque;

    /// <summary>
    /// Swapped by SetTorqueSliderMenuState: the normal panel holds the simple sliders and the
    /// advanced panel the full set.
    /// </summary>
    public GameObject slidersNormalPanel;
    public GameObject slidersAdvancedPanel;

    public WarningUIHandler warningUIHandler;
    public WarningUIHandler warningUIHandlerHighTorque;

    private const string deviceNameArg = "wheelbase";

    /// <summary>
    /// Handles a profile imported from XML while the wheelbase UI is active. The imported profile
    /// is marked dirty and either replaces the current profile or is added, depending on which
    /// import button started the import.
    /// </summary>
    private void OnWheelbaseProfileAdded(object sender, WheelbaseProfileXML profileXML)
    {
        if (!WheelbaseUiActive)
        {
            return;
        }
        
        var profile = profileXML.ToWheelbaseProfile();
        profile.Dirty = true;

        if (profileImportOverride)
        {
            OverwriteCurrentProfileWithNew(profile);
        }
        else
        {
            AddProfileAsNew(profile);
        }
    }

    /// <summary>
    /// Replaces the profile object at the current index and sends it to the device. The override
    /// flag is then cleared, so the next import adds by default.
    /// </summary>
    private void OverwriteCurrentProfileWithNew(WheelbaseProfile profile)
    {
        var profileIndex = simSportsWheelbase.CurrentProfile;
        simSportsWheelbase.Profiles[profileIndex] = profile;
        simSportsWheelbase.CommunicationService.SendProfileWithAction(profileIndex, true);
        profileImportOverride = false;
    }

    /// <summary>
    /// Refused when the list already reaches the dropdown's maximum index. After sending, the last
    /// dropdown item is marked as edited.
    /// </summary>
    private void AddProfileAsNew(WheelbaseProfile profile)
    {
        if (simSportsWheelbase.Profiles.Count - 1 >= dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            ErrorInformer.AddErrorWithTrace("Tried to add more profiles than allowed.");
            return;
        }
        
        simSportsWheelbase.CommunicationService.AddProfileWithAction(profile, true, true);
        profileImportOverride = false;
        CheckButtonAddProfileState();
        dropDownDataHandler.SetDropDownItemAsEdited(dropDownDataHandler.GetDropDownMenuItemMaxIndex());
    }

    /// <summary>
    /// Set by the override button just before the import starts, and cleared after each applied
    /// import.
    /// </summary>
    private bool profileImportOverride;

    /// <summary>
    /// Read-only profiles cannot be overridden. For user profiles the import starts only after the
    /// user confirms.
    /// </summary>
    private void OnButtonAddProfileAsOverride()
    {
        if (simSportsWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            ErrorInformer.AddErrorWithTrace("Can't override read only profiles.");
            return;
        }

        DialogBoxHandler.SpawnUserAskDialog(
            WheelbaseDataMediator.Instance.fileBrowserImportTitleText.GetLocalizedString(),
            WheelbaseDataMediator.Instance.userDialogAskWarningText.GetLocalizedString(),
            () =>
            {
                profileImportOverride = true;
                XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
            },
            WheelbaseDataMediator.Instance.userDialogAskAcceptText,
            WheelbaseDataMediator.Instance.userDialogAskCancelText
            );
    }

    private void OnButtonAddProfileAsNew()
    {
        profileImportOverride = false;
        XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
    }

    /// <summary>
    /// Exports the current profile as an XML preset.
    /// </summary>
    private void OnButtonExportProfile()
    {
        var item = new WheelbaseProfileXML(simSportsWheelbase.CurrentProfile, simSportsWheelbase);
        XMLImportExportService.ExportXml(item, SimDeviceType.Wheelbase, true, XmlImportExportType.Preset);
    }

    private void OnButtonDownloadPresets()
    {
        WheelbasePresetDownloadService.DownloadWheelbasePresets(simSportsWheelbase.GetWheelbaseHardwareType());
    }

    /// <summary>
    /// Add-as-new stays enabled while there is room under the dropdown's maximum index, and
    /// override is enabled only for user profiles. Example: with a maximum index of 9, ten profiles
    /// (Count - 1 = 9) disable adding.
    /// </summary>
    private void CheckButtonAddProfileState()
    {
        if (simSportsWheelbase.Profiles.Count - 1 >= dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            buttonAddProfileAsNew.interactable = false;
        }
        else
        {
            buttonAddProfileAsNew.interactable = true;
        }

        if (simSportsWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            buttonAddProfileAsOverride.interactable = false;
        }
        else
        {
            buttonAddProfileAsOverride.interactable = true;
        }
    }
}
