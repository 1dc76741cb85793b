/*
 * Collects device connect and disconnect events plus software-version checks, and turns them into
 * update dialogs, one at a time, from Unity's frame loop. Event handlers only enqueue into
 * concurrent queues. Update drains those queues into two pending lists: normal devices keyed by
 * serial number, and bootloader-mode devices keyed by device id. When no firmware update is
 * running, it shows a dialog for the head of a list, with bootloader devices first. The static
 * _currentlyUpdatingDeviceArgs records the device being handled, so no second device dialog opens
 * while it is set. When that device reconnects, HandleDeviceAdded recognises it, compares its
 * firmware with the expected version, and reapplies captured device data in a coroutine. A
 * separate coroutine waits for the software update service, then shows an update button and dialog
 * when the application is outdated; download callbacks set flags that Update turns into progress,
 * failure and install dialogs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuavaVex;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.SimSportsDevices.Devices.Display;
using QuavaVex.SimSportsDevices.Manager;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using Humanizer;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareUpdateDeviceDataHolders;
using Race_Hub_Scripts.SimSportsDevices.XML;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
#pragma warning disable 67

namespace ServicesAndManagers
{
    /// <summary>
    /// Pending lists, queues and the current-device state are static so the static event handlers
    /// and HandleDeviceAdded can reach them, while serialized strings and coroutines are reached
    /// through Instance.
    /// </summary>
    public class SoftwareUpdateManager : SingletonMonoBehaviour<SoftwareUpdateManager>
    {
        /// <summary>
        /// Holds at most one entry per serial number, because HandleDeviceAdded replaces an
        /// existing pair in place. Remove(pair) matches both the key and the same DeviceToUpdate
        /// reference, so a dialog callback holding an older pair does not remove a newer pair for
        /// that serial.
        /// </summary>
        private static List<KeyValuePair<string, DeviceToUpdate>> DevicesToUpdate = new();
        /// <summary>
        /// Bootloader-mode devices are keyed by device id rather than serial number, and this list
        /// is never resorted, so dialogs follow arrival order.
        /// </summary>
        private static List<KeyValuePair<int, DeviceToUpdate>> BootloaderDevicesToUpdate = new();

        /// <summary>
        /// ConcurrentQueue lets the event handlers enqueue without locking; nothing in the queue is
        /// handled until Update dequeues it on the frame loop.
        /// </summary>
        private static readonly ConcurrentQueue<DeviceChangedEventArgs> DeviceChangedEventArgsIncoming = new();
        private static readonly ConcurrentQueue<DeviceChangedEventArgs> BootloaderDeviceChangedEventArgsIncoming = new();

        /// <summary>
        /// Pairs a device's event arguments with the firmware version it is expected to reach.
        /// IsBootloaderDevice is set only by HandleBootloaderDeviceAdded.
        /// </summary>
        private class DeviceToUpdate
        {
            public IFirmwareVersion ExpectedFirmwareVersion;
            public DeviceChangedEventArgs DeviceArgs;
            public bool IsBootloaderDevice;
        }

        #region editor

        /// <summary>
        /// In the editor, device and software update dialogs are suppressed unless this is set;
        /// outside the editor it does not gate them.
        /// </summary>
        [SerializeField] bool testUpdateDialogs;
        /// <summary>
        /// Read only in the editor by GetExpectedFirmwareVersion, where the first pair whose key
        /// matches the device type supplies a version string for Version.Parse.
        /// </summary>
        [SerializeField] bool useFirmwareVersionOverrides;
        [SerializeField] SerializableKeyValuePair<SimDeviceType, string>[] expectedFirmwareVersionOverrides;
        [SerializeField] string pedalExpectedFirmwareVersionOverride;

        [SerializeField] LocalizedString firmwareUnsupportedOldTitle;
        [SerializeField] LocalizedString firmwareUnsupportedOldText;
        [SerializeField] LocalizedString firmwareUnsupportedOldNotUpdatableText;
        [SerializeField] LocalizedString firmwareUnsupportedNewTitle;
        [SerializeField] LocalizedString firmwareUnsupportedNewText;
        [SerializeField] LocalizedString firmwareUpdateOkButtonText;
        [SerializeField] LocalizedString firmwareUpdateCancelButtonText;

        [SerializeField] LocalizedString firmwareNewUpdateAvailableText;

        [SerializeField] LocalizedString firmwareUpdateTitle;
        [SerializeField] LocalizedString firmwareUpdateDialogText;
        [SerializeField] LocalizedString bootloaderDeviceDialogTitle;
        [SerializeField] LocalizedString bootloaderDeviceDialogText;
        [SerializeField] LocalizedString bootloaderDeviceUnupdateableTitle;
        [SerializeField] LocalizedString bootloaderDeviceUnupdateableText;
        [SerializeField] LocalizedString firmwareUpdateDataInputLockerText;
        [SerializeField] LocalizedString firmwareUpdateDataErrorDialogText;
        [SerializeField] LocalizedString firmwareUpdateDataErrorDialogTitle;

        [SerializeField] Button softwareUpdateButton;

        [SerializeField] LocalizedString softwareUpdateDialogTitle;
        [SerializeField] LocalizedString softwareUpdateDialogText;
        [SerializeField] LocalizedString softwareUpdateOkButtonText;
        [SerializeField] LocalizedString softwareUpdateCancelButtonText;
        /// <summary>
        /// Rebuilt on every SpawnUpdateDialog call as a "Changelog" heading, a blank line, then one
        /// entry per changelog line.
        /// </summary>
        [SerializeField] List<string> softwareUpdateInfoList;

        [SerializeField] LocalizedString softwareUpdateReadyButtonText;
        [SerializeField] LocalizedString softwareUpdateDownloading;
        [SerializeField] LocalizedString softwareUpdateReadyDialogTitle;
        [SerializeField] LocalizedString softwareUpdateReadyDialogText;
        [SerializeField] LocalizedString softwareUpdateReadyOkButtonText;
        [SerializeField] LocalizedString softwareUpdateReadyCancelButtonText;

        [SerializeField] TextMeshProUGUI textUpdateButton;
        [SerializeField] TextMeshProUGUI textUpdateVersionNumber;

        [SerializeField] ContentPanelHandler contentPanelHandler;

        [SerializeField] LocalizedString softwareDownloadFailedTitle;
        [SerializeField] LocalizedString softwareDownloadFailedText;

        #endregion

        #region programUse

        /// <summary>
        /// Raised from Update through OnSoftwareUpdateServiceInitializedEvent while
        /// SoftwareUpdateServiceInitialized is true and invokedSoftwareUpdateServiceInitEvent is
        /// false.
        /// </summary>
        public event EventHandler SoftwareUpdateServiceInitializedEvent;

        /// <summary>
        /// Online version recorded when a check finishes; a later check exits at once while the
        /// service still reports this same version.
        /// </summary>
        private Version _newestVersionLastCheck;
        /// <summary>
        /// Set by the service's version-checked event handler and cleared by Update, which then
        /// restarts CheckSoftwareUpdateState.
        /// </summary>
        private bool _softwareVersionCheckEventOccured = false;

        /// <summary>
        /// Keeps a second CheckSoftwareUpdateState coroutine from proceeding while one is still
        /// waiting on the service state.
        /// </summary>
        private bool _checkSoftwareUpdateStateRoutineRunning = false;

        /// <summary>
        /// The last dialog spawned by either the firmware or the software path;
        /// DestroyCurrentDialog destroys whichever one it is.
        /// </summary>
        UIBuilderFrame currentDialog;

        /// <summary>
        /// Set while a device dialog is shown and kept after the user accepts, so the device's
        /// reconnect can be matched by IsCurrentlyUpdatingDevice. While it is non-null,
        /// SpawnDialogForNextDevice opens no new device dialog.
        /// </summary>
        static DeviceToUpdate _currentlyUpdatingDeviceArgs;
        static DeviceToUpdate _currentlyUpdatingBootloaderDeviceArgs;

        /// <summary>
        /// Device-type data object filled from the device before flashing and exported on accept;
        /// after reconnect it is reapplied if IsDeviceUpdateDataApplicationNeeded returns true,
        /// then cleared.
        /// </summary>
        static IFirmwareUpdateDeviceData _currentlyUpdatingDeviceUpdateData;
        /// <summary>
        /// True while the apply coroutine runs, so further Added events for the same device do not
        /// start a second application.
        /// </summary>
        static bool _applyingDeviceUpdateData;

        /// <summary>
        /// Returned by SoftwareUpdateService.DownloadAndInstallNewestVersion and passed to the
        /// install dialog as its accept action.
        /// </summary>
        Action updateCompletedAction;
        /// <summary>
        /// Set by the download progress callback and consumed in Update, so the button text change
        /// and install dialog happen on the frame loop.
        /// </summary>
        bool updateDownloadProcessCompleted = false;
        /// <summary>
        /// Stays true after a finished download, so a later SpawnUpdateDialog goes straight to the
        /// install dialog instead of downloading again.
        /// </summary>
        bool updateDownloaded;
        /// <summary>
        /// Resolved once in Start so each progress callback reuses the localized label.
        /// </summary>
        private static string updateDownloadingString;

        #endregion

        #region unityFunctions

        /// <summary>
        /// Subscribes in Awake so device events arriving before Start are still queued. The update
        /// button stays hidden until a check finds the software outdated.
        /// </summary>
        private void Awake()
        {
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceAddedEvent;
            GlobalDeviceManager.BootloaderDeviceAddedEvent += OnBootloaderDeviceAddedEvent;
            softwareUpdateButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// The first check starts here; later checks are restarted from Update whenever the service
        /// raises its version-checked event.
        /// </summary>
        private void Start()
        {
            StartCoroutine(CheckSoftwareUpdateState());

            SoftwareUpdateService.EventHandlerSoftwareVersionChecked += (a, b) => { _softwareVersionCheckEventOccured = true; };
            updateDownloadingString = softwareUpdateDownloading.GetLocalizedString();
        }

        /// <summary>
        /// Both handlers only enqueue; the Added or Removed handling runs later in Update.
        /// </summary>
        private static void OnDeviceAddedEvent(object sender, DeviceChangedEventArgs args) { DeviceChangedEventArgsIncoming.Enqueue(args); }
        static void OnBootloaderDeviceAddedEvent(object sender, DeviceChangedEventArgs args) { BootloaderDeviceChangedEventArgsIncoming.Enqueue(args); }

        /// <summary>
        /// Builds synthetic Added arguments from a connected device and sends them through the same
        /// queue as a real connect. A dialog follows only if HandleDeviceAdded finds an outdated or
        /// unsupported firmware state, or debugging is on, since no bootloader version is filled in
        /// here.
        /// </summary>
        public static void UpdateDeviceFirmware(SimSportsDevice device)
        {
            var args = new DeviceChangedEventArgs
            {
                eventType = DeviceChangedEventType.Added,
                deviceIdentifier = device.GetDeviceIdentifier(),
                deviceId = device.GetDeviceHashId(),
                deviceName = device.GetDeviceName(),
                serialNumber = device.SerialNumber,
                firmwareVersion = device.FirmwareVersion,
                firmwareIdentifiers = device.GetFirmwareIdentifiers(),
            };

            DeviceChangedEventArgsIncoming.Enqueue(args);
        }

        /// <summary>
        /// Steps run in this order: the init event, early exits, a version-check restart,
        /// bootloader events, normal events, the next device dialog, then download completion and
        /// failure.
        /// </summary>
        void Update()
        {
            if (SoftwareUpdateServiceInitialized && !invokedSoftwareUpdateServiceInitEvent)
                OnSoftwareUpdateServiceInitializedEvent();

            if (!SoftwareUpdateServiceInitialized)
                return;

            // While this flag is set, queued device events and download flags stay pending until a
            // later frame.
            if (GraphicsOptimization.graphicsUpdateNotNeeded)
                return;

            if (_softwareVersionCheckEventOccured)
            {
                _softwareVersionCheckEventOccured = false;
                StartCoroutine(CheckSoftwareUpdateState());
            }

            // Bootloader events are drained first so their entries exist before
            // SpawnDialogForNextDevice picks which list to serve.
            while (BootloaderDeviceChangedEventArgsIncoming.Count != 0)
            {
                // A failed dequeue ends Update for this frame, so dialog spawning and the download
                // checks wait for the next frame.
                if (!BootloaderDeviceChangedEventArgsIncoming.TryDequeue(out var b))
                    return;

                switch (b.eventType)
                {
                    case DeviceChangedEventType.Added:
                        HandleBootloaderDeviceAdded(b);
                        break;
                    case DeviceChangedEventType.Removed:
                        HandleBootloaderDeviceRemoved(b);
                        break;
                    default:
                        // Only bootloader events with an unknown type throw; the normal queue
                        // below ignores such events.
                        throw new ArgumentOutOfRangeException();
                }
            }
            while (DeviceChangedEventArgsIncoming.Count != 0)
            {
                if (!DeviceChangedEventArgsIncoming.TryDequeue(out var a))
                    return;

                switch (a.eventType)
                {
                    case DeviceChangedEventType.Added:
                        HandleDeviceAdded(a);
                        break;
                    case DeviceChangedEventType.Removed:
                        HandleDeviceRemoved(a);
                        break;
                }
            }

            // No device dialog is chosen while the service reports a firmware update in progress.
            if (!SoftwareUpdateService.IsUpdatingFirmware)
                SpawnDialogForNextDevice();

            
            // The download callbacks only set flags; the dialogs they need are opened here on the
            // frame loop.
            if (updateDownloadProcessCompleted)
            {
                SetSoftwareUpdateButtonText();
                UpdateDownloadComplete();
            }

            if (_updateDownloadFailed)
            {
                SpawnUpdateFailedDialog();
                _updateDownloadFailed = false;
            }
        }

        #endregion

        #region firmwareUpdate

        /// <summary>
        /// The async dialog's task is discarded, and the loading UI opened by
        /// DownloadAndInstallNewestVersion is closed at once.
        /// </summary>
        void SpawnUpdateFailedDialog()
        {
            _ = DialogBoxHandler.SpawnConfirmationDialogAsync(softwareDownloadFailedTitle.GetLocalizedString(), softwareDownloadFailedText.GetLocalizedString(), frame => { });
            UpdateUIHandler.LoadingUIState(false);
        }
        /// <summary>
        /// Chooses the next device dialog. If a normal device is current and a bootloader device is
        /// waiting, the current dialog is destroyed so the bootloader dialog can take over. The
        /// normal device stays in DevicesToUpdate and is offered again later. Otherwise nothing
        /// happens while a device is current or both lists are empty.
        /// </summary>
        void SpawnDialogForNextDevice()
        {
            if (_currentlyUpdatingDeviceArgs is { IsBootloaderDevice: false } && BootloaderDevicesToUpdate.Count > 0)
            {
                DestroyCurrentDialog();
            }
            else if (_currentlyUpdatingDeviceArgs != null ||
                     (DevicesToUpdate.Count == 0 && BootloaderDevicesToUpdate.Count == 0)) return;

            if (BootloaderDevicesToUpdate.Count > 0)
            {
                SpawnDialogForBootloaderDevice();
                return;
            }

            SpawnDialogForSimSportsDevice();
        }

        /// <summary>
        /// Called only with DevicesToUpdate non-empty, and it serves the first entry, which after
        /// sorting has the highest UpdateState value.
        /// </summary>
        void SpawnDialogForSimSportsDevice()
        {
            var pair = DevicesToUpdate.First();
            var deviceArgs = pair.Value;

            if (_currentlyUpdatingDeviceArgs != null &&
                _currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber == deviceArgs.DeviceArgs.serialNumber)
                return;

            _currentlyUpdatingDeviceArgs = deviceArgs;

            // Captures the device's current data before any flashing, so it can be exported on
            // accept and compared after reconnect; device types without a data object give null,
            // and the null-conditional calls skip it.
            _currentlyUpdatingDeviceUpdateData =
                FirmwareUpdateDeviceData.GetDeviceDataObject(deviceArgs.DeviceArgs.deviceIdentifier.DeviceType);
            var deviceToUpdate =
                GlobalDeviceManager.ConnectedSimSportsDevices[deviceArgs.DeviceArgs.deviceId];
            _currentlyUpdatingDeviceUpdateData?.GetDataFromDevice(deviceToUpdate);

            var deviceUpdateState = deviceArgs.DeviceArgs.firmwareVersion.UpdateState;

            // Unsupported firmware gets its own dialog, whose removal callback drops this exact
            // pair.
            if (deviceUpdateState is UpdateState.UnsupportedTooNew or UpdateState.UnsupportedTooOld)
            {
                HandleUnsupportedDeviceFirmware(deviceArgs, () => { DevicesToUpdate.Remove(pair); });
                return;
            }

            // In the editor without testUpdateDialogs, the entry is dropped and the current device
            // cleared, so the next entry can be tried on a later frame.
            if (!Application.isEditor || Instance.testUpdateDialogs)
            {
                var deviceTypeString = LocalizationStringManager.GetSimDeviceTypeLocalizedString(_currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.DeviceType);
                // Arguments are replaced on each call so the button label is formatted with this
                // device's type, not a previous device's.
                firmwareUpdateOkButtonText.Arguments = new List<object>();
                firmwareUpdateOkButtonText.Arguments.Add(deviceTypeString);

                firmwareUpdateTitle.Arguments = new List<object>();
                firmwareUpdateTitle.Arguments.Add(deviceTypeString);

                // On accept the data is exported, the entry removed, panels closed and flashing
                // started, while _currentlyUpdatingDeviceArgs stays set for the reconnect. On
                // cancel the entry is removed and the current state cleared.
                currentDialog = DialogBoxHandler.SpawnUserAskDialog(
                    firmwareUpdateTitle.GetLocalizedString(),
                    firmwareUpdateDialogText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture)),
                    () =>
                    {
                        _currentlyUpdatingDeviceUpdateData?.ExportDeviceData(deviceToUpdate);
                        DevicesToUpdate.Remove(pair);
                        contentPanelHandler.PanelDeactivateAll();
                        deviceToUpdate.UpdateFirmware();
                    },
                    firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText,
                    () => { RemoveCurrentDeviceFromUpdateList(() => { DevicesToUpdate.Remove(pair); }); });
            }
            else if (Application.isEditor && !Instance.testUpdateDialogs)
            {
                _currentlyUpdatingDeviceArgs = null;
                DevicesToUpdate.Remove(pair);
            }
        }

        /// <summary>
        /// Serves the first bootloader entry, making it the current device before any checks so a
        /// dialog from the other list cannot open meanwhile.
        /// </summary>
        void SpawnDialogForBootloaderDevice()
        {
            var pair = BootloaderDevicesToUpdate.First();
            var deviceArgs = pair.Value;

            _currentlyUpdatingDeviceArgs = deviceArgs;

            // Without an expected version no dialog can be built, so the entry is dropped with a
            // logged error and the current device cleared.
            if (deviceArgs.ExpectedFirmwareVersion == null)
            {
                ErrorInformer.AddErrorMessage("No expected firmware could be found! There may be a file missing for this RaceHub version.");
                BootloaderDevicesToUpdate.Remove(pair);
                _currentlyUpdatingDeviceArgs = null;
                return;
            }

            var updateState = deviceArgs.ExpectedFirmwareVersion.UpdateState;
            // Only an unsupported and non-updateable expected version gets the information dialog;
            // an unsupported but updateable one continues to the ordinary ask dialog below.
            if (updateState is UpdateState.UnsupportedTooNew or UpdateState.UnsupportedTooOld)
            {
                if (!deviceArgs.ExpectedFirmwareVersion.Updateable)
                {
                    HandleBootloaderDeviceNotUpdateable(deviceArgs, () => { BootloaderDevicesToUpdate.Remove(pair); } );
                    return;
                }
            }

            var deviceType = _currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.DeviceType;
            string deviceTypeString;
            // A gear shifter or a handbrake in bootloader mode is labelled with both localized
            // names, for example "Handbrake / Gear shifter".
            if (deviceType is SimDeviceType.GearShifter or SimDeviceType.Handbrake)
                deviceTypeString = LocalizationStringManager.GetSimDeviceTypeLocalizedString(SimDeviceType.Handbrake) + " / " +
                                   LocalizationStringManager.GetSimDeviceTypeLocalizedString(SimDeviceType.GearShifter);
            else
                deviceTypeString = LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceType);

            firmwareUpdateOkButtonText.Arguments = new List<object>();
            firmwareUpdateOkButtonText.Arguments.Add(deviceTypeString);

            currentDialog = DialogBoxHandler.SpawnUserAskDialog(
                bootloaderDeviceDialogTitle.GetLocalizedString(deviceTypeString),
                bootloaderDeviceDialogText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture)),
                () =>
                {
                    // Accepting removes the entry, closes panels and flashes through the
                    // bootloader device looked up by id. DestroyCurrentDialog then clears the
                    // current-device state if a dialog object is held. Cancelling only removes the
                    // entry and clears the current device.
                    BootloaderDevicesToUpdate.Remove(pair);
                    contentPanelHandler.PanelDeactivateAll();
                    GlobalDeviceManager.BootloaderDevices[deviceArgs.DeviceArgs.deviceId].UpdateFirmware();
                    DestroyCurrentDialog();
                },
                firmwareUpdateOkButtonText, firmwareUpdateCancelButtonText,
                () => { BootloaderDevicesToUpdate.Remove(pair); _currentlyUpdatingDeviceArgs = null; });
        }

        #endregion

        #region deviceHandling

        /// <summary>
        /// Events without a firmware version are ignored. A reconnect of the current device goes
        /// through data reapplication first, and then is considered for queueing like any other
        /// device.
        /// </summary>
        static void HandleDeviceAdded(DeviceChangedEventArgs args)
        {
            if (args.firmwareVersion == null)
                return;

            var expectedFirmwareVersion = GetExpectedFirmwareVersion(args);
            // Skipped while an apply coroutine is running, so repeated Added events for the device
            // do not start it twice.
            if (IsCurrentlyUpdatingDevice(args) && !_applyingDeviceUpdateData)
            {
                UpdateDeviceDataAfterFwUpdate(args, expectedFirmwareVersion);
            }

            // Queues the device when either its firmware or its bootloader version is outdated or
            // unsupported, or unconditionally while debugging; Equals with a null nullable state
            // is false, so a missing bootloader version adds nothing.
            if (UpdateState.OutDated.Equals(args.firmwareVersion?.UpdateState) ||
                UpdateState.UnsupportedTooNew.Equals(args.firmwareVersion?.UpdateState) ||
                UpdateState.UnsupportedTooOld.Equals(args.firmwareVersion?.UpdateState) ||
                UpdateState.OutDated.Equals(args.bootloaderVersion?.UpdateState) ||
                UpdateState.UnsupportedTooNew.Equals(args.bootloaderVersion?.UpdateState) ||
                UpdateState.UnsupportedTooOld.Equals(args.bootloaderVersion?.UpdateState) || DebugManager.IsDebugging)
            {
                // Displays whose RequiresWheel is true are not queued; the cast assumes a
                // Display-type entry in ConnectedSimSportsDevices is a SimSportsDisplay.
                if (args.deviceIdentifier.DeviceType == SimDeviceType.Display &&
                    ((SimSportsDisplay)GlobalDeviceManager.ConnectedSimSportsDevices[args.deviceId]).RequiresWheel)
                    return;

                var deviceToUpdate = new DeviceToUpdate
                {
                    ExpectedFirmwareVersion = expectedFirmwareVersion,
                    DeviceArgs = args
                };

                // FirstOrDefault yields a default pair with null key and value when the serial is
                // absent, so comparing with default tells replace from add.
                var oldPair = DevicesToUpdate.FirstOrDefault(x => x.Key == args.serialNumber);
                var newPair = new KeyValuePair<string, DeviceToUpdate>(args.serialNumber, deviceToUpdate);
                if (!oldPair.Equals(default(KeyValuePair<string, DeviceToUpdate>)))
                {
                    DevicesToUpdate[DevicesToUpdate.IndexOf(oldPair)] = newPair;
                }
                else
                {
                    DevicesToUpdate.Add(newPair);
                }
                // Sorts by the firmware UpdateState's underlying enum value, highest first.
                // OrderByDescending is stable, so devices with equal states keep their insertion
                // order. The list object is replaced, but dialog callbacks read the static field
                // when they run, so they remove from the new list.
                DevicesToUpdate = DevicesToUpdate.OrderByDescending(x => x.Value.DeviceArgs.firmwareVersion.UpdateState).ToList();
            }
        }

        /// <summary>
        /// A version mismatch is only logged, and data reapplication still proceeds. Either path
        /// clears the current device, from the coroutine callback or at once, which lets
        /// SpawnDialogForNextDevice continue.
        /// </summary>
        static void UpdateDeviceDataAfterFwUpdate(DeviceChangedEventArgs args, IFirmwareVersion expectedFirmwareVersion)
        {
            if (!CheckIfDeviceHasBeenUpdated(args))
                ErrorInformer.AddErrorMessage("Device was not updated correctly. Expected firmware version is " +  expectedFirmwareVersion?.PresentableString + ", but device has " + args?.firmwareVersion?.PresentableString);

            var device = GlobalDeviceManager.ConnectedSimSportsDevices[args.deviceId];

            if (IsDeviceUpdateDataApplicationNeeded(device))
            {
                _applyingDeviceUpdateData = true;
                var deviceIdentifier = device.GetDeviceIdentifier();

                // Localized strings are resolved through Instance because this method is static;
                // the coroutine is started on Instance for the same reason.
                var inputLockerText = Instance.firmwareUpdateDataInputLockerText.GetLocalizedString(LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceIdentifier.DeviceType));
                var errorDialogTitle = Instance.firmwareUpdateDataErrorDialogTitle.GetLocalizedString();
                var errorDialogText = Instance.firmwareUpdateDataErrorDialogText.GetLocalizedString(LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceIdentifier.DeviceType));

                ErrorInformer.AddMessage("Applying data after firmware update to " + device.GetDeviceName() + " serial num: " + device.SerialNumber);
                Instance.StartCoroutine(_currentlyUpdatingDeviceUpdateData.CO_ApplyDataToDevice(device, inputLockerText, errorDialogTitle, errorDialogText, (success) =>
                {
                    if (!success)
                    {
                        // On failure the input locker is turned off here explicitly before the
                        // error is logged.
                        InputLockerManager.DisableInputLocker();
                        ErrorInformer.AddErrorMessage(
                            $"Failed to apply data to updated device of type {args.deviceIdentifier.DeviceType}");
                    }
                    else
                    {
                        ErrorInformer.AddMessage(
                            $"Applied firmware update data to device of type {args.deviceIdentifier.DeviceType}");
                    }
                    _currentlyUpdatingDeviceUpdateData = null;
                    _currentlyUpdatingDeviceArgs = null;
                    _applyingDeviceUpdateData = false;
                }));
            }
            else
            {
                _currentlyUpdatingDeviceUpdateData = null;
                _currentlyUpdatingDeviceArgs = null;
            }
        }

        /// <summary>
        /// With no dialog held it returns without clearing the current-device state; otherwise it
        /// destroys the dialog and clears both current fields.
        /// </summary>
        void DestroyCurrentDialog()
        {
            if (currentDialog == null) return;

            Destroy(currentDialog.gameObject);

            _currentlyUpdatingDeviceUpdateData = null;
            _currentlyUpdatingDeviceArgs = null;
        }

        /// <summary>
        /// Drops the pending entry by serial number. The dialog is destroyed only when the removed
        /// device id matches the current device's id.
        /// </summary>
        void HandleDeviceRemoved(DeviceChangedEventArgs args)
        {
            var pair = DevicesToUpdate.FirstOrDefault(x => x.Key == args.serialNumber);
            if (!pair.Equals(default(KeyValuePair<string, DeviceToUpdate>)))
            {
                DevicesToUpdate.Remove(pair);
            }
            if (args.deviceId != _currentlyUpdatingDeviceArgs?.DeviceArgs.deviceId) return;

            DestroyCurrentDialog();
        }

        /// <summary>
        /// Matches on device identifier and serial number; deviceId is not compared, so a reconnect
        /// with a different hash id still counts as the same device.
        /// </summary>
        static bool IsCurrentlyUpdatingDevice(DeviceChangedEventArgs args)
        {
            return _currentlyUpdatingDeviceArgs != null &&
                   _currentlyUpdatingDeviceArgs.DeviceArgs.deviceIdentifier.Equals(
                       args.deviceIdentifier) &&
                   _currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber.Equals(args.serialNumber);
        }

        /// <summary>
        /// All three checks must pass, in order: a captured data object exists, its ids match the
        /// device (suppressWarnings is passed through), and the device's data differs from the
        /// capture.
        /// </summary>
        public static bool IsDeviceUpdateDataApplicationNeeded(SimSportsDevice device, bool suppressWarnings = false)
        {
            return _currentlyUpdatingDeviceUpdateData != null &&
                    _currentlyUpdatingDeviceUpdateData.DeviceIdsMatch(device, suppressWarnings) &&
                    _currentlyUpdatingDeviceUpdateData.DeviceDataIsDifferent(device);
        }

        #endregion

        #region bootLoaderDevice

        /// <summary>
        /// The expected version is computed before the lookup, and the event is dropped if the
        /// device is no longer in BootloaderDevices or GetUnsafeFlag returns true. An existing
        /// entry with the same id is replaced in place.
        /// </summary>
        void HandleBootloaderDeviceAdded(DeviceChangedEventArgs args)
        {
            var expectedFirmwareVersion = GetExpectedFirmwareVersion(args);
            var deviceToUpdate = new DeviceToUpdate
            {
                ExpectedFirmwareVersion = expectedFirmwareVersion,
                DeviceArgs = args,
                IsBootloaderDevice = true
            };

            if (!GlobalDeviceManager.BootloaderDevices.TryGetValue(args.deviceId, out var device) ||
                device.GetUnsafeFlag())
                return;

            var oldPair = BootloaderDevicesToUpdate.FirstOrDefault(x => x.Key == args.deviceId);
            var newPair = new KeyValuePair<int, DeviceToUpdate>(args.deviceId, deviceToUpdate);
            if (!oldPair.Equals(default(KeyValuePair<int, DeviceToUpdate>)))
            {
                BootloaderDevicesToUpdate[BootloaderDevicesToUpdate.IndexOf(oldPair)] = newPair;
            }
            else
            {
                BootloaderDevicesToUpdate.Add(newPair);
            }
        }

        /// <summary>
        /// Same removal rule as HandleDeviceRemoved, but the pending entry is matched by device id.
        /// </summary>
        void HandleBootloaderDeviceRemoved(DeviceChangedEventArgs args)
        {
            var pair = BootloaderDevicesToUpdate.FirstOrDefault(x => x.Key == args.deviceId);
            if (!pair.Equals(default(KeyValuePair<int, DeviceToUpdate>)))
            {
                BootloaderDevicesToUpdate.Remove(pair);
            }
            if (args.deviceId != _currentlyUpdatingDeviceArgs?.DeviceArgs.deviceId) return;

            DestroyCurrentDialog();
        }

        #endregion

        #region softwareUpdate

        /// <summary>
        /// Waits frame by frame for service initialisation, then exits if this online version was
        /// already handled or another run is active. It polls once a second until the update state
        /// is known. The version is recorded whether or not an update was offered, so an unchanged
        /// version is not rechecked.
        /// </summary>
        public IEnumerator CheckSoftwareUpdateState()
        {
            while (!SoftwareUpdateServiceInitialized)
                yield return new WaitForEndOfFrame();

            if ((_newestVersionLastCheck != null &&
                _newestVersionLastCheck ==
                SoftwareUpdateService.OnlineVersion) || _checkSoftwareUpdateStateRoutineRunning)
                yield break;

            _checkSoftwareUpdateStateRoutineRunning = true;

            //Must be checked available before start.
            while (SoftwareUpdateService.SoftwareUpdateState == UpdateState.Unknown)
            {
                yield return new WaitForSeconds(1f);
            }

            if (SoftwareUpdateService.SoftwareUpdateState == UpdateState.OutDated)
            {
                ErrorInformer.AddMessage("Software is outdated. Notifying user about update being available.");
                SetSoftwareVersionText();
                softwareUpdateButton.gameObject.SetActive(true);
                softwareUpdateButton.onClick.AddListener(SpawnUpdateDialog);

                // Outside the editor the dialog always follows; in the editor only with
                // testUpdateDialogs and no finished download. It waits until no device dialog or
                // firmware flow is current, so the two dialogs do not overlap.
                if (!Application.isEditor || (testUpdateDialogs && !updateDownloaded))
                {
                    while (_currentlyUpdatingDeviceArgs != null)
                        yield return new WaitForEndOfFrame();

                    SpawnUpdateDialog();
                }
            }

            _newestVersionLastCheck = SoftwareUpdateService.OnlineVersion;

            _checkSoftwareUpdateStateRoutineRunning = false;
        }

        /// <summary>
        /// The changelog is split on Environment.NewLine only. For example, "a\r\nb" becomes
        /// "a","b" where NewLine is "\r\n", but "a\r","b" where it is "\n".
        /// </summary>
        void SpawnUpdateDialog()
        {
            var changelogString = SoftwareUpdateService._changelogCurrent;
            softwareUpdateInfoList.Clear();
            var splitResult = changelogString.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            softwareUpdateInfoList.Add("Changelog");
            softwareUpdateInfoList.Add(string.Empty);
            softwareUpdateInfoList.AddRange(splitResult.ToList());

            if (!updateDownloaded)
            {
                currentDialog = DialogBoxHandler.SpawnUserAskDialog(
                    softwareUpdateDialogTitle.GetLocalizedString(),
                    softwareUpdateDialogText.GetLocalizedString(),
                    DownloadAndInstallNewestVersion,
                    softwareUpdateOkButtonText,
                    softwareUpdateCancelButtonText,
                    null,
                    softwareUpdateInfoList,
                    false);
            }
            else
            {
                SpawnRaceHubInstallDialog();
            }
        }

        private void SetSoftwareVersionText()
        {
            textUpdateVersionNumber.text = SoftwareUpdateService.GetOnlineVersionPresentableString();
        }

        private void SetSoftwareUpdateButtonText()
        {
            textUpdateButton.text = softwareUpdateReadyButtonText.GetLocalizedString();
        }

        /// <summary>
        /// The returned action is kept for the install dialog, and the loading UI starts at zero
        /// progress with empty labels.
        /// </summary>
        void DownloadAndInstallNewestVersion()
        {
            InternetConnectionService.CheckInternetConnectionState();
            updateCompletedAction = SoftwareUpdateService.DownloadAndInstallNewestVersion(UpdateDownloadUI, UpdateDownloadFailed);
            UpdateUIHandler.LoadingUIState(true);
            UpdateUIHandler.UpdateLoadingState(0f, String.Empty, "");
        }

        /// <summary>
        /// A true state marks the download finished for Update to handle. Speed is integer-divided
        /// by 1,000,000, so 2,500,000 shows "2 Mbps" and 999,999 shows "0 Mbps"; a negative value
        /// shows nothing. Progress 0.456 formats as " 46%".
        /// </summary>
        void UpdateDownloadUI(float progress, int bytesPerSecond, bool state)
        {
            if (state)
            {
                updateDownloadProcessCompleted = true;
                updateDownloaded = true;
            }

            var MBPS = string.Empty;
            if (bytesPerSecond >= 0) MBPS = (bytesPerSecond / 1000000).ToString() + " Mbps";

            var progressPercentage = " " + progress.ToString("0%");
            UpdateUIHandler.UpdateLoadingState(progress, updateDownloadingString + progressPercentage, MBPS);
        }

        /// <summary>
        /// Set only by the failure callback; Update shows the failure dialog and resets it.
        /// </summary>
        private bool _updateDownloadFailed = false;
        private void UpdateDownloadFailed()
        {
            _updateDownloadFailed = true;
        }

        /// <summary>
        /// The flag is cleared before the dialog is spawned, so a single completion opens the
        /// install dialog once.
        /// </summary>
        void UpdateDownloadComplete()
        {
            updateDownloadProcessCompleted = false;
            SpawnRaceHubInstallDialog();
        }

        /// <summary>
        /// Accepting runs the action returned by the download call; cancelling hides the loading UI
        /// and logs. updateDownloaded stays true, so the update button reopens this dialog.
        /// </summary>
        void SpawnRaceHubInstallDialog()
        {
            currentDialog = DialogBoxHandler.SpawnUserAskDialog(
                softwareUpdateReadyDialogTitle,
                softwareUpdateReadyDialogText,
                softwareUpdateReadyOkButtonText,
                softwareUpdateReadyCancelButtonText,
                updateCompletedAction,
                () =>
                {
                    UpdateUIHandler.LoadingUIState(false);
                    ErrorInformer.AddMessage("Update cancelled by user.");
                });
        }

        #endregion

        /// <summary>
        /// Reads the device's live FirmwareVersion rather than the queued arguments, and drops the
        /// entry if the device is no longer connected. Too old and updateable gets an ask dialog
        /// that exports data and flashes. Too old and not updateable gets a confirmation. Any other
        /// state gets the too-new confirmation. Every dismissal path clears the current device.
        /// </summary>
        void HandleUnsupportedDeviceFirmware(DeviceToUpdate deviceToUpdate, Action actionRemoveDeviceFromList)
        {
            var deviceTypeString = LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceToUpdate.DeviceArgs.deviceIdentifier.DeviceType);
            if (!GlobalDeviceManager.ConnectedSimSportsDevices.TryGetValue(deviceToUpdate.DeviceArgs.deviceId, out var device))
            {
                RemoveCurrentDeviceFromUpdateList(actionRemoveDeviceFromList);
                return;
            }
            var firmwareVersion = device.FirmwareVersion;

            _currentlyUpdatingDeviceArgs = deviceToUpdate;

            if (firmwareVersion.UpdateState == UpdateState.UnsupportedTooOld && firmwareVersion.Updateable)
            {
                // The button label is formatted with a single empty string here instead of the
                // device type.
                Instance.firmwareUpdateOkButtonText.Arguments = new List<object>
                {
                    string.Empty
                };

                var notUpdatedText = Instance.firmwareUnsupportedOldText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture));

                currentDialog = DialogBoxHandler.SpawnUserAskDialog(
                    Instance.firmwareUnsupportedOldTitle.GetLocalizedString(deviceTypeString), notUpdatedText,
                    () =>
                    {
                        _currentlyUpdatingDeviceUpdateData?.ExportDeviceData(GlobalDeviceManager
                            .ConnectedSimSportsDevices[deviceToUpdate.DeviceArgs.deviceId]);
                        actionRemoveDeviceFromList();
                        device.UpdateFirmware();
                    },
                    Instance.firmwareUpdateOkButtonText, Instance.firmwareUpdateCancelButtonText,
                    () => { RemoveCurrentDeviceFromUpdateList(actionRemoveDeviceFromList); });
            }
            else if (firmwareVersion.UpdateState == UpdateState.UnsupportedTooOld && !firmwareVersion.Updateable)
            {
                currentDialog = DialogBoxHandler.SpawnConfirmationDialog(
                    Instance.firmwareUnsupportedOldTitle.GetLocalizedString(deviceTypeString),
                    Instance.firmwareUnsupportedOldNotUpdatableText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture)),
                    "Ok", () => { RemoveCurrentDeviceFromUpdateList(actionRemoveDeviceFromList); });
            }
            else
            {
                currentDialog = DialogBoxHandler.SpawnConfirmationDialog(
                    Instance.firmwareUnsupportedNewTitle.GetLocalizedString(deviceTypeString),
                    Instance.firmwareUnsupportedNewText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture)),
                    "Ok", () => { RemoveCurrentDeviceFromUpdateList(actionRemoveDeviceFromList); });
            }
        }

        /// <summary>
        /// Acts only on bootloader entries; for any other entry it returns without removing it or
        /// clearing the current device.
        /// </summary>
        void HandleBootloaderDeviceNotUpdateable(DeviceToUpdate deviceToUpdate, Action actionRemoveDeviceFromList)
        {
            if (!deviceToUpdate.IsBootloaderDevice)
                return;

            var deviceTypeString = LocalizationStringManager.GetSimDeviceTypeLocalizedString(deviceToUpdate.DeviceArgs.deviceIdentifier.DeviceType);

            currentDialog = DialogBoxHandler.SpawnConfirmationDialog(
                Instance.bootloaderDeviceUnupdateableTitle.GetLocalizedString(deviceTypeString),
                Instance.bootloaderDeviceUnupdateableText.GetLocalizedString(deviceTypeString.Singularize().ToLower(CultureInfo.InvariantCulture)),
                "Ok", () => { RemoveCurrentDeviceFromUpdateList(actionRemoveDeviceFromList); });
        }

        /// <summary>
        /// Runs the caller's removal and then clears both current fields, which lets
        /// SpawnDialogForNextDevice choose again.
        /// </summary>
        static void RemoveCurrentDeviceFromUpdateList(Action actionRemoveDeviceFromList)
        {
            actionRemoveDeviceFromList();
            _currentlyUpdatingDeviceUpdateData = null;
            _currentlyUpdatingDeviceArgs = null;
        }

        /// <summary>
        /// In the editor with overrides on, the first pair matching the device type is parsed, and
        /// Version.Parse throws on a malformed string. With no match, a VersionBasedFirmwareVersion
        /// is built from null. Otherwise the service supplies the newest version, which is also
        /// checked online only when its exact runtime type is VersionBasedFirmwareVersion, not a
        /// subclass.
        /// </summary>
        static IFirmwareVersion GetExpectedFirmwareVersion(DeviceChangedEventArgs args)
        {
            IFirmwareVersion expectedFirmwareVersion;

            if (Application.isEditor && Instance.useFirmwareVersionOverrides)
            {
                Version overrideVersion = null;

                foreach (var pair in Instance.expectedFirmwareVersionOverrides)
                {
                    if (pair.Key == args.deviceIdentifier.DeviceType)
                    {
                        overrideVersion = Version.Parse(pair.Val);
                        break;
                    }
                }

                expectedFirmwareVersion = new VersionBasedFirmwareVersion(overrideVersion);
            }
            else
            {
                expectedFirmwareVersion = SoftwareUpdateService.GetNewestFirmwareVersion(args.firmwareIdentifiers);
                if (expectedFirmwareVersion?.GetType() == typeof(VersionBasedFirmwareVersion))
                    SoftwareUpdateService.CheckFirmwareVersionVsOnline(args.firmwareIdentifiers, (VersionBasedFirmwareVersion)expectedFirmwareVersion);
            }

            return expectedFirmwareVersion;
        }

        /// <summary>
        /// Expects _currentlyUpdatingDeviceArgs to be non-null, which IsCurrentlyUpdatingDevice
        /// ensures at the only shown call. A serial mismatch logs and returns false; otherwise the
        /// result is Equals between the reported and the expected firmware version.
        /// </summary>
        static bool CheckIfDeviceHasBeenUpdated(DeviceChangedEventArgs args)
        {
            if (!_currentlyUpdatingDeviceArgs.DeviceArgs.serialNumber.Equals(args.serialNumber))
            {
                ErrorInformer.AddErrorMessage(
                    $"Tried checking for whether a device that shouldn't be updating has been updated.");
                return false;
            }

            return args.firmwareVersion.Equals(_currentlyUpdatingDeviceArgs.ExpectedFirmwareVersion);
        }

        protected virtual void OnSoftwareUpdateServiceInitializedEvent()
        {
            SoftwareUpdateServiceInitializedEvent?.Invoke(this, EventArgs.Empty);
        }

        private bool invokedSoftwareUpdateServiceInitEvent;
        /// <summary>
        /// Polled by Update and by CheckSoftwareUpdateState; until it is true, Update handles no
        /// queued events and the check coroutine keeps waiting.
        /// </summary>
        public static bool SoftwareUpdateServiceInitialized = false;
    }
}
