/*
 * Drives a single-axis handbrake: it builds the communication, analog and LED services, reads the
 * device state during initialization, and reconciles the device with its default stored profile. A
 * constructor picks a HID or a CAN-hosted communicator. SetupForInitialize then creates the
 * services, and PostInitialize queues reads, drains the queue, may start a gamepad polling thread,
 * and validates the device against the profile. Analog and gamepad data are written into the
 * shared latestInput array, and that same array is sent with each property-changed event. Applying
 * a profile queues writes through the services and ends with a queued marker that clears the
 * mediator's applying flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.GeneralFunctions;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Utils;
using AwesomeCharts;
using Microsoft.Win32.SafeHandles;
using Mediators.Handbrake;
using Assets.Race_Hub_Scripts.Services.Analog;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using System.Threading;
using System.Linq;
using QuavaVex.Services.SoftwareUpdate;
using DeviceLeds = Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;

namespace QuavaVex.SimSportsDevices.Devices.Handbrake
{
    public abstract class SimSportsHandbrake : SimSportsDevice
    {
        public const ushort DeadzoneMaxValue = 45;

        protected string firmwareString;
        public AnalogSettings analogSettings;

        /// <summary>
        /// Fixed at one pin. It sizes AnalogSettings and bounds the per-pin loops in
        /// PostInitialize, and latestInput is also created with a single entry.
        /// </summary>
        public int NUMBER_OF_ANALOG_PINS => 1;

        public AnalogSettings AnalogSettings => analogSettings;

        public bool CalibrationInProgress { get; private set; }
        public PedalCalibrationModeType CalibrationMode { get; private set; }
        public HandbrakeInputModes InputMode { get; private set; }

        public PedalAnalogService analogService { get; private set; }
        public LEDService LedService { get; private set; }

        /// <summary>
        /// Casts the base communicationService. It returns null until CreateServicesAndInitMembers
        /// has assigned it.
        /// </summary>
        public HandbrakeGeneralFunctions HandbrakeGeneralFunctions => (HandbrakeGeneralFunctions) communicationService;
        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2) deviceCommunicator;
        
        /// <summary>
        /// Stays Guid.Empty unless it is assigned elsewhere. ValidateProfileAndApplyMismatchingData
        /// compares it against the profile GUID and the production-test GUID.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        /// <summary>
        /// Slot 0 holds both analog and gamepad values. The same array instance is passed in every
        /// AnalogInput event, so listeners that keep it will see later updates.
        /// </summary>
        protected HandbrakeInputHolder[] latestInput = ArrayUtil.CreateArrayAndPopulateWithDefault<HandbrakeInputHolder>(1);
        /// <summary>
        /// Indexed directly by PedalFeatureType, so a key missing from this dictionary makes
        /// SetCalibrationType or PostInitialize throw KeyNotFoundException. Derived classes may
        /// change it through SetSupportedFeatures.
        /// </summary>
        public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new Dictionary<PedalFeatureType, bool>()
        {
            { PedalFeatureType.CalibrationInProgressState, true },
            { PedalFeatureType.CalibrationModeManual, true },
            { PedalFeatureType.PedalMaps, true },
            { PedalFeatureType.Leds, true },
            { PedalFeatureType.AnalogValuesExtended, true },
            { PedalFeatureType.CalibrationModeAutomatic, true },
            { PedalFeatureType.CalibrationModes, true }
        };

        /// <summary>
        /// Static, so it is shared by every handbrake instance. Entry 0 is used both as the
        /// collection number for reads and as the key for the gamepad handle when the polling
        /// thread starts.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int> { 1 };
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

        public override System.Drawing.Color DefaultSolidColor => Color.FromArgb(255, 123, 0);

        public virtual int LedStripLenghtBase => 22;

        /// <summary>
        /// HID path: the base class receives the handles, then a HID communicator is created that
        /// owns this device and uses the given buffer size.
        /// </summary>
        protected SimSportsHandbrake(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64,
            Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, 1, gamepadCollectionHandles)
        {
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, (ISimSportsDevice) this,
                bufferSize);
        }

        /// <summary>
        /// CAN path: the communicator takes its buffer size from the CAN host communicator.
        /// </summary>
        protected SimSportsHandbrake(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
        {
            deviceCommunicator = new DeviceUsbCommunicatorHiCan(usbPath, 1,
                (ISimSportsDevice) this, deviceUsbCommunicatorCanHost, pidVidHolder, deviceUsbCommunicatorCanHost.UBufferSize);
        }
        
        /// <summary>
        /// SetSupportedFeatures runs first, so a derived override is applied before anything else.
        /// AnalogSettings must exist before PedalAnalogService, because the service is given it.
        /// Nine LED entries are created, indexed 0 to 8.
        /// </summary>
        private void CreateServicesAndInitMembers()
        {
            SetSupportedFeatures();
            
            communicationService = new HandbrakeGeneralFunctions(DeviceCommunicator, this);
            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);
            analogService = new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
            LedService = new LEDService(DeviceCommunicator, this);
            
            int ledCount = 9;
            Leds = new List<DeviceLeds.SimDeviceLed>(ledCount);

            for (int i = 0; i < ledCount; i++)
            {
                Leds.Add(new DeviceLeds.SimDeviceLed(i));
            }
        }

        /// <summary>
        /// A null response, or a first byte that is not the HandbrakeGamepad tag, is dropped
        /// without notice. Otherwise the struct is deserialized starting after that tag byte.
        /// </summary>
        private void ReadAndParseGamepadCollection()
        {
            byte[] response = DeviceCommunicator.ReadDataWithLoopAndRetries<DeviceCollection>(DeviceCollection.Handbrake, 0, _gamepadCollectionNumbers[0]);

           if (response == null)
           {
               return;
           }

            if (response[0] != (int) DeviceCollection.HandbrakeGamepad)
            {
                return;
            }

            HandbrakeGamepadHid handbrakeGamepadHid = StructUtil.Deserialize<HandbrakeGamepadHid>(response, 1);
            ParseGamepadData(handbrakeGamepadHid);
        }

        /// <summary>
        /// Raises at most one event, and only when the x axis or the button field differs from the
        /// stored value, so an unchanged poll raises nothing. For example, x unchanged and buttons
        /// going from 0 to 1 updates the button field and raises a single event.
        /// </summary>
        public void ParseGamepadData(HandbrakeGamepadHid gamepadHid)
        {
            bool sendEvent = false;
            
            if (latestInput[0].gamepad != gamepadHid.x)
            {
                latestInput[0].gamepad = gamepadHid.x;
                sendEvent = true;
            }
            
            if (latestInput[0].button != gamepadHid.buttons)
            {
                latestInput[0].button = gamepadHid.buttons;
                sendEvent = true;
            }
            
            if (!sendEvent)
                return;
                
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        /// <summary>
        /// Copies one entry per analog pin, so analogValuesArray must have at least as many entries
        /// as there are pins or the indexer throws. The source fields linear and mapped go into
        /// linearized and responseCurve. An event is raised on every call, even when the values did
        /// not change.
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

        protected override void SetupForInitialize()
        {
            CreateServicesAndInitMembers();
        }

        protected override void PostInitialize()
        {
            // These reads are only queued. The queue drains further down, before any check
            // compares device state with the profile.
            HandbrakeGeneralFunctions.GetGameProfileIDWithAction();
            HandbrakeGeneralFunctions.GetHandbrakeInputModeWithAction();
            
            SimSportsHandbrakeProfileXML pedalProfileXML;
            
            for (int i = 0; i < NUMBER_OF_ANALOG_PINS; i++)
            {
                analogService.GetCalibrationsAndDeadzonesWithAction(i);
                analogService.GetResponseCurveWithAction(i);
            }

            // Calibration is forced off and set to manual before the mode is read back below.
            analogService.SetPedalCalibrationInProgressWithAction(false);
            analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);
            
            // Blocks until the queued reads and writes finish, so the RGB and calibration-mode
            // reads come after them.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            
            LedService.GetRGB();
            analogService.GetPedalCalibrationModeWithAction();
            
            // When the feature management setting disables automatic calibration but the device is
            // in automatic mode, the device is switched back to manual.
            if (SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] 
                && !FeatureManagementService.GetSetting(RaceHubFeatureType.PedalAutocalibrationMode) 
                && CalibrationMode == PedalCalibrationModeType.Automatic)
            {
                analogService.SetPedalCalibrationModeWithAction(PedalCalibrationModeType.Manual);
            }
            
            // Gamepad polling runs only while playing and not over CAN. The thread loops while
            // connected, and during a firmware update it sleeps 5 ms per pass instead of reading.
            if (DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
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
                }, GamepadCollectionHandles[GamepadCollectionNumbers[0]], GamepadCollectionNumbers[0]);
            }


            analogService.GetAnalogInputsWithAction();
            
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            
            // Polls every 5 ms with no timeout, so initialization stays here until the profile
            // manager reports that auto-import is done.
            while (!SingletonMonoBehaviour<HandbrakeProfileManager>.Instance.AutoImportComplete)
            {
                Thread.Sleep(5); // Waiting for generic auto-import of profiles is completed
            }

            // When no default profile is returned, validation and profile writing are skipped
            // entirely.
            pedalProfileXML = HandbrakeProfileManager.GetDefaultProfileForHandbrake(this);

            if (pedalProfileXML != null)
            {
                ValidateProfileAndApplyMismatchingData(pedalProfileXML);
            }

            // The device is marked initialized and moved to the connected set only after profile
            // reconciliation has finished.
            AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);

            initializingCurrently = false;
            Initialized = true;
            ErrorInformer.AddMessage($"Done Initializing handbrake");
            GlobalDeviceManager.MoveFromInitializingToConnected(this);
        }

        /// <summary>
        /// A GUID mismatch, or a device GUID equal to the production-test GUID, writes the profile
        /// GUID to the device. If any value check fails and the GUID is not the production-test
        /// one, the profile is applied. Settings are saved whenever anything differed. Example:
        /// equal GUIDs and four passing checks write nothing; a differing GUID with matching values
        /// sets the GUID and saves without calling ApplyProfile.
        /// </summary>
        private void ValidateProfileAndApplyMismatchingData(SimSportsHandbrakeProfileXML profileXML)
        {
            bool deviceProfileGuidIsDifferentFromProfileXML = currentProfileGuid != profileXML.guid; 

            bool currentProfileGuidIsProductionTestData = currentProfileGuid == PedalProfileManager.GuidProductionTester;

            if (deviceProfileGuidIsDifferentFromProfileXML || currentProfileGuidIsProductionTestData)
            {
                ErrorInformer.AddErrorMessage(
                    $"Pedal profile GUIDs didn't match | FW {currentProfileGuid} | Profile {profileXML.guid}");
                HandbrakeGeneralFunctions.SetGameProfileIDWithAction(profileXML.guid);
            }
            
            // All four checks run, because the list initializer evaluates each one, so every
            // mismatch is logged. The response-curve check also stores the profile's line entries
            // on the pin as UI data.
            List<bool> validationResults = new List<bool>()
            {
                ValidateResponseCurvesVersusProfile(profileXML),
                ValidateResponseCurveActiveStateVersusProfile(profileXML),
                ValidateDeadzoneDataVersusProfile(profileXML),
                ValidateInputModeVersusProfile(profileXML)
            };

            bool validationPassesCompletely = validationResults.All(val => val);

            // Ignore potential production test data in FW profile GUID
            if (!validationPassesCompletely && !currentProfileGuidIsProductionTestData) // Validation failed, we need to apply the profile to the handbrake
            {
                ErrorInformer.AddErrorMessage(
                    $"Handbrake profile {profileXML.guid} didn't match handbrake profile {currentProfileGuid} - Applying profile to handbrake");
                ApplyProfile(profileXML);
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }

            if (currentProfileGuidIsProductionTestData)
            {
                ErrorInformer.AddErrorMessage("Pedal profile is from production test - Overriding default profile with this");
                // Replaces the UI curve data that the response-curve check had just taken from the
                // profile.
                AnalogSettings.AnalogPins[0].responseCurveUiData = AnalogPin.DefaultResponseCurveEntries;
            }
            
            if ((deviceProfileGuidIsDifferentFromProfileXML || !validationPassesCompletely) || currentProfileGuidIsProductionTestData)
            {
                HandbrakeProfileManager.SetSettingsToProfileAndSave(profileXML.guid, this);
                HandbrakeGeneralFunctions.SaveAllSettingsWithAction();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            } 
        }

        /// <summary>
        /// The handbrake's single axis is handled as PedalPin.Throttle, whose integer value indexes
        /// AnalogPins. A length mismatch fails at once; otherwise the first differing point fails
        /// and its index is logged.
        /// </summary>
        private bool ValidateResponseCurvesVersusProfile(SimSportsHandbrakeProfileXML profileXML)
        {
            PedalPin pin = PedalPin.Throttle;
            ushort[] responseCurveFromProfile = GetResponseCurveDataFromProfile(profileXML.DictPedalMapData[pin], pin);
            ushort[] responseCurveFromBackend = analogSettings.AnalogPins[(int)pin].ResponseCurve;

            if (responseCurveFromProfile.Length != responseCurveFromBackend.Length)
            {
                ErrorInformer.AddErrorMessage($"Pedal response curve length for {pin} did not between profile and backend");
                return false;
            }
            
            for (int i = 0; i < responseCurveFromProfile.Length; i++)
            {
                ushort pointFromProfile = responseCurveFromProfile[i];
                ushort pointFromBackend = responseCurveFromBackend[i];
                
                if (pointFromBackend != pointFromProfile)
                {
                    ErrorInformer.AddErrorMessage($"Pedal response curves did not match for index {i} on {pin} | FW: {pointFromBackend} | Profile {pointFromProfile}");
                    return false;
                }
            }
            
            return true;
        }

        private bool ValidateResponseCurveActiveStateVersusProfile(SimSportsHandbrakeProfileXML profileXML)
        {
            List<bool> validationResults = new List<bool>
            {
                analogSettings.AnalogPins[0].ResponseCurveActive == profileXML.pedalMapToggleState
            };

            return validationResults.All(val => val);
        }
        
        /// <summary>
        /// Requires exact equality of both deadzone percents with the profile's minimum and
        /// maximum.
        /// </summary>
        private bool ValidateDeadzoneDataVersusProfile(SimSportsHandbrakeProfileXML profileXML)
        {
            List<bool> validationResults = new List<bool>
            {
                analogSettings.AnalogPins[0].DeadzoneMinPercent ==
                profileXML.throttle.deadzoneMinimum,
                analogSettings.AnalogPins[0].DeadzoneMaxPercent ==
                profileXML.throttle.deadzoneMaximum
            };

            return validationResults.All(val => val);
        }
        
        private bool ValidateInputModeVersusProfile(SimSportsHandbrakeProfileXML profileXML) => InputMode == profileXML.inputMode;

        /// <summary>
        /// Sets the local InputMode and also queues it to the device. The marker command is queued
        /// after all the other writes, so profileIsApplying is cleared only after them.
        /// </summary>
        public void ApplyProfile(SimSportsHandbrakeProfileXML profileXML)
        {
            bool mapToggleState = profileXML.pedalMapToggleState;
            
            analogService.SetResponseCurveActiveState(0, mapToggleState);
            
            InputMode = profileXML.inputMode;
            HandbrakeGeneralFunctions.SetHandbrakeInputModeWithAction(InputMode);
            
            ApplyProfileToAxis(profileXML.throttle, PedalPin.Throttle);
            ApplyResponseCurveFromProfileToAxis(profileXML.throttleMapData, PedalPin.Throttle);

            // Calibration max is taken from the profile only when it was saved for the same device
            // class. It is written to pin 0, like the other settings.
            if (GetDeviceIdentifier().DeviceClass == profileXML.DeviceClass)
            {
                analogService.SetCalibrationMax(0, profileXML.brakeCalibrationMax);
            }
            
            analogService.AddDummyCommandToQueue(() =>
            {
                MediatorHandbrakeMaster.Instance.profileIsApplying = false;
            });
        }

        /// <summary>
        /// The profile values are cast to ushort before they are sent, and the maximum is written
        /// before the minimum.
        /// </summary>
        private void ApplyProfileToAxis(PedalAxisXML axisXML, PedalPin pin)
        {
            int pinInteger = EnumUtil.EnumToInt(pin);
            
            analogService.SetDeadzoneMax(pinInteger, (ushort) axisXML.deadzoneMaximum);
            analogService.SetDeadzoneMin(pinInteger, (ushort) axisXML.deadzoneMinimum);
        }
        
        private void ApplyResponseCurveFromProfileToAxis(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            ushort[] pedalMapData = GetResponseCurveDataFromProfile(mapDataXML, pin);
            analogService.SetFullResponseCurveWithAction((int)pin, pedalMapData, false);
        }

        /// <summary>
        /// Has a side effect: the profile's line entries are stored on the pin as UI data. They are
        /// then converted into a point array whose length is limited by the pin's current
        /// ResponseCurve length.
        /// </summary>
        private ushort[] GetResponseCurveDataFromProfile(PedalMapDataXML mapDataXML, PedalPin pin)
        {
            AnalogPin analogPin = analogSettings.AnalogPins[(int)pin];
            List<LineEntry> xMapPoints = mapDataXML.GetLineEntries();

            analogPin.responseCurveUiData = xMapPoints;
            int pedalMapValueLimit = analogPin.ResponseCurve.Length;

            return MediatorPedalsMaster.GetPedalMapDataFromUiData(xMapPoints, pedalMapValueLimit);
        }

        public override void CheckFirmwareVersionState()
        {

        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override bool HasLeds() => true;

        public bool UsesBar() => false;

        /// <summary>
        /// An unsupported mode is logged and the current mode is kept. This changes only the local
        /// property and sends nothing to the device.
        /// </summary>
        public void SetCalibrationType(PedalCalibrationModeType mode)
        {
            PedalFeatureType requiredFeature = EnumUtil.PedalCalibrationModeToPedalFeature(mode);

            if (!SupportedFeatures[requiredFeature])
            {
                ErrorInformer.AddErrorMessage($"The selected calibration mode is not supported on this handbrake \n{GetDeviceIdentifier()}.");
                return;
            }
            
            CalibrationMode = mode;
        }
        
        public void SetCalibrationInProgress(bool inProgress)
        {
            CalibrationInProgress = inProgress;
        }
        
        /// <summary>
        /// Raises a Mode event only when the mode actually changes.
        /// </summary>
        public void SetInputMode(HandbrakeInputModes inputMode)
        {
            if (inputMode == InputMode)
                return;
            
            InputMode = inputMode;
            
            OnPropertyChangedEvent(new DevicePropertyEventArgs(
                DevicePropertyEventType.Mode,
                -1,
                InputMode
            ));
        }

        /// <summary>
        /// Returns null and logs an error for any pin index at or past the length of latestInput;
        /// with one entry, only index 0 is valid.
        /// </summary>
        public HandbrakeInputHolder GetHandbrakeInputHolder(PedalPin pin)
        {
            if ((int) pin >= latestInput.Length)
            {
                ErrorInformer.AddErrorMessage($"{GetDeviceName()} - Invalid pin {pin}");
                return null;
            }
            
            return latestInput[(int) pin];
        }

        /// <summary>
        /// Called at the start of CreateServicesAndInitMembers, before any service exists.
        /// </summary>
        protected virtual void SetSupportedFeatures()
        {
            // Lets derived classes adjust the supported features
        }
    }
}
