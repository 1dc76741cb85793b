using System;

namespace QuavaVex.Services.USBHandler
{
    /// <summary>
    /// One open channel to a USB device, as the communication threads use it. Reads put the
    /// device bytes from offset 1 onwards, because byte 0 of every buffer carries the
    /// CommunicationResult.
    /// </summary>
    public interface IUsbCommunicationHandle : IDisposable
    {
        bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten);
        bool ReadData(byte[] inBuffer, int count, ref uint bytesRead);
        bool HandleIsValid();
    }
}
