/*
 * Asks an H503 wheel for its firmware version and hands the reply to the wheel's own parser;
 * nothing is parsed when no matching reply arrives.
 */
using QuavaVex.Services.DAO;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// H503 wheels answer the firmware version request in the second format, which also carries
    /// the full bootloader version.
    /// </summary>
    public class SteeringWheelCommunicationServiceH503 : SteeringWheelCommunicationService
    {
        public SteeringWheelCommunicationServiceH503(DeviceUsbCommunicatorAsync deviceUsbCommunicator, SimSportsSteeringWheel steeringWheel) : base(deviceUsbCommunicator, steeringWheel)
        {
        }

        protected override void GetFirmwareVersion()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE { UsbCollection = 0x02, UsbGroupCommand = 0x02 };

            // The header is serialized and then cut to the communicator's buffer size whenever the
            // struct is longer.
            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General, 5, 1000);

            // A null reply, or one whose first byte is not General, is only logged, and the wheel
            // keeps its previous version.
            if (bytes == null || bytes[0] != (byte)DeviceCollection.General)
            {
                ErrorInformer.AddErrorWithTrace("Didn't get return message for firmware version");
                return;
            }

            // Offset 1 skips the byte checked above; a short reply leaves the rest of the version
            // struct zero.
            aac.ParseFirmwareVersionStruct(StructUtil.Deserialize<USB_FIRMWARE_VERSION_RESP_V2>(bytes, 1));
        }
    }
}
