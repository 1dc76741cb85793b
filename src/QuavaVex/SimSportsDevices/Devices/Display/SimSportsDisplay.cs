/*
 * Base class for display devices driven over WinUSB. The USBDevice constructor creates the
 * communicator, the display communication service and a touch status sized to DisplayResolution.
 * Initialize runs on a background task. It reads the serial number and drains the queue, marks the
 * device initialized, then queues the frame-skip, brightness and touch reads, drains again and
 * derives the backlight state. A display that requires a wheel waits up to about five seconds for
 * one, falls back to the first registered wheel-with-display, and is discarded if none exists.
 * Otherwise it is logged and moved to connected. PrepareForDispose halts communication and waits
 * for any image send to finish before it sets ReadyToDispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services;
using QuavaVex.Services.DAO;
using QuavaVex.Services.Display;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Manager;
using MadWizard.WinUSBNet;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Display;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    public abstract class SimSportsDisplay : SimSportsDevice, ISimSportsWinUsbDevice
    {
        public abstract Race_Hub_Scripts.SimSportsDevices.DataObjects.SimSportsDisplayIdentifier GetDisplayIdentifier();

        /// <summary>
        /// `new` hides the base member. The cast matches the communicator that the USBDevice
        /// constructor creates.
        /// </summary>
        public new DeviceUsbCommunicatorWinUsb DeviceCommunicator => (DeviceUsbCommunicatorWinUsb)deviceCommunicator;
        public SimSportsDisplayCommunicationService DisplayCommunicationService => (SimSportsDisplayCommunicationService)communicationService;
        public SimSportsSteeringWheelWithDisplay SteeringWheelWithDisplay { get; private set; }

        /// <summary>
        /// Getter-only and never assigned here, so it stays at default(Color).
        /// </summary>
        public override Color DefaultSolidColor { get; }

        public bool ReadyToTransmitImages { get; private set; }
        /// <summary>
        /// Read from the base constructor to size the touch status, which happens before a subclass
        /// constructor body runs, so an override must not depend on subclass instance fields.
        /// </summary>
        public virtual Vector2 DisplayResolution => new(800, 480);

        public DisplayTypeType DisplayType { get; set; }
        /// <summary>
        /// Logged only when DisplayType is Error, as extra detail.
        /// </summary>
        public DisplayTypeType DisplayTypeTemp { get; set; }
        
        public ushort Brightness { get; private set; }
        public bool BacklightState { get; private set; }

        public abstract bool RequiresWheel { get; }

        protected string FirmwareString;
        public uint frameSkipCount;

        private DisplayTouchStatus _touchInput;
        public DisplayTouchStatus TouchInput => _touchInput;

        /// <summary>
        /// Passes 1 and null to the base and creates no communicator, service or touch status; only
        /// the USBDevice constructor sets those up.
        /// </summary>
        public SimSportsDisplay(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, 1, null)
        { }
        public SimSportsDisplay(USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        {
            deviceCommunicator = new DeviceUsbCommunicatorWinUsb(usbDevice, this, usbPath);
            communicationService = new SimSportsDisplayCommunicationService(DeviceCommunicator, this);
            _touchInput = new DisplayTouchStatus(DisplayResolution);
        }
        public override void Initialize(bool setup = true)
        {
            // Blocks re-entry. The flag is cleared only after the first queue drain, so a second
            // call made during the serial-number read returns at once.
            if (initializingCurrently)
            {
                return;
            }
            initializingCurrently = true;

            _ = Task.Run(() =>
            {
                try
                {
                    ErrorInformer.AddMessage("Initializing " + GetDeviceName() + " | Starting initialization");
                    if (setup)
                    {
                        SetupForInitialize();
                    }

                    #region InitialRead

                    // The serial number is read first, and the drain after it makes sure the
                    // response is handled before initialization is logged and Initialized is set.
                    DisplayCommunicationService.GetSerialNumberWithAction();
        
                    DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
                    LogInitializationStart();
                    Initialized = true;
                    initializingCurrently = false;

                    DisplayCommunicationService.GetFrameSkipCountWithAction();
                    DisplayCommunicationService.GetDisplayBrightnessWithAction();
                    DisplayCommunicationService.GetDisplayTouchInputWithAction();

                    DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();

                    // Derived only after the second drain, so Brightness already holds the value
                    // read back. For example, a brightness of 0 means the backlight is off.
                    BacklightState = Brightness > 0;
                    #endregion

                    if (RequiresWheel && SteeringWheelWithDisplay == null)
                    {
                        ErrorInformer.AddMessage(GetDeviceName() + " Is waiting for wheel | Serial Number " + SerialNumber);
                        var watch = DateTime.Now;
                        // Requests the serial number every 100 ms for up to 5 s, about 50
                        // requests. The loop ends early once SetSteeringWheel links a wheel.
                        while (SteeringWheelWithDisplay == null && (DateTime.Now - watch).TotalSeconds < 5)
                        {
                            DisplayCommunicationService.GetSerialNumberWithAction();
                            Thread.Sleep(100);
                        }

                        // This runs even if a wheel was linked during the loop, so the first
                        // registered wheel-with-display replaces it whenever one exists.
                        var wheel = GlobalDeviceManager.GetAllDevicesOfType<SimSportsSteeringWheelWithDisplay>().FirstOrDefault();
                        if (wheel != null)
                        {
                            SetSteeringWheel(wheel);
                        }
                        if (SteeringWheelWithDisplay == null)
                        {
                            // With no wheel, the instance is discarded and never reaches
                            // MoveFromInitializingToConnected.
                            DiscardDeviceInstance();
                            return;
                        }

                        ReadyToTransmitImages = true;
                    }
                    else if (!RequiresWheel)
                    {
                        // A display that needs no wheel is ready at once. A wheel-requiring
                        // display that already had its wheel when Initialize began takes neither
                        // branch and keeps its earlier readiness.
                        ReadyToTransmitImages = true;
                    }
                    // Runs for every display that has a wheel; a standalone display without one
                    // skips the factory mode read.
                    _ = SteeringWheelWithDisplay?.CommunicationService.GetFactoryModeWithAction();
                    // Draining the wheel's queue lets the factory-mode read finish before the
                    // display type is logged.
                    SteeringWheelWithDisplay?.DeviceCommunicator.WaitForQueueToEmptyAndTasksToFinish();
                    LogDisplayType();
                    ErrorInformer.AddMessage("Done Initializing " + GetDeviceName());
                    GlobalDeviceManager.MoveFromInitializingToConnected(this);
                }
                catch (Exception e)
                {
                    // Any failure during initialization is logged and the display is disposed.
                    ErrorInformer.AddException(e);
                    Dispose();
                }
            });
        }
        private void LogDisplayType()
        {
            // For example, DisplayType Error with DisplayTypeTemp X logs "Error | X".
            var status = DisplayType != DisplayTypeType.Error ? DisplayType.ToString() : DisplayType.ToString() + " | " + DisplayTypeTemp.ToString();
            // When RequiresWheel is true, the wheel is non-null by this point, because the path
            // without a wheel returned earlier.
            ErrorInformer.AddMessage(RequiresWheel ? SteeringWheelWithDisplay.GetDeviceName() + " display type is " + status : GetDeviceName() + " display type is " + status);
        }


        /// <summary>
        /// The event fires only when SetDataFromTouchStatus returns true. It carries -1 as its
        /// index and the shared touch object.
        /// </summary>
        public void ParseStatusResponse(USB_DISPLAY_STATUS_TYPE status)
        {
            if (!_touchInput.SetDataFromTouchStatus(status.TouchStatus))
            {
                return;
            }

            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.TouchInput, -1, _touchInput));
        }

        /// <summary>
        /// Same rule as ParseStatusResponse: no event unless SetTouchCoordinates returns true.
        /// </summary>
        public void SetTouchInput(ushort x, ushort y)
        {
            if (!_touchInput.SetTouchCoordinates(x, y))
            {
                return;
            }

            OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.TouchInput, -1, _touchInput));
        }
        /// <summary>
        /// Empty: displays run no firmware check of their own, and their versions come from the
        /// wheel in SetSteeringWheel.
        /// </summary>
        public override void CheckFirmwareVersionState()
        {
        }
        public override string GetFirmwareString()
        {
            return FirmwareString;
        }

        /// <summary>
        /// The versions are copied once when the wheel is linked, so later changes on the wheel do
        /// not show here.
        /// </summary>
        public void SetSteeringWheel(SimSportsSteeringWheelWithDisplay steeringWheelWithDisplay)
        {
            SteeringWheelWithDisplay = steeringWheelWithDisplay;
            FirmwareVersion = steeringWheelWithDisplay.FirmwareVersion;
            BootloaderVersion = steeringWheelWithDisplay.BootloaderVersion;
        }
        public void SetImageTransmitReadinessState(bool state)
        {
            ReadyToTransmitImages = state;
        }
        public void SetBrightness(ushort value)
        {
            Brightness = value;
        }
        public void SetBacklightState(bool state)
        {
            BacklightState = state;
        }
        /// <summary>
        /// Returns at once. Halting first stops new images from starting, then the task polls every
        /// 1 ms until the current send ends, and only then sets ReadyToDispose.
        /// </summary>
        public override void PrepareForDispose()
        {
            _ = Task.Run(() =>
            {
                DisplayCommunicationService.HaltCommunication = true;
                while (DisplayCommunicationService.IsSendingImage)
                {
                    Thread.Sleep(1);
                }
                ReadyToDispose = true;
            });
        }
    }
}
