using System;
using System.Runtime.InteropServices;
using System.Threading;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.Services.USBHandler;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Communicator for HID devices opened as Win32 files. Every write sends one output report
    /// of UBufferSize bytes; every read takes one input report and stores it from byte 1 of the
    /// thread buffer, after the result byte. Each gamepad collection has its own handle and reader.
    /// </summary>
    public class DeviceUsbCommunicatorHidV2 : DeviceUsbCommunicatorAsync
    {
        private readonly SafeFileHandle _writeHandle;
        private readonly SafeFileHandle _readHandle;

        protected override bool ReplaceCommunicationBufferOnWrite => false;

        public DeviceUsbCommunicatorHidV2(string usbPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint hidReportId,
            ISimSportsDevice device, uint bufferSize = 64, int queueSleepTime = 1, bool clearLedActionSet = true) :
            this(usbPath, writeHandle, readHandle, device, SimDeviceUsbConnectionType.Win32, bufferSize, queueSleepTime, clearLedActionSet)
        {
            CreateReadCommunicationThread();
            CreateWriteCommunicationThread();
        }

        /// <summary>
        /// For subclasses that reach their device another way. They pass null handles and create
        /// the communication threads once their own fields are set.
        /// </summary>
        protected DeviceUsbCommunicatorHidV2(string usbPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, ISimSportsDevice device,
            SimDeviceUsbConnectionType usbConnectionType, uint bufferSize, int queueSleepTime, bool clearLedActionSet) :
            base(usbPath, (SimSportsDevice) device, usbConnectionType, bufferSize, queueSleepTime, clearLedActionSet)
        {
            _writeHandle = writeHandle;
            _readHandle = readHandle;
        }

        /// <summary>
        /// Starts gamepadAction on its own thread and registers a reader for the collection, which
        /// ReadDataWithLoopAndRetries uses when given the collection number as gamepadId.
        /// </summary>
        public void CreateGamepadCollectionThread(Action gamepadAction, SafeFileHandle gamepadHandle, int gamepadId)
        {
            if (Device.connected == false || disposePending) return;
            if (_gamepadCollectionThreadHandlerDict.ContainsKey(gamepadId))
            {
                ErrorInformer.AddErrorMessage($"{Device.GetDeviceName()} | Gamepad collection {gamepadId} already has a reader");
                return;
            }

            var communicationThread = new CommunicationThread(ReadThreadWork, BufferSize + 1, gamepadId,
                new UsbCommunicationHandleSafeFileHandle(gamepadHandle, UBufferSize));
            var thread = new Thread(() => gamepadAction.Invoke());
            _gamepadCollectionThreadHandlerDict[gamepadId] = new GamepadThreadHandler(thread, communicationThread);
            thread.Start();
        }

        protected override void CreateReadCommunicationThread()
        {
            ReadCommunicationThread = ReplaceCommunicationThread(ReadCommunicationThread, ReadThreadWork, BufferSize + 1,
                () => new UsbCommunicationHandleSafeFileHandle(_readHandle, UBufferSize));
        }

        protected override void CreateWriteCommunicationThread()
        {
            WriteCommunicationThread = ReplaceCommunicationThread(WriteCommunicationThread, WriteThreadWork, BufferSize,
                () => new UsbCommunicationHandleSafeFileHandle(_writeHandle, UBufferSize));
        }

        /// <summary>
        /// A thread that ended is replaced by a new one over the same handle, with the same
        /// secondary validators. The old one must not be finalized, as that would close the handle.
        /// </summary>
        protected static CommunicationThread ReplaceCommunicationThread(CommunicationThread oldThread, Action<CommunicationThread> work,
            int bufferLength, Func<IUsbCommunicationHandle> createHandle)
        {
            if (oldThread == null)
                return new CommunicationThread(work, bufferLength, 0, createHandle());

            GC.SuppressFinalize(oldThread);
            var newThread = new CommunicationThread(work, bufferLength, oldThread.Id, oldThread.UsbCommunicationHandle);
            lock (oldThread.ValidationFuncSecondaryListLock)
            {
                newThread.ValidationFuncSecondaryList.AddRange(oldThread.ValidationFuncSecondaryList);
            }

            return newThread;
        }

        protected override void ReadWork(CommunicationThread communicationThread)
        {
            if (!ReadReport(communicationThread, BufferSize))
                CheckForDisconnection();
        }

        /// <summary>
        /// After a failed read or write: the Win32 errors invalid handle (6), device not connected
        /// (1167), operation aborted (995) and no such device (433) mean the device is gone, so it
        /// is marked disconnected and the workers and queues stop.
        /// </summary>
        private void CheckForDisconnection()
        {
            var error = Marshal.GetLastWin32Error();
            if (error != 6 && error != 1167 && error != 995 && error != 433)
                return;

            ErrorInformer.AddErrorMessage($"{Device.GetDeviceName()} | USB error {error} - device disconnected");
            Device.connected = false;
        }

        /// <summary>
        /// Reads one report of at most reportSize bytes through the thread's handle and stores it
        /// from byte 1 of the thread buffer, after the result byte. The secondary validators see
        /// every report. One that passes the request's validator completes the request: the worker
        /// is disarmed and the caller signalled. Any other leaves the request armed, so the worker
        /// reads the next one. Returns false when the handle could not read.
        /// </summary>
        internal static bool ReadReport(CommunicationThread communicationThread, int reportSize)
        {
            // The handle stores the report from byte 1 on.
            var report = new byte[reportSize + 1];
            uint bytesRead = 0;
            try
            {
                if (!communicationThread.UsbCommunicationHandle.ReadData(report, reportSize, ref bytesRead))
                {
                    communicationThread.CommunicationResult = CommunicationResult.ErrorReceive;
                    return false;
                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
                communicationThread.CommunicationResult = CommunicationResult.ErrorException;
                return false;
            }

            lock (communicationThread.Buffer)
            {
                Array.Copy(report, 1, communicationThread.Buffer, 1,
                    Math.Min(Math.Min(reportSize, (int) bytesRead), communicationThread.Buffer.Length - 1));
            }

            communicationThread.ByteCount = bytesRead;
            communicationThread.InvokeSecondaryValidationFunctions();

            if (communicationThread.ValidationFunc != null && !communicationThread.ValidationFunc(communicationThread))
            {
                communicationThread.CommunicationResult = CommunicationResult.ErrorReceive;
                return true;
            }

            communicationThread.CommunicationResult = CommunicationResult.Success;
            communicationThread.ManualResetEvent.Reset();
            communicationThread.AutoResetEvent.Set();
            return true;
        }

        /// <summary>
        /// Sends the posted bytes as one report, zero-padded to the buffer size. Only a completed
        /// write signals the caller; a failed one leaves it to time out as a send timeout.
        /// </summary>
        protected override void WriteWork(CommunicationThread communicationThread)
        {
            var buffer = communicationThread.Buffer;
            if (communicationThread.ByteCountToSend < buffer.Length)
                Array.Clear(buffer, communicationThread.ByteCountToSend, buffer.Length - communicationThread.ByteCountToSend);

            uint bytesWritten = 0;
            bool written;
            try
            {
                written = communicationThread.UsbCommunicationHandle.WriteData(buffer, buffer.Length, ref bytesWritten);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
                communicationThread.CommunicationResult = CommunicationResult.ErrorException;
                communicationThread.ManualResetEvent.Reset();
                return;
            }

            communicationThread.ByteCount = bytesWritten;
            communicationThread.CommunicationResult = written ? CommunicationResult.Success : CommunicationResult.ErrorSend;
            communicationThread.ManualResetEvent.Reset();
            if (written)
                communicationThread.AutoResetEvent.Set();
            else
                CheckForDisconnection();
        }
    }
}
