/*
 * Implements IUsbCommunicationHandle over a Win32 file handle: reads and writes go through
 * Win32Native with no overlapped structure, and both return false before the native call when the
 * handle is closed or invalid. The handle is released on both the Dispose and finalizer paths.
 */
using System;
using QuavaVex.Services.USBHandler;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO.DataObjects
{
    public class UsbCommunicationHandleSafeFileHandle : IUsbCommunicationHandle, IDisposable
    {
        public readonly SafeFileHandle Handle;
        /// <summary>
        /// Byte count fixed at construction and passed on every read and write in place of the
        /// length and count arguments.
        /// </summary>
        private readonly uint _bufferSize;
        private bool disposed;

        public UsbCommunicationHandleSafeFileHandle(SafeFileHandle handle, uint bufferSize)
        {
            Handle = handle;
            _bufferSize = bufferSize;
        }

        public bool WriteData(byte[] outBuffer, int length, ref uint bytesWritten)
        {
            // A false return here looks the same to callers as a failed native write.
            if (Handle.IsClosed || Handle.IsInvalid)
                return false;

            return Win32Native.WriteFile(Handle, outBuffer, _bufferSize,
                ref bytesWritten, IntPtr.Zero);
        }

        public bool ReadData(byte[] inBuffer, int count, ref uint bytesRead)
        {
            if (Handle.IsClosed || Handle.IsInvalid)
                return false;

            return Win32Native.ReadFileManagedBuffer(Handle, inBuffer,
                _bufferSize, ref bytesRead, IntPtr.Zero);
        }

        public bool HandleIsValid()
        {
            return !Handle.IsClosed && !Handle.IsInvalid;
        }
        
        #region IDisposable
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only an explicit Dispose sets this flag; the finalizer path leaves it false.
                disposed = true;
            }

            Handle?.Dispose();
        }

        ~UsbCommunicationHandleSafeFileHandle()
        {
            Dispose(false);
        }

        #endregion
    }
}
