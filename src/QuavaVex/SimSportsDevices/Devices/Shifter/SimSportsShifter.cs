/*
 * Models a gear shifter over HID. The constructor builds a DeviceUsbCommunicatorHidV2, and
 * SetupForInitialize hangs the general-functions, analog and LED services on that one
 * communicator. PostInitialize then reads the shifter's profile id and input mode, starts a
 * gamepad-reading thread and pushes the default shifter profile when it differs. Gamepad reports
 * and analog values both land in latestInput, whose single entry is sent whole with each
 * AnalogInput event. A mode set through a profile is also queued for the device, while
 * SetInputMode only records the mode and notifies listeners.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Analog;
using Mediators.Shifter;
using Microsoft.Win32.SafeHandles;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.GeneralFunctions;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.Utils;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML.Shifter;
using Assets.Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;

namespace QuavaVex.SimSportsDevices.Devices.Shifter
{
    /// <summary>
    /// A gear shifter: one analog channel, eight gear buttons read from its gamepad collection,
    /// an H-pattern or sequential input mode and an LED strip. The shifter twin of
    /// SimSportsHandbrake; a concrete model adds its identity and USB ids.
    /// </summary>
    public abstract class SimSportsShifter : SimSportsDevice
    {
        protected string firmwareString;
        public AnalogSettings analogSettings;

        public int NUMBER_OF_ANALOG_PINS => 1;

        public ShifterInputModes InputMode { get; private set; }
        public PedalAnalogService analogService { get; private set; }
        public LEDService LedService { get; private set; }
        /// <summary>
        /// Meaningful only after SetupForInitialize stores a ShifterGeneralFunctions in
        /// communicationService; before that the cast yields null.
        /// </summary>
        public ShifterGeneralFunctions ShifterGeneralFunctions => (ShifterGeneralFunctions)communicationService;
        public DeviceUsbCommunicatorHidV2 DeviceCommunicator => (DeviceUsbCommunicatorHidV2)deviceCommunicator;

        /// <summary>
        /// Stays Guid.Empty until read from the device; PostInitialize compares it with the default
        /// profile's GUID.
        /// </summary>
        public Guid currentProfileGuid = Guid.Empty;

        /// <summary>
        /// One holder for the single analog pin; gamepad data and every analog stage are written
        /// into entry 0.
        /// </summary>
        protected ShifterInputHolder[] latestInput = ArrayUtil.CreateArrayAndPopulateWithDefault<ShifterInputHolder>(1);

        public Dictionary<PedalFeatureType, bool> SupportedFeatures { get; } = new Dictionary<PedalFeatureType, bool>
        {
            { PedalFeatureType.AnalogValuesExtended, true },
            { PedalFeatureType.Leds, true }
        };

        /// <summary>
        /// Holds only collection 1; the thread's handle lookup and every read use entry 0.
        /// </summary>
        private static readonly List<int> _gamepadCollectionNumbers = new List<int> { 1 };
        /// <summary>
        /// The HID collection of the gamepad reports, read by the device manager.
        /// </summary>
        protected static List<int> GamepadCollectionNumbers => _gamepadCollectionNumbers;

        public override Color DefaultSolidColor => Color.FromArgb(255, 123, 0);

        /// <summary>
        /// Sets how many SimDeviceLed entries SetupForInitialize creates, indexed 0 to LedCount-1
        /// (0 to 8 by default).
        /// </summary>
        public virtual int LedCount => 9;

        protected SimSportsShifter(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            uint bufferSize = 64,
            Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, 1, gamepadCollectionHandles)
        {
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(SupportedFeatures);
            // bufferSize reaches only this communicator, which every service created in
            // SetupForInitialize shares.
            deviceCommunicator = new DeviceUsbCommunicatorHidV2(USBPath, writeHandle, readHandle, 1, (ISimSportsDevice)this, bufferSize);
        }

        protected override void SetupForInitialize()
        {
            communicationService = new ShifterGeneralFunctions(DeviceCommunicator, this);
            // Must come before the next line: analogService is given the AnalogSettings property,
            // which reads this field and would pass null if it were unset.
            analogSettings = new AnalogSettings(NUMBER_OF_ANALOG_PINS, this);
            analogService = new PedalAnalogService(DeviceCommunicator, AnalogSettings, this);
            LedService = new LEDService(DeviceCommunicator, this);
            Leds = new List<SimDeviceLed>(LedCount);
            for (int i = 0; i < LedCount; i++)
            {
                Leds.Add(new SimDeviceLed(i));
            }
        }

        public AnalogSettings AnalogSettings => analogSettings;

        protected override void PostInitialize()
        {
            ShifterGeneralFunctions.GetGameProfileIDWithAction();
            ShifterGeneralFunctions.GetShifterInputModeWithAction();
            // Blocks until the queued reads above are handled, so their replies are processed
            // before the comparison below reads currentProfileGuid and InputMode.
            deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            LedService.GetRGB();

            // Gamepad reports are polled only while playing and only on a direct connection, not
            // over HiCan.
            if (DebugManager.IsPlaying && UsbConnectionType != SimDeviceUsbConnectionType.HiCan)
            {
                DeviceCommunicator.CreateGamepadCollectionThread(() =>
                {
                    while (connected)
                    {
                        // During a firmware update the thread idles in 5 ms steps instead of
                        // reading; the loop ends once connected turns false.
                        if (SoftwareUpdateService.IsUpdatingFirmware)
                        {
                            Thread.Sleep(5);
                            continue;
                        }

                        ReadAndParseGamepadCollection();
                    }
                }, GamepadCollectionHandles[_gamepadCollectionNumbers[0]], _gamepadCollectionNumbers[0]);
            }

            // Holds initialization until the profile manager finishes importing, because the
            // default profile is looked up right after.
            while (!SingletonMonoBehaviour<ShifterProfileManager>.Instance.AutoImportComplete)
            {
                Thread.Sleep(5);
            }

            // The default profile wins over what the shifter holds: a shifter whose GUID or input
            // mode differs gets the profile applied and its GUID rewritten.
            var profileXML = ShifterProfileManager.GetDefaultProfileForShifter(this);
            // A null profile leaves the device as read; a matching GUID with a different mode
            // still triggers the full write and save.
            if (profileXML != null && (currentProfileGuid != profileXML.guid || InputMode != profileXML.inputMode))
            {
                ShifterGeneralFunctions.SetGameProfileIDWithAction(profileXML.guid);
                InputMode = profileXML.inputMode;
                ShifterGeneralFunctions.SetShifterInputModeWithAction(InputMode);
                ShifterGeneralFunctions.SaveAllSettingsWithAction();
                deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
            }

            AwaitingFirmwareDataAfterUpdate = SoftwareUpdateManager.IsDeviceUpdateDataApplicationNeeded(this);

            // Cleared before Initialized is set and before the manager moves the device to its
            // connected set.
            initializingCurrently = false;
            Initialized = true;
            ErrorInformer.AddMessage("Done Initializing shifter");
            GlobalDeviceManager.MoveFromInitializingToConnected(this);
        }

        private void ReadAndParseGamepadCollection()
        {
            byte[] response = DeviceCommunicator.ReadDataWithLoopAndRetries<DeviceCollection>(DeviceCollection.Handbrake, 0, _gamepadCollectionNumbers[0]);
            // A failed read or a report not starting with the handbrake gamepad id is dropped; the
            // struct is deserialized from byte 1, after that id.
            if (response == null || response[0] != (int)DeviceCollection.HandbrakeGamepad)
            {
                return;
            }

            ParseGamepadData(StructUtil.Deserialize<HandbrakeGamepadHid>(response, 1));
        }

        /// <summary>
        /// The shifter sends the handbrake's report: its axis and one bit per gear button.
        /// </summary>
        public void ParseGamepadData(HandbrakeGamepadHid gamepadHid)
        {
            var changed = latestInput[0].gamepad != gamepadHid.x;
            latestInput[0].gamepad = gamepadHid.x;
            for (int i = 0; i < latestInput[0].buttons.Length; i++)
            {
                // Bit i becomes button i: buttons 0b101 gives buttons[0]=1, buttons[1]=0,
                // buttons[2]=1; bits past the array's length are ignored.
                var pressed = (gamepadHid.buttons >> i) & 1;
                changed |= latestInput[0].buttons[i] != pressed;
                latestInput[0].buttons[i] = pressed;
            }

            // Listeners are notified only on a change of axis or any button, with pin -1 and the
            // whole latestInput array.
            if (changed)
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        public void SetAnalogInputs(PedalAnalogValues[] analogValuesArray)
        {
            // analogValuesArray needs at least one entry per analog pin, and latestInput has room
            // for just the one pin.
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

            // Unlike ParseGamepadData, this notifies on every call, whether or not a value
            // changed.
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.AnalogInput, -1, latestInput));
        }

        public void ApplyProfile(SimSportsShifterProfileXML profileXML)
        {
            InputMode = profileXML.inputMode;
            ShifterGeneralFunctions.SetShifterInputModeWithAction(InputMode);
            // Queued behind the mode command, so profileIsApplying clears only when the queue
            // reaches this point; no save is queued, unlike in PostInitialize.
            ShifterGeneralFunctions.AddDummyCommandToQueue(() =>
            {
                MediatorShifterMaster.Instance.profileIsApplying = false;
            });
        }

        public void SetInputMode(ShifterInputModes inputMode)
        {
            // Repeating the current mode does nothing; a new mode is recorded and raised as a Mode
            // event but not sent to the device.
            if (inputMode == InputMode)
                return;

            InputMode = inputMode;
            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.Mode, -1, InputMode));
        }

        public override void CheckFirmwareVersionState()
        {
        }

        public override string GetFirmwareString()
        {
            return firmwareString;
        }

        public override bool HasLeds() => Leds.Count > 0;
    }
}
