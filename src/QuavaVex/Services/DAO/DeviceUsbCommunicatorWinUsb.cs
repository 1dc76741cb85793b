using System;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using MadWizard.WinUSBNet;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Communicator for WinUSB devices (the wheel display) over the bulk pipes of the device's
    /// first interface. A write sends the caller's whole array in one transfer, however long;
    /// a read takes one reply of at most ReplyBufferSize bytes.
    /// </summary>
    public class DeviceUsbCommunicatorWinUsb : DeviceUsbCommunicatorAsync
    {
        /// <summary>
        /// The largest reply the device sends.
        /// </summary>
        private const uint ReplyBufferSize = 512;

        private readonly USBDevice _usbDevice;

        protected override bool ReplaceCommunicationBufferOnWrite => true;

        public DeviceUsbCommunicatorWinUsb(USBDevice usbDevice, SimSportsDevice device, string usbPath) :
            base(usbPath, device, SimDeviceUsbConnectionType.WinUsb, ReplyBufferSize)
        {
            _usbDevice = usbDevice;
            CreateReadCommunicationThread();
            CreateWriteCommunicationThread();
        }

        protected override void CreateReadCommunicationThread()
        {
            ReadCommunicationThread = new CommunicationThread(ReadThreadWork, BufferSize + 1, 0,
                new UsbCommunicationHandleWinUsb(_usbDevice.Interfaces[0].InPipe));
        }

        protected override void CreateWriteCommunicationThread()
        {
            WriteCommunicationThread = new CommunicationThread(WriteThreadWork, BufferSize, 0,
                new UsbCommunicationHandleWinUsb(_usbDevice.Interfaces[0].OutPipe));
        }

        protected override void ReadWork(CommunicationThread communicationThread)
        {
            DeviceUsbCommunicatorHidV2.ReadReport(communicationThread, BufferSize);
        }

        /// <summary>
        /// The thread buffer is the caller's own array, so all of it is sent. A failed transfer
        /// leaves the caller to time out as a send timeout.
        /// </summary>
        protected override void WriteWork(CommunicationThread communicationThread)
        {
            var buffer = communicationThread.Buffer;
            uint bytesWritten = 0;
            try
            {
                communicationThread.UsbCommunicationHandle.WriteData(buffer, buffer.Length, ref bytesWritten);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
                communicationThread.CommunicationResult = CommunicationResult.ErrorException;
                communicationThread.ManualResetEvent.Reset();
                return;
            }

            communicationThread.ByteCount = (uint) buffer.Length;
            communicationThread.CommunicationResult = CommunicationResult.Success;
            communicationThread.ManualResetEvent.Reset();
            communicationThread.AutoResetEvent.Set();
        }
    }
}
