using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Communicator for a device on the CAN bus behind a wheelbase. Its reports go through the
    /// wheelbase's communicator (UsbCommunicationHandleHiCan), and its queues are served by the
    /// wheelbase's worker in turn with the wheelbase's own, so the bus carries one command at a time.
    /// </summary>
    public class DeviceUsbCommunicatorHiCan : DeviceUsbCommunicatorHidV2
    {
        private readonly DeviceUsbCommunicatorAsync _host;
        private readonly CanPidVidHolder _canPidVidHolder;

        public DeviceUsbCommunicatorHiCan(string usbPath, uint hidReportId, ISimSportsDevice device, DeviceUsbCommunicatorAsync host,
            CanPidVidHolder canPidVidHolder, uint bufferSize, int queueSleepTime = 1, bool clearLedActionSet = true) :
            base(usbPath, null, null, device, SimDeviceUsbConnectionType.HiCan, bufferSize, queueSleepTime, clearLedActionSet)
        {
            _host = host;
            _canPidVidHolder = canPidVidHolder;
            // The own worker stops at once; the host's worker runs this communicator's actions.
            CancellationTokenSourceQueueExecutionThread.Cancel();
            CreateReadCommunicationThread();
            CreateWriteCommunicationThread();
            PayloadSize = ((UsbCommunicationHandleHiCan) ReadCommunicationThread.UsbCommunicationHandle).MaxReportSize;
            _host.AddHostedDevice(this);
        }

        protected override void CreateReadCommunicationThread()
        {
            ReadCommunicationThread = ReplaceCommunicationThread(ReadCommunicationThread, ReadThreadWork, BufferSize + 1,
                () => new UsbCommunicationHandleHiCan(_host, _canPidVidHolder));
        }

        protected override void CreateWriteCommunicationThread()
        {
            WriteCommunicationThread = ReplaceCommunicationThread(WriteCommunicationThread, WriteThreadWork, BufferSize,
                () => new UsbCommunicationHandleHiCan(_host, _canPidVidHolder));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _host.RemoveHostedDevice(this);
            base.Dispose(disposing);
        }
    }
}
