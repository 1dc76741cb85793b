using System.Threading.Tasks;
using QuavaVex.Services.DAO;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices.Wheel;

namespace QuavaVex.Services.SteeringWheel
{
    /// <summary>
    /// Service of wheels with a display; it also reads whether the wheel is in factory mode.
    /// </summary>
    public class SteeringWheelWithDisplayCommunicationService : SteeringWheelCommunicationService
    {
        public SteeringWheelWithDisplayCommunicationService(DeviceUsbCommunicatorAsync deviceUsbCommunicator, SimSportsSteeringWheelWithDisplay steeringWheel) : base(deviceUsbCommunicator, steeringWheel)
        {
        }

        /// <summary>
        /// Queues the request; the task ends with whether the wheel is in factory mode (false when
        /// it did not answer).
        /// </summary>
        public Task<bool> GetFactoryModeWithAction()
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            deviceUsbCommunicator.AddToQueue(() => result.SetResult(GetFactoryMode()));
            return result.Task;
        }

        private bool GetFactoryMode()
        {
            USB_COMMAND_HEADER_TYPE command = new USB_COMMAND_HEADER_TYPE { UsbCollection = 0x02, UsbGroupCommand = 0x73 };

            byte[] buffer = StructUtil.Serialize(command, (uint)deviceUsbCommunicator.UBufferSize);
            byte[] bytes = deviceUsbCommunicator.SendDataWithReturn<DeviceCollection>(buffer, DeviceCollection.General);

            if (bytes == null || bytes[0] != (byte)DeviceCollection.General)
            {
                ErrorInformer.AddMessageWithTrace("GetFactoryMode - communication was not successful");
                return false;
            }

            // The reply repeats the command header; byte 3 is the mode.
            return bytes[3] != 0;
        }
    }
}
