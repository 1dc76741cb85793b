/*
 * Runs a background thread per instance, started in the constructor, that sends queued actions to
 * a USB device. On each pass the thread picks the next entry from a list of hosted communicators,
 * which begins with this instance. For that entry it runs one primary FIFO action, or else one
 * replacement-queue action, or else the stored LED action. Callers steer the thread through shared
 * flags: a timed halt, pauses for direct sends and firmware updates, a looping specified action,
 * and syncing. Subclasses supply the read, send and handle-closing methods, and Dispose stops the
 * thread with bounded waits before handles close.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services.DAO.DataObjects;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices;
using Assets.Race_Hub_Scripts.Utils;
using JetBrains.Annotations;
using UnityEngine;
using CommunicationThread = QuavaVex.Services.DAO.DataObjects.CommunicationThread;

namespace QuavaVex.Services.DAO
{
	public abstract class DeviceUsbCommunicator : IDisposable
	{
		/// <summary>
		/// Default timeout in milliseconds for the read and send overloads below.
		/// </summary>
		public const int DefaultTimeoutMs = 100;
		protected SimDeviceType _type = SimDeviceType.None;
		/// <summary>
		/// Second-priority queue, used only when the chosen communicator's primary Queue is empty.
		/// </summary>
		protected ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action> UniqueReplacementQueue = new ConcurrentUniqueReplacementQueue<UniqueReplacementQueueCommand, Action>();
		/// <summary>
		/// Holds this instance, added in the constructor, plus any hosted communicators, so one
		/// execution thread can serve several devices in turn.
		/// </summary>
		private readonly List<DeviceUsbCommunicator> hostedDeviceCommunicators = new List<DeviceUsbCommunicator>();
		private readonly List<Thread> _gamepadCollectionThreadsList = new List<Thread>();
		protected readonly CancellationTokenSource CancellationTokenSourceQueueExecutionThread = new CancellationTokenSource();
		protected string usbPath;
		public readonly SimSportsDevice Device;
		protected Thread thread;
		protected ConcurrentQueue<Action> Queue;
		private DeviceUsbCommunicator currentCommunicatorToExecuteFrom;
		protected Task sendTask;
		protected Task sendAndReceiveTask;
		protected Task readTask;
		private bool _ledActionSet;
		/// <summary>
		/// When true, the LED action is sent once and then cleared; when false it stays set and is
		/// resent whenever nothing else is pending.
		/// </summary>
		private bool _clearLedActionSet;
		private Action _ledAction;
		private Action tempAction;
		/// <summary>
		/// Together with timeToHaltFor, defines a window in which queued execution is held back.
		/// </summary>
		private DateTime dateTimeAtHaltRequest;
		private float timeToHaltFor;
		private bool _executeSpecifiedAction;
		private Action _specifiedAction;
		public bool isSendingFromQueue;
		public bool isSendingDirect;
		public bool isSyncing;
		protected bool disposed;
		protected bool disposePending;
		protected CancellationToken CancellationTokenQueueExecutionThread;
		/// <summary>
		/// Round-robin position in hostedDeviceCommunicators; it is incremented before use, so with
		/// a single entry it wraps to 0 on every pass.
		/// </summary>
		private int LastHostedDeviceIndex;
		private bool CheckedOwnQueues;
		public int BufferSize { get; protected set; }
		public uint UBufferSize { get; protected set; }
		public int PayloadSize { get; protected set; }

		public bool ExecutionThreadPaused { get; private set; }
		public QueueExecutionState QueueExecutionState { get; private set; }
		public int QueueSleepTime { get; }
		public bool LedActionSet => _ledActionSet;

		/// <summary>
		/// Starts the execution thread at the end, after Queue, the token and the hosted list it
		/// reads have been set.
		/// </summary>
		public DeviceUsbCommunicator([NotNull]string usbPath, SimSportsDevice device, int queueSleepTime = 1, bool clearLedActionSet = true)
		{
			this.usbPath = usbPath;
			Device = device;
			QueueSleepTime = queueSleepTime;
			_clearLedActionSet = clearLedActionSet;
			Queue = new ConcurrentQueue<Action>();
			hostedDeviceCommunicators.Add(this);
			CancellationTokenQueueExecutionThread = CancellationTokenSourceQueueExecutionThread.Token;
			thread = new Thread(ExecuteActions);
			thread.Start();
		}

		/// <summary>
		/// The added communicator's queues and LED action become candidates on this instance's
		/// execution thread.
		/// </summary>
		public void AddHostedDevice(DeviceUsbCommunicator communicator)
		{
			hostedDeviceCommunicators.Add(communicator);
		}

		public void RemoveHostedDevice(DeviceUsbCommunicator communicator)
		{
			if (!hostedDeviceCommunicators.Contains(communicator)) return;
			hostedDeviceCommunicators.Remove(communicator);
		}

		public virtual void AddToQueue(Action action)
		{
			// Actions are dropped silently while the device is disconnected.
			if (Device.connected == false) return;
			// Over 500 the action is rejected and reported; from 101 to 500 it is enqueued but a
			// warning is logged on every add. For example, with 100 queued an add makes 101 and
			// logs a warning.
			if (Queue.Count > 500)
			{
				ErrorInformer.AddMessageWithTrace($"DeviceCommunication queue is over 500 long - action was not added to avoid queue overload - count {Queue.Count}\n " + $"Device: {Device.GetDeviceName()}", Environment.StackTrace);
				return;
			}

			Queue.Enqueue(action);
			if (Queue.Count > 100)
			{
				ErrorInformer.AddMessageWithTrace($"DeviceCommunication queue is over 100 long - something might be spamming too much - count {Queue.Count}" + $"Device: {Device.GetDeviceName()}", Environment.StackTrace);
			}
		}

		public virtual void AddToUniqueReplacementQueue(UniqueReplacementQueueCommand command, Action action)
		{
			if (Device.connected == false) return;
			UniqueReplacementQueue.Enqueue(command, action);
		}

		public void ClearQueue()
		{
			while (Queue.TryDequeue(out _)) { }
		}

		public void ClearReplacementQueue()
		{
			UniqueReplacementQueue.Clear();
		}

		public int QueueCount()
		{
			return Queue.Count;
		}

		public int ReplacementQueueCount()
		{
			return UniqueReplacementQueue.Count;
		}

		/// <summary>
		/// Turning syncing on blocks the caller, polling every 50 ms, until no queued or direct
		/// send is running and no firmware update is in progress; turning it off returns at once.
		/// Always returns true.
		/// </summary>
		public bool SetSyncing(bool on)
		{
			isSyncing = on;
			if (on)
			{
				while (isSendingFromQueue || isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware)
				{
					Thread.Sleep(50);
				}
			}
			return true;
		}

		 public virtual void CreateGamepadCollectionThread(Action gamepadAction, int gamepadId)
        {
            if (Device.connected == false || disposePending) return;
            // Each call starts a new thread that runs the action once. Threads are kept in the
            // list so Dispose can join them; calls are refused when disconnected or while disposal
            // is pending.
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
		/// Advances the index with wraparound and removes null entries until it reaches a non-null
		/// one. For example, with 3 entries and index 2 it goes to 3, then wraps to 0.
		/// </summary>
		private void SetCommunicatorToExecuteFrom()
		{
			//always make surer the current index exists (if for some reason a communicator instance was disposed without removing it
			while (true)
			{
				LastHostedDeviceIndex++;
				if (LastHostedDeviceIndex >= hostedDeviceCommunicators.Count)
				{
					LastHostedDeviceIndex = 0;
				}

				if (hostedDeviceCommunicators[LastHostedDeviceIndex] == null)
				{
					hostedDeviceCommunicators.RemoveAt(LastHostedDeviceIndex);
				}
				else
				{
					break;
				}
			}

			if (hostedDeviceCommunicators.Count != 0)
				currentCommunicatorToExecuteFrom = hostedDeviceCommunicators[LastHostedDeviceIndex];
		}

		/// <summary>
		/// Called on the chosen communicator, so the priority order applies to that communicator's
		/// queues and LED state.
		/// </summary>
		private QueueExecutionState CheckExecutionState()
		{
			if (Queue.Count != 0)
				return QueueExecutionState.PrimaryQueue;

			if (UniqueReplacementQueue.Count != 0)
				return QueueExecutionState.ReplacementQueue;

			if (_ledActionSet)
				return QueueExecutionState.SendLedOverride;

			return QueueExecutionState.NoActions;
		}

		/// <summary>
		/// execute in order: 
		///		dequeue from primary queue, 
		///		dequeue from replacement queue
		///		send leds
		/// </summary>
		private void ExecuteActions()
		{
			while (true)
			{
				if (disposePending || disposed || Device == null)
				{
					break;
				}

				if (Device?.connected == false || CancellationTokenQueueExecutionThread.IsCancellationRequested) break;

				// The thread also ends when DebugManager.IsPlaying is false and does not restart
				// by itself.
				if (!DebugManager.IsPlaying)
					break;

				//halt queue execution for when we need to end activity immediately - used in case when we still have mass of FFB from game and we want to go back to the menu and stop all forces
				while ((DateTime.Now - dateTimeAtHaltRequest).TotalSeconds < timeToHaltFor)
                {
					// During a halt, device data is still read every 10 ms but nothing queued is
					// sent. A timeToHaltFor of 0 gives no halt.
					ReadData();
					Thread.Sleep(10);
				}

				//wait if we need full control of main thread
				while ((isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware) && DebugManager.IsPlaying)
				{
					// Lets other code see that the thread is parked; it is cleared once the pause
					// ends.
					ExecutionThreadPaused = true;
					Thread.Sleep(1);
				}

				if (ExecutionThreadPaused)
					ExecutionThreadPaused = false;

				// While set, the specified action runs back to back and holds up every queue until
				// UnsetExecuteSpecifiedAction. Exceptions are logged and the loop continues.
				while (_executeSpecifiedAction)
				{
					try
					{
						_specifiedAction.Invoke();
					}
					catch (Exception e)
					{
						ErrorInformer.AddException(e);
					}
				}


				SetCommunicatorToExecuteFrom();
				// set which queue to use
				QueueExecutionState = currentCommunicatorToExecuteFrom.CheckExecutionState();

				// execute from appropriate queue
				try
				{
					switch (QueueExecutionState)
					{
						case QueueExecutionState.PrimaryQueue:
							ExecutePrimaryQueueAction();
							break;
						case QueueExecutionState.ReplacementQueue:
							ExecuteFromReplacementQueue();
							break;
						case QueueExecutionState.SendLedOverride:
							ExecuteLedAction();
							break;
						case QueueExecutionState.NoActions:
							// Idle passes sleep 1 ms and skip the error handling below.
							Thread.Sleep(1);
							continue;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
				catch (Exception e)
				{
					// A failing action is logged and the loop goes on to the next pass.
					ErrorInformer.AddErrorMessage($"Error while executing from queue of device {currentCommunicatorToExecuteFrom.Device.GetDeviceName()}");
					ErrorInformer.AddException(e);
				}
			}

		}

		protected void ExecuteFromReplacementQueue()
		{
			// The guard checks this instance's state, while the action comes from
			// currentCommunicatorToExecuteFrom.
			if (disposePending || Device?.connected == false) return;
			// SetSyncing and IsQueueEmptyAndTasksDone read this flag; the finally resets it even
			// if the action throws.
			isSendingFromQueue = true;
			try
			{
				currentCommunicatorToExecuteFrom.UniqueReplacementQueue.Dequeue()?.Invoke();
			}
			finally
			{
				isSendingFromQueue = false;
			}
		}

		protected void ExecutePrimaryQueueAction()
		{
			if (disposePending || Device?.connected == false) return;
			isSendingFromQueue = true;
			try
			{
				// Null entries are dequeued and skipped.
				if (currentCommunicatorToExecuteFrom.Queue.TryDequeue(out Action action) && action != null)
					action.Invoke();
			}
			finally
			{
				isSendingFromQueue = false;
			}
		}

		private void ExecuteLedAction()
		{
			currentCommunicatorToExecuteFrom._ledAction.Invoke();
			// With _clearLedActionSet true (the default), one send clears the flag; otherwise the
			// LED action repeats whenever that communicator has nothing else queued.
			currentCommunicatorToExecuteFrom._ledActionSet = !currentCommunicatorToExecuteFrom._clearLedActionSet;
		}

		/// <summary>
		/// Returns true only when no queued send is running, both queues are empty, and each of the
		/// three tasks is null or RanToCompletion, Faulted or Canceled.
		/// </summary>
		public virtual bool IsQueueEmptyAndTasksDone()
		{
			if (isSendingFromQueue) return false;
			if (Queue.Count != 0 || UniqueReplacementQueue.Count != 0) return false;
			var sendAndReceiveTaskStatus = sendAndReceiveTask?.Status;
			var sendTaskStatus = sendTask?.Status;
			var readTaskStatus = readTask?.Status;

			//if task is done or does not exist - it counts as done
			if (sendTask == null || sendTaskStatus == TaskStatus.RanToCompletion || sendTaskStatus == TaskStatus.Faulted || sendTaskStatus == TaskStatus.Canceled)
				if (sendAndReceiveTask == null || sendAndReceiveTaskStatus == TaskStatus.RanToCompletion || sendAndReceiveTaskStatus == TaskStatus.Faulted || sendAndReceiveTaskStatus == TaskStatus.Canceled)
					if (readTask == null || readTaskStatus == TaskStatus.RanToCompletion || readTaskStatus == TaskStatus.Faulted || readTaskStatus == TaskStatus.Canceled)
						return true;

			return false;
		}

		/// <summary>
		/// Only the latest action is kept, so repeated calls before the thread sends replace the
		/// earlier one.
		/// </summary>
		public virtual void SendAllLeds(Action action)
		{
			_ledAction = action;
			_ledActionSet = true;
		}

		public virtual void SetExecuteSpecifiedAction(Action action)
		{
			_specifiedAction = action;
			_executeSpecifiedAction = true;
		}
		public virtual void UnsetExecuteSpecifiedAction()
		{
			_executeSpecifiedAction = false;
		}

		/// <summary>
		/// Polls every 1 ms and also stops waiting on disconnect or when DebugManager.IsPlaying
		/// becomes false.
		/// </summary>
		public virtual void WaitForQueueToEmptyAndTasksToFinish()
		{
			while (!IsQueueEmptyAndTasksDone() && Device.connected && DebugManager.IsPlaying)
			{
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// The window is measured from this call, so a new call restarts it and replaces its
		/// length.
		/// </summary>
		public virtual void HaltQueueExecutionForTime(float timeInSeconds)
		{
			dateTimeAtHaltRequest = DateTime.Now;
			timeToHaltFor = timeInSeconds;
		}
		
		public abstract byte[] ReadData();
		public abstract byte[] ReadDataWithRetries(int retries = 0, int timeout = DefaultTimeoutMs);
		public abstract byte[] ReadDataWithLoopAndRetries<T>(T expectedIncomingReportId, int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs) where T : Enum;
		public abstract byte[] ReadDataWithLoopAndRetries(uint expectedIncomingReportId = uint.MaxValue, int retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs);
		public abstract byte[] ReadDataWithLoopAndRetries(Func<CommunicationThread, bool> validationFunc, uint retries = 0, int gamepadId = 0, int timeout = DefaultTimeoutMs);

		public abstract bool SendDataNoRead(byte[] outBytes, uint retries = 0);
		public abstract bool SendDataNoRead(byte[] outBytes, int timeout, uint retries);
        public abstract byte[] SendDataWithReturn<T>(byte[] outBytes, T expectedIncomingReportId, uint retries = 5, int timeout = DefaultTimeoutMs) where T : Enum;
		public abstract byte[] SendDataWithReturn(byte[] outBytes, uint expectedIncomingReportId = uint.MaxValue, uint retries = 5, int timeout = DefaultTimeoutMs);
		public abstract byte[] SendDataWithReturn(byte[] outBytes, Func<CommunicationThread, bool> validationFunc, uint retries = 5, int timeout = DefaultTimeoutMs);
		/// <summary>
		/// Maps 0 to 1 and leaves other values unchanged.
		/// </summary>
		protected uint SetRetries(uint retries)
		{
			return retries == 0 ? 1 : retries;
		}

		protected bool IsDisposingOrDeviceDisconnected()
		{
			if (disposePending) return true;
			return Device?.connected != true; //return positive if disposing or if device is disconnected or null
		}

		#region Disposal

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Setting disposePending first makes the execution loop and CreateGamepadCollectionThread
		/// stop. The queues and LED state are then cleared, the thread is waited on for up to 1200
		/// ms and each gamepad thread for 15 ms. Threads still alive are logged, not stopped.
		/// CloseDeviceHandles also runs when disposing is false, and a second call does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					disposePending = true;
					ClearQueue();
					UniqueReplacementQueue.Clear();
					_ledActionSet = false;
					_ledAction = null;
					CancellationTokenSourceQueueExecutionThread.Cancel();
					thread.Join(1200);
					if (thread.IsAlive)
					{
						ErrorInformer.AddErrorMessage(
							"DeviceCommunicator disposal - wait for thread join took too long - thread will be left to finish naturally to prevent memory corruption");
					}

					lock (_gamepadCollectionThreadsList)
					{
						foreach (var threadInstance in _gamepadCollectionThreadsList)
						{
							threadInstance.Join(15);
							if (threadInstance.IsAlive)
							{
								ErrorInformer.AddErrorMessage(
									"DeviceCommunicator disposal - wait for gamepad thread join took too long - leaving to finish naturally to prevent memory corruption");
							}
						}
					}

					// Reset after the waits, once the threads have stopped or been left to finish.
					disposePending = false;
				}


				CloseDeviceHandles();
			}
			disposed = true;
		}

		protected abstract void CloseDeviceHandles();
		#endregion



	}
}
