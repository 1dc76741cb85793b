/*
 * Requests the firmware version of a pedal device over USB and hands the reply to the pedal
 * object, which parses it and then raises a property event with the firmware and bootloader
 * versions. Only the reply parsing differs from the base pedal service.
 */
using System;
using QuavaVex.Services;
using QuavaVex.Services.Analog;
using QuavaVex.Services.DAO;
using QuavaVex.Services.GeneralFunctions;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.SimSportsDevices.Devices.Wheel;

/// <summary>
/// The function service of H503 pedals: their firmware answers the version request with the
/// second version layout (with the bootloader version), as the H503 handbrake and shifter do.
/// </summary>
public class PedalGeneralFunctionsServiceH503 : PedalGeneralFunctionsService
{
    public PedalGeneralFunctionsServiceH503(DeviceUsbCommunicator deviceUsbCommunicator, SimSportsPedal pedal) : base(deviceUsbCommunicator, pedal)
    {
    }

    protected override void GetFirmwareVersion(int timeout)
    {
        var package = StructUtil.Serialize(new USB_COMMAND_HEADER_TYPE
        {
            UsbCollection = (byte)DeviceCollection.General,
            UsbGroupCommand = (byte)GeneralSubFunctions.GetFirmwareVersion
        });
        // Byte 0 of the reply holds the communication result, so the version struct is read from
        // byte 1.
        var result = deviceUsbCommunicator.SendDataWithReturn(package, DeviceCollection.General, 5, timeout);
        // A missing reply or a failure code is logged, and the pedal keeps its previous version
        // values.
        if (result == null || result[0] != (byte)QuavaVex.Services.USBHandler.CommunicationResult.Success)
        {
            ErrorInformer.AddErrorWithTrace($"{pedal.GetDeviceName()} | GetFirmwareVersion - communication was not successful", Environment.StackTrace);
            return;
        }

        pedal.ParseFirmwareVersionStruct(StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(result, 1));
        // Raised after parsing, so listeners receive the values just read.
        pedal.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.FirmwareVersion, (pedal.FirmwareVersion, pedal.BootloaderVersion)));
    }
}
