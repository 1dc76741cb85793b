/*
 * Base class for a three-axis pedal device that talks to the hardware over either a HID link or a
 * CAN host, chosen by which constructor runs. Setup builds the communication, analog and LED
 * services. PostInitialize then queues reads of the pedal's state, drains the command queue at
 * fixed points so later steps see the replies, and starts a gamepad-report reader thread. It then
 * reconciles the pedal against its default profile before marking the device initialized. Inputs
 * from analog replies, gamepad reports or ready-made holders all land in latestInput and raise an
 * AnalogInput property event.
 */
using System.Collections.Generic;
using System;
using System.Drawing;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Analog;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using Assets.Race_Hub_Scripts.Utils;
using QuavaVex.Services.GeneralFunctions;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using Race_Hub_Scripts.SimSportsDevices;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.Events;
using QuavaVex.Services;
using ServicesAndManagers;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using ServicesAndManagers.ProfileManagers;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.Utils;
using QuavaVex.Utils;
using System.Linq;
using DeepCopy;

namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
  public abstract class SimSportsPedal : SimSportsDevice
  {
    /// <summary>
    /// Hides the base constant with new, so code that reads DeadzoneMaxValue through the base type
    /// still gets the base value.
    /// </summary>
    public new const ushort DeadzoneMaxValue = 45;
    protected string firmwareString;

    public List<byte> flashContents;
    public AnalogSettings analogSettings;
    public bool AbsActive;
    protected bool clutchConnected = false;

    /// <summary>
    /// Static and shared by every pedal instance; only element 0 is ever read, to pick the gamepad
    /// handle, thread id and read collection.
    /// </summary>
    static List<int> _gamepadCollectionNumbers = new List<int>
      {
        1
      };

    public abstract SimSportsPedalIdentifier GetPedalIdentifier();

    /// <summary>
    /// Sizes AnalogSettings and the per-pin loop in PostInitialize; latestInput is built with a
    /// literal 3, so the two must stay in step.
    /// </summary>
    public int NUMBER_OF_ANALOG_PINS => 3;
    protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;
    
    public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);
    /// <summary>
    /// Base and clutch strip lengths add up to the LED count created at setup: 22 + 11 = 33 unless
    /// a subclass overrides them.
    /// </summary>
    public virtual int LedStripLenghtBase { get { return 22; } }
    public virtual int LedStripLenghtClutch { get { return 11; } }

    public PedalAnalogService analogService {
      get; private set;
    }
    public LEDService LedService { get; private set;
    }
    public PedalGeneralFunctionsService PedalGeneralFunctionsService => (PedalGeneralFunctionsService)communicationService;
    public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;

    public bool ClutchConnected
    {
      get => clutchConnected;
      // Assigning the current value again raises no ClutchConnection event.
      set
      {
        if (clutchConnected == value)
          return;
        clutchConnected = value;
        OnPropertyChangedEvent(new DevicePropertyEventArgs(
            DevicePropertyEventType.ClutchConnection,
            2,
            clutchConnected));
      }
    }
    public AnalogSettings AnalogSettings => analogSettings;
    public PedalCalibrationModeType CalibrationMode { get; private set; }
    public bool CalibrationInProgress { get; private set; }
    #region Profile dependant stuff
    /// <summary>
    /// Compared with the default profile's guid during ValidateProfileAndApplyMismatchingData.
    /// </summary>
    public Guid currentProfileGuid = Guid.Empty; //The current profile guid stored internally in the pedal
    #endregion

    /// <summary>
    /// One holder per pin: GetPedalInputHolder indexes it by the PedalPin value, and
    /// ParseGamepadData maps gamepad x, y and z to indices 0, 1 and 2.
    /// </summary>
    protected PedalInputHolder[] latestInput = ArrayUtil.CreateArrayAndPopulateWithDefault<PedalInputHolder>(3);

    public PedalMechOverridesContainer MechOverridesContainer = new();
    /// <summary>
    /// Replaced only by SetActualMechLayout. HasLEDs, UsesBar and the LED check in PostInitialize
    /// read this merged layout, not MechLayout directly.
    /// </summary>
    public PedalMechOverridesContainer ActualMechLayout { get; private set; } = new();
    public PedalMechLayoutContainer MechLayout = new();


    /// <summary>
    /// Only these three features start out true. Both constructors fill in the other
    /// PedalFeatureType keys, because SetCalibrationType and PostInitialize index the dictionary by
    /// arbitrary feature values.
    /// </summary>
    public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new()
    {
      {PedalFeatureType.CalibrationModeManual, true},
      {PedalFeatureType.PedalMaps, true},
      {PedalFeatureType.Leds, true}
    };

    /// <summary>
    /// HID path: the communicator uses the caller's buffer size, 64 by default.
    /// </summary>
    protected SimSportsPedal(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
      uint bufferSize = 64,
      Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 1, gamepadSafeFileHandles)
    {
      DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
      deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize);
    }

    /// <summary>
    /// CAN path: the communicator shares the host communicator's buffer size instead of taking one
    /// from the caller.
    /// </summary>
    protected SimSportsPedal(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
    {
      DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
      deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
    }

    /// <summary>
    /// Hook for subclasses, called first during service creation and so after the constructors have
    /// filled the feature defaults.
    /// </summary>
    protected virtual void SetSupportedFeatures() { }

    /// <summary>
    /// Order matters: analogSettings must exist before PedalAnalogService is given it. The LED list
    /// is rebuilt with one SimDeviceLed per index, 0 to total - 1.
    /// </summary>
    private void CreateServicesAndInitMembers()
    {
      SetSupportedFeatures();
      CreateCommunicationService();
      analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);
      analogService = new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
      LedService = new LEDService(DeviceCommunicator, this);
      flashContents = new List<byte>();
      var totalLedCount = LedStripLenghtBase + LedStripLenghtClutch;
      Leds = new List<SimDeviceLed>(totalLedCount);
      for (int i = 0; i < totalLedCount; i++)
      {
        Leds.Add(new SimDeviceLed(i));
      }
    }

    #region Services
    private void CreateCommunicationService()
    {
      Type type = GetType();
      // IsAssignableFrom also matches subclasses of SimSportsPedalH503, so they get the H503
      // service too.
      communicationService = typeof(SimSportsPedalH503).IsAssignableFrom(type)
        ? new PedalGeneralFunctionsServiceH503(DeviceCommunicator, this)
        : new PedalGeneralFunctionsService(DeviceCommunicator, this);
    }
    #endregion

    public bool HasLEDs()
    {
      return ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutFull;
    }

    public bool UsesBar()
    {
      return ActualMechLayout.BrakeType == PedalBrakeType.BrakeTypeHydraulic;
    }

    protected override void SetupForInitialize()
    {
      CreateServicesAndInitMembers();
    }

    #region Initialization
    protected override void PostInitialize()
    {
      // These calls only queue requests; their results are not reliable until the queue is drained
      // below.
      PedalGeneralFunctionsService.GetHardwareIdWithAction();
      PedalGeneralFunctionsService.GetMechOverridesWithAction(true);
      PedalGeneralFunctionsService.GetMechLayoutWithAction(true);
      PedalGeneralFunctionsService.GetGameProfileIDWithAction();
      analogService.GetPeripheralConnectionState();

      for (int i = 0; i < NUMBER_OF_ANALOG_PINS; i++)
      {
        analogService.GetCalibrationsAndDeadzonesWithAction(i);
        analogService.GetResponseCurveWithAction(i);
      }

      analogService.SetPedalCalibrationInProgressWithAction(false);
      // Drained here so the replies to the layout requests above are handled before the LED layout
      // check below uses ActualMechLayout.
      deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

      if (ActualMechLayout.LedLayout != PedalLedLayoutType.LedLayoutNone)
        LedService.GetRGB();

      analogService.GetPedalCalibrationModeWithAction();
      // Drained again so CalibrationMode holds the pedal's reported mode before it is compared.
      deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
      // If the pedal supports automatic calibration but the app setting for it is off, a pedal
      // found in automatic mode is switched back to manual.
      if (SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] && !FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode))
      {
        if(CalibrationMode == PedalCalibrationModeType.Automatic)
          analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);
      }
      analogService.GetPedalPositionsWithAction();

      // The reader thread runs only while playing and only on HID links. It polls while connected,
      // backs off 5 ms per iteration during a firmware update, and otherwise reads one gamepad
      // report per pass.
      if (DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
        DeviceCommunicator.CreateGamepadCollectionThread(() =>
          {
            while (connected)
            {
              if (SoftwareUpdateService.IsUpdatingFirmware)
              {
                Thread.Sleep(5);
                continue;
              }
              ReadAndParseGamepadCollection();
            }
          }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
      deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

      // The default colour goes through the same LED colour conversion the hardware applies, so it
      // can be compared with the RGB the pedal reported. SetRGB is sent only when they differ.
      Color resultingRgb = ConverterUtil.ConvertUnityColorToSystemColor(
        ColorUnityColorToLEDConversionUtil.GetLEDColor(
            ConverterUtil.ConvertSystemColorToUnityColor(DefaultSolidColor)));

      if (RGB != resultingRgb)
        LedService.SetRGB(DefaultSolidColor);

      // Blocks this thread, polling every 5 ms, until the profile manager's auto import finishes,
      // because the default profile is looked up next.
      while (!SingletonMonoBehaviour<PedalProfileManager>.Instance.AutoImportComplete)
        Thread.Sleep(5);
      
      
      var defaultProfile = PedalProfileManager.GetDefaultProfileForPedal(this);
      // With no default profile, the pedal keeps its current settings and no validation runs.
      if (defaultProfile != null)
        ValidateProfileAndApplyMismatchingData(defaultProfile);

      AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);
      
      // The flags are set before the device moves to the connected set, so listeners see it as
      // initialized once it is connected.
      initializingCurrently = false;
      Initialized = true;

      ErrorInformer.AddMessage("Done Initializing pedals");
      GlobalDeviceManager.MoveFromInitializingToConnected(this);
    }

    /// <summary>
    /// Example cases: guid and settings match gives no action. Guid mismatch alone rewrites the
    /// pedal's profile id, then saves. A settings mismatch applies the profile, then saves. The
    /// production-tester guid rewrites the id, skips ApplyProfile, resets every pin's curve UI data
    /// to defaults and saves.
    /// </summary>
    private void ValidateProfileAndApplyMismatchingData(SimSportsPedalProfileXML profileXML)
    {
      var guidMismatch = currentProfileGuid != profileXML.guid;
      var guidProductionTest = currentProfileGuid == PedalProfileManager.GuidProductionTester;

      if (guidMismatch || guidProductionTest)
      {
        ErrorInformer.AddErrorMessage(
          $"Pedal profile GUIDs didn't match | FW {currentProfileGuid} | Profile {profileXML.guid}");
        PedalGeneralFunctionsService.SetGameProfileIDWithAction(profileXML.guid);
      }

      // All three checks run, since the list is built before All is evaluated. The response-curve
      // check also overwrites each pin's responseCurveUiData with the profile's entries.
      var settingsWereCorrect = new List<bool>
      {
        ValidateResponseCurvesVersusProfile(profileXML),
        ValidateResponseCurveActiveStateVersusProfile(profileXML),
        ValidateDeadzoneDataVersusProfile(profileXML)
      }.All(val => val);

      if (!settingsWereCorrect && !guidProductionTest)
      {
        ErrorInformer.AddErrorMessage(
          $"Pedal profile {profileXML.guid} didn't match pedal profile {currentProfileGuid} - Applying profile to pedals");
        ApplyProfile(profileXML);
        // Waits for the profile commands to finish before anything is saved.
        deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
      }

      if (guidProductionTest)
      {
        ErrorInformer.AddErrorMessage(
          $"Pedal profile is from production test - Overriding default profile with this");
        foreach (var analogPin in AnalogSettings.AnalogPins)
        {
          analogPin.responseCurveUiData = AnalogPin.DefaultResponseCurveEntries;
        }
      }

      // Saving happens whenever the settings or guid differed, or for the production-tester guid,
      // after the profile data has been written back.
      var shouldApplySettingsFromBackend = !settingsWereCorrect || guidMismatch;
      if (shouldApplySettingsFromBackend || guidProductionTest)
      {
        PedalProfileManager.SetSettingsToProfileAndSave(profileXML.guid, this);
        PedalGeneralFunctionsService.SaveAllSettingsWithAction();
        deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
      }
    }

    public void RunInitialize()
    {
      // Logs an error message each time, then runs the normal Initialize.
      ErrorInformer.AddErrorMessage("Initialize called on " + GetDeviceName() + " from outside of constructor!");
      Initialize();
    }

    #endregion

    public void SetAnalogInputs(PedalInputHolder[] inputHolders)
    {
      // Replaces the array reference itself, so later writes go into the caller's array.
      latestInput = inputHolders;
      OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
    }

    /// <summary>
    /// Each value is a big-endian 16-bit pair. The groups of three pins start at byte 2 (raw), 8
    /// (calibrated), 14 (deadzone), 20 (response curve) and 26 (linearized). For pin 1, raw comes
    /// from bytes 4 and 5; 0x01, 0x2C gives 300. The buffer must hold at least 32 bytes.
    /// </summary>
    public void SetAnalogInputs(byte[] returnedData)
    {
      for (int i = 0; i < analogSettings.AnalogPins.Length; i++)
      {
        latestInput[i].raw = returnedData[2 + i * 2] << 8 | returnedData[3 + i * 2] & 0xFF;
        latestInput[i].calibrated = returnedData[8 + i * 2] << 8 | returnedData[9 + i * 2] & 0xFF;
        latestInput[i].deadzone = returnedData[14 + i * 2] << 8 | returnedData[15 + i * 2] & 0xFF;
        latestInput[i].responseCurve = returnedData[20 + i * 2] << 8 | returnedData[21 + i * 2] & 0xFF;
        latestInput[i].linearized = returnedData[26 + i * 2] << 8 | returnedData[27 + i * 2] & 0xFF;
      }

      OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
    }

    /// <summary>
    /// Unlike the byte overload, this also fills filtered and the sensor min and max; mapped is
    /// stored as responseCurve and linear as linearized.
    /// </summary>
    public void SetAnalogInputs(PedalAnalogValues[] analogValuesArray)
    {
      for (int i = 0; i < analogSettings.AnalogPins.Length; i++)
      {
        latestInput[i].raw = analogValuesArray[i].raw;
        latestInput[i].linearized = analogValuesArray[i].linear;
        latestInput[i].filtered = analogValuesArray[i].filtered;
        latestInput[i].calibrated = analogValuesArray[i].calibrated;
        latestInput[i].deadzone = analogValuesArray[i].deadzone;
        latestInput[i].responseCurve = analogValuesArray[i].mapped;
        latestInput[i].sensorMax = analogValuesArray[i].sensorMax;
        latestInput[i].sensorMin = analogValuesArray[i].sensorMin;
      }

      OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
    }

    /// <summary>
    /// An unsupported mode is logged and CalibrationMode keeps its previous value.
    /// </summary>
    public void SetCalibrationType(PedalCalibrationModeType mode)
    {
      PedalFeatureType pedalFeature = EnumUtil.PedalCalibrationModeToPedalFeature(mode);
      if (!SupportedFeatures[pedalFeature])
      {
        ErrorInformer.AddErrorMessage($"The selected calibration mode is not supported on this pedal \n{GetDeviceIdentifier()}.");
        return;
      }
      CalibrationMode = mode;
    }

    public void SetCalibrationInProgress(bool inProgress)
    {
      CalibrationInProgress = inProgress;
    }

    public PedalInputHolder GetPedalInputHolder(PedalPin pin)
    {
      return latestInput[(int)pin];
    }

    #region Get
    /// <summary>
    /// Version-based firmware is checked online for both firmware and bootloader, and a
    /// state-change event is raised only if UpdateState changed. Date-based firmware older than a
    /// fixed cutoff is marked UnsupportedTooOld and updateable, then the method returns without
    /// raising the event. Any other version type returns unchanged.
    /// </summary>
    public override void CheckFirmwareVersionState()
    {
      var lastState = FirmwareVersion.UpdateState;
      if (FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
      {
        SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
        SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);
      }
      else
      {
        if (FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
        {
          var firmware = (DateBasedFirmwareVersion)FirmwareVersion;
          var unsupportedFirmwareCheck = new DateTime(2023, 06, 16);
          if (firmware.Date < unsupportedFirmwareCheck)
          {
            FirmwareVersion.SetUpdateState(UpdateState.UnsupportedTooOld);
            FirmwareVersion.Updateable = true;
          }
        }
        return;
      }

      if (lastState != FirmwareVersion.UpdateState)
        OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
    }
    public override string GetFirmwareString()
    {
      return firmwareString;
    }

    public override SimDeviceType GetSupportedDeviceType()
    {
      return SimDeviceType;
    }

    /// <summary>
    /// Counts the LED list built at setup, unlike HasLEDs, which checks the merged mech layout.
    /// </summary>
    public override bool HasLeds()
    {
      return Leds.Count > 0;
    }
    #endregion

    /// <summary>
    /// Subclasses may override this to upgrade to another hardware id; the default is the pedal's
    /// own.
    /// </summary>
    public virtual SimSportsPedalHardwareId GetUpgradeHardwareId()
    {
      return GetPedalIdentifier().PedalHardwareId;
    }

    #region Profile
    /// <summary>
    /// One toggle state applies to every PedalPin, then deadzones and curves are set per axis. The
    /// brake calibration maximum is written only when the profile's device class matches this
    /// pedal.
    /// </summary>
    public void ApplyProfile(SimSportsPedalProfileXML profileXML)
    {
      var pedalMapEnabled = profileXML.pedalMapToggleState;
      foreach (PedalPin pedalPin in Enum.GetValues(typeof(PedalPin)))
      {
        analogService.SetResponseCurveActiveState(EnumUtil.EnumToInt(pedalPin), pedalMapEnabled);
      }

      ApplyProfileToAxis(profileXML.throttle, PedalPin.Throttle);
      ApplyProfileToAxis(profileXML.brake, PedalPin.Brake);
      ApplyProfileToAxis(profileXML.clutch, PedalPin.Clutch);

      ApplyResponseCurveFromProfileToAxis(profileXML.throttleMapData, PedalPin.Throttle);
      ApplyResponseCurveFromProfileToAxis(profileXML.brakeMapData, PedalPin.Brake);
      ApplyResponseCurveFromProfileToAxis(profileXML.clutchMapData, PedalPin.Clutch);

      if (GetDeviceIdentifier().DeviceClass == profileXML.DeviceClass)
        analogService.SetCalibrationMax((int)PedalPin.Brake, profileXML.brakeCalibrationMax);

      //One last command reads to see if that any command enqued before this profile was enqued
      //before the dummy action. If that is the case they have their own actions performed as well before the
      //profileIsApplying is set to false.
      analogService.AddDummyCommandToQueue(() =>
      {
        SingletonMonoBehaviour<MediatorPedalsMaster>.Instance.profileIsApplying = false;
      });
    }

    private void ApplyProfileToAxis(PedalAxisXML axisXML, PedalPin pin)
    {
      var intPin = EnumUtil.EnumToInt(pin);
      // Profile deadzone values are truncated to ushort before sending.
      analogService.SetDeadzoneMax(intPin, (ushort)axisXML.deadzoneMaximum);
      analogService.SetDeadzoneMin(intPin, (ushort)axisXML.deadzoneMinimum);
    }

    private void ApplyResponseCurveFromProfileToAxis(PedalMapDataXML mapDataXML, PedalPin pin)
    {
      var responseCurveData = GetResponseCurveDataFromProfile(mapDataXML, pin);
      analogService.SetFullResponseCurveWithAction((int)pin, responseCurveData, false);
    }

    /// <summary>
    /// Besides returning the curve, this stores the profile's line entries as the pin's UI data.
    /// The curve is resampled to the length of the pin's current ResponseCurve.
    /// </summary>
    private ushort[] GetResponseCurveDataFromProfile(PedalMapDataXML mapDataXML, PedalPin pin)
    {
      var pedalAxis = analogSettings.AnalogPins[(int)pin];
      var lineEntries = mapDataXML.GetLineEntries();
      pedalAxis.responseCurveUiData = lineEntries;

      int elementCount = pedalAxis.ResponseCurve.Length;
      return MediatorPedalsMaster.GetPedalMapDataFromUiData(lineEntries, elementCount);
    }

    /// <summary>
    /// Stops at the first pin with a length or value mismatch, logging the index and both values.
    /// </summary>
    private bool ValidateResponseCurvesVersusProfile(SimSportsPedalProfileXML profileXML)
    {
      foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
      {
        ushort[] profileResponseCurve = GetResponseCurveDataFromProfile(profileXML.DictPedalMapData[pin], pin);
        ushort[] actualResponseCurve = analogSettings.AnalogPins[(int)pin].ResponseCurve;

        if (profileResponseCurve.Length != actualResponseCurve.Length)
        {
          ErrorInformer.AddErrorMessage($"Pedal response curve length for {pin} did not between profile and backend");
          return false;
        }

        for (int i = 0; i < profileResponseCurve.Length; i++)
        {
          var ruiCurveValue = profileResponseCurve[i];
          var fwCurveValue = actualResponseCurve[i];

          if (fwCurveValue != ruiCurveValue)
          {
            ErrorInformer.AddErrorMessage(
              $"Pedal response curves did not match for index {i} on {pin} | FW: {fwCurveValue} | Profile {ruiCurveValue}");
            return false;
          }
        }
      }

      return true;
    }

    private bool ValidateResponseCurveActiveStateVersusProfile(SimSportsPedalProfileXML profileXML)
    {
      List<bool> validation = new List<bool>();
      foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
      {
        // Every pin is compared against the same single profile toggle state.
        validation.Add(analogSettings.AnalogPins[(int)pin].ResponseCurveActive == profileXML.pedalMapToggleState);
      }

      return validation.All(val => val);
    }

    private bool ValidateDeadzoneDataVersusProfile(SimSportsPedalProfileXML profileXML)
    {
      // Indices 0, 1 and 2 are paired with throttle, brake and clutch; the stored percentages must
      // equal the profile values exactly.
      return new List<bool>
      {
        analogSettings.AnalogPins[0].DeadzoneMinPercent == profileXML.throttle.deadzoneMinimum,
        analogSettings.AnalogPins[1].DeadzoneMinPercent == profileXML.brake.deadzoneMinimum,
        analogSettings.AnalogPins[2].DeadzoneMinPercent == profileXML.clutch.deadzoneMinimum,
        analogSettings.AnalogPins[0].DeadzoneMaxPercent == profileXML.throttle.deadzoneMaximum,
        analogSettings.AnalogPins[1].DeadzoneMaxPercent == profileXML.brake.deadzoneMaximum,
        analogSettings.AnalogPins[2].DeadzoneMaxPercent == profileXML.clutch.deadzoneMaximum,
      }.All(val => val);
    }
    #endregion

    void ReadAndParseGamepadCollection()
    {
      var buf = DeviceCommunicator.ReadDataWithLoopAndRetries(
          DeviceCollection.Gamepad, 0, _gamepadCollectionNumbers[0]);

      // Null reads and reports with another report id are dropped silently; the thread loop simply
      // tries again.
      if (buf == null || buf[0] != (byte)DeviceCollectionReportId.Gamepad)
        return;

      // Deserialization starts at offset 1, skipping the report id byte.
      var gamepadHid = StructUtil.Deserialize<PedalGamepadHid>(buf, 1);
      ParseGamepadData(gamepadHid);
    }

    public void ParseGamepadData(PedalGamepadHid gamepadHid)
    {
      var axisChanged = false;
      if (latestInput[0].gamepad != gamepadHid.x)
      {
        latestInput[0].gamepad = gamepadHid.x;
        axisChanged = true;
      }

      if (latestInput[1].gamepad != gamepadHid.y)
      {
        latestInput[1].gamepad = gamepadHid.y;
        axisChanged = true;
      }

      if (latestInput[2].gamepad != gamepadHid.z)
      {
        latestInput[2].gamepad = gamepadHid.z;
        axisChanged = true;
      }

      // An event is raised only when at least one axis changed, so identical reports do not flood
      // listeners.
      if (!axisChanged)
        return;
      OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
    }

    public void SetActualMechLayout()
    {
      // Copied, so later edits to MechOverridesContainer do not alter ActualMechLayout.
      // Non-overridden fields are then taken from MechLayout.
      ActualMechLayout = DeepCopier.Copy(MechOverridesContainer);
      ActualMechLayout.SetNonOverriddenValues(MechLayout);
    }
  }
}
