/*
 * Base for a USB-attached sim-sports device, holding its USB path, a hash of that path used as its
 * identity, the connection type picked by whichever constructor ran, the parsed firmware and
 * bootloader versions, the serial number and LED colour. Initialize runs a fixed sequence on a
 * background task: optional SetupForInitialize, a wait for the software update service, a device
 * info request, PreInitialize, a firmware version check and finally PostInitialize. Any failure
 * along the way discards the instance, which removes it from GlobalDeviceManager and disposes it
 * in the background. Dispose releases the communicator, communication service, USB device and
 * gamepad handles, clears event subscribers and unlinks the device from its CAN wheelbase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Manager;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Microsoft.Win32.SafeHandles;
using MadWizard.WinUSBNet;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Assets.Race_Hub_Scripts;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;

namespace QuavaVex.SimSportsDevices.Devices
{
    public abstract partial class SimSportsDevice : ISimSportsDevice, IDisposable
    {
        private string USBPath;
        private int hashId;
        protected USBDevice UsbDevice;
        private PidVidHolder pidVidHolder;
        public bool connected;
        /// <summary>
        /// Static, so one list is shared by every device instance.
        /// </summary>
        protected static List<int> GamepadCollectionNumbers { get; } = new List<int>();
        /// <summary>
        /// Filled only by the Win32 constructor; Dispose closes and disposes every handle in it, so
        /// the device takes ownership of the handles passed in.
        /// </summary>
        protected Dictionary<int, SafeFileHandle> GamepadCollectionHandles { get; set; } = new Dictionary<int, SafeFileHandle>();

        protected DeviceUsbCommunicator deviceCommunicator;
        protected ICommunicationService communicationService;

        /// <summary>
        /// Set only after managed cleanup has finished without an exception, so a disposal that
        /// throws can be retried by a later Dispose call.
        /// </summary>
        public bool disposed;
        public bool disposeRunning;
        public bool initializingCurrently;
        public bool AwaitingFirmwareDataAfterUpdate = false;

        public abstract SimDeviceType GetSupportedDeviceType();
        public abstract void CheckFirmwareVersionState();
        public abstract string GetFirmwareString();
        public abstract string GetDeviceName();
        public abstract string GetDeviceUiName();
        public abstract SimSportsDeviceIdentifier GetDeviceIdentifier();
        public abstract List<Enum> GetFirmwareIdentifiers();
        public abstract Color DefaultSolidColor { get; }

        /// <summary>
        /// Returns whether this device has configurable LEDs
        /// </summary>
        public abstract bool HasLeds();

        protected static string UiName { get { return Name; } }

        public CanPidVidHolder CanPidVidHolder { get; }
        
        public bool SerialNumberValid { get; protected set; }
        public SimDeviceUsbConnectionType UsbConnectionType { get; private set; }
        /// <summary>
        /// Always 0 at this level.
        /// </summary>
        public int NUMBER_OF_ANALOG_PINS { get { return 0; } }
        protected static SimDeviceType SimDeviceType { get { return DeviceIdentifier.DeviceType; } }
        protected static SimDeviceClass SimDeviceClass { get { return DeviceIdentifier.DeviceClass; } }
        
        public IFirmwareVersion FirmwareVersion { get; protected set; }
        public IFirmwareVersion BootloaderVersion { get; protected set; }

        public virtual bool SelfUpgradable { get { return false; } }

        public virtual DeviceUsbCommunicator DeviceCommunicator
        {
            get
            {
                return deviceCommunicator;
            }
        }

        public bool ReadyToDispose { get; protected set; }
        public bool Initialized { get; protected set; }

        public event EventHandler<DevicePropertyEventArgs> PropertyChangedEvent;
        public event EventHandler<Race_Hub_Scripts.Events.DeviceFirmwareUpdateStateChangedArgs> UpdateStateChangedEvent;

        public List<Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds.SimDeviceLed> Leds { get; protected set; }
        private Color rgb;
        public int inputDeviceId;

        /// <summary>
        /// Each set raises PropertyChangedEvent with index -1, even when the value does not change.
        /// </summary>
        public Color RGB
        {
            get
            {
                return rgb;
            }
            set
            {
                rgb = value;
                OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.RGB, -1, value));
            }
        }

        public string SerialNumber { get; protected set; } = string.Empty;

        /// <summary>
        /// If device is Win32 this constructor is used
        /// </summary>
        /// <param name="USBPath"></param>
        /// <param name="writeHandle">Writehandle</param> (a SafeFileHandle handle to the device)
        /// <param name="readHandle">Readhandle</param> (a SafeFileHandle handle to the device)
        /// <param name="hidReportId">HIDReportId</param> (the report id to use for this device)
        /// <param name="gamepadCollectionHandles"> Key is collection number, value is the handle to the collection </param>
        public SimSportsDevice(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint hidReportId = 1, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null)
        {
            // The hash of the path is the key GlobalDeviceManager uses in DiscardDeviceInstance,
            // so USBPath must not be null here, or GetHashCode throws.
            connected = true;
            this.USBPath = USBPath;
            this.hashId = USBPath.GetHashCode();
            UsbConnectionType = SimDeviceUsbConnectionType.Win32;
            if (gamepadCollectionHandles != null)
            {
                // Entries are copied into this instance's own dictionary, so later changes to the
                // caller's dictionary do not affect it.
                foreach (KeyValuePair<int, SafeFileHandle> handle in gamepadCollectionHandles)
                {
                    GamepadCollectionHandles.Add(handle.Key, handle.Value);
                }
            }
        }
      
        /// <summary>
        /// If device is WinUSB this constructor is used
        /// </summary>
        /// <param name="usbDevice"></param> (USBDevice instance from WinUsbLibrary)
        /// <param name="pidVidHolder"></param> (An object that holds VID/PID and SerialNumber/InterfaceNumber values)
        /// <param name="usbPath"></param> (USB path, or the DeviceID on the given USB controller
        public SimSportsDevice(USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath)
        {
            connected = true;
            USBPath = usbPath;
            this.hashId = USBPath.GetHashCode();
            UsbDevice = usbDevice;
            this.pidVidHolder = pidVidHolder;
            UsbConnectionType = SimDeviceUsbConnectionType.WinUsb;
        }

        /// <summary>
        /// Because the same holder is assigned to both fields, CanPidVidHolder must derive from
        /// PidVidHolder.
        /// </summary>
        public SimSportsDevice(string usbPath, CanPidVidHolder pidVidHolder)
        {
            connected = true;
            USBPath = usbPath;
            hashId = USBPath.GetHashCode();
            this.pidVidHolder = pidVidHolder;
            CanPidVidHolder = pidVidHolder;
            UsbConnectionType = SimDeviceUsbConnectionType.HiCan;
        }

        public int GetDeviceHashId() => hashId;

        public string GetDeviceUSBPath() { if (USBPath == null) return ""; return USBPath; }

        /// <summary>
        /// Only a length of exactly 10 is accepted: "AB12345678" is stored and flagged valid, while
        /// a 9-character string leaves SerialNumber unchanged and sets SerialNumberValid to false.
        /// A null serial throws.
        /// </summary>
        public virtual bool SetSerialNumber(string serial)
        {
            if (serial.Length != 10)
            {
                SerialNumberValid = false;
                return false;
            }

            SerialNumber = serial;
            SerialNumberValid = true;
            return true;
        }

        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP firmwareVersionStruct)
        {
            // The V1 response carries no bootloader build, so it is set to 0.
            FirmwareVersion = new VersionBasedFirmwareVersion((uint)firmwareVersionStruct.Version.MAJOR, (uint)firmwareVersionStruct.Version.MINOR, (uint)firmwareVersionStruct.Version.BUILD);
            BootloaderVersion = new VersionBasedFirmwareVersion((uint)firmwareVersionStruct.BootloaderVersion.MAJOR, (uint)firmwareVersionStruct.BootloaderVersion.MINOR, 0);
        }
        
        public void ParseFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP_V2 firmwareVersionStruct)
        {
            FirmwareVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.FirmwareVersion);
            BootloaderVersion = VersionBasedFirmwareVersion.FromFirmwareVersionStruct(firmwareVersionStruct.BootloaderVersion);
        }

        public void ParseDateBasedFirmwareVersion(string firmwareString)
        {
            // A date-based version skips CheckFirmwareVersionState in Initialize, because that
            // call requires exactly VersionBasedFirmwareVersion.
            FirmwareVersion = DateBasedFirmwareVersion.FromSTMDateTimeMacro(firmwareString);
        }

        protected void LogInitializationStart()
        {
            // Null-conditional access prints an empty text for a version that has not been parsed,
            // instead of throwing.
            ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | FW version " + FirmwareVersion?.PresentableString + " | BL version " + BootloaderVersion?.PresentableString + " | Serial Num " + SerialNumber);
        }

        /// <summary>
        /// Tries to obtain the firmware version and serial number.
        /// </summary>
        public virtual void Initialize(bool setup = true)
        {
            // Guards against starting a second initialization while one is already running. Within
            // this method the flag is cleared only on the Incompatible/Required path.
            if (initializingCurrently)
                return;
            
            initializingCurrently = true;
            // The work runs on the thread pool, so Initialize returns at once and callers cannot
            // await the result.
            Task.Run(() =>
            {
                try
                {
                    ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | Starting initialization");
                    if (setup)
                    {
                        SetupForInitialize();
                    }

                    // Polls every 5 ms, blocking this pool thread until no firmware update is
                    // running and the update service reports it is initialized.
                    while (SoftwareUpdateService.IsUpdatingFirmware || !ServicesAndManagers.SoftwareUpdateManager.SoftwareUpdateServiceInitialized)
                    {
                        Thread.Sleep(5);
                    }

                    // Waiting for the communicator queue to drain ensures the results of this
                    // request are in place before PreInitialize runs and before FirmwareVersion is
                    // checked.
                    communicationService.GetDeviceInfoAndStatus();
                    deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    PreInitialize();
                    deviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    // Without a firmware version nothing later can be decided, so the instance is
                    // dropped.
                    if (FirmwareVersion == null)
                    {
                        ErrorInformer.AddErrorMessage(GetDeviceName() + " firmware version was null - discarding");
                        DiscardDeviceInstance();
                        return;
                    }

                    LogInitializationStart();

                    // The type comparison is exact, so a subclass of VersionBasedFirmwareVersion
                    // would not match. CheckFirmwareVersionState runs before the UpdateState test
                    // below reads the result.
                    if (FirmwareVersion != null && FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                    {
                        CheckFirmwareVersionState();
                    }

                    // The device is kept as connected but with Initialized false, and
                    // PostInitialize is skipped. It is discarded only if moving it to the
                    // connected list throws.
                    if (FirmwareVersion?.UpdateState == UpdateState.Incompatible || FirmwareVersion?.UpdateState == UpdateState.Required)
                    {
                        initializingCurrently = false;
                        Initialized = false;
                        ErrorInformer.AddErrorMessage($"{GetDeviceName()} firmware is {FirmwareVersion.UpdateState} - stopping initialization");

                        try
                        {
                            GlobalDeviceManager.MoveFromInitializingToConnected(this);
                        }
                        catch (Exception ex)
                        {
                            ErrorInformer.AddException(ex);
                            DiscardDeviceInstance();
                        }
                        return;
                    }

                    PostInitialize();
                }
                catch (Exception ex)
                {
                    // Any exception in the sequence is logged and the instance is discarded.
                    ErrorInformer.AddException(ex);
                    DiscardDeviceInstance();
                }
            });
        }

        /// <summary>
        /// Hook that runs first, and only when Initialize is called with setup true.
        /// </summary>
        protected virtual void SetupForInitialize()
        {
            return;
        }

        /// <summary>
        /// Hook that runs after the device info request has drained and before the firmware version
        /// check.
        /// </summary>
        protected virtual void PreInitialize()
        {
            return;
        }

        /// <summary>
        /// Hook that runs only once the firmware is neither Incompatible nor Required.
        /// </summary>
        protected virtual void PostInitialize()
        {
            return;
        }

        public virtual void UpdateFirmware()
        {
            SoftwareUpdateService.UpdateSimSportsDeviceFirmware(this);
        }

        public virtual void EnterBootloaderMode()
        {
            // The instance is discarded right after the bootloader command is sent.
            communicationService.EnterBootloaderDirectly();
            DiscardDeviceInstance();
        }

        public virtual bool DiscardDeviceInstance()
        {
            // Removes the device by its path hash, then disposes it on a background task, so this
            // returns before cleanup finishes. It always returns true.
            GlobalDeviceManager.TryRemoveDevice(GetDeviceHashId(), out var _);
            Task.Run(Dispose);

            ErrorInformer.AddErrorWithTrace("Discarded " + GetDeviceName(), null);

            return true;
        }

        #region IDisposable

        /// <summary>
        /// Suppressing finalization skips the finalizer, which would otherwise call Dispose(false)
        /// again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // The flag is not reset if a step throws, because the catch below does not
                        // clear it.
                        disposeRunning = true;

                        connected = false;

                        deviceCommunicator?.Dispose();
                        communicationService?.Dispose();
                        UsbDevice?.Dispose();

                        if (GamepadCollectionHandles != null)
                        {
                            // Each handle is closed and then disposed.
                            foreach (KeyValuePair<int, SafeFileHandle> handle in GamepadCollectionHandles)
                            {
                                handle.Value.Close();
                                handle.Value.Dispose();
                            }
                        }

                        // Clearing the events drops references to subscribers, so later raises do
                        // nothing.
                        PropertyChangedEvent = null;
                        UpdateStateChangedEvent = null;

                        disposeRunning = false;
                        disposed = true;

                        // Removes the device from the first CAN-capable wheelbase whose list
                        // contains it, and stops there.
                        if (UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
                        {
                            foreach (var potentialHiCanMaster in USBDeviceService.CanCapableWheelbases)
                            {
                                if (potentialHiCanMaster.ConnectedCanDevices.Contains(this))
                                {
                                    potentialHiCanMaster.ConnectedCanDevices.Remove(this);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorInformer.AddErrorMessage("Error during disposal of " + GetDeviceName());
                        ErrorInformer.AddException(ex);
                    }
                }
            }

            // This sits outside the disposed guard, so it runs on every call, including repeated
            // calls and the finalizer's Dispose(false).
            if (UsbConnectionType == SimDeviceUsbConnectionType.WinUsb)
            {
                USBDeviceService.RemoveExistingWinUsbDevice(this);
            }
        }
        /// <summary>
        /// Only sets the flag. It releases nothing.
        /// </summary>
        public virtual void PrepareForDispose()
        {
            ReadyToDispose = true;
        }

        ~SimSportsDevice()
        {
            // Passes false, so managed cleanup is skipped, but the WinUSB removal above still
            // runs.
            Dispose(false);
        }

        #endregion IDisposable

        #region Event Handlers

        public virtual void OnPropertyChangedEvent(DevicePropertyEventArgs e)
        {
            // Does nothing when there are no subscribers, which is always the case after Dispose.
            PropertyChangedEvent?.Invoke(this, e);
        }

        public virtual void OnFirmwareUpdateStateChanged(Race_Hub_Scripts.Events.DeviceFirmwareUpdateStateChangedArgs e)
        {
            UpdateStateChangedEvent?.Invoke(this, e);
        }

        #endregion Event Handlers
    }
}
