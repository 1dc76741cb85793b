/*
 * Wraps the handbrake's general commands in actions on its communicator's queue; the public
 * methods ending in WithAction, and GetDeviceInfoAndStatus, only queue, and the private senders
 * run later from that queue. Each sender reads a CommunicationResult from index 0 of the returned
 * buffer, reads the device's reply from index 1 on, and changes the handbrake only when the result
 * is Success. EnterBootloaderDirectly is the one public method that sends without queueing.
 */
using System;
using Mediators.Handbrake;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.Utils;

namespace QuavaVex.Services.GeneralFunctions
{
    /// <summary>
    /// Queues the handbrake's general commands (firmware, serial, profile GUID, input mode, save)
    /// on its communicator and writes the replies into the handbrake. The handbrake twin of
    /// ShifterGeneralFunctions.
    /// </summary>
    public class HandbrakeGeneralFunctions : ICommunicationService
    {
        private DeviceUsbCommunicator deviceUsbCommunicator;
        private SimSportsHandbrake handbrake;

        public HandbrakeGeneralFunctions(DeviceUsbCommunicator deviceUsbCommunicator, SimSportsHandbrake handbrake)
        {
            this.deviceUsbCommunicator = deviceUsbCommunicator;
            this.handbrake = handbrake;
        }

        public void Dispose()
        {
            deviceUsbCommunicator = null;
            handbrake = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Puts the caller's action in the same queue as the commands, so it runs from that queue
        /// alongside them.
        /// </summary>
        public void AddDummyCommandToQueue(Action action) => deviceUsbCommunicator.AddToQueue(action);

        public void GetDeviceInfoAndStatus()
        {
            // The firmware request is queued before the serial request.
            GetFirmwareVersionWithAction();
            deviceUsbCommunicator.AddToQueue(GetProductSerial);
        }

        private void GetProductSerial()
        {
            var result = deviceUsbCommunicator.SendDataWithReturn(GeneralFunctionsUtilPIC.GetProductSerial(), uint.MaxValue, 5, 100);
            // Only a successful reply is used: the 10 bytes at indices 2 to 11, after the result
            // byte and the reply's first byte, are read as ASCII.
            if (result != null && (CommunicationResult)result[0] == CommunicationResult.Success)
                handbrake.SetSerialNumber(System.Text.Encoding.ASCII.GetString(result[2..12]));
        }

        public void GetFirmwareVersionWithAction(int timeout = 1000)
            => deviceUsbCommunicator.AddToQueue(() => GetFirmwareVersion(timeout));

        private void GetFirmwareVersion(int timeout)
        {
            var package = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralSubFunctions.GetFirmwareVersion
            });
            var result = deviceUsbCommunicator.SendDataWithReturn(package, DeviceCollection.General, 5, timeout);
            // A failed or missing reply leaves the handbrake's firmware fields unchanged.
            if (result == null || (CommunicationResult)result[0] != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorWithTrace("Handbrake GetFirmwareVersion - communication was not successful");
                return;
            }

            // The firmware struct is read from index 1, after the result byte.
            handbrake.ParseFirmwareVersionStruct(StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(result, 1));
        }

        /// <summary>
        /// Sends at once, bypassing the queue; nothing is read back.
        /// </summary>
        public void EnterBootloaderDirectly()
        {
            var package = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE
            {
                UsbCollection = (byte)DeviceCollection.General,
                UsbGroupCommand = (byte)GeneralSubFunctions.EnterBootloader
            }, deviceUsbCommunicator.UBufferSize);
            deviceUsbCommunicator.SendDataNoRead(package);
        }

        public void GetGameProfileIDWithAction() => deviceUsbCommunicator.AddToQueue(GetGameProfileID);

        private void GetGameProfileID()
        {
            var package = StructUtil.Serialize(new GetGameProfileIDPackage
            {
                DeviceCollection = (byte)DeviceCollection.General,
                SubFunctions = (byte)PedalSubFunctions.Get_Analog_Options,
                GetAnalogOptions = (byte)GetAnalogOptions.Get_Game_Profile_ID
            });
            var result = deviceUsbCommunicator.SendDataWithReturn(package, DeviceCollection.General, 5);
            if (result == null || (CommunicationResult)result[0] != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage("Handbrake GetGameProfileID - communication was not successful");
                return;
            }

            // A Guid needs exactly 16 bytes, here indices 2 to 17, after the result byte and the
            // reply's first byte.
            handbrake.currentProfileGuid = new Guid(result[2..18]);
        }

        public void SetGameProfileIDWithAction(Guid profileID)
            => deviceUsbCommunicator.AddToQueue(() =>
            {
                var result = deviceUsbCommunicator.SendDataWithReturn(GeneralFunctionsUtilPIC.SetGameProfileID(profileID));
                if (result == null || (CommunicationResult)result[0] != CommunicationResult.Success)
                {
                    ErrorInformer.AddErrorMessage("Handbrake SetGameProfileID - communication was not successful");
                    return;
                }

                // The GUID is stored only after the device reports success, so the handbrake keeps
                // the last profile the device accepted.
                handbrake.currentProfileGuid = profileID;
            });

        public void SaveAllSettingsWithAction()
            => deviceUsbCommunicator.AddToQueue(() => deviceUsbCommunicator.SendDataNoRead(GeneralFunctionsUtilPIC.SaveAllSettingsDataPackage()));

        public void SetHandbrakeInputModeWithAction(HandbrakeInputModes mode)
            => deviceUsbCommunicator.AddToQueue(() => SendInputModeCommand(PedalSubFunctions.Set_Analog_Options, SetAnalogOptions.Set_Input_Mode, mode));

        public void GetHandbrakeInputModeWithAction()
            => deviceUsbCommunicator.AddToQueue(() => SendInputModeCommand(PedalSubFunctions.Get_Analog_Options, GetAnalogOptions.Get_Input_Mode, handbrake.InputMode));

        /// <summary>
        /// Sets or gets the input mode; the device echoes the mode it holds, which is then set on
        /// the handbrake.
        /// </summary>
        private unsafe void SendInputModeCommand(PedalSubFunctions command, Enum subCommand, HandbrakeInputModes mode)
        {
            var packet = new UsbCommandPacketHid { id = (byte)DeviceCollection.General, usbCommand = (byte)command, subCommand = Convert.ToByte(subCommand) };
            packet.data[0] = (byte)mode;
            // The validator is built from the collection, command and sub-command of this request,
            // so the reply is matched on them.
            var validation = Race_Hub_Scripts.Utils.FuncUtil.CreateUsbValidationFunc(DeviceCollection.General, command, subCommand);
            var result = deviceUsbCommunicator.SendDataWithReturn(StructUtil.Serialize(packet, 4), validation, 5, 1000);
            if (result == null || (CommunicationResult)result[0] != CommunicationResult.Success)
            {
                ErrorInformer.AddErrorMessage($"Handbrake input mode command {command} failed");
                return;
            }

            var reply = StructUtil.Deserialize<UsbCommandPacketHid>(result, 1);
            // The mode set on the handbrake is the first data byte of the reply, not the mode that
            // was sent.
            handbrake.SetInputMode((HandbrakeInputModes)reply.data[0]);
        }
    }
}
