/*
 * Models a steering wheel device: each constructor builds the HIO_Device model from the wheel's
 * hardware id, derives LED counts, creates the USB or CAN communicator and picks a communication
 * service by concrete type. PostInitialize then asks for the HID descriptor type and a status
 * packet, waits for any profile auto-import, applies the default profile, and starts the periodic
 * status thread and the gamepad reader threads before moving the device to the connected list.
 * Reader threads deserialize HID reports into one shared gamepadHidSingle, and
 * ParseHidDataToHIODevice turns that into button, axis and hat lists for the HIO_Device, raising
 * HioDeviceInputChangedEvent when inputs change. ApplyProfile pushes profile values into HIO
 * objects and queues the matching commands, and Dispose stops the threads by clearing connected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Utils;
using Assets.Race_Hub_Scripts.Utils;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using DeepCopy;
using Humanizer;
using MadWizard.WinUSBNet;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;

namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    public abstract class SimSportsSteeringWheel : SimSportsDevice
    {
        public const int ClutchAnalogIndexLeft = 2;
        public const int ClutchAnalogIndexRight = 5;
        public const int PeriodicStatusUpdateSleepTimeMs = 1000;
        protected string firmwareString;

        /// <summary>
        /// Created in CreateServicesAndInitMembers, started near the end of PostInitialize, and
        /// joined and possibly aborted in Dispose.
        /// </summary>
        protected Thread _periodicStatusUpdateThread;

        /// <summary>
        /// Built from the wheel's hardware id in the HID and HiCan constructors; it supplies the
        /// LED, clutch, button and encoder objects that ApplyProfile and ParseHidDataToHIODevice
        /// work on.
        /// </summary>
        public HIO_Device HIODevice;

        /// <summary>
        /// Merged input state from all gamepad collections. In three-gamepad mode each reader
        /// overwrites only its own fields, so fields owned by the other collections keep their last
        /// values until their reader runs again.
        /// </summary>
        private SteeringWheelGamepadHidSingle gamepadHidSingle;
        /// <summary>
        /// Reused on every parse and created lazily with 96 buttons, 1 hat and 2 axes.
        /// </summary>
        private List<bool> buttonBits;
        private List<int> hatValues;
        private List<int> axisValues;

        public abstract SimSportsSteeringWheelIdentifier GetSteeringWheelIdentifier();

        /// <summary>
        /// Filled first by the SetFirmwareBehaviorFlags override, then passed to
        /// DictionaryUtil.PopulateMissingEnumEntriesWithDefault during construction.
        /// </summary>
        public Dictionary<SteeringWheelFirmwareBehaviorType, bool> FirmwareBehaviorFlags { get; set; } = new Dictionary<SteeringWheelFirmwareBehaviorType, bool>();


        public override Color DefaultSolidColor => Color.FromArgb(255, 57, 0);

        public byte GlobalLedTimerCount { get; set; } = 10;
        
        /// <summary>
        /// The highest LED Index, not a count: LEDs indexed 0 to 23 give 23 here, while
        /// LedCountUsed counts only LEDs with TransmitLed set.
        /// </summary>
        public int LedCountPhysical { get; private set; }
        public int LedCountUsed { get; private set; }
        public int LedCountUsedRev { get; private set; }
        public int LedCountUsedFlag { get; private set; }

        private LED_OVERALL_STATE_TYPE _ledOverallStateType = LED_OVERALL_STATE_TYPE.LED_NO_STATE;
        /// <summary>
        /// Collection numbers for reader slots 0, 1 and 2; each is used both as the key into
        /// GamepadCollectionHandles and as the collection id passed to the communicator.
        /// </summary>
        private static List<int> _gamepadCollectionNumbers = new List<int> {1, 3, 4};
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;
        /// <summary>
        /// Raw bytes of the last report from each collection, slot 0 to 2 in the same order as
        /// _gamepadCollectionNumbers.
        /// </summary>
        public byte[][] latestGamepadPackets = new byte[3][];

        public LED_OVERALL_STATE_TYPE LedOverallState
        {
            get
            {
                return _ledOverallStateType;
            }
            set
            {
                _ledOverallStateType = value;
            }
        }
        public SteeringWheelDescriptorType HidDescriptorType { get; set; }
        
        
        /// <summary>
        /// Casts the base communicator on every access and hides the base member of the same name.
        /// </summary>
        public new DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2) deviceCommunicator;

        protected new SteeringWheelCommunicationService _communicationService =>
            (SteeringWheelCommunicationService) communicationService;

        public SteeringWheelCommunicationService CommunicationService => _communicationService;

        public SteeringWheelLedDataHolder LedDataHolder { get; private set; }

        /// <summary>
        /// Holds Guid.Empty until ApplyProfile copies in the applied profile's guid.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        #region Constructors

        /// <summary>
        /// HIODevice must exist before InitLedCount, and the communicator before
        /// CreateServicesAndInitMembers, because the services take DeviceCommunicator.
        /// GetSteeringWheelIdentifier is an abstract call made from this constructor, so the
        /// override runs before the derived constructor body and must not rely on fields set there.
        /// </summary>
        public SimSportsSteeringWheel(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath,
            writeHandle, readHandle, 1, gamepadSafeFileHandles)
        {
            HIODevice = HIODeviceFactory.CreateHioDevice<SimSportsWheelHardwareId>(GetSteeringWheelIdentifier().WheelHardwareId, this);
            InitLedCount();
            deviceCommunicator =
                new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, this, bufferSize, 0, true);
            CreateServicesAndInitMembers();
        }

        /// <summary>
        /// Same setup order as the HID constructor, but the communicator wraps the CAN host
        /// communicator and takes its buffer size from it.
        /// </summary>
        public SimSportsSteeringWheel(string usbPath, CanPidVidHolder pidVidHolder,
            DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder)
        {
            HIODevice = HIODeviceFactory.CreateHioDevice<SimSportsWheelHardwareId>(GetSteeringWheelIdentifier().WheelHardwareId, this);
            InitLedCount();
            deviceCommunicator =
                new DeviceUsbCommunicatorHiCan(usbPath, 1, this, deviceUsbCommunicatorCanHost, pidVidHolder,
                    deviceUsbCommunicatorCanHost.UBufferSize, 0, true);
            CreateServicesAndInitMembers();
        }

        /// <summary>
        /// Only runs the base constructor; HIODevice, the communicator, the services, LedDataHolder
        /// and the status thread are not set up here.
        /// </summary>
        public SimSportsSteeringWheel(USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        {

        }

        #endregion Constructors

        #region Init

        /// <summary>
        /// Override point that fills FirmwareBehaviorFlags; it runs before the communication
        /// service is created.
        /// </summary>
        protected virtual void SetFirmwareBehaviorFlags()
        {

        }

        private void InitLedCount()
        {
            // Enumerable.Max throws on an empty sequence, so a hardware model with no LEDs would
            // make construction fail here.
            LedCountPhysical = HIODevice.LEDs.Max(x => x.Index);
            LedCountUsed = HIODevice.LEDs.Count(led => led.TransmitLed);
            LedCountUsedRev = HIODevice.LEDsRPM.Count;
            LedCountUsedFlag = HIODevice.LEDsFlag.Count;
        }

        private void CreateServicesAndInitMembers()
        {
            // The flags are set and padded before the service exists, and LedDataHolder is built
            // after it; the status thread is only created here, not started.
            SetFirmwareBehaviorFlags();
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(FirmwareBehaviorFlags);
            CreateCommunicationService();
            LedDataHolder = new SteeringWheelLedDataHolder(this);
            _periodicStatusUpdateThread =
                new Thread(GetStatusPeriodically);
        }

        private void CreateCommunicationService()
        {
            // Picks the service by the runtime type. The display check comes first, then H503, and
            // anything else gets the default SteeringWheelCommunicationService.
            Type thisType = GetType();
            // Wheels with Display Service
            if (typeof(SimSportsSteeringWheelWithDisplay).IsAssignableFrom(thisType))
            {
                communicationService =
                    new SteeringWheelWithDisplayCommunicationService(DeviceCommunicator, (SimSportsSteeringWheelWithDisplay)this);
                return;
            }

            // H503 wheels use their own service
            if (typeof(SimSportsSteeringWheelH503).IsAssignableFrom(thisType))
            {
                communicationService = new SteeringWheelCommunicationServiceH503(DeviceCommunicator, this);
                return;
            }

            // All other wheels use default service
            communicationService = new SteeringWheelCommunicationService(DeviceCommunicator, this);
        }

        protected override void PostInitialize()
        {
            // Initium wheels are not asked for a descriptor and are treated as single-gamepad;
            // every other class sends a descriptor request whose reply is handled through
            // ParseHidDescriptorReturnPacket.
            if (GetDeviceIdentifier().DeviceClass == SimDeviceClass.Initium)
            {
                HidDescriptorType = SteeringWheelDescriptorType.OneGamepad;
            }
            else
            {
                CommunicationService.GetHidDescriptorTypeWithAction(3);
            }
            CommunicationService.GetStatusPacketWithAction();
            
            if (SingletonMonoBehaviour<SteeringWheelProfileManager>.Instance.AutoImport)
            {
                // This wait has no timeout, so initialization blocks until the profile manager
                // reports auto-import complete, checking every 5 ms.
                while (!SingletonMonoBehaviour<SteeringWheelProfileManager>.Instance.AutoImportComplete)
                {
                    Thread.Sleep(5);
                }
            }

            // Draining the queue lets the descriptor and status requests finish, so
            // HidDescriptorType is already set when the reader threads are chosen below.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

            SimSportsSteeringWheelProfileXML profile = SingletonMonoBehaviour<SteeringWheelProfileManager>.Instance.GetDefaultProfileForSteeringWheel(this);

            if (profile != null)
            {
                // The default profile is applied on this thread, so its commands are queued before
                // the status thread and gamepad readers start.
                ApplyProfile(profile, false);
            }
            
            _periodicStatusUpdateThread.Start();

            AddGamepadReaderThreadsToDeviceCommunicator();
            
            // Initialized is set only after the readers are registered and the update check has
            // run.
            AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this, true);
            
            initializingCurrently = false;
            Initialized = true;
            
            ErrorInformer.AddMessage("Done Initializing " + GetDeviceName());
            GlobalDeviceManager.MoveFromInitializingToConnected(this);
        }
        
        /// <summary>
        /// Readers are added only while DebugManager.IsPlaying and never for HiCan connections. A
        /// single-gamepad descriptor gets one reader on collection 1; any other defined value gets
        /// three readers on collections 1, 3 and 4. Each loop runs until connected turns false and
        /// idles in 5 ms steps while firmware is updating.
        /// </summary>
        protected virtual void AddGamepadReaderThreadsToDeviceCommunicator()
        {
            if (DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                // An undefined descriptor value, for example when no reply has arrived yet, logs
                // an error and starts no readers at all.
                if (!Enum.IsDefined(typeof(SteeringWheelDescriptorType), HidDescriptorType))
                {
                    ErrorInformer.AddErrorMessage($"HidDescriptorType was not set to a valid value | value: {HidDescriptorType}");
                    return;
                }
                if (HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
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

                            ReadAndParseGamepadCollectionSingle();
                        }
                    }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
                }
                else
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

                            ReadAndParseGamepadCollection1();
                        }
                    }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]],
                        _gamepadCollectionNumbers[0]);

                    DeviceCommunicator.CreateGamepadCollectionThread(() =>
                    {
                        while (connected)
                        {
                            if (SoftwareUpdateService.IsUpdatingFirmware)
                            {
                                Thread.Sleep(5);
                                continue;
                            }

                            ReadAndParseGamepadCollection2();
                        }
                    }, GamepadCollectionHandles[_gamepadCollectionNumbers[1]],
                        _gamepadCollectionNumbers[1]);

                    DeviceCommunicator.CreateGamepadCollectionThread(() =>
                    {
                        while (connected)
                        {
                            if (SoftwareUpdateService.IsUpdatingFirmware)
                            {
                                Thread.Sleep(5);
                                continue;
                            }

                            ReadAndParseGamepadCollection3();
                        }
                    }, GamepadCollectionHandles[_gamepadCollectionNumbers[2]],
                        _gamepadCollectionNumbers[2]);
                }
            }
        }

        /// <summary>
        /// Runs on _periodicStatusUpdateThread and ends at once on Initium, so that thread finishes
        /// right after it starts.
        /// </summary>
        protected void GetStatusPeriodically()
        {
            // Initium doesnt support
            if (GetDeviceIdentifier().DeviceClass == SimDeviceClass.Initium)
                return;

            // Each one-second cycle is split into ten 100 ms sleeps so a disconnect is noticed
            // within about 100 ms rather than after a full second.
            int countMax = 10;
            // The loop also ends when DebugManager.IsPlaying turns false.
            while (connected && DebugManager.IsPlaying)
            {
                CommunicationService.GetStatusPacketWithAction();

                for (int i = 0; i < countMax; i++)
                {
                    if (!connected) return;
                    Thread.Sleep(100);
                }
            }
        }

        #endregion

        #region Public Functions

        public bool HasButtonLeds()
        {
            return true;
        }

        public bool HasShiftLightLeds()
        {
            return LedCountUsedRev > 0;
        }

        public bool HasFlagLightsLeds()
        {
            return LedCountUsedFlag > 0;
        }

        public virtual void SetAllLedsWithAction(bool useReplacementQueue = true)
        {
            CommunicationService.SetAllLedsWithAction(useReplacementQueue);
        }
        
        /// <summary>
        /// With useTask the profile is applied on the thread pool and the task is not kept, so the
        /// caller can't wait for it or see its exceptions; PostInitialize uses false so the profile
        /// is applied before it continues.
        /// </summary>
        public void ApplyProfile(SimSportsSteeringWheelProfileXML profileXML, bool useTask)
        {
            if (useTask)
            {
                Task.Run(() => { ApplyProfile(profileXML); });
            }
            else
            {
                ApplyProfile(profileXML);
            }
        }

        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Each section is guarded by a count check or its own try/catch, so one profile array
        /// shorter than the hardware logs an error and the remaining sections still run.
        /// </summary>
        private void ApplyProfile(SimSportsSteeringWheelProfileXML profileXML)
        {
            currentProfileGuid = profileXML.guid;
            
            // Apply absolute encoder modes
            if (HIODevice.AbsoluteEncoders.Count == 3)
            {
                try
                {
                    for (int i = 0; i < profileXML.rotaryModes.Length; i++)
                    {
                        CommunicationService.SetAbsoluteRotaryModeWithAction(i, profileXML.rotaryModes[i]);
                    }

                    // Only the first entry of each rotaryLeds array is used; its active color is
                    // applied to the whole encoder.
                    LedDataHolder.SetAbsoluteEncoderLedsColor(0, profileXML.rotaryLeds0[0].activeColor);
                    LedDataHolder.SetAbsoluteEncoderLedsColor(1, profileXML.rotaryLeds1[0].activeColor);
                    LedDataHolder.SetAbsoluteEncoderLedsColor(2, profileXML.rotaryLeds2[0].activeColor);
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddErrorMessage("absolute encoder index out of bounds: " + ex);
                }
            }

            // Apply clutch modes and bite points
            List<HIO_PaddleClutch> clutchPaddles = HIODevice.Clutches;

            // Profile modes and bite points are copied only for exactly two clutches, but the loop
            // below sends settings for every clutch, using whatever values the HIO objects already
            // hold.
            if (clutchPaddles.Count == 2)
            {
                clutchPaddles[0].SetMode(profileXML.clutchModeLeft);
                clutchPaddles[0].SetBitePointRaw(profileXML.clutchBitepointLeft);
                clutchPaddles[1].SetMode(profileXML.clutchModeRight);
                clutchPaddles[1].SetBitePointRaw(profileXML.clutchBitepointRight);
            }

            try
            {
                for (int i = 0; i < clutchPaddles.Count; i++)
                {
                    HIO_PaddleClutch thisClutch = clutchPaddles[i];
                    CommunicationService.SetClutchSettingsWithAction(i, thisClutch.ConnectionState, thisClutch.Mode,
                        (byte) thisClutch.BitePointRaw);
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("clutch paddle index out of bounds: " +ex);
            }
            
            // Apply OSP settings
            LedDataHolder.pitLimiterEnabled = profileXML.pitLimiterEnabled;
            LedDataHolder.ActiveOSPColor = profileXML.activeOSPColor;
            // Apply settings for RPM LEDs
            try
            {
                // Profile RPM LED entries are matched by index; a shorter profile array throws
                // part way through, and the LEDs handled before that keep their new values.
                for (int i = 0; i < HIODevice.LEDsRPM.Count; i++)
                {
                    HIO_RPMLED thisRpmLed = HIODevice.LEDsRPM[i];
                    RpmLedXML thisRpmLedXml = profileXML.rpmLeds[i];
                    // Set limits of the led to react on
                    thisRpmLed.SetLimitActive(thisRpmLedXml.activeLimit);
                    thisRpmLed.SetLimitBlink(thisRpmLedXml.blinkLimit);
                    // Set active colors of the led
                    thisRpmLed.SetColorActive(thisRpmLedXml.activeColor.color);
                    thisRpmLed.SetColorBlink(thisRpmLedXml.blinkColor.color);
                    // Called after the active and blink colors are set on the LED.
                    thisRpmLed.SetPitLimiterColorsFromIndex();
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("rpm led index out of bounds: " + ex);
            }

            LedDataHolder.ProfileOverridesSimControl = profileXML.rpmValuesAutoOverride;
            LedDataHolder.ShiftLightDropdownSetting = profileXML.shiftLightDropdownSetting;
            LedDataHolder.SetSmoothTransitionMode(profileXML.smoothTransitionMode);

            LedDataHolder.OSPAudioVolume = profileXML.ospAudioVolume;
            LedDataHolder.SetOSPMode(profileXML.OSPMode);
            LedDataHolder.SetRpmControlModeBasedOnRunningSim();
            
            // Apply values for PushButton LEDs
            try
            {
                // Stops at the shorter of the hardware button list and the profile's
                // pushButtonLeds, so surplus entries on either side are ignored.
                for (int i = 0; i < HIODevice.Buttons.Count; i++)
                {
                    if (i >= profileXML.pushButtonLeds.Length)
                    {
                        break;
                    }

                    HIO_Button thisButton = HIODevice.Buttons[i];
                    PushButtonLedXML thisButtonLed = profileXML.pushButtonLeds[i];
                    // Apply default color
                    thisButton.SetColorDefault(thisButtonLed.inactiveColor.color);
                    // Apply pressed color
                    thisButton.SetColorPressed(thisButtonLed.activeColor.color);
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddErrorMessage("pushbutton led index out of bounds: " + ex);
            }

            // Apply values for PushButton settings
            // La Prima doesnt have this
            if (GetDeviceIdentifier().DeviceClass != SimDeviceClass.LaPrima)
            {
                try
                {
                    // At most 12 button modes are sent, stopping early at the shorter of the
                    // button list and pushButtonInfos.
                    for (int i = 0; i < 12; i++)
                    {
                        if (i == HIODevice.Buttons.Count || i == profileXML.pushButtonInfos.Length)
                        {
                            break;
                        }

                        CommunicationService.SetPushButtonModeWithAction(HIODevice.Buttons[i], profileXML.pushButtonInfos[i].mode);
                    }
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddErrorMessage("pushbutton info index out of bounds: " + ex);
                }
            }

            // Apply values for Rocker switch LEDs
            if (HIODevice.RockerSwitches.Count == 2)
            {
                HIODevice.RockerSwitches[0].SetDefaultAndPressedColors(profileXML.switchLedsLeft[0].inactiveColor.color, profileXML.switchLedsLeft[0].activeColor.color);
                HIODevice.RockerSwitches[1].SetDefaultAndPressedColors(profileXML.switchLedsRight[0].inactiveColor.color, profileXML.switchLedsRight[0].activeColor.color);

                CommunicationService.SetRockerSwitchModeWithAction(HIODevice.RockerSwitches[0], profileXML.rockerSwitchInfos[0].modeMinus);
                CommunicationService.SetRockerSwitchModeWithAction(HIODevice.RockerSwitches[1], profileXML.rockerSwitchInfos[1].modeMinus);
            }

            // The dummy command is queued after the wait, so the mediator's profileIsApplying flag
            // clears only when the queue reaches it, behind any commands added in the meantime.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            CommunicationService.AddDummyCommandToQueue(() =>
            {
                SingletonMonoBehaviour<MediatorSteeringWheelMaster>.Instance.profileIsApplying = false;
            });

            // Final step! tell profile manager that we applied this profile
            OnProfileAppliedEvent(profileXML);
        }
        
        protected void ReadAndParseGamepadCollectionSingle()
        {
            // GamepadSingleValidationFunc filters the reads, and the report itself is deserialized
            // from offset 1.
            byte[] buffer = DeviceCommunicator.ReadDataWithLoopAndRetries(GamepadSingleValidationFunc,
                0, _gamepadCollectionNumbers[0], 100);

            // Reads whose first byte is not 2 are dropped without touching the input state.
            if (buffer[0] != 2)
            {
                return;
            }

            SteeringWheelGamepadHidSingle gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHidSingle>(buffer, 1);
            ParseGamepadCollectionSingle(gamepadHid);
        }

        /// <summary>
        /// Replaces the whole merged state, unlike the per-collection readers, and can also be
        /// given a report from outside a reader thread.
        /// </summary>
        public void ParseGamepadCollectionSingle(SteeringWheelGamepadHidSingle gamepadHid)
        {
            gamepadHidSingle = gamepadHid;
            ParseHidDataToHIODevice();
        }

        bool GamepadSingleValidationFunc(CommunicationThread communicationThread)
        {
            // Accepts a read only when its second byte is 1.
            return communicationThread.Buffer[1] == 1;
        }
        
        /// <summary>
        /// A default argument has id 0, which makes the method read from the device. A
        /// caller-supplied report with a non-zero id skips the read and stores its serialized bytes
        /// as the latest packet.
        /// </summary>
        protected unsafe void ReadAndParseGamepadCollection1(SteeringWheelGamepadHid1 hidData = new SteeringWheelGamepadHid1())
        {
            SteeringWheelGamepadHid1 gamepadHid;
            if (hidData.id == 0)
            {
                byte[] buffer = DeviceCommunicator.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol1,
                    0, _gamepadCollectionNumbers[0], 100);

                if (buffer[0] != 2)
                {
                    return;
                }

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid1>(buffer, 1);
                latestGamepadPackets[0] = ArrayUtil.SubArray(buffer, 2, sizeof(SteeringWheelGamepadHid1) + 1);
            }
            else
            {
                gamepadHid = hidData;
                latestGamepadPackets[0] = StructUtil.Serialize(hidData);
            }

            // Only the collection 1 fields are replaced; buttons3, buttons4 and hats keep their
            // last values.
            gamepadHidSingle.buttons = gamepadHid.buttons;
            gamepadHidSingle.analogX = gamepadHid.analogX;
            gamepadHidSingle.analogY = gamepadHid.analogY;

            ParseHidDataToHIODevice();
        }
        
        protected unsafe void ReadAndParseGamepadCollection2(SteeringWheelGamepadHid2 hidData = new SteeringWheelGamepadHid2())
        {
            SteeringWheelGamepadHid2 gamepadHid;
            if (hidData.id == 0)
            {
                byte[] buffer = DeviceCommunicator.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol2,
                    0,
                    _gamepadCollectionNumbers[1], 100);

                if (buffer[0] != 2)
                {
                    return;
                }

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid2>(buffer, 1);
                latestGamepadPackets[1] = ArrayUtil.SubArray(buffer, 2, sizeof(SteeringWheelGamepadHid2) + 1);
            }
            else
            {
                gamepadHid = hidData;
                latestGamepadPackets[1] = StructUtil.Serialize(hidData);
            }

            // Collection 2 supplies only the buttons3 bit field.
            gamepadHidSingle.buttons3 = gamepadHid.buttons;

            ParseHidDataToHIODevice();
        }
        
        protected unsafe void ReadAndParseGamepadCollection3(SteeringWheelGamepadHid3 hidData = new SteeringWheelGamepadHid3())
        {
            SteeringWheelGamepadHid3 gamepadHid;
            if (hidData.id == 0)
            {
                byte[] buffer = DeviceCommunicator.ReadDataWithLoopAndRetries(SteeringWheelReportId.GamepadCol3,
                    0,
                    _gamepadCollectionNumbers[2], 100);

                if (buffer[0] != 2)
                {
                    return;
                }

                gamepadHid = StructUtil.Deserialize<SteeringWheelGamepadHid3>(buffer, 1);
                latestGamepadPackets[2] = ArrayUtil.SubArray(buffer, 2, sizeof(SteeringWheelGamepadHid3) + 1);
            }
            else
            {
                gamepadHid = hidData;
                latestGamepadPackets[2] = StructUtil.Serialize(hidData);
            }

            // Collection 3 supplies buttons4 and the hat value.
            gamepadHidSingle.buttons4 = gamepadHid.buttons;
            gamepadHidSingle.hats = gamepadHid.hats;
            ParseHidDataToHIODevice();
        }
        
        /// <summary>
        /// Returns early when HIODevice is null, which the third constructor leaves unset.
        /// </summary>
        private void ParseHidDataToHIODevice()
        {
            if (HIODevice == null)
            {
                return;
            }

            if (buttonBits == null)
            {
                buttonBits = ListUtil.CreatePopulatedList<bool>(96);
            }
            
            if (hatValues == null)
            {
                hatValues = ListUtil.CreatePopulatedList<int>(1);
            }

            if (axisValues == null)
            {
                axisValues = ListUtil.CreatePopulatedList<int>(2);
            }

            // The three bit fields are unpacked at offsets 0, 32 and 64 into one 96-entry list;
            // for example, bit 5 of buttons3 lands at index 37.
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons, buttonBits);
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons3, buttonBits, 32);
            ListUtil.BitfieldToBooleans(gamepadHidSingle.buttons4, buttonBits, 64);

            axisValues[0] = gamepadHidSingle.analogX;
            axisValues[1] = gamepadHidSingle.analogY;

            hatValues[0] = gamepadHidSingle.hats;

            // The input event is raised only when SetHIDInputs returns true.
            if (HIODevice.SetHIDInputs(buttonBits, axisValues, hatValues))
            {
                OnHioDeviceInputChanged();
            }
        }

        /// <summary>
        /// The descriptor type is read from byte 2. An undefined value returns false and leaves
        /// HidDescriptorType unchanged, which later stops
        /// AddGamepadReaderThreadsToDeviceCommunicator from adding readers.
        /// </summary>
        public bool ParseHidDescriptorReturnPacket(byte[] buffer)
        {
            SteeringWheelDescriptorType descriptorType = (SteeringWheelDescriptorType)buffer[2];
            if (!Enum.IsDefined(typeof(SteeringWheelDescriptorType), descriptorType))
            {
                return false;
            }

            HidDescriptorType = descriptorType;

            ErrorInformer.AddMessage(GetDeviceName() + " HID descriptor type: " +
                                                       descriptorType.Humanize() + " " +
                                                       $"| Legacy mode: {descriptorType == SteeringWheelDescriptorType.ThreeGamepads}");
            return true;
        }

        /// <summary>
        /// Sends a 64-byte rainbow settings packet and waits for its reply before switching the
        /// overall LED state to standalone. The hue range and speed values go to the firmware as
        /// written.
        /// </summary>
        public void SetLedStandaloneMode()
        {
            var setRainbowSettings = new USB_SET_LED_RAINBOW_SETTINGS_TYPE();
            setRainbowSettings.UsbCollection = (byte)USB_DESCRIPTOR_COLLECTION_TYPE.USB_GAMEPAD_SETTINGS_COL_ID;
            setRainbowSettings.UsbGroupCommand = (byte)USB_WHEEL_COMMAND_TYPE.USB_PACK_LED_COMMAND;
            setRainbowSettings.UsbLedCommand = (byte)LED_USB_COMMAND_TYPE.LED_USB_SET_LED_RAINBOW_SETTINGS;

            setRainbowSettings.hsvValue = 0x40;
            setRainbowSettings.HueStart = 0;
            setRainbowSettings.HueStop = 10000;
            setRainbowSettings.Speed = -50;

            byte[] rainbowSettingsBytes = StructUtil.Serialize(setRainbowSettings, 64);
            CommunicationService.SendUsbCommandWithReturn(rainbowSettingsBytes);

            // Tell it to use rainbow mode
            CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE);
        }

        #endregion Private Functions

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    disposeRunning = true;
                    // Clearing connected ends the status loop and every gamepad reader loop; the
                    // status thread gets 500 ms to exit before Abort is tried.
                    connected = false;

                    // Kill periodic status update thread
                    if (_periodicStatusUpdateThread != null && _periodicStatusUpdateThread.IsAlive &&
                        !_periodicStatusUpdateThread.Join(500))
                    {
                        try
                        {
                            // Any exception from Abort is logged instead of stopping the rest of
                            // Dispose.
                            _periodicStatusUpdateThread.Abort();
                        }
                        catch (Exception e)
                        {
                            ErrorInformer.AddException(e);
                        }
                    }
                    // Clearing the events drops all subscribers so they no longer receive
                    // callbacks from a disposed wheel.
                    ProfileAppliedEvent = null;
                    ErrorCodesAddedEvent = null;
                    HioDeviceInputChangedEvent = null;

                    LedDataHolder.Dispose();
                }
            }
            // Called on every Dispose, even when this class has already disposed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns at once; the background task clears both queues, waits for pending work, and
        /// then sets ReadyToDispose.
        /// </summary>
        public override void PrepareForDispose()
        {
            Task.Run(() =>
            {
                deviceCommunicator.ClearQueue();
                deviceCommunicator.ClearReplacementQueue();

                if (LedOverallState != LED_OVERALL_STATE_TYPE.LED_STANDALONE_STATE)
                {
                    SettingsManager.GetBoolSetting(RaceHubSettingsBool.DeviceLedIdleMode);
                }

                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
                ReadyToDispose = true;
            });
        }
        #endregion

        public override void CheckFirmwareVersionState()
        {
            // Compares the exact type, so any firmware version type other than
            // VersionBasedFirmwareVersion, including subclasses of it, is skipped.
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                return;
            }

            UpdateState stateBeforeUpdate = FirmwareVersion.UpdateState;
            SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
            SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);
            // Only a change in the firmware's UpdateState raises the event; a change in the
            // bootloader state alone does not.
            if (stateBeforeUpdate != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(
                    GetDeviceIdentifier(), FirmwareVersion.UpdateState,
                    GetDeviceHashId()));
            }
        }

        protected virtual void OnProfileAppliedEvent(SimSportsSteeringWheelProfileXML e)
        {
            ProfileAppliedEvent?.Invoke(this, e);
        }


        protected virtual void OnErrorCodesAddedEvent(List<WheelErrorCodes> errorCodes)
        {
            // Handlers get a deep copy, so changes they make don't reach the caller's list; the
            // sender is passed as null.
            ErrorCodesAddedEvent?.Invoke(null, DeepCopier.Copy(errorCodes));
        }

        public event EventHandler<SimSportsSteeringWheelProfileXML> ProfileAppliedEvent;
        public event EventHandler<List<WheelErrorCodes>> ErrorCodesAddedEvent;
        public event EventHandler<HIO_Device> HioDeviceInputChangedEvent;

        /// <summary>
        /// Called from ParseHidDataToHIODevice, so handlers run on whichever gamepad reader thread
        /// saw the change.
        /// </summary>
        public virtual void OnHioDeviceInputChanged()
        {
            HioDeviceInputChangedEvent?.Invoke(this, HIODevice);
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override bool HasLeds()
        {
            return HIODevice.LEDs.Count > 0;
        }
    }
}
