/*
 * Owns a worker thread together with its buffer, USB handle, and the events and validation
 * callbacks the worker uses. The thread starts inside the constructor and receives this object;
 * Dispose sets ManualResetEvent, waits briefly for the worker, closes both events and disposes the
 * USB handle, while the finalizer only disposes the handle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using QuavaVex.Services.USBHandler;

namespace QuavaVex.Services.DAO.DataObjects
{
    public class CommunicationThread : IDisposable
    {
        public readonly ManualResetEventSlim ManualResetEvent = new ManualResetEventSlim(false);
        public readonly AutoResetEvent AutoResetEvent = new AutoResetEvent(false);
        
        /// <summary>
        /// Callbacks run by InvokeSecondaryValidationFunctions; add or remove them only while
        /// holding ValidationFuncSecondaryListLock.
        /// </summary>
        public readonly List<Action<CommunicationThread>> ValidationFuncSecondaryList = new List<Action<CommunicationThread>>();
        public readonly object ValidationFuncSecondaryListLock = new object();

        public readonly Thread Thread;
        public readonly int Id;
        public readonly IUsbCommunicationHandle UsbCommunicationHandle;

        public byte[] Buffer;
        public int ByteCountToSend;

        public Func<CommunicationThread, bool> ValidationFunc;
        public uint ByteCount;
        public CommunicationResult CommunicationResult;

        public bool Disposing { get; private set; }
        public bool Disposed { get; private set; }
        public DateTime TimeLastStartOfUse = DateTime.Now;
        public DateTime TimeLastSuccess = DateTime.Now;

        public CommunicationThread(Action<CommunicationThread> threadAction, int bufferLength, int id, IUsbCommunicationHandle usbCommunicationHandle)
        {
            Id = id;
            UsbCommunicationHandle = usbCommunicationHandle;
            Buffer = new byte[bufferLength];
            // The thread is started last so Id, the handle and Buffer are already set when
            // threadAction first reads them.
            Thread = new Thread(() => { threadAction(this); });
            Thread.Start();
        }

        public void InvokeSecondaryValidationFunctions()
        {
            // The lock is held while the callbacks run, so a callback that changes the list would
            // break the enumeration in progress.
            lock (ValidationFuncSecondaryListLock)
            {
                foreach (var validationFuncSecondary in ValidationFuncSecondaryList)
                {
                    validationFuncSecondary(this);
                }
            }
        }
        
        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing stays true until disposal ends, so the worker can tell shutdown from
                // normal use; the Set wakes a worker waiting on ManualResetEvent.
                Disposing = true;
                
                ManualResetEvent.Set();
                
                if (Thread.IsAlive)
                {
                    // Waits up to 100 ms; a thread still running after that is logged and left
                    // alone, and disposal continues.
                    Thread.Join(100);

                    if (Thread.IsAlive)
                    {
                        ErrorInformer.AddErrorMessage("CommunicationThread disposal - thread still alive after join timeout - leaving to finish naturally to prevent memory corruption");
                    }
                }
                
                AutoResetEvent.Close();

                ManualResetEvent?.Dispose();
                AutoResetEvent?.Dispose();
            }

            // Runs on both the Dispose and finalizer paths, so the handle is released even when
            // Dispose is never called.
            UsbCommunicationHandle.Dispose();
            
            Disposing = false;
            Disposed = true;
        }

        ~CommunicationThread()
        {
            Dispose(false);
        }

        #endregion
    }
}
