using System;
using System.Linq;
using System.Runtime.InteropServices;
using QuavaVex.Services.USBHandler;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DevicePackets;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace QuavaVex.Services.DAO.DataObjects
{
    /// <summary>
    /// IUsbCommunicationHandle for a device on the CAN bus behind a wheelbase. Each report is
    /// carried in a CAN command packet through the wheelbase's communicator, addressed by the
    /// device's CAN serial; replies come back the same way. Reads store the report from offset 1.
    /// </summary>
    public class UsbCommunicationHandleHiCan : IUsbCommunicationHandle
    {
        /// <summary>
        /// Where the report starts in the packet payload, after the CAN serial.
        /// </summary>
        private static readonly int ReportOffsetInPayload = 4;
        private static readonly int PayloadOffset = (int) Marshal.OffsetOf(typeof(WheelbaseCanCommandPacket), "payload");

        private readonly DeviceUsbCommunicatorAsync _host;
        private readonly CanPidVidHolder _canDevice;

        /// <summary>
        /// The longest report one packet carries.
        /// </summary>
        public readonly int MaxReportSize;

        public UsbCommunicationHandleHiCan(DeviceUsbCommunicatorAsync host, CanPidVidHolder canDevice)
        {
            _host = host;
            _canDevice = canDevice;
            MaxReportSize = Math.Min(host.BufferSize, Marshal.SizeOf(typeof(WheelbaseCanCommandPacket))) - PayloadOffset - ReportOffsetInPayload;
        }

        public unsafe bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten)
        {
            var count = Math.Min(length, MaxReportSize);
            var packet = new WheelbaseCanCommandPacket
            {
                reportID = WheelbaseReportIDs.outgoing,
                command = WheelbaseUsbCommand.can_device_comm,
                canCommand = WheelbaseCanCommand.CAN_HID_CMD_DEV_DATA
            };
            Marshal.Copy(_canDevice.canSerial, 0, (IntPtr) packet.payload, ReportOffsetInPayload);
            Marshal.Copy(outBuffer, 0, (IntPtr) (packet.payload + ReportOffsetInPayload), count);

            if (!_host.SendDataNoRead(StructUtil.Serialize(packet, _host.UBufferSize)))
                return false;

            bytesWritten = (uint) count;
            return true;
        }

        public bool ReadData(byte[] inBuffer, int count, ref uint bytesRead)
        {
            var timeout = _canDevice.MaxWaitTimeMs == 0 ? DeviceUsbCommunicator.DefaultTimeoutMs : (int) _canDevice.MaxWaitTimeMs;
            var reply = _host.ReadDataWithLoopAndRetries(IsReplyFromDevice, 0, 0, timeout);
            if (reply[0] != (byte) CommunicationResult.Success)
                return false;

            var reportStart = 1 + PayloadOffset + ReportOffsetInPayload;
            var length = Math.Min(Math.Min(count, MaxReportSize), Math.Min(reply.Length - reportStart, inBuffer.Length - 1));
            Array.Copy(reply, reportStart, inBuffer, 1, length);
            bytesRead = (uint) length;
            return true;
        }

        private bool IsReplyFromDevice(CommunicationThread thread)
        {
            var packet = StructUtil.Deserialize<WheelbaseCanCommandPacket>(thread.Buffer, 1);
            if (packet.command != WheelbaseUsbCommand.can_device_comm_reply ||
                packet.canCommand != WheelbaseCanCommand.CAN_HID_CMD_DEV_DATA)
                return false;

            var serialStart = 1 + PayloadOffset;
            return thread.Buffer.Skip(serialStart).Take(ReportOffsetInPayload).SequenceEqual(_canDevice.canSerial);
        }

        /// <summary>
        /// Valid while the wheelbase is connected.
        /// </summary>
        public bool HandleIsValid()
        {
            return _host.Device?.connected == true;
        }

        /// <summary>
        /// The bus belongs to the wheelbase, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
