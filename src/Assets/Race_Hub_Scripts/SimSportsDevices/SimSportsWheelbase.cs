/*
 * Holds the live state of a wheelbase: status bits, faults, hardware settings, profiles and LEDs.
 * It turns user changes into queued device commands and folds the device's status replies back
 * into that state. The constructor creates the HID communicator and fills each enum-keyed
 * dictionary. It then builds the communication service on the shared hardware-settings dictionary
 * and creates the LED objects strip by strip. Initialization polls status until the device reports
 * operational, then PostInitialize syncs LEDs and the 360Hz preference, waits for the queue to
 * drain and registers the device as connected. SaveSettings queues dirty profiles and a save, and
 * ParseStatusReplyPacket ends the save polling once the unsaved bit clears.
 */
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Manager;

using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.BootloaderDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Assets.Race_Hub_Scripts.Services.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.Events;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.StatusHolders;
using Mediators.LedRendering;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Assets.Race_Hub_Scripts.Utils;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.SimSportsDevices
{
    /// <summary>
    /// Derived types supply the LED strip geometry, torque constant, buffer size, hardware type and
    /// upgrade check. Torque and slew-rate limits are virtual, with defaults they may override.
    /// </summary>
    public abstract class SimSportsWheelbase : SimSportsDevice
    {
        public const uint BufferSize = 61;

        public const ushort ActivateHighTorqueModeChallengeValue = 6071;

        /// <summary>
        /// ProfileRename refuses indexes below this count, so slots 0 and 1 cannot be renamed.
        /// </summary>
        public const uint ReadOnlyProfilesCount = 2;
        public const uint MaxNumberOfProfiles = 25;
        /// <summary>
        /// List positions are used directly as device profile slot indexes when calling
        /// SendProfileWithAction.
        /// </summary>
        public List<WheelbaseProfile> Profiles { get; } = new List<WheelbaseProfile>();
        /// <summary>
        /// Stored last in ParseStatusReplyPacket, so during parsing it still holds the previous
        /// reply for change detection. Before the first reply every field is zero.
        /// </summary>
        public (WheelbaseStatusReplyPacket payload, DateTime) latestPacket;
        public (WheelbaseCalvelin_StatusReplyPacket, DateTime) latestCalvelinPacket;
        public WheelbaseProfileStoreHeader ProfileStoreHeader;
        /// <summary>
        /// These status and fault dictionaries are rewritten from the matching bitfields of each
        /// status reply.
        /// </summary>
        public readonly ConcurrentDictionary<WheelbaseValravoStatusBits, StatusHolderBool> statusBitsDict;
        public readonly ConcurrentDictionary<WheelbaseValravoStatusBits2, StatusHolderBool> statusBitsDict2;
        public readonly ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool> motorFaultBitsDict;
        public readonly ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool> SMPFaultsDict;
        /// <summary>
        /// Both effect dictionaries are rebuilt from bitfields in each status reply, one bool per
        /// FfbUsbEffect value.
        /// </summary>
        public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInUseDict;
        public readonly ConcurrentDictionary<FfbUsbEffect, bool> ffbEffectsInActiveUseDict;

        /// <summary>
        /// The same dictionary instance is handed to WheelbaseCommunicationService in the
        /// constructor, so this class and the service see the same values.
        /// </summary>
        private readonly ConcurrentDictionary<WheelbaseHardwareSettings, uint> _hardwareSettingsDict;
        /// <summary>
        /// Mirrors addr_various_settings_bits_1 bit by bit. The indexer setter repacks it into that
        /// address, and ParseHardwareSettingsBitfields unpacks it again.
        /// </summary>
        private readonly ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool> _hardwareSettingsBitsDict;
        /// <summary>
        /// Mirrors addr_reserved_ui_bits in the same way.
        /// </summary>
        private readonly ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool> _hardwareSettingsUIBitsDict;
        /// <summary>
        /// Created empty rather than with default entries, so the int indexer throws
        /// KeyNotFoundException for any key that was never added.
        /// </summary>
        public readonly ConcurrentDictionary<int, int> _smpResultsDict;

        /// <summary>
        /// Set while a save is queued so a second SaveSettings call returns early. It is cleared in
        /// the save callback or in PrepareForDispose.
        /// </summary>
        public bool SaveCommandInQueue { get; private set; } = false;
        /// <summary>
        /// True while the device still reports unsaved settings after a successful save request.
        /// ParseStatusReplyPacket clears it.
        /// </summary>
        public bool SaveInProgress { get; private set; } = false;
        /// <summary>
        /// Binary 11, which keeps the two lowest bits of the options bitfield.
        /// </summary>
        private const int MASK_HANDS_OFF_SENSITIVITY = 3;
        /// <summary>
        /// Set from every status reply. SetupForInitialize loops until it reads operational.
        /// </summary>
        public WheelbaseSystemStatus systemStatus;
        /// <summary>
        /// Seeded in the constructor with X at 32768, so readers get a centred value before any
        /// report arrives.
        /// </summary>
        public (WheelbaseHidButtonReport, DateTime) latestInputReport;
        public short InputActual;
        public ushort InputGamepad;
        public int CurrentTorque;
        public SimSportsBootloaderDevice ConnectedCanBootloaderDevice;

        /// <summary>
        /// Backing field that ParseValravoOptions writes directly, bypassing the setter's
        /// validation and send.
        /// </summary>
        private int _handsOffDetectionLevel;
        public int HandsOffDetectionLevel
        {
            get => _handsOffDetectionLevel;
            set
            {
                // Values outside 0..3 are rejected rather than masked. PrepareValravoOptions
                // keeps only two bits, so 4 would be sent as 0.
                if (value < 0 || value > 3)
                {
                    // Example: assigning 4 logs the message and returns, so the stored level and
                    // the device keep their old values.
                    ErrorInformer.AddMessageWithTrace($"Incorrect value for hands off detection - must be between 0 - 3", Environment.StackTrace);
                    return;
                }
                _handsOffDetectionLevel = value;
                // The whole hardware settings block is queued, not only this value.
                SendHardwareSettings();
            }
        }

        private bool _torqueSaturationSoundEnabled;
        public bool TorqueSaturationSoundEnabled
        {
            get => _torqueSaturationSoundEnabled;
            set
            {
                // Every assignment triggers a send, even when the value is unchanged.
                _torqueSaturationSoundEnabled = value;
                SendHardwareSettings();
            }
        }
        private bool _resonanceReductionEnabled;
        public bool ResonanceReductionEnabled
        {
            get => _resonanceReductionEnabled;
            set
            {
                // Same pattern as the other option flags: store the field, then repack and resend
                // everything.
                _resonanceReductionEnabled = value;
                SendHardwareSettings();
            }
        }
        private bool _trackingCenterDampingPosition;
        public bool TrackingCenterDampingPosition
        {
            get => _trackingCenterDampingPosition;
            set
            {
                // Same pattern as the other option flags: store the field, then repack and resend
                // everything.
                _trackingCenterDampingPosition = value;
                SendHardwareSettings();
            }
        }
        public DeviceUsbCommunicatorHidV2 DeviceCommunicator
        {
            get
            {
                // The constructor stores a DeviceUsbCommunicatorHidV2 in the base field, which
                // this cast relies on.
                return (DeviceUsbCommunicatorHidV2)deviceCommunicator;
            }
        }

        /// <summary>
        /// Changed only through SetLedSetting, which skips sending when the value is unchanged.
        /// </summary>
        public WheelbaseLedSettings LedSetting { get; private set; }

        public abstract int LedStripCount { get; }
        public abstract int LedStripLength { get; }
        public abstract ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; }

        /// <summary>
        /// These read-only indexers use the dictionaries that PopulateNewWithDefault fills in the
        /// constructor.
        /// </summary>
        public StatusHolderBool this[WheelbaseValravoStatusBits setting] { get => statusBitsDict[setting]; }
        public StatusHolderBool this[WheelbaseValravoStatusBits2 setting] { get => statusBitsDict2[setting]; }
        public StatusHolderBool this[WheelbaseMotorFaultBits setting] { get => motorFaultBitsDict[setting]; }
        public StatusHolderBool this[WheelbaseSMPFaults setting] { get => SMPFaultsDict[setting]; }
        public int this[int setting] { get => _smpResultsDict[setting]; }
        /// <summary>
        /// Assigned after CheckAndLogStatusPacketErrors, so that check compares the new location
        /// against the previous one.
        /// </summary>
        public uint MotorFaultLocationID { get; private set; }
        /// <summary>
        /// Reading returns the raw value for an address. Writing stores the value and resends the
        /// whole settings block, except for the bitfield addresses that are rejected below.
        /// </summary>
        public uint this[WheelbaseHardwareSettings setting]
        {
            get => _hardwareSettingsDict[setting];
            set
            {
                switch (setting)
                {
                    // These three addresses are built from bit dictionaries or from
                    // PrepareValravoOptions. A raw write would be overwritten on the next send,
                    // so it is rejected.
                    case WheelbaseHardwareSettings.addr_valravo_options:
                    case WheelbaseHardwareSettings.addr_reserved_ui_bits:
                    case WheelbaseHardwareSettings.addr_various_settings_bits_1:
                        ErrorInformer.AddMessageWithTrace($"The given hardware setting is a bitfield, and must be set via it's own method", Environment.StackTrace);
                        return;
                }
                // Example: writing a plain address stores the value, then SendHardwareSettings
                // repacks the options and queues every setting.
                _hardwareSettingsDict[setting] = value;
                SendHardwareSettings();
            }
        }
        /// <summary>
        /// The setter replaces one holder and repacks the whole dictionary into
        /// addr_various_settings_bits_1, so the other bits keep their current values.
        /// </summary>
        public StatusHolderBool this[WheelbaseHardwareSettingsBits setting]
        {
            get => _hardwareSettingsBitsDict[setting];
            set
            {
                _hardwareSettingsBitsDict[setting] = value;
                _hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsBitsDict);
                SendHardwareSettings();
            }
        }
        public StatusHolderBool this[WheelbaseHardwareSettingsUIBits setting]
        {
            get => _hardwareSettingsUIBitsDict[setting];
            set
            {
                // Same repacking as the bits indexer above, targeting addr_reserved_ui_bits
                // instead.
                _hardwareSettingsUIBitsDict[setting] = value;
                _hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits] = DictionaryUtil.ConvertStatusHolderDictToBitfield(_hardwareSettingsUIBitsDict);
                SendHardwareSettings();
            }
        }

        /// <summary>
        /// Starts at 0 and follows activeProfileIndex from status replies. ProfileChangedEvent
        /// fires only when the index differs.
        /// </summary>
        public int CurrentProfile { get; private set; } = 0;
        /// <summary>
        /// Mirrors HIGH_TORQUE_MODE_BIT. It starts false, so a first reply with the bit set raises
        /// HighTorqueModeChangedEvent.
        /// </summary>
        public bool HighTorqueModeOn { get; private set; }

        public event EventHandler<int> ProfileChangedEvent;
        public event EventHandler<bool> HighTorqueModeChangedEvent;

        /// <summary>
        /// Overwritten from every status reply, with no change event.
        /// </summary>
        public ushort DefaultProfileIndex { get; private set; }

        /// <summary>
        /// When UsesCan is true, Dispose removes each of these from the global manager and disposes
        /// it.
        /// </summary>
        public List<SimSportsDevice> ConnectedCanDevices { get; } = new List<SimSportsDevice>();

        public readonly List<CanPidVidHolder> CanPidVidHolders = new List<CanPidVidHolder>();
        public readonly object CanPidVidHoldersLock = new object();

        /// <summary>
        /// Starts with two features enabled. The constructor adds any missing enum values with
        /// defaults, and SetSupportedFeatures in derived types can adjust entries before
        /// initialization reads them.
        /// </summary>
        public Dictionary<WheelbaseFeatureType, bool> SupportedFeatures { get; } = new Dictionary<WheelbaseFeatureType, bool>()
        {
            { WheelbaseFeatureType.HighTorqueMode, true},
            { WheelbaseFeatureType.iRacing360Hz, true }
        };
        public override System.Drawing.Color DefaultSolidColor { get => System.Drawing.Color.FromArgb(255, 123, 0); } // RGB 255,123,0

        /// <summary>
        /// Torque limits in Nm, overridable per model.
        /// </summary>
        public virtual float MaxSafeTorqueNm => 8f;
        public virtual float MaxTorqueNm => 27f;
        public virtual float MinTorqueNm => 3f;
        /// <summary>
        /// Slew-rate limits in Nm/s, exposed through GetSlewRateMax and GetSlewRateMin.
        /// </summary>
        protected virtual float MaxSlewRateNmS => 9500f;
        protected virtual float MinSlewRateNmS => 100f;
        public abstract float GetTorqueConstant();
        public abstract uint GetBufferSize();

        /// <summary>
        /// Controls registration in CanCapableWheelbases during PostInitialize and the CAN device
        /// cleanup in Dispose.
        /// </summary>
        public virtual bool UsesCan => false;
        public abstract bool IsUpgraded();
        public abstract WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false);
        public WheelbaseCommunicationService CommunicationService
        {
            get
            {
                return (WheelbaseCommunicationService)communicationService;
            }
        }


        /// <summary>
        /// The base receives the joystick report ID, while bufferSize goes only to the
        /// communicator. LedStripCount and LedStripLength are abstract and read here during base
        /// construction, so overrides must not depend on state set in the derived constructor body.
        /// </summary>
        public SimSportsWheelbase(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null)
            : base(USBPath, writeHandle, readHandle, (uint)((int)WheelbaseReportIDs.joystick), gamepadSafeFileHandles)
        {
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);

            // Created before the communication service, which takes DeviceCommunicator as its
            // first argument.
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, (uint)EnumUtil.EnumToInt(WheelbaseReportIDs.joystick), this, bufferSize);

            statusBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseValravoStatusBits, StatusHolderBool>,
                WheelbaseValravoStatusBits, StatusHolderBool>();
            statusBitsDict2 = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseValravoStatusBits2, StatusHolderBool>,
                WheelbaseValravoStatusBits2, StatusHolderBool>();
            motorFaultBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseMotorFaultBits, StatusHolderBool>,
                WheelbaseMotorFaultBits, StatusHolderBool>();
            SMPFaultsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseSMPFaults, StatusHolderBool>,
                WheelbaseSMPFaults, StatusHolderBool>();
            _hardwareSettingsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettings, uint>,
                WheelbaseHardwareSettings, uint>();
            _hardwareSettingsBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsBits, StatusHolderBool>,
                WheelbaseHardwareSettingsBits, StatusHolderBool>();
            _hardwareSettingsUIBitsDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<WheelbaseHardwareSettingsUIBits, StatusHolderBool>,
                WheelbaseHardwareSettingsUIBits, StatusHolderBool>();
            _smpResultsDict = new ConcurrentDictionary<int, int>();
            ffbEffectsInUseDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>,
                FfbUsbEffect, bool>();
            ffbEffectsInActiveUseDict = DictionaryUtil.PopulateNewWithDefault<ConcurrentDictionary<FfbUsbEffect, bool>,
                FfbUsbEffect, bool>();

            // Built after _hardwareSettingsDict exists, because the service receives that
            // dictionary instance.
            communicationService = new WheelbaseCommunicationService(DeviceCommunicator, this, _hardwareSettingsDict);

            WheelbaseHidButtonReport lastInput = new WheelbaseHidButtonReport
            {
                X = 32768 //zero position
            };
            latestInputReport = (lastInput, DateTime.Now);

            // Capacity is strips times length. Example: 2 strips of 10 give 20 LEDs, added strip 0
            // first with positions 0 to 9, then strip 1.
            Leds = new List<SimDeviceLed>(LedStripCount * LedStripLength);
            for (int io = 0; io < LedStripCount; io++)
            {
                for (int o = 0; o < LedStripLength; o++)
                {
                    WheelbaseLed led = new WheelbaseLed(o, io, LedStripLength);
                    Leds.Add(led);
                }
            }
        }

        /// <summary>
        /// Hook that derived types override to adjust SupportedFeatures. SetupForInitialize calls
        /// it first.
        /// </summary>
        protected virtual void SetSupportedFeatures() { }
        public virtual float GetSlewRateMax() => MaxSlewRateNmS;
        public virtual float GetSlewRateMin() => MinSlewRateNmS;
        /// <summary>
        /// Based on strip count, while HasLeds counts the created LED objects.
        /// </summary>
        public bool HasLEDs()
        {
            return LedStripCount > 0;
        }

        /// <summary>
        /// Blocks the calling thread until the device reports operational or the device disconnects
        /// or is disposed.
        /// </summary>
        protected override void SetupForInitialize()
        {
            SetSupportedFeatures();

            Stopwatch s = new Stopwatch();
            s.Start();
            // Threshold in seconds for the next warning. It grows by 2 after each warning, so a
            // stuck device logs about every two seconds instead of every 100 ms pass.
            int timeout = 2;

            if (systemStatus != WheelbaseSystemStatus.operational)
            {
                ErrorInformer.AddMessage($"{GetDeviceName()} status is {systemStatus} - waiting for operational status");
            }
            // There is no hard time limit. Only connection and dispose flags end the wait early.
            while (connected && !disposed && !disposeRunning)
            {

                // Each pass requests a status reply, then checks systemStatus, which
                // ParseStatusReplyPacket sets.
                CommunicationService.RequestStatusUpdateSynchronously();

                if (systemStatus == WheelbaseSystemStatus.operational) break;

                Thread.Sleep(100);

                // Example: Elapsed.Seconds of 3 exceeds 2, so the method logs and raises the
                // threshold to 4. The next warning comes at 5 seconds.
                if (s.Elapsed.Seconds > timeout)
                {
                    ErrorInformer.AddErrorMessage($"Wheelbase not operational after {timeout} seconds - SetupForInitialize");
                    timeout += 2;
                }

            }

            s.Stop();

        }

        /// <summary>
        /// Runs after setup. It queues the LED read and the 360Hz sync, drains the queue, and then
        /// marks the device initialized.
        /// </summary>
        protected override void PostInitialize()
        {
            if (HasLEDs())
            {
                CommunicationService.GetAllLedsWithAction();
            }

            // The 360Hz state is sent only when the device bit disagrees with the stored user
            // preference.
            if (SupportedFeatures[WheelbaseFeatureType.iRacing360Hz])
            {
                bool settingUserPreference = SettingsManager.GetBoolSetting(RaceHubSettingsBool.iRacing360Hz);
                if (statusBitsDict2[WheelbaseValravoStatusBits2.COMPATIBLE_360].Status != settingUserPreference)
                {
                    CommunicationService.Set360HzStateWithAction(settingUserPreference);
                }
            }

            //Wait for any commands due to the adjustments above, to be sent
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            // Computed after the queue has drained, so it sees the state left by the commands
            // above.
            AwaitingFirmwareDataAfterUpdate = ServicesAndManagers.SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);
            // CAN-capable bases are registered for the later manual device update check and
            // removed again in Dispose.
            if (UsesCan)
            {
                //can device update check is done when manually check for device updates is called
                USBDeviceService.CanCapableWheelbases.Add(this);
            }

            if (IsUpgraded())
            {
                ErrorInformer.AddMessage($"{GetDeviceName()} is upgraded");
            }

            // The flags are set before the manager moves the device into its connected set.
            Initialized = true;
            initializingCurrently = false;
            ErrorInformer.AddMessage($"Done Initializing {GetDeviceName()}");
            GlobalDeviceManager.MoveFromInitializingToConnected(this);

        }

        /// <summary>
        /// Returns early when the device reports nothing unsaved, unless ignoreUnsavedSettingsFlag
        /// forces the save. It also returns early while a previous save is still queued.
        /// </summary>
        public void SaveSettings(bool ignoreUnsavedSettingsFlag = false)
        {
            if ((this[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status == false && ignoreUnsavedSettingsFlag == false) || SaveCommandInQueue)
                return;

            SaveCommandInQueue = true;

            // Starts at defaultProfilesCount from the last status reply, so the default profiles
            // are never resent. Flags are cleared before queueing, so edits made afterwards mark
            // the profile dirty again.
            for (int i = latestPacket.Item1.defaultProfilesCount; i < Profiles.Count; i++)
            {
                var profile = Profiles[i];
                if (profile.Dirty == true || profile.hasNewGuid)
                {
                    profile.Dirty = false;
                    profile.hasNewGuid = false;
                    CommunicationService.SendProfileWithAction(i);
                }
            }

            //perform system save
            CommunicationService.RequestSettingsSaveWithAction((success) =>
            {
                // Runs when the save command completes and clears the guard whether or not it
                // succeeded.
                SaveCommandInQueue = false;
                if (success)
                {
                    // A successful save while the unsaved bit is still set starts status polling
                    // until the device reports the save finished.
                    if (this[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status == true) //not saved!      
                    {
                        SaveInProgress = true;
                        // ParseStatusReplyPacket unregisters this action once the unsaved bit
                        // clears and SaveInProgress is true.
                        deviceCommunicator.SetExecuteSpecifiedAction(SendStatusRequestWhileSaving);
                    }
                }
            });
        }

        /// <summary>
        /// Each run requests status and then blocks its thread for 2 seconds, spacing out the
        /// polls.
        /// </summary>
        private void SendStatusRequestWhileSaving()
        {
            CommunicationService.RequestStatusUpdateSynchronously();
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Queues a reload from flash and a status request with a 100 timeout. It then queues a
        /// dummy action that raises FlashReload and re-runs Initialize(false), so the
        /// reinitialization happens only after the reload command.
        /// </summary>
        public void ResetSettings()
        {
            CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.reload_from_flash, (byte)0, (byte)0, 0);
            CommunicationService.RequestStatusUpdateWithAction(timeout: 100);

            //Re-initialize after the reload.
            CommunicationService.AddDummyCommandToQueue(new System.Action(() => { OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.FlashReload, 0, null)); Initialize(false); }));
        }

        /// <summary>
        /// An equal setting returns without sending. With noDeviceUpdate set, the value is stored
        /// but nothing is queued.
        /// </summary>
        public void SetLedSetting(WheelbaseLedSettings setting, bool noDeviceUpdate = false)
        {
            if (setting == LedSetting)
                return;

            LedSetting = setting;
            if (noDeviceUpdate == false)
                CommunicationService.SetLedColorWithAction(ConverterUtil.ConvertSystemColorToUnityColor(RGB), true);
        }

        /// <summary>
        /// Returns false only when the index is past the end. A negative index is not checked here,
        /// and List indexing throws for it.
        /// </summary>
        public bool SetProfileSetting(int profileIndex, WheelbaseProfileSettings setting, int value)
        {
            if (profileIndex >= Profiles.Count)
                return false;

            Profiles[profileIndex].SetSetting(setting, value);
            // Only this profile is queued, not a settings save. SaveSettings persists it later.
            CommunicationService.SendProfileWithAction(profileIndex, false);
            return true;
        }

        public bool SetProfileSimpleState(int profileIndex, bool state)
        {
            if (profileIndex >= Profiles.Count)
                return false;

            Profiles[profileIndex].IsSimple = state;
            CommunicationService.SendProfileWithAction(profileIndex, false);
            return true;
        }

        /// <summary>
        /// Same bounds rule as SetProfileSetting, but it returns nothing, so an out-of-range index
        /// is silently ignored.
        /// </summary>
        public void SetProfileSimpleUISetting(int profileIndex, WheelbaseProfile.SimpleUISetting settingToChange, int value)
        {
            if (profileIndex >= Profiles.Count)
                return;

            Profiles[profileIndex].SetSimpleUISetting(settingToChange, value);
            CommunicationService.SendProfileWithAction(profileIndex, false);
        }

        /// <summary>
        /// Returns int.MinValue as a sentinel for a negative or out-of-range index. Only the
        /// negative case is logged.
        /// </summary>
        public int GetProfileSetting(int profileIndex, WheelbaseProfileSettings setting)
        {
            if (profileIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace($"Wheelbase profile less than 0. This is not allowed", Environment.StackTrace);
                return int.MinValue;
            }
                
            if (profileIndex < Profiles.Count)
                return Profiles[profileIndex].Settings[setting];
            return int.MinValue;
        }

        /// <summary>
        /// Goes through the indexer, so bitfield addresses are rejected here as well.
        /// </summary>
        public void SetHardwareSetting(WheelbaseHardwareSettings setting, uint value)
        {
            this[setting] = value;
        }

        /// <summary>
        /// Rebuilds the addr_valravo_options entry from the hands-off level and the three option
        /// fields. Example: level 2 with every flag off gives 2.
        /// </summary>
        private void PrepareValravoOptions()
        {
            uint bitfield = 0;
            // The hands-off level takes the two lowest bits, and the mask of 3 keeps it to 0..3.
            // The option flags must stay clear of those two bits. ParseValravoOptions reads the
            // same layout back.
            bitfield |= (uint)(HandsOffDetectionLevel & MASK_HANDS_OFF_SENSITIVITY);//new bits could be added above, but would break backwards forwards compat!           
            bitfield = ConverterUtil.SetBitInFieldFromEnum(_torqueSaturationSoundEnabled, WheelbaseValravoOptionFlags.torqueSaturationFlag, bitfield);
            bitfield = ConverterUtil.SetBitInFieldFromEnum(_resonanceReductionEnabled, WheelbaseValravoOptionFlags.resonanceReductionFlag, bitfield);
            bitfield = ConverterUtil.SetBitInFieldFromEnum(_trackingCenterDampingPosition, WheelbaseValravoOptionFlags.trackingCenterDampingPosition, bitfield);

            _hardwareSettingsDict[WheelbaseHardwareSettings.addr_valravo_options] = bitfield;
        }

        /// <summary>
        /// Repacks the options first, so the options entry matches the current fields when the
        /// whole block is queued.
        /// </summary>
        private void SendHardwareSettings()
        {
            PrepareValravoOptions();
            CommunicationService.SendAllHardwareSettingsWithAction();
        }

        /// <summary>
        /// Example: with 5 profiles, indexes 0, 1 and 5 return without change, and index 2 is
        /// renamed and resent.
        /// </summary>
        public void ProfileRename(int index, string name)
        {
            if (index < ReadOnlyProfilesCount || index >= Profiles.Count)
                return;

            Profiles[index].Name = name;
            CommunicationService.SendProfileWithAction(index, false);
        }

        /// <summary>
        /// Order matters: the dictionaries are filled first so the error logger can print them,
        /// while systemStatus, MotorFaultLocationID and latestPacket still hold the previous reply
        /// during the check and are overwritten afterwards.
        /// </summary>
        public void ParseStatusReplyPacket((WheelbaseStatusReplyPacket, DateTime) packetAndTime)
        {
            WheelbaseStatusReplyPacket packet = packetAndTime.Item1;

            DictionaryUtil.SetStatusHoldersForDict(statusBitsDict, packet.valravoStatusBits);
            DictionaryUtil.SetStatusHoldersForDict(statusBitsDict2, packet.valravoStatusBits2);
            DictionaryUtil.SetStatusHoldersForDict(motorFaultBitsDict, packet.motorfaults);
            DictionaryUtil.SetStatusHoldersForDict(SMPFaultsDict, packet.driveStatus);

            //translate UInts to dictionaries of bools
            DictionaryUtil.ConvertBitfieldToBooleansForDict(ffbEffectsInUseDict, packet.ffbEffectsInUse);
            DictionaryUtil.ConvertBitfieldToBooleansForDict(ffbEffectsInActiveUseDict, packet.ffbEffectsInActiveUse);

            WheelbaseSystemStatus packetValraVoStatus = (WheelbaseSystemStatus)packet.ValraVoStatus;
            // Must run before systemStatus and MotorFaultLocationID are updated, because it
            // compares against their old values.
            CheckAndLogStatusPacketErrors(packet, packetValraVoStatus);

            MotorFaultLocationID = packet.motorFaultLocationID;
            systemStatus = packetValraVoStatus;
            InputActual = packet.actualAngle;
            InputGamepad = packet.gamepadAngle;
            CurrentTorque = packet.torqueActual;
            // An event fires only on change. With CurrentProfile starting at 0, a first reply with
            // profile 0 raises nothing.
            if (packet.activeProfileIndex != CurrentProfile)
            {
                CurrentProfile = packet.activeProfileIndex;
                OnProfileChangedEvent(CurrentProfile);
            }
            DefaultProfileIndex = packet.defaultProfileIndex;

            if (this[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status != HighTorqueModeOn)
            {
                //this will allow us to not have to hardcode this elsewhere - great for extensibility
                //it will not detect when a high torque device is inputted without high torque mode turned on - but it shouldn't be able to be inputted anyway
                HighTorqueModeOn = this[WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT].Status;
                OnHighTorqueModeChangedEvent(HighTorqueModeOn);
            }

            // Ends the polling started in the SaveSettings callback once the device reports
            // everything saved.
            if (this[WheelbaseValravoStatusBits.UNSAVED_SETTINGS_BIT].Status == false && SaveInProgress == true)
            {
                SaveInProgress = false;
                deviceCommunicator.UnsetExecuteSpecifiedAction();
            }

            latestPacket = packetAndTime;

        }

        /// <summary>
        /// Takes the firmware and bootloader versions and the serial number from the Calvelin
        /// status reply.
        /// </summary>
        public unsafe void ParseCalvelinStatusReplyPacket(WheelbaseCalvelin_StatusReplyPacket packet)
        {
            // Stores the reply with the local receive time, then reads the firmware version.
            latestCalvelinPacket = (packet, DateTime.Now);
            ParseFirmwareVersionStruct(packet.firmwareVersion);
            var serial = new byte[WheelbaseCalvelin_StatusReplyPacket.SerialNumberLength];
            // Copies the fixed-size serial buffer into managed bytes. They are decoded as ASCII as
            // they are, with no trimming here.
            Marshal.Copy((IntPtr)packet.serialNumber, serial, 0, serial.Length);
            SetSerialNumber(System.Text.Encoding.ASCII.GetString(serial));
        }

        /// <summary>
        /// Logs changes between this reply and latestPacket, and a footer line when anything was
        /// logged.
        /// </summary>
        private void CheckAndLogStatusPacketErrors(WheelbaseStatusReplyPacket packet, WheelbaseSystemStatus packetValraVoStatus)
        {

            bool logged = false;

            // Example: motor faults going from 0 to 4 log the fault dictionary, 4 to 4 logs
            // nothing, and 4 to 0 logs the cleared message.
            if (packet.motorfaults != 0 && packet.motorfaults != latestPacket.Item1.motorfaults)
            {
                ErrorInformer.LogStatusHolderBoolDictState(motorFaultBitsDict, "Motor faults detected on Wheelbase: ");
                logged = true;
            }
            else if (packet.motorfaults == 0 && latestPacket.Item1.motorfaults != 0)
            {
                ErrorInformer.AddMessage("Motor faults cleared");
                logged = true;
            }

            // Compares against the MotorFaultLocationID property, which still holds the previous
            // reply's value at this point.
            if (packet.motorFaultLocationID != 0 && MotorFaultLocationID != packet.motorFaultLocationID)
            {
                ErrorInformer.AddErrorMessage($"Motor fault location change detected on Wheelbase: {packet.motorFaultLocationID}");
                logged = true;
            }
            else if (packet.motorFaultLocationID == 0 && latestPacket.Item1.motorFaultLocationID != 0)
            {
                ErrorInformer.AddMessage("Motor fault location cleared");
                logged = true;
            }

            if (packet.driveStatus != 0 && packet.driveStatus != latestPacket.Item1.driveStatus)
            {
                ErrorInformer.LogStatusHolderBoolDictState(SMPFaultsDict, "SMP status changed on Wheelbase: ");
                logged = true;
            }
            else if (packet.driveStatus == 0 && latestPacket.Item1.driveStatus != 0)
            {
                ErrorInformer.AddMessage("SMP faults cleared");
                logged = true;
            }

            // A nonzero set that differs from the last reply prints the whole status dictionary,
            // which was already updated from this packet.
            if (packet.valravoStatusBits != 0 && packet.valravoStatusBits != latestPacket.Item1.valravoStatusBits)
            {
                ErrorInformer.LogStatusHolderBoolDictState(statusBitsDict, "Status bits detected on Wheelbase: ");
                logged = true;
            }
            if (packet.valravoStatusBits2 != 0 && packet.valravoStatusBits2 != latestPacket.Item1.valravoStatusBits2)
            {
                ErrorInformer.LogStatusHolderBoolDictState(statusBitsDict2, "Status bits 2 detected on Wheelbase: ");
                logged = true;
            }
            if (packet.valravoStatusBits == 0 && latestPacket.Item1.valravoStatusBits != 0)
            {
                ErrorInformer.AddMessage("Status bits cleared");
                logged = true;
            }

            // systemStatus has not been overwritten yet, so this detects a change in the reported
            // system status.
            if (systemStatus != packetValraVoStatus)
            {
                ErrorInformer.AddErrorMessage("Wheelbase status changed: " + packetValraVoStatus.ToString());
                logged = true;
            }

            if (logged)
            {
                ErrorInformer.AddMessage("-------- End of Error parsing for status packet --------");
            }
        }

        /// <summary>
        /// Unpacks the three bitfield addresses into their dictionaries and option fields without
        /// sending anything. Any exception is logged and stops the remaining steps.
        /// </summary>
        public void ParseHardwareSettingsBitfields()
        {
            try
            {
                //we can afford to break backwards compatibility so it's not super a problem if we have to change the order of those definitions
                DictionaryUtil.SetStatusHoldersForDict<WheelbaseHardwareSettingsBits>(_hardwareSettingsBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_various_settings_bits_1]);

                DictionaryUtil.SetStatusHoldersForDict<WheelbaseHardwareSettingsUIBits>(_hardwareSettingsUIBitsDict, _hardwareSettingsDict[WheelbaseHardwareSettings.addr_reserved_ui_bits]);

                ParseValravoOptions(_hardwareSettingsDict[WheelbaseHardwareSettings.addr_valravo_options]);

            }
            catch (Exception e) { ErrorInformer.AddMessageWithTrace($"Failed to parse hardware settings", e.StackTrace); }
        }

        private void ParseValravoOptions(uint bitfieldFromDict)
        {
            // This reverses PrepareValravoOptions. The low two bits hold the hands-off level and
            // the flags sit at their enum positions. It writes the backing fields directly so that
            // parsing does not send the settings back to the device.
            _handsOffDetectionLevel = (int)bitfieldFromDict & MASK_HANDS_OFF_SENSITIVITY;//new bits could be added above, but would break backwards forwards compat!  
            _torqueSaturationSoundEnabled = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseValravoOptionFlags.torqueSaturationFlag);
            _resonanceReductionEnabled = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseValravoOptionFlags.resonanceReductionFlag);
            _trackingCenterDampingPosition = ConverterUtil.BitShiftAndConvertToBool(bitfieldFromDict, WheelbaseValravoOptionFlags.trackingCenterDampingPosition);
        }

        /// <summary>
        /// Only a VersionBasedFirmwareVersion is checked online. Both the firmware and bootloader
        /// versions are checked, but the event fires only when the firmware update state changes.
        /// </summary>
        public override void CheckFirmwareVersionState()
        {
            if (FirmwareVersion.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                return;
            }

            QuavaVex.Services.SoftwareUpdate.UpdateState previousFwState = FirmwareVersion.UpdateState;

            QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.CheckFirmwareVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)FirmwareVersion);
            QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.CheckBootloaderVersionVsOnline(GetFirmwareIdentifiers(), (VersionBasedFirmwareVersion)BootloaderVersion);

            if (previousFwState != FirmwareVersion.UpdateState)
            {
                OnFirmwareUpdateStateChanged(new DeviceFirmwareUpdateStateChangedArgs(GetDeviceIdentifier(), FirmwareVersion.UpdateState, GetDeviceHashId()));
            }
        }

        /// <summary>
        /// The device command is issued before the base class handles the mode change.
        /// </summary>
        public void EnterBootloaderMode(bool unlockSerial)
        {
            CommunicationService.EnterBootloaderDirectly(unlockSerial);
            base.EnterBootloaderMode();
        }

        /// <summary>
        /// Cleanup runs once, guarded by disposed. Setting connected to false and disposeRunning to
        /// true also ends any SetupForInitialize wait. base.Dispose is called in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (UsesCan)
                    {
                        USBDeviceService.CanCapableWheelbases.Remove(this);

                        foreach (var canDevice in ConnectedCanDevices)
                        {
                            if (GlobalDeviceManager.TryRemoveDevice(canDevice.GetDeviceHashId(), out SimSportsDevice disconnectedDevice))
                            {
                                // Each CAN device is disposed on a pool task, so this Dispose does
                                // not wait for them.
                                _ = Task.Run(() => disconnectedDevice.Dispose());
                            }
                        }

                        if (ConnectedCanBootloaderDevice != null)
                        {
                            if (GlobalDeviceManager.TryRemoveBootloaderDevice(ConnectedCanBootloaderDevice.GetDeviceHashId(), out SimSportsBootloaderDevice disconnectedDevice))
                            {
                                _ = Task.Run(() => disconnectedDevice.Dispose());
                            }
                        }
                    }
                    disposeRunning = true;
                    connected = false;
                }
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Runs on a pool task and sets ReadyToDispose only after the replacement queue is cleared
        /// and the main queue has drained.
        /// </summary>
        public override void PrepareForDispose()
        {
            _ = Task.Run(() =>
            {
                // A pending save with more than 5 queued commands clears the queue and re-queues
                // the editable profiles and a single save, so the save is still sent before
                // shutdown. A pending save with a short queue is left to drain as it is.
                if (SaveCommandInQueue && deviceCommunicator.QueueCount() > 5)
                {
                    deviceCommunicator.ClearQueue();
                    SaveCommandInQueue = false;
                    // Marks every editable profile dirty because the cleared queue may have held
                    // their sends. SaveSettings then queues them again.
                    for (int i = latestPacket.Item1.defaultProfilesCount; i < Profiles.Count; i++)
                        Profiles[i].Dirty = true;
                    SaveSettings(ignoreUnsavedSettingsFlag: true);
                }
                else if (!SaveCommandInQueue) //bumping queue and retrying could cause infinite loop here - don't do that
                {
                    // Without a pending save, queued commands are dropped so shutdown does not
                    // wait on them.
                    deviceCommunicator.ClearQueue();
                }

                deviceCommunicator.ClearReplacementQueue();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                ReadyToDispose = true;

            });
        }

        /// <summary>
        /// Counts created LED objects, which is strip count times strip length.
        /// </summary>
        public override bool HasLeds()
        {
            return Leds.Count > 0;
        }

        public override string GetFirmwareString()
        {
            // Returns null when no firmware version has been set.
            return FirmwareVersion?.PresentableString;
        }

        /// <summary>
        /// Raised from ParseStatusReplyPacket with the new active profile index.
        /// </summary>
        public virtual void OnProfileChangedEvent(int e)
        {
            ProfileChangedEvent?.Invoke(this, e);
        }
        
        /// <summary>
        /// Raised from ParseStatusReplyPacket with the new high torque mode state.
        /// </summary>
        public virtual void OnHighTorqueModeChangedEvent(bool state)
        {
            HighTorqueModeChangedEvent?.Invoke(this, state);
        }
    }
}
