using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using MenuHandling.DialogBoxes;
using Newtonsoft.Json.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Singleton class to connect the buttons in the game ui and the point of interest with a steering wheel object.
/// Connects the UI and the point of interest data.
/// </summary>
[Serializable]
public class MediatorSteeringWheelMaster : SingletonMonoBehaviour<MediatorSteeringWheelMaster>, Mediators.IMasterMediator, ISerializationCallbackReceiver
{
    [SerializeField] private bool testMode; // show what it would look like to have warnings.
    [SerializeField] private SimSportsSteeringWheel simSportsSteeringWheel;
    [SerializeField] private Mediators.MediatorSteeringWheelButtonConfiguration mediatorButtonConfiguration;
    [SerializeField] private MediatorSteeringWheelShiftLights mediatorShiftLights;
    [SerializeField] private Text panelMenuText;
    [SerializeField] private TextMeshProUGUI panelMenuFirmwareVersionText;
    [SerializeField] private TextMeshProUGUI panelMenuFirmwareVersionTitleText;
    [SerializeField] private Button panelMenuFirmwareVersionButton;

    [SerializeField] private GameObject FlagLightsMenuButton;
    [SerializeField] private ContentPanelHandler contentPanelHandler;

    [SerializeField] private LocalizedString fileBrowserImportTitleText;
    [SerializeField] private LocalizedString userDialogAskCancelText;
    [SerializeField] private LocalizedString userDialogAskAcceptText;
    [SerializeField] private LocalizedString userDialogAskWarningText;
    [SerializeField] private LocalizedString firmwareUpdateOkButtonText;
    [SerializeField] private LocalizedString firmwareUpdateCancelButtonText;
    [SerializeField] private LocalizedString firmwareUpdateTitle;
    [SerializeField] private LocalizedString firmwareUpdateDialogText;
    [SerializeField] private LocalizedString updateWithArgs;
    [SerializeField] private LocalizedString isUpToDateWithArgs;

    [SerializeField] private LocalizedString localizedStringSteeringWheel; //can be used due to the default language being english
    [SerializeField] private LocalizedString localizedStringVersion;      //can be used due to the default language being english

    private const string deviceNameArg = "steering wheel";

    public bool profileIsApplying { get; set; }

    [SerializeField]
    private LocalizedString UserDialogWheelLegacyTitle;

    [SerializeField]
    private LocalizedString UserDialogWheelLegacyText;

    [SerializeField]
    private ToggleButtonHandler wheelButtonModeToggle;

    private List<Action> newSteeringWheelActions = new List<Action>();
    private List<Action> OnPanelEnableActions = new List<Action>();
    private List<Action> OnPanelDisableActions = new List<Action>();
    private List<Action<HIO_Device>> onHIODeviceInputChangedActions = new List<Action<HIO_Device>>();
    private List<WheelErrorCodes> _errorCodes = new List<WheelErrorCodes>();
    private float brightnessLow = .3f;
    private float brightnessHigh = 1f;

     //pitlimiter light patterns

    [SerializeField]
    List<Color> Pitlimiter1Pattern;

    [SerializeField]
    List<Color> Pitlimiter2Pattern;

    static List<Color> _pitlimiter1Pattern;
    static List<Color> _pitlimiter2Pattern;

    bool wheelChangeDetected = false;
    
    private List<Mediators.SubPanelMediatorBase> subPanelMediators = new List<Mediators.SubPanelMediatorBase>();

    public bool SaveRoutineRunning => saveRoutineRunning;
    private HIO_Device _hioDevice;

    [SerializeField] private WarningUIHandler warningUIHandler;
    [SerializeField] private List<WarningUIObject<WheelErrorCodes>> warningErrorCodes;
    [SerializeField] private GameObject infoBoxWarningArea; // This is the area that contains the warning text and buttons.
    private bool errorCodesAdded = false;

   /// <summary>
   /// This gets called when the script instance is being loaded.
   /// </summary>
    private void Awake()
    {
        SingletonInstanceCheck();
        // Saving stays blocked until a wheel has been detected or the panel has loaded its
        // settings, so that loading values into the UI does not write them back.
        readyToSave = false;
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        SetSimSportsSportsSteeringWheel();
        SubscribeToButtonModeToggleActions();

        // testMode adds a fake warning every frame, so it is forced off outside the editor and
        // debug builds.
        if(!Application.isEditor && !Debug.isDebugBuild)
        {
            testMode = false;
        }
    }

    /// <summary>
    /// Initializes the sub panel mediators and subscribes to the profile and settings events.
    /// </summary>
    void Start()
    {
        mediatorButtonConfiguration.Init();
        mediatorShiftLights.Init();
        //Add the on profile added action 
        SteeringWheelProfileManager.profileAddedEvent += OnProfileAddedEvent;
        SettingsManager.RaceHubSettingChangedEvent += OnSettingsChanged;
        
        subPanelMediators.Add(mediatorButtonConfiguration);
        subPanelMediators.Add(mediatorShiftLights);
    }

    /// <summary>
    /// The update loop runs the HIO device input actions if the input changed and updates the warning state.
    /// </summary>
    private void Update()
    {
        if (hioDeviceInputChanged)
        {
            hioDeviceInputChanged = false;
            foreach (var action in onHIODeviceInputChangedActions)
            {
                action(_hioDevice);
            }
        }
        // In test mode the warning state is rebuilt every frame; otherwise it is rebuilt only
        // after the wheel reports new error codes.
        if (errorCodesAdded || testMode)
        {
            CheckAndUpdateWarningState();
            errorCodesAdded = false;
        }
    }

    private void FixedUpdate()
    {
        // we check for wheel change on fixed update, since this
        // has to happen on the main thread due to PlayerPrefs
        if (wheelChangeDetected)
        {
            wheelChangeDetected = false;

            SetSimSportsSportsSteeringWheel();
            readyToSave = true;
        }
    }

    /// <summary>
    /// Refreshes the button configuration while a steering wheel is present.
    /// </summary>
    void OnGUI()
    {
        // OnGUI can run several times per frame, so the refresh happens at that rate while a wheel
        // is present.
        if (simSportsSteeringWheel != null)
            mediatorButtonConfiguration.OnRefresh();
    }


    private bool wheelUiActive;

    /// <summary>
    /// Instance is accessed directly, so this requires the singleton to exist.
    /// </summary>
    public static bool WheelUiActive => Instance.wheelUiActive;
    
    public void OnBeforeSerialize()
    {
    }
    
    /// <summary>
    /// The serialized lists are copied into static fields so the static GetPitLimiterDefaultColor
    /// can reach them without an instance. This runs on Unity's serialization thread and only
    /// assigns references.
    /// </summary>
    public void OnAfterDeserialize()
    {
        _pitlimiter1Pattern = Pitlimiter1Pattern;
        _pitlimiter2Pattern = Pitlimiter2Pattern;
    }

    /// <summary>
    /// Open the UI panel when called by the content panel handler.
    /// </summary>
    public void OnPanelEnable()
    {
        if(simSportsSteeringWheel == null) return;
        // Loading saved values into the sub panels raises their change handlers. Saving is blocked
        // while this happens so those values are not saved straight back.
        readyToSave = false;
        wheelUiActive = true;
        GetSavedSettings();

        //If an action is added to the OnPanelEnableActions list, it is executed when the panel is enabled
        ActionUtil.RunActionList(OnPanelEnableActions);

        readyToSave = true;
    }
    
    public void GetStatusEveryFrameCoroutine()
    {
        // Clearing the stop flag first lets a loop that is still running keep going instead of
        // leaving on its next check.
        SetStopStatusUpdateState(false);
        if (!statusUpdateRoutineRunning)
            statusUpdateRoutine = StartCoroutine(GetStatusEveryFrame());
    }

    public void SetStopStatusUpdateState(bool status)
    {
        stopStatusUpdateRoutine = status;
    }
    
    
    private Coroutine statusUpdateRoutine;
    private bool statusUpdateRoutineRunning = false;

    private bool stopStatusUpdateRoutine = false;

    /// <summary>
    /// Closes the UI panel when called by the content panel handler.
    /// </summary>
    public void OnPanelDisable() //Called from the panel itself, the panelhandler script
    {
        wheelUiActive = false;
        if(simSportsSteeringWheel == null) return;
        ActionUtil.RunActionList(OnPanelDisableActions); //to be execute when the panel is closed

        // The this != null check skips StopCoroutine when Unity has already destroyed this
        // component, for example while the scene is shutting down.
        if (statusUpdateRoutine is {} && this != null)
        {
            StopCoroutine(statusUpdateRoutine);
            statusUpdateRoutineRunning = false;
        }
    }
    
    public void OnSubPanelEnable(GameObject subPanel) 
    {
        foreach (var mediator in subPanelMediators)
        {
            if (mediator.subPanel.Equals(subPanel)) mediator.OnSubPanelEnable();
        }
    }
    
    public void OnSubPanelDisable(GameObject subPanel)
    {
        foreach (var mediator in subPanelMediators)
        {
            if (mediator.subPanel.Equals(subPanel)) mediator.OnSubPanelDisable();
        }
    }

    /// <summary>
    /// Pass down the new profile to all the observers. This is called if a profile is added in the profile manager.
    /// </summary>
    private void OnProfileAddedEvent(object sender, SimSportsSteeringWheelProfileXML e)
    {
        if (simSportsSteeringWheel == null) return;

        StartCoroutine(ApplyProfileToCurrentSteeringWheel(e));
    }
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        if (e.deviceIdentifier.DeviceType != SimDeviceType.SteeringWheel) return;
        wheelChangeDetected = true;
    }

    private void OnSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
    {
    }

    /// <summary>
    /// This function is to be used to pass down all the settings from the Steering wheel object to the UI.
    /// </summary>
    private void GetSavedSettings()
    {
        foreach (var mediator in subPanelMediators)
        {
            mediator.GetSavedSettings();
        }
    }

    private void OnErrorCodesAddedEvent(System.Object obj, List<WheelErrorCodes> errorCodes)
    {
        _errorCodes = errorCodes;
        errorCodesAdded = true;
    }

    public void CheckAndUpdateWarningState()
    {
        // Results are OR-ed together so the warning area stays visible when any one code matches.
        bool warningFound = false; // if we find at least one warning to show, we still want the Warning area.
        
        foreach (var code in _errorCodes)
        {
            warningFound |= UpdateWarningState(warningErrorCodes,code, warningUIHandler);
        }

        if (testMode)
        {
            UpdateWarningState(warningErrorCodes, WheelErrorCodes.ERROR_DISPLAY_NOT_INIT, warningUIHandler);
            warningFound = true;
        }
        
        // Warnings are only ever enabled here. When no code matches, everything is cleared through
        // WarningDisable.
        infoBoxWarningArea.SetActive(warningFound);
        if (!warningFound) warningUIHandler.WarningDisable();
    }

    private bool UpdateWarningState(List<WarningUIObject<WheelErrorCodes>> warningUIObjects, WheelErrorCodes identifier, WarningUIHandler handler)
    {
        bool warningFound = false;
        foreach (var wuio in warningUIObjects)
        {
            // Several UI objects can share one identifier, and every match is shown.
            if (!EqualityComparer<WheelErrorCodes>.Default.Equals(wuio.warningIdentifier, identifier)) continue; // not the one we're looking for.
            // Found it! Update its status and show it.
            wuio.ErrorId = (uint)identifier;
            handler.WarningEnable(wuio, true);
            warningFound = true;
        }
        return warningFound;
    }
    
    /// <summary>
    /// Searches and sets a new SimSportsSteeringWheel.
    /// </summary>
    void SetSimSportsSportsSteeringWheel()
    { 
        var foundSimSportsSteeringWheel = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>();
        if (foundSimSportsSteeringWheel.Count == 0) //could not find a simsportssteeringwheel
        {
            // UnsubscribeFromDevice already raises Removed for the held wheel, so the next line
            // raises it a second time, and raises it with null when no wheel was held.
            UnsubscribeFromDevice(); 
            
            GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsSteeringWheel, DeviceChangedEventType.Removed);
            simSportsSteeringWheel = null;

            return;
        }

        // A different wheel than the one held is being replaced, so its event handlers are removed
        // first; otherwise the old device would keep calling into this mediator.
        if (simSportsSteeringWheel != null && foundSimSportsSteeringWheel[0].GetDeviceHashId() != simSportsSteeringWheel.GetDeviceHashId())
        {
            UnsubscribeFromDevice();
        }
        simSportsSteeringWheel = foundSimSportsSteeringWheel[0];
        
        // A wheel with no firmware info or with unsupported firmware is dropped. Its handlers are
        // not attached, and the panel then shows nothing for it.
        if (simSportsSteeringWheel.FirmwareVersion == null ||
            simSportsSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooNew ||
            simSportsSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooOld)
        {
            simSportsSteeringWheel = null;
        }
        else
        {
            // These handlers can be raised off the main thread. They only store data and set
            // flags, which Update then turns into UI work on the main thread.
            simSportsSteeringWheel.HioDeviceInputChangedEvent += OnHioDeviceInputChanged;
            simSportsSteeringWheel.ErrorCodesAddedEvent += OnErrorCodesAddedEvent;
            _hioDevice = simSportsSteeringWheel.HIODevice;
            
             
             panelMenuText.text = simSportsSteeringWheel.GetDeviceUiName();
             SetFirmwareUpdateButtonState();

             // Any other descriptor type leaves the toggle as it was.
             if(simSportsSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
             {
                 wheelButtonModeToggle.SetButtonState(false, true);
             }
             else if(simSportsSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.ThreeGamepads)
             {
                 wheelButtonModeToggle.SetButtonState(true, true);
             }


             GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsSteeringWheel, DeviceChangedEventType.Added);

            //If an action is added to the newSteeringWheelActions list, it is executed when we uncover a new set-up Steering wheel
            ActionUtil.RunActionList(newSteeringWheelActions);

            //If the found simsports steering wheels count is 0, we want to generate an error
            if (simSportsSteeringWheel == null)
            {
                ErrorInformer.AddErrorMessage("No SimSports Steering Wheel found. Steering Wheel UI will not work properly");
                return;
            }
        }
    }

    /// <summary>
    /// Set the brightness of the leds on the steering wheel. 
    /// </summary>
    public void SetButtonBrightness(float value)
    {
        mediatorButtonConfiguration.SetSliderBrightness(value);
    }
    
    public void SetShiftLightBrightness(float value)
    {
        mediatorShiftLights.SetSliderBrightness(value);
    }
    
    public float CalculateBrightness(float sliderValue)
    {
        return NormalizationUtil.GetRawValue(
            sliderValue,
            brightnessLow,
            brightnessHigh);
    }
    /// <summary>
    /// Set firm ware update button state, text and onclick action
    /// </summary>
    void SetFirmwareUpdateButtonState()
    {
        // If the firmwareversion is null, there is no storage chip available to get its info from and the button shouldn't be able to do anything
        if (simSportsSteeringWheel.FirmwareVersion != null)
        {
            bool workNeeded = simSportsSteeringWheel.FirmwareVersion.UpdateState == UpdateState.OutDated ||
                              simSportsSteeringWheel.BootloaderVersion.UpdateState == UpdateState.OutDated ||
                              Debug.isDebugBuild; // always show in debug builds

            if (workNeeded)
            {
                panelMenuFirmwareVersionTitleText.text = updateWithArgs.GetLocalizedString(new[] { localizedStringSteeringWheel.GetLocalizedString() });
            }
            else
            {
                panelMenuFirmwareVersionTitleText.text = isUpToDateWithArgs.GetLocalizedString(new[] { localizedStringSteeringWheel.GetLocalizedString() });
            }

            // The localized prefix is joined straight onto the version text. For example, "Version
            // " and "1.2.3" become "Version 1.2.3", so any separator has to be part of the
            // localized string.
            panelMenuFirmwareVersionText.text = localizedStringVersion.GetLocalizedString() + simSportsSteeringWheel.FirmwareVersion.PresentableString;
            panelMenuFirmwareVersionButton.interactable = workNeeded;
            // Existing listeners are removed first because this runs on every detection; otherwise
            // one click would start several updates.
            panelMenuFirmwareVersionButton.onClick.RemoveAllListeners();
            panelMenuFirmwareVersionButton.onClick.AddListener(UpdateFirmwareOnCurrentSteeringWheel);
        }
        else
        {
            panelMenuFirmwareVersionButton.interactable = false;
        }
    }

    void UnsubscribeFromDevice()
    {
        if (simSportsSteeringWheel == null)
        {
            return;
        }
        
        simSportsSteeringWheel.HioDeviceInputChangedEvent -= OnHioDeviceInputChanged;
        simSportsSteeringWheel.ErrorCodesAddedEvent -= OnErrorCodesAddedEvent;
        GlobalDeviceManager.OnMediatorDeviceChangedEvent(simSportsSteeringWheel, DeviceChangedEventType.Removed);
    }
    
    
    private bool hioDeviceInputChanged = false;

    private void OnHioDeviceInputChanged(System.Object obj, HIO_Device hioDevice)
    {
        _hioDevice = hioDevice;
        
        hioDeviceInputChanged = true; //needs to be set so in the update loop the input changed event is executed from the main thread
    }

    /// <summary>
    /// Return the Current SimSportsSteeringWheel object.
    /// </summary>
    public static SimSportsSteeringWheel GetCurrentSimSportsSteeringWheel()
    {
        var currentSsSteeringWheel = Instance.simSportsSteeringWheel;
        return currentSsSteeringWheel;
    }

    public HIO_Device GetHioDevice()
    {
        return _hioDevice;
    }


    /// <summary>
    /// Applies the brightness of the device to the pattern colors.
    /// </summary>
    public static Color ApplyBrightnessFactorToColor(Color color, float sliderValue, float brightnessMinFactor)
    {
        // If clear, or if it's black, don't brighten
        if (color == Color.clear || ( color.r == 0 && color.g == 0 && color.b == 0))
        {
            color.a = sliderValue; // set alpha to the slider value.
            return color;
        }
        
        Color.RGBToHSV(color, out var h, out var s, out var v);
        
        // The slider value scales HSV value, and the result is then mapped into the range from
        // brightnessMinFactor to 1, so a dimmed color does not go fully dark. For example, v 1
        // with slider 0.5 gives 0.5 before that mapping.
        v = NormalizationUtil.GetRawValue(v * sliderValue, brightnessMinFactor, 1);
        var newColor = Color.HSVToRGB(h, s, v);
        
        // Alpha holds the slider value itself, not an opacity, for whoever reads the color next.
        newColor.a = sliderValue; // set alpha to the slider value.
        return newColor;
    }

    private void UpdateFirmwareOnCurrentSteeringWheel()
    {
        UpdateFirmwareOnSteeringWheel(simSportsSteeringWheel);
    }

    private void UpdateFirmwareOnSteeringWheel(SimSportsSteeringWheel steeringWheel)
    {
        if (steeringWheel == null)
        {
            return;
        }

        SoftwareUpdateManager.UpdateDeviceFirmware(steeringWheel);
    }
    
    public void AddNewSteeringWheelAction(Action action)
    {
            newSteeringWheelActions.Add(action);
    }
    
    public void AddPanelEnableAction(Action action)
    {
        OnPanelEnableActions.Add(action);
    }

    public void AddPanelDisableAction(Action action)
    {
        OnPanelDisableActions.Add(action);
    }

    public void AddHIODeviceInputChangedAction(Action<HIO_Device> action)
    {
        onHIODeviceInputChangedActions.Add(action);
    }

    public void RemoveHIODeviceInputChangedAction(Action<HIO_Device> action)
    {
        // The Contains check is redundant, because List.Remove returns false when the action is
        // not present.
        if (onHIODeviceInputChangedActions.Contains(action))
            onHIODeviceInputChangedActions.Remove(action);
    }
    
    /// <summary>
    /// External import function.
    /// </summary>
    public void ImportSettings()
    {
        // The import only starts after the user accepts, because forceAcceptOrCancel keeps the
        // dialog open until one of the two buttons is chosen.
        DialogBoxHandler.SpawnUserAskDialog(SingletonMonoBehaviour<MediatorSteeringWheelMaster>.Instance.fileBrowserImportTitleText.GetLocalizedString(), SingletonMonoBehaviour<MediatorSteeringWheelMaster>.Instance.userDialogAskWarningText.GetLocalizedString(), Action, SingletonMonoBehaviour<MediatorSteeringWheelMaster>.Instance.userDialogAskAcceptText, SingletonMonoBehaviour<MediatorSteeringWheelMaster>.Instance.userDialogAskCancelText, forceAcceptOrCancel: true);
        
        void Action()
        {
            XMLImportExportService.ImportXML(SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
        }
    }

    /// <summary>
    /// Export function to create a XML file with the settings of the selected steering wheel.
    /// </summary>
    public void ExportCurrentSettings()
    {
        if (simSportsSteeringWheel == null)
        {
            return;
        }

        // The profile is built from the wheel's current state, not from a saved profile.
        SimSportsSteeringWheelProfileXML profile = new SimSportsSteeringWheelProfileXML(simSportsSteeringWheel);
        XMLImportExportService.ExportXml(profile, SimDeviceType.SteeringWheel, forceShowSaveDialog:true, XmlImportExportType.Profile);
    }

    bool saveRoutineRunning = false;
    bool readyToSave = false;

    /// <summary>
    /// Starts the save to the wheel and to playerpref Coroutine
    /// </summary>
    public void StartSaveRoutine(Guid profileGuid)
    {
        if (saveRoutineRunning || !readyToSave) return;
        StartCoroutine(SaveRoutine(profileGuid));
    }
    
    /// <summary>
    /// This routine is needed to combine a couple of processes with different priorities.
    /// </summary>
    private IEnumerator SaveRoutine(Guid profileGuid)
    {
        // Only one save runs at a time: saveRoutineRunning blocks new starts in StartSaveRoutine
        // and pauses status polling in GetStatusEveryFrame until the write finishes.
        if(simSportsSteeringWheel == null) yield break;
        saveRoutineRunning = true;
       
        //wait half a second or so
        yield return new WaitForSeconds(0.5f);

        bool dummy = false;

        // Occasionally, we try to save while the wheel's reconnecting. In that case we don't want to inform the user of a failure.
        simSportsSteeringWheel?.CommunicationService?.AddDummyCommandToQueue(() =>
        {
            dummy = true;
        });

        // If the queue never runs the dummy callback, this wait never ends and saveRoutineRunning
        // stays true, which blocks later saves and pauses status polling.
        yield return new WaitUntil(() => dummy);
        // If the wheel is lost during the wait, the routine clears saveRoutineRunning and exits.
        if (simSportsSteeringWheel == null) { saveRoutineRunning = false; yield break; } // we were disconnected.
        
        // This always saves to the default profile of the wheel, whatever profileGuid was passed
        // in: the wheel takes that profile when it connects, so an applied profile is kept there.
        SteeringWheelProfileManager.SetSettingsToProfileAndSave(SteeringWheelProfileManager.GetGuidForDefaultProfile(simSportsSteeringWheel), simSportsSteeringWheel);
        saveRoutineRunning = false;
    }
    
    
    /// <summary>
    /// Get the status continuously from the steering wheel with an added wait time 
    /// </summary>
    /// <remarks>
    /// The status of the steering wheel is gathered every frame. 
    /// This is refreshed to be able to see and show the changes to the UI.
    /// </remarks>
    private IEnumerator GetStatusEveryFrame()
    {
        if(simSportsSteeringWheel == null) yield break;
        statusUpdateRoutineRunning = true;
        // The loop stops on disconnect, on a device change, and for the Initium device class,
        // which is never polled. After it ends it must be started again through
        // GetStatusEveryFrameCoroutine.
        while (simSportsSteeringWheel != null && simSportsSteeringWheel.connected && simSportsSteeringWheel.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            if(stopStatusUpdateRoutine) break;

                // The status request is skipped while a save or profile apply is running or while
                // the window is unfocused, so it does not compete with those writes; the loop
                // keeps yielding each frame either way.
                if (saveRoutineRunning || !Application.isFocused)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    simSportsSteeringWheel.CommunicationService.GetStatusPacketWithAction();
                    yield return new WaitForEndOfFrame();
                }
        }

        statusUpdateRoutineRunning = false;
    }
    
    private IEnumerator ApplyProfileToCurrentSteeringWheel(SimSportsSteeringWheelProfileXML profileXML)
    {
        if (simSportsSteeringWheel == null) yield break;
        saveRoutineRunning = true;
        profileIsApplying = true; //handle all the incoming requests
        
        simSportsSteeringWheel.ApplyProfile(profileXML, true); 
        
        //make sure the profile is applied before resuming regular code
        yield return new WaitUntil(() => profileIsApplying == false);

        saveRoutineRunning = false;
        
        RTT3DCameraUtil.instance.HandleRender1Frame();
        // OnPanelEnable reads the applied values back into the sub panels, and it sets readyToSave
        // back to true so the save below can start.
        OnPanelEnable();
        
        // (don't start saving the default profile at this moment, but to the current profile guid, because this is where we loaded our settings from. Saving the settings back to the default profile would undo the profile load completely)
        StartSaveRoutine(simSportsSteeringWheel.currentProfileGuid);
    }

    private void SubscribeToButtonModeToggleActions()
    {
        wheelButtonModeToggle.AddToToggleButtonDelegate((state) =>
        {
            // Reset the state until we've confirmed back moving
            wheelButtonModeToggle.SetButtonState(!state, true);

            DialogBoxHandler.SpawnUserAskDialog(
                UserDialogWheelLegacyTitle,
                UserDialogWheelLegacyText,
                userDialogAskAcceptText,
                userDialogAskCancelText,
                () =>
                {
                    // Toggle on means three gamepads and off means one, the same mapping used when
                    // the wheel is detected.
                    if (state)
                    {
                        OnSetHidDescType(SteeringWheelDescriptorType.ThreeGamepads);
                    }
                    else
                    {
                        OnSetHidDescType(SteeringWheelDescriptorType.OneGamepad);
                    }

                    // Now fix the toggle so it's in the right position
                    wheelButtonModeToggle.SetButtonState(state, true);
                });
        });
    }

    public void OnSetHidDescType(SteeringWheelDescriptorType type)
    {
        // This looks the wheel up again through the device manager instead of using
        // simSportsSteeringWheel, so the command can still be sent when that field was cleared for
        // unsupported firmware.
        var foundSimSportsSteeringWheel = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheel>();
        if (foundSimSportsSteeringWheel.Count == 0)
        {
            return;
        }

        foundSimSportsSteeringWheel[0].CommunicationService.SetHidDescriptorTypeWithAction(type);
    }

    public static (Color color1, Color color2) GetPitLimiterDefaultColor(int index)
    {
        if (_pitlimiter1Pattern == null)
        {
            return (Color.black, Color.black);
        }

        // An index out of range falls back to entry 0. The second pattern is assumed to be at
        // least as long as the first one.
        if (index < 0 || index >= _pitlimiter1Pattern.Count)
        {
            return (_pitlimiter1Pattern[0], _pitlimiter2Pattern[0]);
        }

        return (_pitlimiter1Pattern[index], _pitlimiter2Pattern[index]);
    }
    
    public static MediatorSteeringWheelShiftLights GetShiftLightsMediator()
    {
        return Instance.mediatorShiftLights;
    }
}
