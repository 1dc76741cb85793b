/*
 * Drives USB traffic to one display. Each public ...WithAction method wraps a private request in a
 * closure and hands it to the WinUsb communicator's plain queue, its keyed replacement queue or
 * its SendAllLeds slot. When the communicator runs it, the private request serializes a command,
 * sends it, checks the shared return buffer and passes the parsed result to the display object.
 * The image path paces itself with a frame time keeper, packs each frame into 47 headed packets in
 * one reused buffer, and publishes timing and buffer-swap data to the display mediator. Requests
 * share _returnBuffer and _usbCommand, so each reply must be checked before another request
 * overwrites them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Mediators.Display;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices.Display;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using MyBox;
using ServicesAndManagers;
using UnityEngine;

namespace QuavaVex.Services.Display
{
    //  This class is responsible for handling all communication with Displays.
    //  Please note that it accesses methods on SimSportsDevice for parsing return data

    public partial class SimSportsDisplayCommunicationService : ICommunicationService, IDisposable
    {
        public const int MaxUsbPacketSize         = 512;
        /// <summary>
        /// One image packet is 16380 bytes of pixel data plus the 4-byte header, 16384 bytes in
        /// all.
        /// </summary>
        public const int MaxUsbPacketSizeImage    = 16380 + 4;
        public const int ByteCountForFullFrame    = 768000;
        public const int ImagePacketHeaderSize    = 4;
        public const int ImagePacketSizeWithoutHeader = 16380;
        /// <summary>
        /// Integer division gives 768000 / 16380 = 46 full packets, or 753480 bytes, and the + 1
        /// adds a final packet for the remaining 14520 bytes.
        /// </summary>
        public const int PacketCountFullFrame     = ByteCountForFullFrame / ImagePacketSizeWithoutHeader + 1;  //  47


        private DeviceUsbCommunicatorWinUsb                 _deviceCommunicator;
        private SimSportsDevices.Devices.Display.SimSportsDisplay _display;

        /// <summary>
        /// Read after a frame has been packed. When set, the frame is dropped before it is sent and
        /// IsSendingImage is cleared.
        /// </summary>
        public bool HaltCommunication;
        /// <summary>
        /// Set when a frame is taken for packing and cleared once its send and reply handling
        /// finish or the frame is dropped.
        /// </summary>
        public bool IsSendingImage { get; private set; }

        private CameraRendererCamera displayCameraRendererCamera;
        /// <summary>
        /// The cached sync skip is compared with the camera's current value on every frame, so a
        /// change made on the camera triggers a new frame time target.
        /// </summary>
        private int                 syncSkip;
        private int                 fpsTarget;

        /// <summary>
        /// When true, sent frames are counted, and about once a second the count and the time
        /// keeper's totals are logged.
        /// </summary>
        public bool logTransmitTimes;
        private DateTime timeLastSecondStart;
        private int _countThisSec;
        private long sleepTimesForNextFrame;


        /// <summary>
        /// Holds the reply to the latest request, with byte 0 the transfer result and byte 1 the
        /// command checked against the expected one. Every request replaces it and
        /// ValidateReturnBuffer reads it, so validation must directly follow its own request.
        /// </summary>
        private byte[] _returnBuffer                    = new byte[MaxUsbPacketSize];
        private int _returnedBufferByteCount;
        /// <summary>
        /// Packed frame: 768000 pixel bytes plus a 4-byte header for each of the 47 packets, 768188
        /// bytes, reused for every frame.
        /// </summary>
        private byte[] transmissionBuffer = new byte[ByteCountForFullFrame + PacketCountFullFrame * ImagePacketHeaderSize];
        /// <summary>
        /// Replaced on each frame by the mediator's color buffer array, so this allocation only
        /// serves until the first frame.
        /// </summary>
        protected byte[] tempImageBuffer       = new byte[ByteCountForFullFrame];



        public readonly TransmissionFrameTimeKeeper TransmissionFrameTimeKeeper = new TransmissionFrameTimeKeeper();

        public SimSportsDisplayCommunicationService(DeviceUsbCommunicatorWinUsb deviceCommunicator,
                                                    SimSportsDevices.Devices.Display.SimSportsDisplay display)
        {
            _deviceCommunicator = deviceCommunicator;
            _display   = display;
            displayCameraRendererCamera = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTDisplay);
            syncSkip    = displayCameraRendererCamera.SyncSkip;
            fpsTarget = FPSTarget.Target;
            // With a 60 FPS target and a sync skip of 2 the keeper gets 30. Integer division drops
            // any remainder, so 60 / 7 gives 8.
            TransmissionFrameTimeKeeper.SetFrameTimeTargetAndBufferSize(fpsTarget / syncSkip, PacketCountFullFrame);
        }


        /// <summary>
        /// Lets callers put any action on the same communicator queue that carries the USB
        /// requests.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            _deviceCommunicator.AddToQueue(action);
        }


        //  Actions for queue
        public void GetStatusWithAction(bool useReplacementQueue = true)
        {
            void Action()
            {
                GetStatus();
            }

            // The replacement queue entry is keyed by the GetStatus command, whereas the plain
            // queue takes every call as a new entry.
            if (useReplacementQueue)
            {
                // The null-conditional call makes this do nothing once Dispose has cleared the
                // communicator.
                _deviceCommunicator?.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, Action);
            }
            else
            {
                _deviceCommunicator?.AddToQueue(Action);
            }
        }
        

        private void GetStatus()
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_STATUS;
            var buffer = StructUtil.Serialize(_usbCommand, 0);

            // Passes 3 in the position where GetSerialNumber passes its retry count.
            _returnBuffer = _deviceCommunicator.SendDataWithReturn(buffer, DisplayUsbCommandType.USB_COMMAND_DISPLAY_GET_STATUS, 3);
            if (!ValidateReturnBuffer(_usbCommand.UsbCommand))
            {
                return;
            }

            // Deserializes from offset 1, skipping only the result byte checked above.
            var returnStruct = StructUtil.Deserialize<USB_DISPLAY_STATUS_TYPE>(_returnBuffer, 1);
            _display.ParseStatusResponse(returnStruct);
        }

        public void SendImageToDisplayWithAction()
        {
            if (_deviceCommunicator == null)
            {
                return;
            }
            
            // If the communicator reports an LED action already set, no new frame action is
            // scheduled and this request is dropped.
            if (_deviceCommunicator.LedActionSet)
            {
                return;
            }

            // All frame work runs inside the action given to SendAllLeds, so the checks below
            // happen when the communicator runs it, not when this method is called.
            _deviceCommunicator.SendAllLeds(() =>
            {
                // While debugging, frames go out only if the mediator's test flag asks for them.
                if (DebugManager.IsDebugging && !MediatorDisplayMaster.Instance.TestDisplayRenderTransmission)
                {
                    return;
                }

                if (DebugManager.IsPaused)
                {
                    return;
                }

                if (!_display.ReadyToTransmitImages)
                {
                    return;
                }

                // Recomputes the keeper's target the same way as the constructor when the camera's
                // sync skip has changed since the last frame.
                if (this.displayCameraRendererCamera.SyncSkip != this.syncSkip)
                {
                    this.syncSkip    = this.displayCameraRendererCamera.SyncSkip;
                    this.fpsTarget     = FPSTarget.Target;
                    TransmissionFrameTimeKeeper.SetFrameTimeTargetAndBufferSize(this.fpsTarget / this.syncSkip, PacketCountFullFrame);
                }

                // Thread.Sleep takes milliseconds, so the keeper's value is used as milliseconds
                // left before this frame may start. Zero or negative means sending starts at once.
                this.sleepTimesForNextFrame = this.TransmissionFrameTimeKeeper.GetSleepTimeUntilNextTransmissionStart();

                if (this.sleepTimesForNextFrame > 0)
                {
                    Thread.Sleep((int)this.sleepTimesForNextFrame);
                }


                TransmissionFrameTimeKeeper.RestartStopwatchTotalTime();
            
                var timeBefore = DateTime.Now;
                IsSendingImage = true;

                // Takes the mediator's prepared frame. Its isBeingTransmitted flag is cleared
                // right after packing, because the pixels have been copied into
                // transmissionBuffer.
                ColorBuffer<byte> colorBuffer = MediatorDisplayMaster.GetBufferForTransmission();
                tempImageBuffer = colorBuffer.GetBuffer();

                // Packet i starts at i * 16384 in the transmission buffer. Byte 0 holds the
                // command, byte 1 the last-packet flag, and bytes 2-3 the index in little-endian
                // order; pixels taken from i * 16380 follow.
                for (var i = 0; i < PacketCountFullFrame; i++)
                {
                    var packetStart = i * MaxUsbPacketSizeImage;

                    transmissionBuffer[packetStart] = (byte) DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGNEXT;

                    transmissionBuffer[packetStart + 1]       = (byte) (i < 46 ? 0 : 1); //If the last byte in the buffer is being sent, pack pixel for the empty last line in the display
                    transmissionBuffer[packetStart + 2] = (byte) (i & 0xff);
                    transmissionBuffer[packetStart + 3] = (byte) (i >> 8 & 0xff);

                    // Subtracting the headers already written turns the packet offset into a pixel
                    // offset. For i = 2 that is 32768 - 8 = 32760, which equals 2 * 16380.
                    var startPositionImageBuffer = packetStart - i * ImagePacketHeaderSize;
                    int bytesToCopy;
                    // For the last packet, i = 46, the pixel start is 753480, and 753480 + 16384
                    // exceeds 768000. So only 14520 bytes are copied, ending exactly at byte
                    // 768188 of the transmission buffer.
                    if (startPositionImageBuffer + MaxUsbPacketSizeImage > tempImageBuffer.Length)
                    {
                        bytesToCopy = tempImageBuffer.Length - startPositionImageBuffer;
                    }
                    else
                    {
                        bytesToCopy = MaxUsbPacketSizeImage;
                    }

                    Array.Copy(tempImageBuffer, startPositionImageBuffer, transmissionBuffer, packetStart + ImagePacketHeaderSize, bytesToCopy);
                }

                colorBuffer.isBeingTransmitted = false;   //Buffer is transferred and can be reused

                // A halt here drops an already packed frame without touching the device; the color
                // buffer has already been released.
                if (this.HaltCommunication)
                {
                    this.IsSendingImage = false;
                    return;
                }

                // The start time is taken again after packing, so the recorded transmission time
                // covers only the USB send and reply.
                timeBefore                                   = DateTime.Now;
                MediatorDisplayMaster.TimeLastDisplayTransmissionStart = timeBefore;
                
                TransmissionFrameTimeKeeper.SetTransmissionTimeStart(timeBefore);


                // The validation function accepts a reply only when its bytes 1 and 2 hold IMGNEXT
                // and IMGCOMPLETE.
                _returnBuffer = _deviceCommunicator.SendDataWithReturn(transmissionBuffer, DisplayTransmissionValidationFunc, 0, 50);
                

                var timeDifference = DateTime.Now - timeBefore;
                
                // Errors are suppressed, so a failed frame logs nothing. Both checks must pass
                // before any reply data is read or published.
                if (ValidateReturnBuffer(DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGNEXT, true) && timeDifference.TotalMilliseconds != 0 /*If something went wrong in the communication thread, the return packet is empty and this section should be skipped.. If it fails multiple times, we want to stop updating ui*/)
                {
                    var returnStruct = StructUtil.Deserialize<USB_DISPLAY_IMAGE_COMPLETE_STATUS_TYPE>(_returnBuffer, 1);

                    var timeSinceLastDisplayBufferSwap = returnStruct.TimeSinceBufferSwap;

                    // Publishes the device-reported time since its last buffer swap and its buffer
                    // selection on the mediator.
                    MediatorDisplayMaster.Instance.timeSinceLastDisplayBufferSwap = timeSinceLastDisplayBufferSwap;
                    MediatorDisplayMaster.Instance.displayBufferSelect            = returnStruct.BufferSelect;
                    
                    TransmissionFrameTimeKeeper.SetTransmissionTimeTotal();
                    TransmissionFrameTimeKeeper.SetTransmissionTimeEnd(DateTime.Now);

                    MediatorDisplayMaster.Instance.transmitTimeLastImage = timeDifference.TotalMilliseconds;
                    MediatorDisplayMaster.TimeLastDisplayTransmissionEnd = DateTime.Now;
                    // Stores the span from the start stamped before sending up to the end time
                    // just recorded.
                    MediatorDisplayMaster.TimeSpanLastDisplayTransmissionEnd = MediatorDisplayMaster.TimeLastDisplayTransmissionEnd - MediatorDisplayMaster.TimeLastDisplayTransmissionStart;
                    
                    _display.ParseStatusResponse(returnStruct.DisplayStatus);
                }
                
                // Cleared after both successful and failed validation; only the earlier returns
                // skip this line.
                IsSendingImage = false;
                
                // Counts frames in a one-second window. The first logged frame opens the window,
                // frames inside it only add to the count, and the first frame after a second
                // reports the count, e.g. 30, then resets the count and window.
                if (logTransmitTimes)
                {
                    _countThisSec++;
                    if (timeLastSecondStart == default)
                    {
                        timeLastSecondStart = DateTime.Now;
                    }

                    if ((DateTime.Now - timeLastSecondStart).TotalSeconds < 1)
                    {
                        // Returning here only skips the log, because the frame has already been
                        // handled.
                        return;
                    }

                    ErrorInformer.AddMessage($"Display FPS: {_countThisSec}");
                    timeLastSecondStart = DateTime.Now;
                    _countThisSec       = 0;

                    TransmissionFrameTimeKeeper.CalculateAndLogTotalTransmissionTimes("Display transmit times");
                }
            });
        }

        /// <summary>
        /// The expected bytes 1 and 2 of an image reply: the echoed IMGNEXT command followed by
        /// IMGCOMPLETE.
        /// </summary>
        public static readonly byte[] DisplayReturnExpectedCommand = new byte[2] { (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGNEXT, (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_IMGCOMPLETE };
        private bool DisplayTransmissionValidationFunc(CommunicationThread communicationThread)
        {
            // Range(1, 3) excludes its end, so exactly indices 1 and 2 are compared, and byte 0,
            // the transfer result, plays no part here.
            return DisplayReturnExpectedCommand.SequenceEqual(communicationThread.Buffer[new Range(1, DisplayReturnExpectedCommand.Length + 1)]);
        }

        /// <summary>
        /// Shared by the struct-based requests, each of which resets it before filling in its
        /// command.
        /// </summary>
        private DisplayUsbCommand _usbCommand;
        private DisplayUsbCommand _usbCommandReturn;
        public void SetAllLedsWithAction()
        {
            // Keyed as SetAllLeds on the replacement queue, in the same way as the status request.
            _deviceCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetAllLeds, () => { SetAllLeds(); });
        }

        USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE _ledTransmitCommand = new USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE()
        {
            UsbGroupCommand = (0x52),
            UsbLedCommand = (0x12)
        };
        DateTime timeLastLedTransmission = DateTime.MinValue;

        public void GetSerialNumberWithAction(uint retries = 1)
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                GetSerialNumber(retries);
            });
        }

        

        private void GetSerialNumber(uint retries)
        {
            // A two-byte request made of the misc group command followed by the product serial
            // command.
            var packet = new byte[] { (byte)ServiceAndDataCommand.MISC_GROUPCOMMAND, (byte)ServiceAndDataCommand.Get_Product_Serial };
            _returnBuffer = _deviceCommunicator.SendDataWithReturn(packet.ToArray(), ProductSerial.Get_Product_Serial, retries);

            if (_returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for serial number from display");
                return;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.USB_TRANSFER_OK)
            {
                ErrorInformer.AddErrorMessage($"{_display.GetDeviceName()} | Error while getting serial number: {(CommunicationResult)_returnBuffer[0]}");
                return;
            }

            // Range(2, 12) excludes its end, so the serial is the 10 bytes at indices 2 to 11,
            // read as ASCII.
            var serial = System.Text.Encoding.ASCII.GetString(_returnBuffer[new Range(2, 12)]);
            _display.SetSerialNumber(serial);
        }


        public void GetFrameSkipCountWithAction(uint retries = 1)
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                // GetFrameSkipCount reports success as a bool for ExecuteActionWithRetries, and
                // each failing attempt logs its own error before returning false.
                ActionUtil.ExecuteActionWithRetries(GetFrameSkipCount, retries);
            });
        }
        
        private bool GetFrameSkipCount()
        {
            ClearUsbCommand();
            _usbCommand.UsbCommand = DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT;
            _usbCommand.SubCommand = 1;

            var buffer = StructUtil.Serialize(_usbCommand, 0);

            _returnBuffer = _deviceCommunicator.SendDataWithReturn(buffer, DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT, 3);
            
            if (_returnBuffer == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for frame skip count from display");
                return false;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.USB_TRANSFER_OK)
            {
                ErrorInformer.AddErrorMessage($"{_display.GetDeviceName()} | Error while getting frame skip count: {(CommunicationResult)_returnBuffer[0]}");
                return false;
            }

            if (_returnBuffer[1] != (byte)DisplayUsbCommandType.USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT)
            {
                ErrorInformer.AddErrorMessage($"{_display.GetDeviceName()} | Returned packet didn't have the correct command for get frame skip: {(DisplayUsbCommandType)_returnBuffer[1]}");
                return false;
            }

            // The count is read from reply byte 3; byte 2 is not read.
            _display.frameSkipCount = _returnBuffer[3];
            return true;
        }

        public void GetDisplayBrightnessWithAction()
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                GetDisplayBrightness();
            });
        }

        public void SetDisplayBrightnessWithAction(ushort value)
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                SetDisplayBrightness(value);
            });
        }

        public void SetDisplayBacklightStateWithAction(bool on)
        {
            _deviceCommunicator.AddToQueue(() =>
            {
                SetDisplayBacklightState(on);
            });
        }

        public void GetDisplayTouchInputWithAction(bool useReplacementQueue = false)
        {
            void Action()
            {
                GetDisplayTouchInput();
            }
            
            // Defaults to the plain queue, while GetStatusWithAction defaults to the replacement
            // queue.
            if (useReplacementQueue)
            {
                _deviceCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetInput, Action);
            }
            else
            {
                _deviceCommunicator.AddToQueue(Action);
            }
        }

        /// <summary>
        /// Checks the shared reply in order: present, byte 0 equal to the OK transfer result, then
        /// byte 1 equal to the expected command as a byte. The first failing check decides the
        /// message, and with suppressErrors each failure returns false without logging.
        /// </summary>
        private bool ValidateReturnBuffer<T>(T expectedReturnCommand, bool suppressErrors = false) where T : Enum
        {
            if (_returnBuffer == null)
            {
                if (suppressErrors)
                {
                    return false;
                }
                
                // Frame 1 of a new stack trace is the method that called this check, so the
                // message names the request that failed, e.g. GetStatus.
                var methodName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                ErrorInformer.AddErrorWithTrace(_display.GetDeviceName() + " | Didn't get return message for " + methodName);
                return false;
            }

            if (_returnBuffer[0] != (byte)CommunicationResult.USB_TRANSFER_OK)
            {
                if (suppressErrors)
                {
                    return false;
                }
                
                var methodName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                ErrorInformer.AddErrorMessage($"{_display?.GetDeviceName()} | Error with response during {methodName}: {(CommunicationResult)_returnBuffer[0]}");
                return false;
            }

            if (_returnBuffer[1] != EnumUtil.EnumToByte(expectedReturnCommand))
            {
                if (suppressErrors)
                {
                    return false;
                }
                
                var methodName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                // Looks up the unexpected byte as a member of T, and falls back to the raw byte
                // value when GetName gives null or an empty name.
                var errorName = Enum.GetName(typeof(T), _returnBuffer[1]);
                if (string.IsNullOrEmpty(errorName))
                {
                    errorName = _returnBuffer[1].ToString();
                }
                ErrorInformer.AddErrorMessage(_display.GetDeviceName() + " | Returned packet didn't have the correct command for " + methodName + ": " + errorName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only drops references. Afterwards GetStatusWithAction and SendImageToDisplayWithAction
        /// find a null communicator and return without scheduling anything.
        /// </summary>
        public void Dispose()
        {
            _deviceCommunicator = null;
            _display = null;
            displayCameraRendererCamera = null;
        }

        public void GetDeviceInfoAndStatus()
        {
            return;
        }

        public void EnterBootloaderDirectly()
        {
            return;
        }
    }
}
