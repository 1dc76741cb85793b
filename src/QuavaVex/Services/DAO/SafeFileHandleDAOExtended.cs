/*
 * Runs a per-device worker loop that takes one piece of work per pass, and offers blocking send
 * and read helpers with timeouts and retries. Other threads queue actions: a FIFO primary queue, a
 * keyed replacement queue, and a single stored LED action. ExecuteActions picks from these in that
 * priority order, but first waits out any halt window and any direct send or firmware update. It
 * stops on disposal, on disconnection, or when DebugManager.IsPlaying is false. The I/O helpers
 * run Win32 reads and writes on a Task and wait up to a timeout. They report the outcome as a
 * status code in byte 0 of the returned buffer, and SetCommunicationResult rewrites that code when
 * the wait expires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.SimSportsDevices;
using Assets.Race_Hub_Scripts.Utils;
using Microsoft.Win32.SafeHandles;
using static QuavaVex.Services.USBHandler.Win32Native;

namespace QuavaVex.Services.DAO
{
    public class SafeFileHandleDAOExtended : SafeFileHandleDAO
    {
        private uint _HIDReportId = 0;
        public uint HIDReportId => _HIDReportId;

        public uint BufferSize
        {
            get => bufferSize;
            private set => bufferSize = value;
        }
        /// <summary>
        /// Report length passed to WriteFile and ReadFileManagedBuffer; receive buffers are
        /// allocated one byte larger than this.
        /// </summary>
        private uint bufferSize = 0;
        public int QueueSleepTime { get; }

        /// <summary>
        /// Set on every pass of ExecuteActions to the branch it is about to run, so other threads
        /// can see what the loop is doing.
        /// </summary>
        public QueueExecutionState QueueExecutionState { get; private set; }
        
        private SimDeviceType _type = SimDeviceType.None;
        private readonly List<Thread> _gamepadCollectionThreadsList = new List<Thread>();

        /// <summary>
        /// With _clearLedActionSet true (the constructor default), the LED action runs once per
        /// SendAllLeds call. With it false, the flag stays set and the action reruns on every pass
        /// where both queues are empty.
        /// </summary>
        private bool _ledActionSet = false;
        private bool _clearLedActionSet = false;
        private Action _ledAction = null;
        /// <summary>
        /// _stopwatch times ReadTask and the second stopwatch times Send_with_timeOut. Each is
        /// shared by every call of its method, so overlapping calls restart each other's timer.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private readonly Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Second-priority work: ExecuteActions takes from it only when the primary queue is empty.
        /// </summary>
        public readonly ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action> _uniqueReplacementQueue =
            new ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action>();

        private Action tempAction = null;
        /// <summary>
        /// Halt window start and length. Both start at their defaults, so the elapsed time always
        /// exceeds a zero length and no halt happens until HaltQueueExecutionForTime is called.
        /// </summary>
        private DateTime dateTimeAtHaltRequest;
        private float timeToHaltFor;
        /// <summary>
        /// While this is true, ExecuteActions keeps invoking _specifiedAction and does nothing
        /// else.
        /// </summary>
        private bool _executeSpecifiedAction = false;
        private Action _specifiedAction = null;

        public SafeFileHandleDAOExtended(string USBPath, 
            SafeFileHandle writeHandle, SafeFileHandle readHandle, 
            uint HIDReportId, SimSportsDevices.Devices.SimSportsDevice device, uint bufferSize = 64, int queueSleepTime = 1,
            bool clearLedActionSet = true)
            : base(USBPath, writeHandle, readHandle, device, bufferSize)
        {
            _HIDReportId = HIDReportId;
            BufferSize = bufferSize;
            QueueSleepTime = queueSleepTime;
            _clearLedActionSet = clearLedActionSet;
        }

        /// <summary>
        /// Ignored while disconnected. At a count above 500 the action is rejected with a logged
        /// message; for example, 501 rejects but 150 enqueues and logs a spam warning. The counts
        /// are read outside the lock, so under concurrent adds both limits are approximate.
        /// </summary>
        public void AddToQueue(Action action)
        {
            if (!_device.connected)
                return;
            if (queue.Count > 500)
            {
                ErrorInformer.AddMessageWithTrace($"DAO queue is over 500 long - action was not added to avoid queue overload - count {queue.Count}\n " + "Device: " + _device.GetDeviceUSBPath(), Environment.StackTrace);
                return;
            }
            // Locks on the queue itself, the same object ExecutePrimaryQueueAction locks when
            // dequeuing.
            lock (queue) queue.Enqueue(action);
            if (queue.Count > 100)
            {
                ErrorInformer.AddMessageWithTrace($"DAO queue is over 100 long - something might be spamming too much - count {queue.Count}", Environment.StackTrace);
            }
        }

        /// <summary>
        /// Like AddToQueue it drops the action while disconnected, but it has no size limit.
        /// </summary>
        public void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action)
        {
            if (!_device.connected)
                return;
            
            _uniqueReplacementQueue.Enqueue(command, action);
        }

        /// <summary>
        /// Nothing is queued: the action is stored for the lowest-priority branch of
        /// ExecuteActions, and a second call before it runs replaces the first.
        /// </summary>
        public void SendAllLeds(Action action)
        {
            _ledAction = action;
            _ledActionSet = true;
        }

        /// <summary>
        /// The action runs repeatedly and blocks all queue processing until
        /// UnsetExecuteSpecifiedAction clears the flag, so it must return on its own each time.
        /// </summary>
        public void SetExecuteSpecifiedAction(Action action)
        {
            _specifiedAction = action;
            _executeSpecifiedAction = true;
        }

        public void UnsetExecuteSpecifiedAction()
        {
            _executeSpecifiedAction = false;
        }
        
        /// <summary>
        /// Polls every millisecond. The disconnection and IsPlaying checks give it a way out, since
        /// IsQueueEmptyAndTasksDone stays false until some send or read task has been created.
        /// </summary>
        public void WaitForQueueToEmptyAndTasksToFinish()
        {
            while (!IsQueueEmptyAndTasksDone() && _device.connected && DebugManager.IsPlaying)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Starts a window of timeInSeconds from now in which ExecuteActions only reads and
        /// discards incoming data every 10 ms. A new call restarts the window, and a value of 0 or
        /// less ends it at once.
        /// </summary>
        public void HaltQueueExecutionForTime(float timeInSeconds)
        {
            dateTimeAtHaltRequest = DateTime.Now;
            timeToHaltFor = timeInSeconds;
        }

        /// <summary>
        /// Each call starts its own thread and records it so Dispose can join it. Finished threads
        /// stay in the list; joining them later returns at once.
        /// </summary>
        public void CreateGamepadCollectionThread(Action gamepadAction)
        {
            if(!_device.connected || disposePending)
                return;
            
            Thread thread = new Thread((a) =>
            {
                gamepadAction.Invoke();
            });
            
            lock (_gamepadCollectionThreadsList)
            {
                _gamepadCollectionThreadsList.Add(thread);
            }

            thread.Start();
        }

        /// <summary>
        /// disposePending is set first so ExecuteActions and both executors stop taking work and no
        /// new gamepad threads start. Each recorded thread then gets up to 15 ms before it is
        /// aborted; four live threads can add about 60 ms. The base disposes last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposePending = true;

                lock (_gamepadCollectionThreadsList)
                {
                    foreach (Thread thread in _gamepadCollectionThreadsList)
                    {
                        thread.Join(15);
                        if (thread.IsAlive)
                        {
                            thread.Abort();
                            ErrorInformer.AddErrorMessage(
                                "SafeFileHandleDAO disposal - wait for gamepad thread join took too long - ABORTING");
                        }
                    }
                }
                

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Priority is primary queue, then replacement queue, then LED override. For example, with
        /// one primary item queued and the LED flag set this returns PrimaryQueue, and the LED
        /// action waits until both queues are empty.
        /// </summary>
        private QueueExecutionState CheckExecutionState()
        {
            if (queue.Count > 0)
            {
                return QueueExecutionState.PrimaryQueue;
            }

            if (_uniqueReplacementQueue.Count > 0)
                return QueueExecutionState.ReplacementQueue;

            if (_ledActionSet)
                return QueueExecutionState.SendLedOverride;
            
            return QueueExecutionState.NoActions;
        }

        protected override void ExecuteActions()
        {
            while (true)
            {
                // The exit checks sit at the top of every pass, so the loop stops within one unit
                // of work after disposal, disconnection or leaving play mode.
                if (disposePending || _device?.connected == false)
                    return;

                if (!DebugManager.IsPlaying)
                    return;

                // With no halt requested, elapsed seconds since the default start are far above
                // the zero length, so this loop is skipped.
                while ((DateTime.Now - dateTimeAtHaltRequest).TotalSeconds < timeToHaltFor)
                {
                    //Always read next incoming LED - READ only, discard
                    ReadData();
                    
                    Thread.Sleep(10);
                }

                // Yields to direct sends from other threads and to firmware updates. It leaves the
                // wait when play stops, and the next pass then returns through the IsPlaying
                // check.
                while (isSendingDirect || SoftwareUpdate.SoftwareUpdateService.IsUpdatingFirmware)//Sending directly from outside of the thread - or updating firmware are prioritized - work go to sleep
                {
                    if (DebugManager.IsPlaying)
                    {
                        Thread.Sleep(1);
                    }
                    else
                        break;
                }
                
                while (_executeSpecifiedAction)
                {
                    _specifiedAction.Invoke();
                }
                
                QueueExecutionState = CheckExecutionState();

                // Each branch does at most one unit of work and then re-evaluates, so newly queued
                // primary work preempts the replacement queue on the very next pass.
                switch (QueueExecutionState)
                {
                    case QueueExecutionState.PrimaryQueue:
                        ExecutePrimaryQueueAction();
                        continue;

                    case QueueExecutionState.ReplacementQueue:
                        ExecuteFromReplacementQueue();
                        continue;

                    case QueueExecutionState.SendLedOverride:

                        _ledAction.Invoke();
                        // The flag stays set when _clearLedActionSet is false, which makes the LED
                        // action the idle-time default.
                        _ledActionSet = !_clearLedActionSet;
                        continue;

                    case QueueExecutionState.NoActions:
                        // The 1 ms sleep keeps the idle loop from spinning a core.
                        Thread.Sleep(1);
                        continue;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void ExecuteFromReplacementQueue()
        {
            // isSendingFromQueue marks an action in flight so IsQueueEmptyAndTasksDone reports
            // busy while it runs.
            isSendingFromQueue = true;
            if (disposePending || _device?.connected == false)
                return;
            
            Action action = _uniqueReplacementQueue.Dequeue();
            
            action?.Invoke();

            isSendingFromQueue = false;
        }

        private void ExecutePrimaryQueueAction()
        {
            if (disposePending || _device?.connected == false)
                return;

            isSendingFromQueue = true;
            Action action;
            // The count is rechecked under the lock because CheckExecutionState read it without
            // locking.
            lock (queue) action = queue.Count > 0 ? queue.Dequeue() : null;
            action?.Invoke();
            isSendingFromQueue = false;
        }
        

        /// <summary>
        /// Returns false while any queue holds items or an action is running, and also when neither
        /// task has been created yet. Otherwise it returns true only if every existing task
        /// RanToCompletion, so a faulted or canceled task counts as not done.
        /// </summary>
        public override bool IsQueueEmptyAndTasksDone()
        {
            if(isSendingFromQueue || queue.Count > 0 || _uniqueReplacementQueue.Count > 0)
                return false;
            
            var sendAndReceiveTaskStatus = sendAndReceiveTask?.Status;
            var sendTaskStatus = sendTask?.Status;

            if (sendTask == null && sendAndReceiveTask == null)
                return false;
            
            if (sendTask != null && sendTaskStatus != TaskStatus.RanToCompletion)
            {
                return false;
            }

            if (sendAndReceiveTask != null && sendAndReceiveTaskStatus != TaskStatus.RanToCompletion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A retries value of 0 is treated as 1. Each attempt calls ReadDataWithLoop, and a non-2
        /// status triggers ErrorTasks, but only when reading the shared handle. For example, with 3
        /// retries that all time out there are three reads, and the last buffer comes back with
        /// status 4 or 5. A disconnect before an attempt sets status 6 and stops.
        /// </summary>
        public byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId,
            SafeFileHandle readHandleOverride = null,
            int retries = 0) where T : Enum
        {
            byte[] inBuffer = new byte[bufferSize + 1];
            retries = retries == 0 ? 1 : retries;

            bool readhandleOverriden = readHandleOverride != null;
            
            for (int i = 0; i < retries; i++)
            {
                if (!_device.connected)
                {
                    inBuffer[0] = 6; //connection lost
                    break;
                }
                   
                
                inBuffer = ReadDataWithLoop((uint) expectedIncomingReportId.EnumToInt(), readHandleOverride);
                // Status 2 means a read succeeded, not that byte 1 matched. If the task ends
                // inside the wait on its own timeout, SetCommunicationResult is not run and a
                // mismatched report can still carry status 2.
                if (inBuffer[0] != 2)
                {
                    if(!readhandleOverriden)
                        ErrorTasks();
                    continue;
                }

                return inBuffer;
            }

            return inBuffer;
        }

        /// <summary>
        /// ReadTask runs on a pool task and the caller waits up to timeout ms. If the wait expires,
        /// SetCommunicationResult rewrites byte 0 while the task may still be writing into the same
        /// buffer.
        /// </summary>
        public byte[] ReadDataWithLoop(uint expectedIncomingReportId,
	        SafeFileHandle readHandleOverride = null,
	        int timeout = 100)
        {
	        byte[] inBuffer = new byte[bufferSize + 1];

	        SafeFileHandle readHandleActual = readHandleOverride ?? readHandle;
	        
	        if (readHandleOverride == null)
	        {
		        // Stored in sendAndReceiveTask so IsQueueEmptyAndTasksDone tracks reads on the
		        // shared handle.
		        sendAndReceiveTask = Task.Run(() =>
		        {
			        ReadTask(expectedIncomingReportId, inBuffer, readHandleActual, out _, timeout);
		        });

		        TimeSpan span = TimeSpan.FromMilliseconds(timeout);
		        if (!sendAndReceiveTask.Wait(span))
		        {
			        inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
		        }
	        }
	        else
	        {
		        // This local shadows the sendTask field, so reads on an override handle are not
		        // seen by IsQueueEmptyAndTasksDone.
		        var sendTask = Task.Run(() =>
		        {
			        ReadTask(expectedIncomingReportId, inBuffer, readHandleActual, out _, timeout);
		        });
		        
		        TimeSpan span = TimeSpan.FromMilliseconds(timeout);
		        if (!sendTask.Wait(span))
		        {
			        inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
		        }
	        }
	        
	        return inBuffer;
        }

        private void ReadTask(
	        uint expectedIncomingReportId,
	        byte[] inBuffer,
	        SafeFileHandle readHandleActual,
	        out uint bytesRead,
	        int timeout)
        {
	        bytesRead = 0;
	        
	        try
	        {
		        _stopwatch.Restart();
		        // Status 1 means reading is in progress; if the caller's wait expires while it is
		        // still 1, SetCommunicationResult turns it into 4.
		        inBuffer[0] = 1;

		        // Keeps reading reports until byte 1 carries the expected report id, the device
		        // disconnects, or timeout ms pass; reports with other ids are overwritten by the
		        // next read.
		        while (_device.connected && inBuffer[1] != expectedIncomingReportId &&
		               _stopwatch.ElapsedMilliseconds < timeout)
		        {
			        if (ReadFileManagedBuffer(readHandleActual, inBuffer,
				        bufferSize,
				        ref bytesRead, IntPtr.Zero))
			        {
				        // Byte 0 of the received data is overwritten with the status, while byte 1
				        // is left to be compared with the expected id.
				        inBuffer[0] = 2;
				        if (inBuffer[1] == expectedIncomingReportId)
					        _stopwatch.Stop();
			        }
			        else
			        {
				        uint win32ErrorCode = (uint) Marshal.GetLastWin32Error();

				        string errorSolution = ParseAndReactToWin32Error(win32ErrorCode);
				        ErrorInformer.AddErrorMessage(
					        $"SafeFileHandleDAO.ReadData \n" +
					        $"Read error from {usbPath}" +
					        $" with error Code: {win32ErrorCode} {errorSolution}");
				        // On a read failure the Win32 error is logged and the loop ends, leaving
				        // byte 0 at its last status.
				        _stopwatch.Stop();
				        break;
			        }
		        }
	        }
	        catch
	        {
		        // Status 7 becomes 8 if the caller's wait had already timed out.
		        inBuffer[0] = 7;
	        }
        }
        
        /// <summary>
        /// Returns null if disconnected on entry, and a retries value of 0 means a single attempt.
        /// Every attempt repeats the full write and read, with ErrorTasks called after each non-2
        /// result. As with reads, status 2 alone does not prove byte 1 matched.
        /// </summary>
        public byte[] SendDataWithReturn<T>(byte[] outBytes, 
            T expectedIncomingReportId,
            uint retries = 0, int timeout = 100) where T : Enum
        {
            if (!_device.connected)
                return null;

            byte[] inBuffer = new byte[bufferSize];
            retries = retries == 0 ? 1 : retries;
            
            for (int attempt = 0; attempt < retries; attempt++)
            {
                if (!_device.connected)
                {
                    inBuffer[0] = 6; //connection lost
                    break;
                }

                inBuffer = Send_with_timeOut(outBytes, (uint) expectedIncomingReportId.EnumToInt(), timeout);
                
                if (inBuffer[0] != 2)
                {
                    ErrorTasks();
                    continue;
                }

                return inBuffer;
            }

            return inBuffer;
        }
        
        /// <summary>
        /// The status moves 10 (before the write), then 1 (write done, reading), then 2 (a read
        /// succeeded). When the wait expires, SetCommunicationResult maps whichever stage was
        /// reached into a timeout code.
        /// </summary>
        protected virtual byte[] Send_with_timeOut(byte[] outBuffer, 
            uint expectedIncomingReportId, 
            int timeout)
        {
            if (!_device.connected)
                return null;

            byte[] inBuffer = new byte[bufferSize + 1];
            
            sendAndReceiveTask = Task.Run(() =>
            {
                uint bytesWritten = 0;
                uint bytesRead = 0;
                stopwatch.Restart();
                try
                {
                    inBuffer[0] = 10;
                    // Writes bufferSize bytes from outBuffer, so callers must pass at least that
                    // many bytes.
                    if (WriteFile(writeHandle, outBuffer, bufferSize,
                        ref bytesWritten, IntPtr.Zero))
                    {
                        inBuffer[0] = 1;

                        while (inBuffer[1] != expectedIncomingReportId && _device.connected &&
                               stopwatch.ElapsedMilliseconds < timeout)
                        {
                            if (ReadFileManagedBuffer(readHandle, inBuffer,
                                bufferSize,
                                ref bytesRead, IntPtr.Zero))
                            {
                                inBuffer[0] = 2;
                            }
                            else
                            {
                                uint win32ErrorCode = (uint) Marshal.GetLastWin32Error();

                                string errorSolution = ParseAndReactToWin32Error(win32ErrorCode);
                                ErrorInformer.AddErrorMessage(
                                    $"SafeFileHandleDAO.Send_with_timeOut \n" +
                                    $"Read error from {usbPath}" +
                                    $" with error Code: {win32ErrorCode} {errorSolution}");

                                // A read error stops the loop and keeps the current status, 1 or
                                // 2.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A write failure leaves status 10, which becomes 3 only if the caller's
                        // wait also times out.
                        uint win32ErrorCode = (uint) Marshal.GetLastWin32Error();

                        string errorSolution = ParseAndReactToWin32Error(win32ErrorCode);
                        ErrorInformer.AddErrorMessage(
                            $"SafeFileHandleDAO.Send_with_timeOut \n" +
                            $"Write error from {usbPath}" +
                            $" with error Code: {win32ErrorCode} {errorSolution}");
                    }
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                    inBuffer[0] = 7;
                }

                stopwatch.Stop();
            });

            TimeSpan span = TimeSpan.FromMilliseconds(timeout);
            // Waits for the whole write-and-read task for the same timeout the task uses
            // internally, so the wait can expire just before the task finishes.
            if (!sendAndReceiveTask.Wait(span))
            {
                inBuffer = SetCommunicationResult(inBuffer, expectedIncomingReportId);
            }

            return inBuffer;
        }
        
        /// <summary>
        /// Called only after a wait has expired. It passes through status 2 with the matching id
        /// and otherwise maps the in-flight code: 10 to 3, 1 to 4, 7 to 8, and anything else to 5.
        /// For example, a task stuck before writing (10) yields 3.
        /// </summary>
        protected static byte[] SetCommunicationResult(byte[] inBuffer, uint expectedIncomingReportId)
        {
            //if result is as expected (retried or not), return
            if (inBuffer[0] == 2 && inBuffer[1] == expectedIncomingReportId)
                return inBuffer; 

            if (inBuffer[0] == 10)
            {
                //Timeout while sending data
                inBuffer[0] = 3;
            }
            else if (inBuffer[0] == 1)
            {
                //didn't receive expected packet in time
                inBuffer[0] = 4;
            }
            else if (inBuffer[0] == 7)
            {
                //Crashed during IO operation
                inBuffer[0] = 8;
            }
            else
            {
                //Collection task timeout
                inBuffer[0] = 5;
            }

            return inBuffer;
        }
    }
}
