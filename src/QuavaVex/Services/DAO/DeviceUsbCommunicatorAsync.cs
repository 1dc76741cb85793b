/*
 * Runs USB reads and writes for a sim device on two worker threads, one for reads and one for
 * writes, and gives callers blocking calls with a timeout and a retry count. A caller hands work
 * to a worker by setting that thread's ManualResetEvent, then waits on its AutoResetEvent for the
 * worker to report that it is done. Subclasses build the threads and do the actual transfers in
 * ReadWork and WriteWork, while the loops, timeouts and result codes live here. Each result code
 * ends up in byte 0 of the returned buffer. Every call resets the one shared timeout to its own
 * value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using QuavaVex.Services.USBHandler;
using UnityEngine;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Subclasses must supply the two thread factories, the two work methods and the
    /// buffer-replacement choice; the public read and send overloads all funnel into ReadDataAsync,
    /// SendDataAsync or SendAndReadAsync.
    /// </summary>
    public abstract class DeviceUsbCommunicatorAsync : DeviceUsbCommunicator
    {
        public CommunicationThread ReadCommunicationThread;
        public CommunicationThread WriteCommunicationThread;
        public SimDeviceUsbConnectionType UsbConnectionType { get; private set; }
        /// <summary>
        /// Keyed by gamepad id; a read with a nonzero gamepadId uses that handler's
        /// CommunicationThread instead of ReadCommunicationThread, and CloseDeviceHandles disposes
        /// every entry.
        /// </summary>
        protected readonly ConcurrentDictionary<int, GamepadThreadHandler> _gamepadCollectionThreadHandlerDict =
            new ConcurrentDictionary<int, GamepadThreadHandler>();

        /// <summary>
        /// The source is readonly, so once CloseDeviceHandles cancels it, every worker loop of this
        /// instance returns at its next check, even on a recreated thread.
        /// </summary>
        protected readonly CancellationTokenSource CancellationTokenSource = new CancellationTokenSource();
        protected CancellationToken CancellationTokenWorkerThreads;
        private bool _retryWrite;

        /// <summary>
        /// Shared by both threads and by IsQueueEmptyAndTasksDone, and overwritten by whichever
        /// read or send call ran last.
        /// </summary>
        private TimeSpan _timeoutTimeSpan = TimeSpan.FromMilliseconds(100);
        public DateTime readWriteStart = DateTime.Now;
        public DateTime readStart = DateTime.Now;
        public DateTime readEnd = DateTime.Now;
        public DateTime writeEnd = DateTime.Now;
        public TimeSpan readTime = TimeSpan.Zero;
        public TimeSpan writeTime = TimeSpan.Zero;
        public TimeSpan readWriteTime = TimeSpan.Zero;
        /// <summary>
        /// Marks when a wait on the writer began, so SendDataAsync can log how long the wait took.
        /// </summary>
        private DateTime timeWaitForWriter = DateTime.MinValue;
        private TimeSpan timeWaitForWriterTimeSpan = TimeSpan.Zero;

        /// <summary>
        /// SendDataAsync clears this before each write, so code that sets it to true while a
        /// SendDataWithReturn exchange is running forces that exchange to run another round.
        /// </summary>
        public bool RetryWrite
        {
            get => _retryWrite;
            set => _retryWrite = value;
        }

        /// <summary>
        /// When true, the write thread's buffer becomes the caller's array itself; when false, the
        /// bytes are copied into the existing buffer and ByteCountToSend is set.
        /// </summary>
        protected abstract bool ReplaceCommunicationBufferOnWrite { get; }

        /// <summary>
        /// The default buffer size of 64 goes into BufferSize, UBufferSize and PayloadSize alike.
        /// </summary>
        protected DeviceUsbCommunicatorAsync(string usbPath, SimSportsDevice device, SimDeviceUsbConnectionType usbConnectionType, uint bufferSize = 64,
                int queueSleepTime = 1, bool clearLedActionSet = true) :
            base(usbPath, device, queueSleepTime, clearLedActionSet)
        {
            BufferSize = (int) bufferSize;
            UsbConnectionType = usbConnectionType;
            UBufferSize = bufferSize;
            PayloadSize = BufferSize;
            // The token is read from the source once, here, and the worker loops check this copy.
            CancellationTokenWorkerThreads = CancellationTokenSource.Token;
        }

        protected abstract void CreateReadCommunicationThread();
        protected abstract void CreateWriteCommunicationThread();

        /// <summary>
        /// Worker loop for a read thread: it sleeps until a caller sets the ManualResetEvent, then
        /// runs one ReadWork pass with fresh state.
        /// </summary>
        protected void ReadThreadWork(CommunicationThread communicationThread)
        {
            // The loop ends once any one of these conditions fails, leaving the thread dead;
            // ReadDataAsync then recreates the main read thread on its next call.
            while (!disposePending && Device?.connected == true && DebugManager.IsPlaying)
            {
                try
                {
                    // The wait takes the token, so cancelling it throws OperationCanceledException
                    // and the thread ends even when no work was posted.
                    communicationThread.ManualResetEvent.Wait(CancellationTokenWorkerThreads);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                // CloseDeviceHandles sets the event after cancelling, so a thread woken that way
                // returns here instead of touching a handle that is being disposed.
                if(CancellationTokenWorkerThreads.IsCancellationRequested ||
                    !communicationThread.UsbCommunicationHandle.HandleIsValid())
                    return;

                // Clearing keeps bytes from the previous read from passing validation; with the
                // any-report sentinel, ValidationFunc accepts any nonzero Buffer[1].
                lock (communicationThread.Buffer)
                {
                    Array.Clear(communicationThread.Buffer, 0, communicationThread.Buffer.Length);
                }
                // The result starts as ErrorUnknown, so a pass that never sets it is reported on
                // timeout as TimeoutUnknown.
                communicationThread.ByteCount = 0;
                communicationThread.CommunicationResult = CommunicationResult.ErrorUnknown;

                communicationThread.TimeLastStartOfUse = DateTime.Now;

                // TimeLastStartOfUse is stamped just before this; IsQueueEmptyAndTasksDone
                // compares it with the timeout to judge whether the thread is still busy.
                ReadWork(communicationThread);

                if (communicationThread.CommunicationResult == CommunicationResult.Success)
                    communicationThread.TimeLastSuccess = DateTime.Now;
            }
        }

        /// <summary>
        /// Same loop shape as ReadThreadWork, but the buffer is not cleared, because SendDataAsync
        /// has already put the outgoing bytes in it before setting the event.
        /// </summary>
        protected void WriteThreadWork(CommunicationThread communicationThread)
        {
            while (!disposePending && Device?.connected == true && DebugManager.IsPlaying)
            {
                // This wait takes no token; the thread only wakes on shutdown because
                // CloseDeviceHandles sets the event after cancelling.
                communicationThread.ManualResetEvent.Wait();

                if(CancellationTokenWorkerThreads.IsCancellationRequested ||
                    !communicationThread.UsbCommunicationHandle.HandleIsValid())
                    return;
                
                communicationThread.ByteCount = 0;
                communicationThread.CommunicationResult = CommunicationResult.ErrorUnknown;
                communicationThread.TimeLastStartOfUse = DateTime.Now;

                WriteWork(communicationThread);

                if (communicationThread.CommunicationResult == CommunicationResult.Success)
                    communicationThread.TimeLastSuccess = DateTime.Now;
            }
        }

        protected abstract void ReadWork(CommunicationThread communicationThread);
        protected abstract void WriteWork(CommunicationThread communicationThread);

        /// <summary>
        /// Does nothing while ReadCommunicationThread is still null; adds under the list's own lock
        /// because the read thread may be using the list at the same time.
        /// </summary>
        public void AddSecondaryValidationFuncToReadThread(Action<CommunicationThread> validationFunc)
        {
            var readThread = ReadCommunicationThread;
            if (readThread == null)
                return;

            lock (readThread.ValidationFuncSecondaryListLock)
            {
                readThread.ValidationFuncSecondaryList.Add(validationFunc);
            }
        }

        /// <summary>
        /// Reports idle only when nothing is being sent from the queue, both queues are empty, and
        /// neither worker looks busy.
        /// </summary>
        public override  bool IsQueueEmptyAndTasksDone()
        {
            if (isSendingFromQueue)
                return false;
            if (Queue.Count != 0)
                return false;
            if (UniqueReplacementQueue.Count != 0)
                return false;

            var now = DateTime.Now;
            var readTimeDiff =
                Math.Abs((now - ReadCommunicationThread.TimeLastStartOfUse).TotalMilliseconds);
            var writeTimeDiff =
                Math.Abs((now - WriteCommunicationThread.TimeLastStartOfUse).TotalMilliseconds);

            // A thread counts as busy only while its event is set and its last start lies within
            // the timeout. With a timeout of 100 ms, a read started 40 ms ago keeps this false,
            // while one started 150 ms ago is treated as done. Math.Abs makes a start stamp that
            // lies ahead of now count by its distance.
            if (ReadCommunicationThread.ManualResetEvent.IsSet && readTimeDiff < _timeoutTimeSpan.TotalMilliseconds ||
                WriteCommunicationThread.ManualResetEvent.IsSet &&
                writeTimeDiff < _timeoutTimeSpan.TotalMilliseconds)
                return false;

            return true;
        }


        /// <summary>
        /// The value unchecked((uint)-1), 0xFFFFFFFF, means any report. Then any nonzero Buffer[1]
        /// passes; otherwise Buffer[1] must equal the id, so expected 5 passes only when Buffer[1]
        /// is 5. Because Buffer[1] is a byte, ids above 255 other than the sentinel never match.
        /// </summary>
        protected bool ValidationFunc(CommunicationThread communicationThread, uint expectedIncomingReportId)
        {
            return expectedIncomingReportId != unchecked((uint) -1) &&
                   communicationThread.Buffer[1] == expectedIncomingReportId ||
                   expectedIncomingReportId == unchecked((uint) -1) && communicationThread.Buffer[1] != 0x0;
        }

        public override byte[] ReadData()
        {
            return ReadDataWithLoopAndRetries(expectedIncomingReportId: unchecked((uint) -1), retries: 0);
        }

        public override byte[] ReadDataWithRetries(int retries = 0, int timeout = 100)
        {
            return ReadDataWithLoopAndRetries(unchecked((uint) -1),
                retries: retries, timeout: timeout);
        }

        public override byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, int retries = 0, int gamepadId = 0, int timeout = 100)
        {
            // An enum value that converts to -1 becomes the any-report sentinel after the uint
            // cast.
            return ReadDataWithLoopAndRetries((uint)EnumUtil.EnumToInt(expectedIncomingReportId), retries, gamepadId, timeout);
        }

        public override byte[] ReadDataWithLoopAndRetries(uint expectedIncomingReportId = unchecked((uint) -1), int retries = 0, int gamepadId = 0, int timeout = 100)
        {
            return ReadDataWithLoopAndRetries(
                comThread => { return ValidationFunc(comThread, expectedIncomingReportId); }, (uint) retries, gamepadId, timeout);
        }

        /// <summary>
        /// Tries up to SetRetries(retries) reads and returns a fresh array of BufferSize + 1 bytes.
        /// If every attempt fails, the array comes back all zero.
        /// </summary>
        public override byte[] ReadDataWithLoopAndRetries(Func<CommunicationThread, bool> validationFunc, uint retries = 0,
            int gamepadId = 0, int timeout = 100)
        {
            var localBuffer = new byte[BufferSize + 1];

            retries = SetRetries(retries);
            // A nonzero gamepadId with no entry in the dictionary makes the indexer throw
            // KeyNotFoundException.
            var comThread = gamepadId == 0 ? ReadCommunicationThread : _gamepadCollectionThreadHandlerDict[gamepadId].CommunicationThread;

            for (var i = 0; i < retries; i++)
            {
                // A disconnect stops the retries and leaves the value 6 in byte 0 as the result.
                if (!Device.connected)
                {
                    localBuffer[0] = 6;
                    break;
                }

                var postedSuccess =
                    ReadDataAsync(comThread, validationFunc, timeout);

                // A read counts only if the worker signalled within the timeout and also reported
                // Success.
                if (!postedSuccess || comThread.CommunicationResult != CommunicationResult.Success)
                    continue;

                
                // This puts the result code in place of byte 0. The copy takes localBuffer.Length
                // bytes, so the thread buffer must hold at least BufferSize + 1 bytes.
                comThread.Buffer[0] = (byte) comThread.CommunicationResult;
                Array.Copy(comThread.Buffer, localBuffer, localBuffer.Length);
                break;
            }

            return localBuffer;
        }

        public override bool SendDataNoRead(byte[] outBytes, uint retries = 0)
        {
            return SendDataNoRead(outBytes, 100, retries);
        }

        /// <summary>
        /// Returns false at once when disconnected; otherwise it retries the write until one
        /// attempt returns true.
        /// </summary>
        public override bool SendDataNoRead(byte[] outBytes, int timeout, uint retries)
        {
            if (!Device.connected)
                return false;

            var returnVal = false;
            retries = SetRetries(retries);

            for (var i = 0; i < retries; i++)
            {
                returnVal = SendDataAsync(WriteCommunicationThread, outBytes, timeout);
                if (returnVal)
                    break;
            }

            return returnVal;
        }

        public override byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 5, int timeout = 100)
        {
            return SendDataWithReturn(outBytes, (uint)EnumUtil.EnumToInt(expectedIncomingReportId), retries, timeout);
        }

        public override byte[] SendDataWithReturn(byte[] outBytes, uint expectedIncomingReportId = unchecked((uint) -1), uint retries = 5, int timeout = 100)
        {
            return SendDataWithReturn(outBytes,
                communicationThread => { return ValidationFunc(communicationThread, expectedIncomingReportId); },
                retries, timeout);
        }

        /// <summary>
        /// Returns null when the device is disconnected at entry, but a buffer whose byte 0 is 6
        /// when it drops during the retries.
        /// </summary>
        public override byte[] SendDataWithReturn(byte[] outBytes, Func<CommunicationThread, bool> validationFunc,
            uint retries = 5, int timeout = 100)
        {
            if (!Device.connected)
                return null;

            // Sized to the read thread's buffer, so a successful exchange copies that whole
            // buffer.
            var localBuffer = new byte[ReadCommunicationThread.Buffer.Length];
            // Zero retries is raised to one, so at least one exchange is tried.
            retries = retries == 0 ? 1 : retries;

            for (var i = 0; i < retries; i++)
            {
                if (!Device.connected)
                {
                    localBuffer[0] = 6;
                    break;
                }

                var success = SendAndReadAsync(outBytes, localBuffer, validationFunc, timeout);

                // All three conditions must hold to stop early; otherwise the next round sends the
                // same bytes again and overwrites localBuffer.
                if (success && ReadCommunicationThread.CommunicationResult == CommunicationResult.Success && !RetryWrite)
                    break;
            }

            return localBuffer;
        }

        /// <summary>
        /// Does one write followed by the matching read, and writes a result code into inBuffer[0]
        /// on every path.
        /// </summary>
        protected virtual bool SendAndReadAsync(byte[] outBytes, byte[] inBuffer,
            Func<CommunicationThread, bool> validationFunc, int timeout)
        {
            // The read is posted without waiting, before the write goes out, and its completion is
            // waited for only after the write has finished.
            var readSuccessTask =
                ReadDataAsync(ReadCommunicationThread, validationFunc, timeout, false);

            // On a failed write only inBuffer[0] is filled, with the write thread's result code.
            if (!SendDataAsync(WriteCommunicationThread, outBytes, timeout))
            {
                SetCommunicationResult(WriteCommunicationThread, WriteCommunicationThread.ValidationFunc);
                lock (WriteCommunicationThread.Buffer)
                {
                    inBuffer[0] = WriteCommunicationThread.Buffer[0];
                }

                return false;
            }

            // Waits on _timeoutTimeSpan, which the calls above have just set to this call's
            // timeout.
            if (!ReadCommunicationThread.AutoResetEvent.WaitOne(_timeoutTimeSpan))
            {
                SetCommunicationResult(ReadCommunicationThread, ReadCommunicationThread.ValidationFunc);
                lock (ReadCommunicationThread.Buffer)
                {
                    inBuffer[0] = ReadCommunicationThread.Buffer[0];
                }

                // Resetting the event stops the read worker from starting another pass after the
                // one that timed out.
                ReadCommunicationThread.ManualResetEvent.Reset();

                return false;
            }

            // On success, byte 0 carries the result code and the rest is copied up to the shorter
            // of the two lengths.
            ReadCommunicationThread.Buffer[0] = (byte) ReadCommunicationThread.CommunicationResult;
            lock (ReadCommunicationThread.Buffer)
            {
                Array.Copy(ReadCommunicationThread.Buffer, inBuffer,
                    Math.Min(ReadCommunicationThread.Buffer.Length, inBuffer.Length));
            }

            return true;
        }


        /// <summary>
        /// Returns false when the thread is disposing or disposed, when a busy writer does not
        /// finish within 100 ms, or when the write itself times out.
        /// </summary>
        protected bool SendDataAsync(CommunicationThread communicationThread, byte[] outBytes, int timeout)
        {
            if (communicationThread.Disposed || communicationThread.Disposing)
                return false;

            // A dead write thread is recreated, and the local variable is pointed at the new
            // instance.
            if (communicationThread == WriteCommunicationThread && !communicationThread.Thread.IsAlive)
            {
                CreateWriteCommunicationThread();
                communicationThread = WriteCommunicationThread;
            }
                

            
            if (_timeoutTimeSpan.TotalMilliseconds != timeout)
                _timeoutTimeSpan = TimeSpan.FromMilliseconds(timeout);

            // A still-set event means the previous write has not finished, so this call first
            // waits up to 100 ms for it to signal.
            if (communicationThread.ManualResetEvent.IsSet)
            {
                // A false return from Reset fails the call right away.
                if (!communicationThread.AutoResetEvent.Reset())
                    return false;

                ErrorInformer.AddErrorMessage(Device.GetDeviceName()+ " | Device communicator waiting for writer to be ready");
                timeWaitForWriter = DateTime.Now;
                if (!communicationThread.AutoResetEvent.WaitOne(100))
                {
                    ErrorInformer.AddErrorMessage(Device.GetDeviceName()+ " | Device communicator writer did not become ready");
                    return false;
                }
                timeWaitForWriterTimeSpan = DateTime.Now - timeWaitForWriter;
                ErrorInformer.AddErrorMessage(
                    $"{Device.GetDeviceName()} | Device communicator waited for writer for {timeWaitForWriterTimeSpan.TotalMilliseconds} ms | frame {DeviceRenderingDirector.FrameCount}");
            }

            if (ReplaceCommunicationBufferOnWrite)
                communicationThread.Buffer = outBytes;
            else
            {
                // Throws if outBytes is longer than the thread's buffer.
                Array.Copy(outBytes, communicationThread.Buffer, outBytes.Length);
                communicationThread.ByteCountToSend = outBytes.Length;
            }

            RetryWrite = false;
            communicationThread.AutoResetEvent.Reset();
            // The AutoResetEvent is reset before the worker is woken, so a signal left over from
            // an earlier write cannot be taken as this one's completion.
            communicationThread.ManualResetEvent.Set();

            timeWaitForWriter = DateTime.Now;
            var writeSuccess =
                communicationThread.AutoResetEvent.WaitOne(_timeoutTimeSpan);
            timeWaitForWriterTimeSpan = DateTime.Now - timeWaitForWriter;
            // Logs writes that come within 5 ms of the timeout; with a 100 ms timeout, any wait
            // longer than 95 ms is logged.
            if (timeWaitForWriterTimeSpan.TotalMilliseconds > _timeoutTimeSpan.TotalMilliseconds - 5)
                ErrorInformer.AddErrorMessage(
                    $"{Device.GetDeviceName()} | Device communicator write took {timeWaitForWriterTimeSpan.TotalMilliseconds} ms | frame {DeviceRenderingDirector.FrameCount}");
            
            
            if (writeSuccess)
                return true;

            // The result code goes into a private copy so the caller's array keeps its contents.
            if (ReplaceCommunicationBufferOnWrite && communicationThread.Buffer == outBytes)
                communicationThread.Buffer = (byte[]) outBytes.Clone();

            SetCommunicationResult(communicationThread, communicationThread.ValidationFunc);
            return false;
        }

        /// <summary>
        /// Stores the validator on the thread and wakes the worker. With waitForRead false it
        /// always returns false, and completion must be awaited by the caller.
        /// </summary>
        protected bool ReadDataAsync(CommunicationThread communicationThread, Func<CommunicationThread, bool> validationFunc,
            int timeout, bool waitForRead = true)
        {
            if (communicationThread.Disposed || communicationThread.Disposing)
                return false;

            if (communicationThread == ReadCommunicationThread && !communicationThread.Thread.IsAlive)
            {
                CreateReadCommunicationThread();
                communicationThread = ReadCommunicationThread;
            }

            if (_timeoutTimeSpan.TotalMilliseconds != timeout)
                _timeoutTimeSpan = TimeSpan.FromMilliseconds(timeout);

            communicationThread.ValidationFunc = validationFunc;
            communicationThread.AutoResetEvent.Reset();
            communicationThread.ManualResetEvent.Set();

            if (waitForRead)
            {
                if (communicationThread.AutoResetEvent.WaitOne(_timeoutTimeSpan))
                    return true;
                // On timeout, the validator just stored decides whether a late Success is kept.
                SetCommunicationResult(communicationThread, communicationThread.ValidationFunc);
            }

            return false;
        }

        /// <summary>
        /// Writes a result code only into Buffer[0] and leaves CommunicationResult unchanged.
        /// Success with a passing validator leaves the buffer as it is; Success with a failing or
        /// null validator becomes TimeoutUnknown. Each Error code maps to its Timeout counterpart,
        /// for example ErrorReceive to TimeoutReceive.
        /// </summary>
        protected static void SetCommunicationResult(CommunicationThread communicationThread, Func<CommunicationThread, bool> validationFunc)
        {
            var cr = communicationThread.CommunicationResult;
            if (cr == CommunicationResult.Success && validationFunc?.Invoke(communicationThread) == true)
                return;

            if(cr == CommunicationResult.ErrorSend)
                cr = CommunicationResult.TimeoutSend;
            else if(cr == CommunicationResult.ErrorReceive)
                cr = CommunicationResult.TimeoutReceive;
            else if(cr == CommunicationResult.ErrorException)
                cr = CommunicationResult.TimeoutException;
            else
                cr = CommunicationResult.TimeoutUnknown;

            communicationThread.Buffer[0] = (byte)cr;
            return;
        }

        /// <summary>
        /// The order matters: cancelling first means the threads woken by the Set calls see
        /// cancellation and return, and only after that are the threads and the gamepad handlers
        /// disposed.
        /// </summary>
        protected override void CloseDeviceHandles()
        {
            CancellationTokenSource.Cancel();

            ReadCommunicationThread.ManualResetEvent.Set();
            WriteCommunicationThread.ManualResetEvent.Set();

            ReadCommunicationThread.Dispose();
            WriteCommunicationThread.Dispose();

            foreach(var gamepadThreadHandler in _gamepadCollectionThreadHandlerDict)
                gamepadThreadHandler.Value.Dispose();
        
        }
    }
}
