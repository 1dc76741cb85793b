/*
 * Wraps a pair of Win32 file handles to a USB device and coordinates traffic to it. Callers either
 * enqueue actions, which a worker thread started by the constructor runs one at a time, or call
 * the send and read methods directly. Those methods run the native call on a Task and wait up to
 * 1000 ms, and byte 0 of the returned buffer is set to a CommunicationResult status. Failed
 * attempts call ErrorTasks, which reopens both handles from usbPath before any retry. The
 * isSyncing, isSendingFromQueue and isSendingDirect flags and the firmware-update flag decide when
 * the worker may drain the queue, and Dispose stops the worker before closing the handles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using QuavaVex.Services.SoftwareUpdate;
using QuavaVex.Services.USBHandler;
using RenroTorDevice = QuavaVex.SimSportsDevices.Devices.SimSportsDevice;
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO {
	/// <summary>
	/// this class is meant to manage the handles and is based on the safe file handle 
	/// </summary>
	public class SafeFileHandleDAO : ISafeFileHandleDAO {
		/// <summary>
		/// the path to the USB device
		/// </summary>
		protected string usbPath;
        
		/// <summary>
		/// our write handle
		/// </summary>
		protected SafeFileHandle writeHandle;
        
		/// <summary>
		/// our read handle
		/// </summary>
		protected SafeFileHandle readHandle;

		/// <summary>
		/// reference to device
		/// </summary>
		protected readonly RenroTorDevice _device;
		/// <summary>
		/// Runs ExecuteActions from construction until Dispose joins or aborts it.
		/// </summary>
		private  Thread thread;
		/// <summary>
		/// Shared between callers and the worker thread; Enqueue, Dequeue and Clear lock on it.
		/// </summary>
		public  Queue<Action> queue;
		/// <summary>
		/// sendTask is the latest write from Send_Async_with_timeOut. sendAndReceiveTask is the
		/// latest task from Send_with_timeOut or ReadData. IsQueueEmptyAndTasksDone inspects both.
		/// </summary>
		protected  Task sendTask;
		protected Task sendAndReceiveTask;
		protected  bool disposed = false;
		/// <summary>
		/// Polled by the worker. Setting it ends the loop before the next action, but not during
		/// the one already running.
		/// </summary>
		protected bool disposePending;
		
		/// <summary>
		/// These flags are read and written across threads without a lock.
		/// </summary>
		public bool isSyncing;
		public bool isSendingFromQueue;
		public bool isSendingDirect;

		public uint bufferSize { get; }

		/// <summary>
		/// bufferSize is the byte count passed to each native write and read. Receive buffers are
		/// one byte larger, e.g. 65 bytes with the default 64.
		/// </summary>
		public SafeFileHandleDAO(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, RenroTorDevice device, uint bufferSize = 64) {
			usbPath = USBPath;
			this.writeHandle = writeHandle;
			this.readHandle = readHandle;
			this._device = device;
			this.bufferSize = bufferSize;
			// 500 is only the starting capacity; the queue grows past it.
			queue = new Queue<Action>(500);
			thread = new Thread(ExecuteActions);
			thread.Start();
		}
		/// <summary>
		/// SetSyncing(true) blocks the caller, polling every 50 ms, until no queue drain, direct
		/// send or firmware update is running. isSyncing is set first so the worker starts no new
		/// drain meanwhile. SetSyncing(false) returns at once, and the result is true in both
		/// cases.
		/// </summary>
		public bool SetSyncing(bool on) {
			isSyncing = on;
			// wait until thread gracefully stopped
			if (on) {
				while (isSendingFromQueue || isSendingDirect || SoftwareUpdateService.IsUpdatingFirmware) {
					Thread.Sleep(50);
				}
			}
			return true;
		}

		protected virtual void ExecuteActions() {
			while (true) {
				if (disposePending) {
					break;
				}
				
				// A drain starts only when actions are waiting and neither a firmware update nor
				// syncing is active.
				if (queue.Count > 0 && !SoftwareUpdateService.IsUpdatingFirmware && !isSyncing) {
					isSendingFromQueue = true;
					//wait until direct sending is done
					while (isSendingDirect) {
						Thread.Sleep(1);
					}

					//execute task
					while (queue.Count > 0) {
						if (disposePending) {
							break;
						}
						try {
							Action action;
							// Count is checked again under the lock because Dispose may clear the
							// queue after the outer check; a null action is skipped.
							lock (queue) action = queue.Count > 0 ? queue.Dequeue() : null;
							action?.Invoke();
						}
						catch (Exception e) {
							ErrorInformer.AddErrorMessage(e.Message);
						}
						Thread.Sleep(1);
					}

					isSendingFromQueue = false;
				}
				else {
					// Idle polling interval while nothing can be sent.
					Thread.Sleep(5);
				}
			}
		}

		/// <summary>
		/// True only when no drain is running, the queue is empty, at least one task exists, and
		/// each task that exists RanToCompletion. For example, a completed sendTask with a null
		/// sendAndReceiveTask gives true; both null gives false; a Faulted task gives false.
		/// </summary>
		public virtual bool IsQueueEmptyAndTasksDone() {
			if (isSendingFromQueue)
				return false;
			if (queue.Count > 0)
				return false;

			TaskStatus? task1Status = sendAndReceiveTask?.Status;
			TaskStatus? task2Status = sendTask?.Status;
			
			if (sendTask == null && sendAndReceiveTask == null) {
				return false;
			}

			if ((sendTask == null || task2Status == TaskStatus.RanToCompletion) && (sendAndReceiveTask == null || task1Status == TaskStatus.RanToCompletion)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs the write and read on the calling thread with no timeout. Returns the buffer with
		/// byte 0 set to DONE on success, and null after a failed write or read.
		/// </summary>
		public byte[] SendSynchronousDataWithReturn(byte[] outbytes) {
			byte[] buf = new byte[bufferSize + 1];
			uint byteswritten = 0;
			uint bytesread = 0;
			buf[0] = (byte)USBHandler.CommunicationResult.UNDEFINED;
			if (USBHandler.Win32Native.WriteFile(this.writeHandle, outbytes, bufferSize, ref byteswritten, IntPtr.Zero)) {
				buf[0] = (byte)USBHandler.CommunicationResult.NO_RESPONSE;
				if (USBHandler.Win32Native.ReadFileManagedBuffer(this.readHandle, buf, this.bufferSize, ref bytesread, IntPtr.Zero)) {
					buf[0] = (byte)USBHandler.CommunicationResult.DONE;
					return buf;
				}
				else {
					uint errorWrite = (uint)Marshal.GetLastWin32Error();
					string result = ParseAndReactToWin32Error(errorWrite);
					ErrorInformer.AddErrorMessage(
						$"SafeFileHandleDAO - Read error from {usbPath}: {errorWrite} {result}");
				}
			}
			else {
				uint errorWrite = (uint)Marshal.GetLastWin32Error();
				string result = ParseAndReactToWin32Error(errorWrite);
				ErrorInformer.AddErrorMessage(
					$"SafeFileHandleDAO - Write error from {usbPath}: {errorWrite} {result}");
			}
			return null;
		}



		/// <summary>
		/// Standard dispose pattern; SuppressFinalize skips the finalizer once cleanup has run.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Success is captured by the task. If the write hasn't finished within 1000 ms, false is
		/// returned while the write may still be running. An exception in the write also yields
		/// false.
		/// </summary>
		private bool Send_Async_with_timeOut(byte[] OUTBuffer) {
			bool Success = false;
			sendTask = Task.Run(() => {
				uint bytesWritten = 0;
				try {
					Success = USBHandler.Win32Native.WriteFile(writeHandle, OUTBuffer, bufferSize,
						ref bytesWritten,
						IntPtr.Zero);
				}
				catch {
					Success = false;
				}
			});
			TimeSpan timeSpan = TimeSpan.FromMilliseconds(1000);
			sendTask.Wait(timeSpan);
			return Success;
		}

		/// <summary>
		/// Returns false without writing when the device is marked disconnected. retries counts
		/// extra attempts: retries = 2 allows up to 3 writes, with ErrorTasks after each failure,
		/// including the last.
		/// </summary>
		public bool SendDataNoRead(byte[] outBytes, int retries = 0) {
			if (!_device.connected)
				return false;
			bool Success = Send_Async_with_timeOut(outBytes);
			if (!Success) {
				ErrorTasks();
				for (int i = 0; i < retries; i++) {
					Success = Send_Async_with_timeOut(outBytes);
					if (Success) {
						break;
					}
					ErrorTasks();
				}
			}

			return Success;
		}

		
		/// <summary>
		/// When the device is marked disconnected, a zero-filled buffer is returned without
		/// writing.
		/// </summary>
		private byte[] Send_with_timeOut(byte[] OUTBuffer) {
			byte[] INBuffer = new byte[bufferSize+1];
			if (!_device.connected)
				return INBuffer;
			// Byte 0 moves from UNDEFINED to NO_RESPONSE to DONE, recording how far the task got.
			sendAndReceiveTask = Task.Run(() => {
				uint byteswritten = 0;
				uint bytesread = 0;
				try {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.UNDEFINED;
					if (USBHandler.Win32Native.WriteFile(writeHandle, OUTBuffer, bufferSize, ref byteswritten, IntPtr.Zero)) {
						INBuffer[0] = (byte)USBHandler.CommunicationResult.NO_RESPONSE;
						if(USBHandler.Win32Native.ReadFileManagedBuffer(this.readHandle, INBuffer, this.bufferSize, ref bytesread, IntPtr.Zero)) {
							INBuffer[0] = (byte)USBHandler.CommunicationResult.DONE;
						}
						else {
							uint error = (uint)Marshal.GetLastWin32Error();
							string result = ParseAndReactToWin32Error(error);
							ErrorInformer.AddMessageWithTrace(
								$"SafeFileHandleDAO.Send_with_timeOut \nRead error from {usbPath} with error Code: {error} {result}",
								Environment.StackTrace);
						}
					}
					else {
						uint errorWrite = (uint)Marshal.GetLastWin32Error();
						string result = ParseAndReactToWin32Error(errorWrite);
						ErrorInformer.AddMessageWithTrace(
							$"SafeFileHandleDAO.Send_with_timeOut \nWrite error from {usbPath}with error Code: {errorWrite} {result}",
							Environment.StackTrace);
					}
				}
				catch {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.EXCEPTION_ON_SEND;
				}
			});
			TimeSpan timeSpan = TimeSpan.FromMilliseconds(1000);
			// On timeout, a DONE reply whose byte 1 echoes the command byte still counts as
			// success. Otherwise the last stage reached becomes a task error: UNDEFINED gives
			// TASK_ERROR_SENDING, NO_RESPONSE gives TASK_ERROR_RECEIVING, EXCEPTION_ON_SEND gives
			// TASK_ERROR_EXCEPTION, and anything else gives TASK_ERROR_UNCATEGORISED.
			if (!sendAndReceiveTask.Wait(timeSpan)) {

				if (INBuffer[0] == (byte)USBHandler.CommunicationResult.DONE && INBuffer[1] == OUTBuffer[0]) {
					return INBuffer;
				}

				if (INBuffer[0] == (byte)USBHandler.CommunicationResult.UNDEFINED) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_SENDING;
				}
				else if (INBuffer[0] == (byte)USBHandler.CommunicationResult.NO_RESPONSE) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_RECEIVING;
				}
				else if (INBuffer[0] == (byte)USBHandler.CommunicationResult.EXCEPTION_ON_SEND) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_EXCEPTION;
				}
				else {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_UNCATEGORISED;
				}
				
				// Logs the first five command bytes, so OUTBuffer needs at least five.
				// BitConverter gives "AA-BB-…", which becomes "AA,BB,…".
				byte[] bytes = new byte[5];
				for (int i = 0; i < bytes.Length; i++) {
					bytes[i] = OUTBuffer[i];
				}
				
				ErrorInformer.AddMessageWithTrace("SafeFileHandleDAO - Com error " + (USBHandler.CommunicationResult)INBuffer[0] +
				                                  "\n Command data: " +
				                                  BitConverter.ToString(bytes).Replace('-', ','),
					Environment.StackTrace);
				return INBuffer;
			}
			return INBuffer;
		}

		/// <summary>
		/// Success means byte 0 is DONE and byte 1 echoes outBytes[0]. With retries = 1, a failed
		/// first call runs ErrorTasks and then sends once more; if that fails too, ErrorTasks runs
		/// again and the failing buffer is returned.
		/// </summary>
		public byte[] SendDataWithReturn(byte[] outBytes, int retries = 0) {
			byte[] INBuffer = Send_with_timeOut(outBytes);
			if (INBuffer[0] != (byte)USBHandler.CommunicationResult.DONE ||
			    INBuffer[1] != outBytes[0]) {
				ErrorTasks();

				for (int i = 0; i < retries; i++) {
					INBuffer = Send_with_timeOut(outBytes);
					if (INBuffer[0] != (byte)USBHandler.CommunicationResult.DONE ||
					    INBuffer[1] != outBytes[0]) {
						ErrorTasks();
						continue;
					}
					return INBuffer;
				}
			}

			return INBuffer;
		}

		/// <summary>
		/// Here retries is the total number of reads. With retries = 0 no read happens and a
		/// zero-filled buffer is returned. Each failed read calls ErrorTasks.
		/// </summary>
		public virtual byte[] ReadDataWithRetries(int retries = 0) {
			byte[] INBuffer = new byte[bufferSize+1];
			for (int i = 0; i < retries; i++) {
				INBuffer = ReadData();
				if (INBuffer[0] != (byte)USBHandler.CommunicationResult.DONE) {
					ErrorTasks();
					continue;
				}
				return INBuffer;
			}

			return INBuffer;
		}

		/// <summary>
		/// Same wait and timeout status mapping as Send_with_timeOut, without a write and without
		/// an echo check.
		/// </summary>
		public virtual byte[] ReadData() {
			byte[] INBuffer = new byte[bufferSize+1];
			sendAndReceiveTask = Task.Run(() => {
				uint bytesread = 0;
				try {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.NO_RESPONSE;
					if (USBHandler.Win32Native.ReadFileManagedBuffer(this.readHandle, INBuffer, this.bufferSize, ref bytesread, IntPtr.Zero)) {
						INBuffer[0] = (byte)USBHandler.CommunicationResult.DONE;
					}
					else {
						uint errorRead = (uint)Marshal.GetLastWin32Error();
						string result = ParseAndReactToWin32Error(errorRead);
						ErrorInformer.AddErrorMessage($"SafeFileHandleDAO.ReadData \nRead error from {usbPath} with error Code: {errorRead} {result}");
					}
				}
				catch {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.EXCEPTION_ON_SEND;
				}
			});
			TimeSpan timeSpan = TimeSpan.FromMilliseconds(1000);
			if (!sendAndReceiveTask.Wait(timeSpan)) {
				if (INBuffer[0] == (byte)USBHandler.CommunicationResult.DONE) {
					return INBuffer;
				}
				if (INBuffer[0] == (byte)USBHandler.CommunicationResult.UNDEFINED) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_SENDING;
				}
				else if (INBuffer[0] == (byte)USBHandler.CommunicationResult.NO_RESPONSE) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_RECEIVING;
				}
				else if (INBuffer[0] == (byte)USBHandler.CommunicationResult.EXCEPTION_ON_SEND) {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_EXCEPTION;
				}
				else {
					INBuffer[0] = (byte)USBHandler.CommunicationResult.TASK_ERROR_UNCATEGORISED;
				}
				
				return INBuffer;
			}
			return INBuffer;
		}

		/// <summary>
		/// New handles are opened before the old ones are closed. The 200 ms pause comes before the
		/// close, and close failures are logged rather than thrown.
		/// </summary>
		protected void ErrorTasks() {
			uint errorRead = (uint)Marshal.GetLastWin32Error();
			uint errorWrite = (uint)Marshal.GetLastWin32Error();
			if (errorWrite != 0 && errorRead != 0) {
				ErrorInformer.AddErrorMessage(
					$"SafeFileHandleDAO.ErrorTasks - " +
					$"communication error occured\n Write Error {errorWrite} - Read Error {errorRead}");
			}

			SafeFileHandle oldWriteHandle = writeHandle;
			SafeFileHandle oldReadHandle = readHandle;
			writeHandle = USBHandler.Win32Native.CreateFile(usbPath,
				0x40000000, // dwDesiredAccess = write
				0x00000001 | 0x00000002, // dwShareMode =FILE_SHARE_READ  FILE_SHARE_WRITE
				IntPtr.Zero, // lpSecurityAttributes 
				3, // dwCreationDisposition = OPEN_EXISTING
				0, // dwFlagsAndAttributes = 0
				IntPtr.Zero); // hTemplateFile 
			readHandle = USBHandler.Win32Native.CreateFile(usbPath,
				0x80000000, // dwDesiredAccess = read
				0x00000001 | 0x00000002, // dwShareMode = FILE_SHARE_READ  FILE_SHARE_WRITE
				IntPtr.Zero, // lpSecurityAttributes 
				3, // dwCreationDisposition = OPEN_EXISTING
				0, // dwFlagsAndAttributes = 0
				IntPtr.Zero); // hTemplateFile 
			Thread.Sleep(200);

			try {
				oldWriteHandle.Close();
				oldWriteHandle.Dispose();
			}
			catch (Exception e) {
				ErrorInformer.AddErrorMessage(
					"SafeFileHandleDAO.ErrorTasks - Exception while closing old write handle\n" + e.Message);
			}

			try {
				oldReadHandle.Close();
				oldReadHandle.Dispose();
			}
			catch (Exception e) {
				ErrorInformer.AddErrorMessage(
					"SafeFileHandleDAO.ErrorTasks - Exception while closing old read handle\n" + e.Message);
			}
		}


		/// <summary>
		/// These four codes mark the device disconnected, so SendDataNoRead and Send_with_timeOut
		/// refuse to send until connected is set back to true.
		/// </summary>
		protected string ParseAndReactToWin32Error(uint err) {
			if (err == 6) {
				// Unknown device, connection problem?
				_device.connected = false;
			}
			else if (err == 1167) {
				// The device is not connected
				_device.connected = false;
			}
			else if (err == 995) {
				//Hung up or other problem
				_device.connected = false;
			}
			else if (err == 433) {
				//Coudl not find specified device on the computer...
				_device.connected = false;
			}


			// Appends "| " and the Win32Errors name for the code; the suffix is empty when parsing
			// fails.
			bool success = Enum.TryParse(typeof(USBHandler.Win32Errors), err.ToString(), out var result);
			if (success) {
				return "| " + ((USBHandler.Win32Errors)result).ToString();
			}
			return String.Empty;
		}

		/// <summary>
		/// The order matters: flag the worker, clear the queue so its drain ends, wait up to 1200
		/// ms, abort it if still alive, and only then close the handles so no queued action runs on
		/// closed handles. The disposed flag makes a second call do nothing, and disposing = false
		/// does nothing here.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!this.disposed) {
				if (disposing) {
					disposePending = true;
					lock (queue) queue.Clear();
					thread.Join(1200);
					if(thread.IsAlive)
					{
						thread.Abort();
						ErrorInformer.AddErrorMessage(nameof(SafeFileHandleDAO) + " disposal - wait for thread join took too long - ABORTING");
					}
					this.writeHandle.Close();
					this.readHandle.Close();
					this.writeHandle.Dispose();
					this.readHandle.Dispose();
					this.disposed = true;
				}
			}
		}
	}
}
