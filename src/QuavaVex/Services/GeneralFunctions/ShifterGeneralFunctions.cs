/*
 * Sends general and analog commands to a shifter over USB and writes the parsed replies into the
 * shifter model. Most public *WithAction methods put a lambda or worker onto the communicator's
 * queue rather than talking to the device directly. EnterBootloaderDirectly is the exception and
 * sends at once on the calling thread. Workers that read a reply treat byte 0 as a
 * CommunicationResult and decode the payload from offset 1 or 2. A successful decode calls a
 * setter on the shifter, and a failure is reported through ErrorInformer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using Range = System.Range;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.Utils;

// ReSharper disable AccessToDisposedClosure
#pragma warning disable CS8632

namespace QuavaVex.Services.GeneralFunctions
{
    public partial class ShifterGeneralFunctions : ICommunicationService, IDisposable
    {

        // class and interface references
        protected DeviceUsbCommunicator deviceUsbCommunicator;
        /// <summary>
        /// Model object that receives serial number, firmware version, profile GUID, analog values
        /// and input mode.
        /// </summary>
        protected SimSportsShifter shifter;

        // arrays for analog values
        readonly PedalAnalogValues[] ShifterAnalogValues = new PedalAnalogValues[1];



        public ShifterGeneralFunctions(DeviceUsbCommunicator deviceUsbCommunicator, SimSportsShifter shifter)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.shifter = shifter;
        }


        /// <summary>
        /// Only the two references are cleared; neither the communicator nor the shifter is
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            deviceUsbCommunicator = null;
            shifter = null;
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Lets a caller place its own work on the same queue as the device commands, for example
        /// to run something after commands already queued.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            deviceUsbCommunicator.AddToQueue(action);
        }



        /// <summary>
        /// Enqueues two separate items, the firmware request first and then the serial request.
        /// </summary>
        public void GetDeviceInfoAndStatus()
        {
            GetFirmwareVersionWithAction();
            GetProductSerial();
        }

        public void GetProductSerial()
            => deviceUsbCommunicator.AddToQueue(
                () =>
                {
                    var resultByteArray = deviceUsbCommunicator.SendDataWithReturn(
                        GeneralFunctionsUtilPIC.GetProductSerial(),
                        uint.MaxValue, 5, 100);
                    // A null reply or a non-success result is ignored silently; the serial is left
                    // unchanged.
                    if (resultByteArray != null &&
                        (CommunicationResult)resultByteArray[0] == CommunicationResult.Success)
                    {
                        // The range 2..12 excludes its end, so bytes 2 through 11 give a
                        // 10-character ASCII serial.
                        var serial = System.Text.Encoding.ASCII.GetString(
                            resultByteArray[(2)..(12)]);
                        shifter.SetSerialNumber(serial);
                    }
                }
            );

        /// <summary>
        /// The timeout is captured in the closure and forwarded to SendDataWithReturn when the
        /// queued item runs.
        /// </summary>
        public void GetFirmwareVersionWithAction(int timeout = 1000)
        {
            deviceUsbCommunicator.AddToQueue(
                () => { GetFirmwareVersion(timeout); }
            );
        }

        private void GetFirmwareVersion(int timeout)
        {
            var getFirmwareVersionDataPackage = StructUtil.Serialize(
                new USB_COMMAND_HEADER_TYPE
                {
                    UsbCollection = (byte)DeviceCollection.General,
                    UsbGroupCommand = (byte)GeneralSubFunctions.GetFirmwareVersion
                }
            );

            var returnArr = deviceUsbCommunicator.SendDataWithReturn(
                getFirmwareVersionDataPackage, DeviceCollection.General, 5, timeout);

            if (returnArr == null)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version");
                return;
            }

            if ((CommunicationResult)returnArr[0] == CommunicationResult.Success)
            {
                // The firmware struct starts right after the result byte, at offset 1.
                var firmwareVersionStruct = StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(
                    returnArr, 1);

                shifter.ParseFirmwareVersionStruct(firmwareVersionStruct);
            }
            else
            {
                ErrorInformer.AddMessageWithTrace($"GetFirmwareVersion - communication " +
                                                  $"was not successful. Result is {(CommunicationResult)returnArr[0]}",
                                                  Environment.StackTrace);
            }
        }


        /// <summary>
        /// Not queued: the bootloader command is written immediately, and no reply is read.
        /// </summary>
        public void EnterBootloaderDirectly() => EnterBootloader();

        private void EnterBootloader()
        {
            // The packet is serialized to the communicator's UBufferSize, unlike the queued
            // commands.
            byte[] enterBootloaderDataPackage = StructUtil.Serialize(
                new USB_COMMAND_HEADER_TYPE
                {
                    UsbCollection = (byte)DeviceCollection.General,
                    UsbGroupCommand = (byte)GeneralSubFunctions.EnterBootloader
                }, deviceUsbCommunicator.UBufferSize);


            deviceUsbCommunicator.SendDataNoRead(enterBootloaderDataPackage);
        }




        public void GetGameProfileIDWithAction()
            => deviceUsbCommunicator.AddToQueue(GetGameProfileID);

        private void GetGameProfileID()
        {
            // The request uses the General collection with the pedal Get_Analog_Options
            // sub-function and its Get_Game_Profile_ID option.
            var getGameProfileIDDataPackage = StructUtil.Serialize(
                new GetGameProfileIDPackage
                {
                    DeviceCollection = (byte)DeviceCollection.General,
                    SubFunctions = (byte)PedalSubFunctions.Get_Analog_Options,
                    GetAnalogOptions = (byte)GetAnalogOptions.Get_Game_Profile_ID
                }, 0);

            var returnArr = deviceUsbCommunicator
                .SendDataWithReturn(getGameProfileIDDataPackage, DeviceCollection.General, 5);

            if (returnArr != null)
            {
                if ((CommunicationResult)returnArr[0] == CommunicationResult.Success)
                {
                    // Bytes 2 through 17 give the 16 bytes that the Guid byte-array constructor
                    // requires.
                    var guidByteArr = returnArr[(2)..18];
                    // Exceptions from the Guid constructor are logged, and currentProfileGuid
                    // keeps its previous value.
                    try
                    {
                        var guid = new Guid(guidByteArr);
                        shifter.currentProfileGuid = guid;
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddMessageWithTrace(e.Message, e.StackTrace);
                    }
                }
                else
                {
                    ErrorInformer.AddErrorMessage($"GetGameProfileID - communication was not successful. Result is {(CommunicationResult)returnArr[0]}");
                }
            }
            else
            {
                ErrorInformer.AddErrorMessage($"GetGameProfileID - communication was not successful. return was null");
            }
        }

        /// <summary>
        /// profileID is captured when the item is enqueued, so later changes by the caller do not
        /// affect what is sent.
        /// </summary>
        public void SetGameProfileIDWithAction(Guid profileID)
            => deviceUsbCommunicator.AddToQueue(() => SetGameProfileID(profileID));


        public void GetAnalogInputsWithAction()
            => deviceUsbCommunicator.AddToQueue(GetAnalogInputsExtended);



        /// <summary>
        /// Reinterprets the reply bytes from offset 2 as PedalAnalogValues and copies
        /// ShifterAnalogValues.Length entries, which is one entry, into the reused field array.
        /// </summary>
        private unsafe void GetAnalogInputsExtended()
        {
            var getEncodersDataPackage =
            AnalogUtilPIC.CreateGetAnalogInputExtendedDataPackage();

            var returnArr = deviceUsbCommunicator.SendDataWithReturn(
                getEncodersDataPackage, DeviceCollection.General, 5);

            if (returnArr == null || (CommunicationResult)returnArr[0] != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage("Failed to get pedal analog inputs");
                return;
            }

            // Pinning keeps the array's address fixed while the span reads through the raw
            // pointer.
            var handle = GCHandle.Alloc(returnArr, GCHandleType.Pinned);
            var data = new Span<PedalAnalogValues>((void*)Marshal.UnsafeAddrOfPinnedArrayElement(returnArr, 2), ShifterAnalogValues.Length);
            data.CopyTo(ShifterAnalogValues);

            // The handle is released only after CopyTo, which is the last use of the span.
            handle.Free();

            // The same array instance is passed on every call and is overwritten by the next read.
            shifter.SetAnalogInputs(ShifterAnalogValues);
        }


        /// <summary>
        /// The save command is queued but sent with SendDataNoRead, so no success is confirmed.
        /// </summary>
        public void SaveAllSettingsWithAction()
            => deviceUsbCommunicator.AddToQueue(
                () => deviceUsbCommunicator.SendDataNoRead(GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage())
            );


        public void SetShifterInputModeWithAction(ShifterInputModes mode)
            => deviceUsbCommunicator.AddToQueue(() => SetShifterInputMode(mode));

        private unsafe void SetShifterInputMode(ShifterInputModes mode)
        {
            var analogOptionsStruct = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.General,
                usbCommand = (byte)PedalSubFunctions.Set_Analog_Options,
                subCommand = (byte)SetAnalogOptions.Set_Input_Mode
            };
            // The requested mode travels as the first payload byte of the packet's data field.
            analogOptionsStruct.data[0] = (byte)mode;


            var setAnalogOptions = StructUtil.Serialize(analogOptionsStruct, 4);

            // Only a reply matching General / Set_Analog_Options / Set_Input_Mode is accepted as
            // this command's response.
            var validationCriteria = Race_Hub_Scripts.Utils.FuncUtil.CreateUsbValidationFunc(
                DeviceCollection.General,
                PedalSubFunctions.Set_Analog_Options,
                SetAnalogOptions.Set_Input_Mode);
            
            var resultByteArray = deviceUsbCommunicator.SendDataWithReturn(setAnalogOptions, validationCriteria, 5, 1000);


            // With a null reply, the null-conditional cast yields null, so the message ends with
            // an empty result instead of throwing.
            if (resultByteArray == null || !((CommunicationResult)resultByteArray[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage(
                    $"Set Shifter Input Mode in progress call failed in device " +
                    $"{shifter.GetDeviceName()} with result: " +
                    $"{(CommunicationResult?)resultByteArray?[0]}");
                return;
            }



            {
                // The device echoes the packet after the result byte; its first data byte is the
                // mode it actually applied.
                var returnObject = StructUtil.Deserialize<UsbCommandPacketHid>(resultByteArray, 1);
                var newMode = (ShifterInputModes)returnObject.data[0];

                // The shifter model is updated only when the echoed mode equals the requested one.
                if (newMode != mode)
                    ErrorInformer.AddErrorMessage($"Set Pedal Calibration in progress failed - returned mode was {newMode} instead of {mode}.");
                else
                    shifter.SetInputMode(newMode);
            }
        }



        public void GetShifterInputModeWithAction()
           => deviceUsbCommunicator.AddToQueue(GetShifterInputMode);

        private unsafe void GetShifterInputMode()
        {
            // Same packet shape as the setter but without a payload, asking for the current mode.
            var analogOptionsStruct = new UsbCommandPacketHid
            {
                id = (byte)DeviceCollection.General,
                usbCommand = (byte)PedalSubFunctions.Get_Analog_Options,
                subCommand = (byte)GetAnalogOptions.Get_Input_Mode
            };


            var setAnalogOptions = StructUtil.Serialize(analogOptionsStruct, 4);

            var validationCriteria = Race_Hub_Scripts.Utils.FuncUtil.CreateUsbValidationFunc(
                DeviceCollection.General,
                PedalSubFunctions.Get_Analog_Options,
                GetAnalogOptions.Get_Input_Mode);
            
            var resultByteArray = deviceUsbCommunicator.SendDataWithReturn(setAnalogOptions, validationCriteria, 5, 1000);


            if (resultByteArray == null || !((CommunicationResult)resultByteArray[0]).Equals(CommunicationResult.Success))
            {
                ErrorInformer.AddErrorMessage(
                    $"Get Shifter Input Mode call failed in device " +
                    $"{shifter.GetDeviceName()} with result: " +
                    $"{(CommunicationResult?)resultByteArray?[0]}");
                return;
            }



            {
                var returnObject = StructUtil.Deserialize<UsbCommandPacketHid>(resultByteArray, 1);
                // Whatever mode the device reports is stored without comparison, since nothing was
                // requested.
                var mode = (ShifterInputModes)returnObject.data[0];
                shifter.SetInputMode(mode);
            }
        }



    }
}
