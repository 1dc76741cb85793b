/*
 * Implements IUsbCommunicationHandle over a WinUSBNet pipe: writes go straight to the pipe and
 * always report success, reads report success when any bytes arrive, and the handle is always
 * reported valid.
 */
using System;
using MadWizard.WinUSBNet;
using QuavaVex.Services.USBHandler;

namespace QuavaVex.Services.DAO.DataObjects
{
    public class UsbCommunicationHandleWinUsb : IUsbCommunicationHandle, IDisposable
    {
        public readonly USBPipe Handle;

        public UsbCommunicationHandleWinUsb(USBPipe handle)
        {
            Handle = handle;
        }

        public bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten)
        {
            // bytesWritten is left unchanged.
            Handle.Write(outBuffer, 0, length);
            return true;
        }

        public bool ReadData(byte[] inBuffer, int count, ref uint bytesRead)
        {
            // Data is placed from index 1, so inBuffer[0] keeps whatever the caller put there.
            bytesRead = (uint)Handle.Read(inBuffer, 1, count);
            return bytesRead != 0;
        }

        public bool HandleIsValid()
        {
            return true;
        }

        #region IDisposable Support

        public void Dispose()
        {
        }
        
        #endregion
    }
}
