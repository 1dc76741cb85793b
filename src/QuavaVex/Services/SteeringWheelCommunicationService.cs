/*
 * Builds command packets for a steering wheel, sends them over a shared USB communicator and
 * copies confirmed results back onto the wheel model. Most public methods only enqueue a lambda on
 * the communicator's queue. Status requests and LED updates can go to replacement queues instead.
 * The private worker each lambda calls builds a command struct, serializes it, sends it and checks
 * byte 0 of the reply against DeviceCollection.General before it updates the wheel model or
 * reports through ErrorInformer. GetFirmwareVersionDirectly, EnterBootloaderDirectly and
 * GetLedOverallState run on the caller's thread instead. For HiCan connections the constructor
 * sizes one reusable LED chunk and command header, which the LED path fills once per packet.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using MyBox;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Utils;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.Utils;
using CommunicationResult = QuavaVex.Services.USBHandler.CommunicationResult;
using AbsoluteEncoderMode = Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode;

namespace QuavaVex.Services
{
    public partial class SteeringWheelCommunicationService : IDisposable, ICommunicationService
    {
        /// <summary>
        /// Transport shared by every request; its UBufferSize sets the serialized packet length and
        /// its PayloadSize bounds the LED chunk size. Queued lambdas read it through this when they
        /// run, not when they are queued.
        /// </summary>
        protected DeviceUsbCommunicatorAsync deviceUsbCommunicator;
        /// <summary>
        /// Wheel model that receives parsed replies and confirmed settings; its HIODevice lists are
        /// indexed directly with the button, encoder and clutch indexes given to the methods below.
        /// </summary>
        protected SimSportsSteeringWheel aac;
        
        /// <summary>
        /// Reusable slot array for one LED packet, allocated only for HiCan connections;
        /// SetAllLedColorsOnWheelHiCan overwrites it chunk by chunk.
        /// </summary>
        private COLOR_LED_STRUCT_NO_INTENSITY_TYPE[] ledColorStructs;
        /// <summary>
        /// Number of bytes copied from ledColorStructs into each packet. It always covers the whole
        /// array, so slots left unfilled in a final, shorter chunk still carry the previous chunk's
        /// colours.
        /// </summary>
        private int ledColorStructsSize;
        /// <summary>
        /// Header built once and reused for every LED chunk; only its Data bytes change between
        /// packets.
        /// </summary>
        private USB_SET_LED_COMMAND_TYPE ledCommand;
        private DateTime timeLastLedTransmission = DateTime.MinValue;

        public SteeringWheelCommunicationService(DeviceUsbCommunicatorAsync deviceUsbCommunicator, SimSportsSteeringWheel steeringWheel)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.aac = steeringWheel;
            
            InitLedFields();
        }

        private void InitLedFields()
        {
            // For any other connection type the three LED fields keep their defaults (null and 0),
            // so the HiCan LED path depends on this branch having run.
            if (aac.UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
            {
                int ledColorStructSize = Marshal.SizeOf<COLOR_LED_STRUCT_NO_INTENSITY_TYPE>();

                var ledCountMax = aac.LedCountUsed * ledColorStructSize;
                // Four bytes of the payload are kept out of the colour space. For example, with a
                // 3-byte colour struct and a 64-byte payload, 60 bytes (20 slots) remain; 12 LEDs
                // need 36 bytes and get 12 slots, while 30 LEDs need 90 bytes and are capped at 20
                // slots per chunk.
                var bufferDataSize = deviceUsbCommunicator.PayloadSize - 4;

                // When the LEDs need exactly the available bytes, the else branch runs, but the
                // division then gives the same count as LedCountUsed.
                if (ledCountMax < bufferDataSize)
                {
                    ledColorStructs = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[aac.LedCountUsed];
                }
                else
                {
                    int colorStructCount = bufferDataSize / ledColorStructSize;
                    ledColorStructs = new COLOR_LED_STRUCT_NO_INTENSITY_TYPE[colorStructCount];
                }

                ledColorStructsSize = ledColorStructs.Length * ledColorStructSize;

                ledCommand = new USB_SET_LED_COMMAND_TYPE()
                {
                    UsbCollection = 2,
                    UsbGroupCommand = 2 | 0x50,
                    UsbLedCommand = 3 | 0x10
                };
            }
        }

        /// <summary>
        /// Three requests are queued in this order: firmware version, status packet, then serial
        /// number. The status request goes through the replacement queue rather than the plain
        /// queue.
        /// </summary>
        public virtual void GetDeviceInfoAndStatus()
        {
            GetFirmwareVersionWithAction();
            GetStatusPacketWithAction();
            GetProductSerialWithAction();
        }

        /// <summary>
        /// Sends a caller-built raw buffer from the queue, so it keeps its place in order with the
        /// other queued commands.
        /// </summary>
        public void SendUsbCommandWithReturn(byte[] buffer)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                var data = deviceUsbCommunicator.SendDataWithReturn(buffer, UInt32.MaxValue);
            });
        }
        
        
        /// <summary>
        /// Lets a caller run any action in the communicator's queue, for example code that must
        /// follow commands already queued.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            deviceUsbCommunicator.AddToQueue(action);
        }
        
        
        public void SetFactoryDefaults(SimSportsWheelHardwareId id, bool rebootWheel = false)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // The hardware id is passed as a single byte, so only its low 8 bits reach the
                // wheel.
                byte[] buffer = GeneralFunctionsUtilPIC.SetFactoryDefaults((byte)id);
                
                if (rebootWheel)
                {
                    // Requesting a reboot appends these two bytes to the end of the packet; Append
                    // returns a new sequence, which is why the result is reassigned each time.
                    buffer = buffer.Append((byte)1).ToArray();
                    buffer = buffer.Append((byte)255).ToArray();
                }

                
                 // Byte 0 of the reply is read as a CommunicationResult. A null reply makes result
                 // null, which also fails the Success test, and the message then prints an empty
                 // result.
                 var result = (CommunicationResult?) deviceUsbCommunicator.SendDataWithReturn(buffer, UInt32.MaxValue)?[0];
                if (result != CommunicationResult.Success)
                {
                    ErrorInformer.AddMessageWithTrace($"Factory Default not set - communication error: {result}");
                }
            });
        }
        
        
        public void RebootDeviceWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                byte[] buffer = GeneralFunctionsUtilPIC.RebootDevice();
                // The reboot packet is sent without reading a reply, so only a failed write is
                // reported.
                if (!deviceUsbCommunicator.SendDataNoRead(buffer))
                {
                    ErrorInformer.AddMessageWithTrace($"Steering Wheel was not rebooted");
                } 
            });
        }
        
        public virtual void GetProductSerialWithAction(int retries = 1)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // The negated int is cast to uint, so a negative retries value wraps to a very
                // large count. The bool returned by GetProductSerial decides whether another
                // attempt is made.
                ActionUtil.ExecuteActionWithRetries((Func<bool>)GetProductSerial, (uint)retries);
            });
        }

        private bool GetProductSerial()
        {
            byte[] buffer = GeneralFunctionsUtilPIC.GetProductSerial();
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General, 5, 1000);

            // Returning false instead of throwing hands control back to ExecuteActionWithRetries
            // for the next attempt.
            if (bytes == null || bytes[0] != (byte)DeviceCollection.General)
            { // Return message is not correct
                return false;
            }
            
            // The serial is the 10 bytes at reply indexes 2 to 11, which matches the length
            // SetProductSerial requires. A reply shorter than 12 bytes throws here.
            var serial = System.Text.Encoding.ASCII.GetString(bytes[2..12]);
            
            // The result of storing the serial on the wheel model becomes the result of the
            // attempt.
            return aac.SetSerialNumber(serial);
        }

        public void SetProductSerial(string serial)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                // ASCII encoding writes one byte per character (characters outside ASCII become
                // '?'), so the length check below is also a character count.
                byte[] serialBytes = System.Text.Encoding.ASCII.GetBytes(serial);
                if (serialBytes.Length != 10)
                {
                    ErrorInformer.AddMessageWithTrace($"Incorrect serial number lenght: {serialBytes.Length} - should be 10");
                    return;
                }
                
                byte[] buffer = GeneralFunctionsUtilPIC.SetProductSerial(serialBytes);
                var data = deviceUsbCommunicator.SendDataWithReturn(buffer, UInt32.MaxValue);

                if (data == null || data[0] != (byte)DeviceCollection.General)
                {
                    ErrorInformer.AddMessageWithTrace($"Error while sending serial number");
                }
                 
                aac.SetSerialNumber(serial);
            });
        }

        public void SetHidDescriptorTypeWithAction(SteeringWheelDescriptorType type)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetHidDescriptorType(type);
            });
        }
        private void SetHidDescriptorType(SteeringWheelDescriptorType type)
        {
            // The descriptor type is sent as a single byte in the first data byte of the header.
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = 0x02, UsbGroupCommand = 0x71,
                Data = {FixedElementField = (byte) type},
            };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            // The wheel will reboot and we need to refresh the connection status.
            var success = deviceUsbCommunicator.SendDataNoRead(buffer);
            if (success)
            { // Request did go through - we need to disconnect device as the descriptor type has been changed and the device will reboot
                aac.connected = false;
            }
        }

        public void GetHidDescriptorTypeWithAction(uint retries = 1)
        {
            // This is the only queueing method that uses a null-conditional call on the
            // communicator, so after Dispose it queues nothing instead of throwing.
            deviceUsbCommunicator?.AddToQueue(() =>
            {
                ActionUtil.ExecuteActionWithRetries(GetHidDescriptorType, retries);
            });
        }

        private bool GetHidDescriptorType()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE { UsbCollection = 0x02, UsbGroupCommand = 0x72 };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);

            // The && chain only hands the reply to the wheel for parsing once it exists and
            // carries the General tag; the parser's result decides the retry.
            return bytes != null && bytes[0] == (byte)DeviceCollection.General &&
                   aac.ParseHidDescriptorReturnPacket(bytes);
        }
        
        public void GetStatusPacketWithAction()
        {
            // Status requests are keyed by GetStatus in the communicator's unique replacement
            // queue, not appended to the plain queue like the other requests.
            deviceUsbCommunicator.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.GetStatus, () =>
            {
                GetStatusPacket();
            });
        }
        
        public void GetFirmwareVersionWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetFirmwareVersion();
            });
        }

        public void GetFirmwareVersionDirectly()
        {
            // Runs the firmware exchange right away on the caller's thread instead of waiting its
            // turn in the queue.
            GetFirmwareVersion();
        }

        protected virtual void GetFirmwareVersion()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE { UsbCollection = 0x02, UsbGroupCommand = 0x02 };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General, 5, 1000);

            if (bytes == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version");
                return;
            }

            // Replies share one layout: byte 0 is either the General tag, with the response struct
            // from offset 1, or a CommunicationResult code, which the else branch reports.
            if (bytes[0] == (byte)DeviceCollection.General)
            {
                var versionInfo = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP>(bytes, 1);

                aac.ParseFirmwareVersionStruct(versionInfo);
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication was not successful. Result is {(CommunicationResult) bytes[0]}");
            }
        }

        public void GetAbsoluteRotaryModeWithAction(int rotaryIndex)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetAbsoluteRotaryMode(rotaryIndex);
            });
        }

        private void GetAbsoluteRotaryMode(int rotaryIndex)
        {
            USB_SET_BUTTON_COMMAND_TYPE command = new USB_SET_BUTTON_COMMAND_TYPE()
                { UsbCollection = 0x02, UsbGroupCommand = 0x51, UsbButtonCommand = 0x07};
            // The encoder index travels in the single data byte, so it is truncated to 8 bits. It
            // is not range-checked here before it indexes AbsoluteEncoders below.
            command.Data.FixedElementField = (byte)rotaryIndex;

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);
            // A missing reply is reported the same way as in GetFirmwareVersion.
            if (bytes == null)
            {
                ErrorInformer.AddMessageWithTrace("GetAbsoluteRotaryMode - didn't get return message");
                return;
            }
            if (bytes[0] == (byte)DeviceCollection.General)
            { //Succesfull
                var modeResponse = StructUtil.Deserialize<USB_SET_ROTARY_STATE_TYPE>(bytes, 1);
                // The mode comes back as a raw byte in the rotary-state struct and is cast to
                // AbsoluteEncoderMode. Listeners are notified only when SetMode returns true.
                if(aac.HIODevice.AbsoluteEncoders[rotaryIndex].SetMode((AbsoluteEncoderMode) modeResponse.RotaryMode))
                {
                    aac.OnHioDeviceInputChanged();
                }
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"GetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult) bytes[0]}");
            }
        }

        
        public void SetAbsoluteRotaryModeWithAction(int rotaryIndex, AbsoluteEncoderMode mode)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetAbsoluteRotaryMode(rotaryIndex, mode);
            });
        }
        
        private void SetAbsoluteRotaryMode(int rotaryIndex, AbsoluteEncoderMode mode)
        {
            // A negative index is rejected before anything is sent, so no packet and no local
            // change happen.
            if (rotaryIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("SetAbsoluteRotaryMode - rotary index was less than 0. This is not a valid index");
                return;
            }
            
            USB_SET_ROTARY_STATE_TYPE command = new USB_SET_ROTARY_STATE_TYPE()
            {   UsbCollection = 0x02, 
                UsbGroupCommand = 0x50, 
                UsbButtonCommand = 0x00,
                RotaryIndex = (byte) rotaryIndex,
                RotaryMode = (byte) mode
            };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);
            if (bytes == null)
            {
                ErrorInformer.AddMessageWithTrace("SetAbsoluteRotaryMode - didn't get return message");
                return;
            }
            if (bytes[0] == (byte)DeviceCollection.General)
            { //Succesfull
                // The local encoder is changed only after the wheel confirms, so the model never
                // shows a mode the wheel refused.
                if (aac.HIODevice.AbsoluteEncoders[rotaryIndex].SetMode(mode))
                {
                    aac.OnHioDeviceInputChanged();
                }
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"SetAbsoluteRotaryMode - communication was not successful. Result is {(CommunicationResult) bytes[0]}");
            }
        }
        
        public void SetPushButtonModeWithAction(HIO_Button hioButton, ButtonMode mode)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetPushButtonMode(hioButton, mode);
            });
        }

        private void SetPushButtonMode(HIO_Button hioButton, ButtonMode mode)
        {
            if (hioButton == null)
            {
                ErrorInformer.AddMessage("Button is null in SetPushButtonMode");
                return;
            }
            
            var buttonIndex = hioButton.InputMapping.Index;
            
            // An unsupported mode is logged and replaced by the first supported mode. For example,
            // a request for an unsupported mode on a button that supports [A, B] sends A. With no
            // supported modes nothing is sent.
            if (!hioButton.SupportedButtonModes.Contains(mode))
            {
                ErrorInformer.AddMessage($"{mode} Button mode is not supported for button index {buttonIndex}");
                if (hioButton.SupportedButtonModes.Count == 0)
                {
                    return;
                }
                mode = hioButton.SupportedButtonModes.First();
            }
            
            // The index check comes after the mode fallback, so a negative index can log both the
            // fallback message and this one.
            if (buttonIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("SetPushButtonMode - button index was less than 0. This is not a valid index");
                return;
            }
            
            USB_SET_PUSH_BUTTON_TYPE command = new USB_SET_PUSH_BUTTON_TYPE()
            {   UsbCollection = 0x02, 
                UsbGroupCommand = 0x50, 
                UsbButtonCommand = 0x05, 
                ButtonIndex = (byte) buttonIndex,
                PushMode = mode
            };
            
            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);
            if (bytes == null)
            {
                ErrorInformer.AddMessageWithTrace("SetPushButtonMode - didn't get return message");
                return;
            }
            if (bytes[0] == (byte)DeviceCollection.General)
            { //Succesfull
                // The mode stored locally is the one actually sent, which may be the fallback
                // rather than the requested mode.
                if (hioButton.SetMode(mode))
                {
                    aac.OnHioDeviceInputChanged();
                }
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"SetPushButtonMode - communication was not successful. Result is {(CommunicationResult) bytes[0]}");
            }
        }

        
        public void SetRockerSwitchModeWithAction(HIO_RockerSwitch hioRockerSwitch, ButtonMode mode)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetRockerSwitchMode(hioRockerSwitch, mode);
            });
        }

        private void SetRockerSwitchMode(HIO_RockerSwitch hioRockerSwitch, ButtonMode mode)
        {
            if (hioRockerSwitch == null)
            {
                ErrorInformer.AddMessage("RockerSwitch is null in SetRocketSwitchMode");
                return;
            }

            var switchIndex = hioRockerSwitch.InputMapping.Index;
            
            // Unlike push buttons, rocker switches skip any supported-mode check; the requested
            // mode is sent as is.
            if (switchIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("SetRockerSwitchMode - switch index was less than 0. This is not a valid index");
                return;
            }
            
            USB_SET_SWITCH_BUTTON_STATE_TYPE command = new USB_SET_SWITCH_BUTTON_STATE_TYPE()
            {   UsbCollection = 0x02, 
                UsbGroupCommand = 0x50, 
                UsbButtonCommand = 0x06, 
                SwitchIndex = (byte) switchIndex,
                PushMode = mode
            };
            
            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);
            if (bytes == null)
            {
                ErrorInformer.AddMessageWithTrace("SetRockerSwitchMode - didn't get return message");
                return;
            }
            if (bytes[0] == (byte)DeviceCollection.General)
            { //Succesfull
                if (hioRockerSwitch.SetMode(mode))
                {
                    aac.OnHioDeviceInputChanged();
                }
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"SetRockerSwitchMode - communication was not successful. Result is {(CommunicationResult) bytes[0]}");
            }
        }

        // Get the bite point for a clutch channel by clutch index (0 is hand paddle, 1 is foot pedal)
        public void GetClutchBitePointWithAction(int clutchIndex)
        {
            // The clutch index is resolved to a unit index inside the queued call, when it runs.
            deviceUsbCommunicator.AddToQueue(() =>
            {
                GetClutchBitePoint(clutchIndex);
            });
        }

        private void GetClutchBitePoint(int clutchIndex)
        {
            byte unitIndex;
            // Indexes other than 0 and 1 return silently: nothing is sent and nothing is logged.
            if (clutchIndex == 0) // Hand paddle
            {
                unitIndex = 0x02;
            }
            else if (clutchIndex == 1) // Foot pedal
            {
                unitIndex = 0x05;
            }
            else
            {
                return;
            }
            USB_SET_BUTTON_COMMAND_TYPE command = new USB_SET_BUTTON_COMMAND_TYPE()
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 0x51,
                UsbButtonCommand = 0x0a
            };
            command.Data.FixedElementField = unitIndex;
            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);

            var result = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General)?[0];
        }
        // Set the connection state, mode and bite point value (in raw bytes)
        public void SetClutchSettingsWithAction(int clutchIndex, ANALOG_CONNECTION connectionState, PaddleMode mode, byte bitePoint)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetClutchSettings(clutchIndex, connectionState, mode, bitePoint);
            });
        }

        private void SetClutchSettings(int clutchIndex, ANALOG_CONNECTION connectionState, PaddleMode mode, byte bitePoint)
        {
            byte unitIndex;
            // The same index-to-unit mapping as GetClutchBitePoint; any other index returns
            // without sending or logging.
            if (clutchIndex == 0) // Hand paddle
            {
                unitIndex = 0x02;
            }
            else if (clutchIndex == 1) // Foot pedal
            {
                unitIndex = 0x05;
            }
            else
            {
                return;
            }
            USB_SET_UNIT_STATE_TYPE command = new USB_SET_UNIT_STATE_TYPE()
            {
                UsbCollection = 0x02,
                UsbGroupCommand = 0x50,
                UsbButtonCommand = 0x01,
                UsbUnitIndex = (byte)unitIndex,
                Connection = connectionState,
                Mode = mode,
                Bitepoint = bitePoint
            };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);

            // This overload gets no collection or validation argument, so the reply is checked
            // only by the byte 0 test below.
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn(buffer);

            if (bytes != null && bytes[0] == (byte)DeviceCollection.General)  // Return code is correct
            {
                // Only indexes 0 and 1 reach this point, and they index the wheel's Clutches list
                // directly. The three local updates run only after the wheel confirms.
                HIO_PaddleClutch clutch = aac.HIODevice.Clutches[clutchIndex];
                clutch.SetConnectionState(connectionState);
                clutch.SetMode(mode);
                clutch.SetBitePointRaw(bitePoint);
                return; // Success
            }

            // A null reply prints an empty result, because bytes?[0] yields null.
            ErrorInformer.AddMessage("Clutch settings were not set. " +
                                     $"Communication result was: {(CommunicationResult?) bytes?[0]}");
        }
        
        public void GetLedOverallState()
        {
            // Not queued: the exchange runs on the caller's thread. The reply's UsbOverallState,
            // read from offset 1, replaces the model's value.
            USB_SET_LED_OVERALL_STATE_TYPE command = new USB_SET_LED_OVERALL_STATE_TYPE()
            { UsbCollection = 0x02, UsbGroupCommand = 0x53, UsbLedCommand = 0x15};

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);
            if (bytes == null)
            {
                ErrorInformer.AddMessage("Overall Led state was not read - didn't get return message");
                return;
            }
            if (bytes[0] == (byte)DeviceCollection.General)
            { //Succesfull
                var overAllStateResponse = StructUtil.Deserialize<USB_SET_LED_OVERALL_STATE_TYPE>(bytes, 1);
                aac.LedOverallState = overAllStateResponse.UsbOverallState;
            }
            else
            {
                ErrorInformer.AddMessage("Overall Led state was not set" +
                                         $"Communication result was: {(CommunicationResult) bytes[0]}");
            }
        }

        public void SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE state)
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                SetLedOverallState(state);
            });
        }
        
        private void SetLedOverallState(LED_OVERALL_STATE_TYPE state)
        {
            USB_SET_LED_OVERALL_STATE_TYPE command = new USB_SET_LED_OVERALL_STATE_TYPE()
            { UsbCollection = 0x02, UsbGroupCommand = 0x52, UsbLedCommand = 0x00, UsbOverallState = state};

            // The packet is padded to a fixed 64 bytes, not to the communicator's UBufferSize as
            // the other commands are.
            byte[] buffer = StructUtil.Serialize(command, 64);
            
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn(buffer, 
                FuncUtil.CreateUsbValidationFunc(DeviceCollection.General));
            // On failure the model keeps its old state, and nothing is logged.
            if (bytes != null && bytes[0] == (byte)DeviceCollection.General)
            { //Successful
                aac.LedOverallState = state;
            }
        }
        
        public void SetAllLedsWithAction(bool useReplacementQueue = true)
        {
            // Both paths queue the same local function, so the colours are read when the action
            // runs, not when it is queued.
            void Action() => SetAllLeds();

            // With the default true, the request goes through SendAllLeds instead of being
            // appended to the plain queue.
            if (useReplacementQueue)
                deviceUsbCommunicator.SendAllLeds(Action);
            else
                deviceUsbCommunicator.AddToQueue(Action);
        }

        private void SetAllLeds()
        {
            // The warning does not stop the update; the colours are still sent.
            if (aac.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL)
            {
                ErrorInformer.AddMessage($"{aac.GetDeviceName()} | " + "Steering wheel led state is not set to external control!");
            }
            
            if (aac.UsbConnectionType == SimDeviceUsbConnectionType.HiCan)
            {
                SetAllLedColorsOnWheelHiCan();
            }
            else
            {
                SetAllLedColorsOnWheel();
            }
        }
        
        protected unsafe void SetAllLedColorsOnWheelHiCan()
        {
            // The colour buffer is looked up by the wheel's hash id; with no buffer the method
            // returns before touching the LEDs or sending.
            var colorbuffer = Mediators.LedRendering.LedMediatorSteeringWheel.GetBufferForTransmission(aac.GetDeviceHashId());
            if (colorbuffer == null) return;
            
            var ledList = aac.HIODevice.LEDs;
            
            var buffer = colorbuffer.GetBuffer();
            // The buffer is indexed by LED list position, so it must hold at least ledList.Count
            // entries. The HIO LEDs then become the source for the packet fill below.
            for (int i = 0; i < ledList.Count; i++)
            {
                var color = buffer[i];
                var hioLed = ledList[i];
                hioLed.SetColor(color.Color);
            }
            
            colorbuffer.isBeingTransmitted = false; // Update has happened and the buffer now needs to be updated.
            
            // True when the firmware flag is not set. In that case gaps in the device indexes are
            // padded here with black slots.
            bool ledSequenceCommandHandlesMissing = !aac.FirmwareBehaviorFlags[SteeringWheelFirmwareBehaviorType.LedSequenceCommandHandlesMissingIndexes];

            // prevIndex is the position in ledList, prevDefinedIndex is the last device index
            // placed, and missingIndices counts the black slots inserted across all chunks so far.
            int prevIndex = 0;
            int prevDefinedIndex = 0;
            int missingIndices = 0;
            while (prevIndex < ledList.Count)
            {
                // maxIndex is the chunk's first slot in the full sequence, black slots included.
                // For example, after a 20-slot chunk holding 18 LEDs and 2 black slots, the next
                // chunk starts at 18 + 2 = 20.
                int maxIndex = prevIndex + missingIndices;
                for (int i = 0; i < ledColorStructs.Length; i++)
                {
                    if (prevIndex >= ledList.Count) break;

                    var led = ledList[prevIndex];
                    
                    // Example with device indexes 0, 1, 4: at LED 4, prevDefinedIndex is 1, so a
                    // black slot is added (prevDefinedIndex becomes 2), then another (3). After
                    // that 4 - 3 = 1 and LED 4 takes the next slot. prevIndex does not move, so
                    // the same LED is tested again.
                    if (ledSequenceCommandHandlesMissing && (led.Index - prevDefinedIndex) > 1) // Wheel skips indexes - insert dummy LEDs
                    {
                        ledColorStructs[i].SetColor(Color.black);
                        prevDefinedIndex++;
                        missingIndices++;
                        continue;
                    }

                    // Skip LEDs that dont transmit
                    if (!led.TransmitLed)
                    {
                        prevIndex++;
                        prevDefinedIndex = led.Index;
                        // Decrementing i reuses the slot. Because prevDefinedIndex moves to this
                        // LED's index, a non-transmitting LED gets no slot and no black
                        // placeholder.
                        i--;
                        continue;
                        
                    }

                    // There is something off with the color depth on the steering wheels so we need to adjust it
                    Color color = led.Color;
                    color = ColorUnityColorToLEDConversionUtil.GetLEDColor(color);
                    
                    ledColorStructs[i].SetColor(color);
                    prevIndex++;
                    prevDefinedIndex = led.Index;
                }

                bool lastChunk = prevIndex >= ledList.Count;
                // The data byte packs the start slot shifted left one bit, with the lowest bit
                // marking the last chunk: start 20 gives 40, or 41 for the last chunk. The byte
                // cast keeps only 8 bits, so a start of 128 or more wraps.
                ledCommand.Data.FixedElementField = (byte) ((maxIndex << 1) + Convert.ToInt32(lastChunk));

                unsafe
                {
                    // ptrCommand points at the packed index byte; the colour slots are copied into
                    // the bytes right after it.
                    fixed (byte* ptrCommand = &ledCommand.Data.FixedElementField)
                    {
                        var cmd = GCHandle.Alloc(ledCommand, GCHandleType.Pinned);
                        var cmdAddress = (nint) ptrCommand + 1;
                        // Pinning the slot array keeps the address from
                        // UnsafeAddrOfPinnedArrayElement valid during the copy; both handles are
                        // freed right after it.
                        var data = GCHandle.Alloc(ledColorStructs, GCHandleType.Pinned);

                        // Copies ledColorStructsSize bytes, which InitLedFields sized to fit the
                        // payload left after the header.
                        Buffer.MemoryCopy(
                            (void*) Marshal.UnsafeAddrOfPinnedArrayElement(ledColorStructs, 0),
                            (void*) cmdAddress,
                            ledColorStructsSize,
                            ledColorStructsSize);

                        cmd.Free();
                        data.Free();
                    }
                }

                byte[] ledCommandBuffer = StructUtil.Serialize(ledCommand, (uint) deviceUsbCommunicator.UBufferSize);
                // The chunk is sent without reading a reply, so only a failed write can be
                // detected.
                var ledResult = deviceUsbCommunicator.SendDataNoRead(ledCommandBuffer);;

                // A successful last chunk ends the loop. A failed chunk is logged, and the loop
                // goes on with any remaining chunks; after a failed last chunk the while condition
                // ends it.
                if (!ledResult || lastChunk)
                {
                    if (ledResult) break;
                    
                    ErrorInformer.AddErrorMessage("Error while sending steering wheel LED colors by sequence");
                }
            }
        }

        public void EnterBootloaderWithAction()
        {
            deviceUsbCommunicator.AddToQueue(() =>
            {
                EnterBootloader();
            });
        }

        public void EnterBootloaderDirectly()
        {
            EnterBootloader();
        }

        private void EnterBootloader()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE { UsbCollection = 0x02, UsbGroupCommand = 0x04 };
            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            // The bootloader request is sent without reading a reply, and the result of the write
            // is not checked.
            deviceUsbCommunicator.SendDataNoRead(buffer);
        }

        public virtual void Dispose()
        {
            // Both references are only dropped, not disposed. Queued actions that run later read
            // these fields through this and will find null.
            aac = null;
            deviceUsbCommunicator = null;
        }
    }
}
