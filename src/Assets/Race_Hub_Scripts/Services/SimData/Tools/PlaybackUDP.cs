/*
 * Replays a recorded UDP telemetry session. Start unzips the recording into a PLayBackFolder
 * directory next to it, indexes the length-prefixed packets of its first .bin file, and launches a
 * background worker. The worker feeds those packets one by one into Receive.AddData, paced from
 * the sim's packet rate, and marks the connection as connected once data flows. It signals
 * workerDone when it exits for any reason. Stop cancels the worker, blocks on workerDone, then
 * deletes the extracted folder and clears the state. All state is static, so only one playback
 * exists at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;

using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;


namespace Assets.Race_Hub_Scripts.Services.SimData.Tools
{
	public static class PlaybackUDP
	{
		private static string ZipFilePath = "";
		private static string BinFile = "";
		private static string PLayBackFolder = "";

		/// <summary>
		/// Index into FrameOffsetList of the next packet to send; Start resets it to 0.
		/// </summary>
		private static int CurrentFrame = 0;

		/// <summary>
		/// Target packets per second; Start changes it only for the listed sims, so any other sim
		/// keeps whatever value an earlier playback left here.
		/// </summary>
		private static double FPS = 60;
		/// <summary>
		/// Minimum milliseconds between two sends, recomputed from FPS each time the worker starts.
		/// </summary>
		private static int Delta = 16;
	
		private static bool isPaused = false;
		
		private static BackgroundWorker worker;
		
		/// <summary>
		/// Starts signalled so Stop returns at once when no worker has run yet; Start resets it and
		/// the worker sets it in its finally block.
		/// </summary>
		private static readonly ManualResetEvent workerDone = new ManualResetEvent(true);

		private struct FrameProperty
		{
			/// <summary>
			/// File position of the packet payload, just after its 4-byte length prefix.
			/// </summary>
			public int Offset;
			/// <summary>
			/// Payload length in bytes, taken from the prefix.
			/// </summary>
			public int Size;
		}
		private static List<FrameProperty> FrameOffsetList;
		
		private static Stopwatch stopWatch;
		
		/// <summary>
		/// Cancels the worker and waits for it to end. It runs again from the worker's completion,
		/// after the worker has ended, when stopWatch is already null.
		/// </summary>
		public static void Stop()
		{
			if(worker != null)
				worker.CancelAsync();
			workerDone.WaitOne();
			
			// stopWatch is created inside the worker, so it can be null here.
			stopWatch?.Stop();
			stopWatch = null;
			ZipFilePath = "";
			BinFile = "";
			
			// Only the extracted copy is removed; the zip recording stays.
			if(Directory.Exists(PLayBackFolder))
				Directory.Delete(PLayBackFolder, true);
			
			PLayBackFolder = "";
			
			FrameOffsetList = new List<FrameProperty>();	

			isPaused = false;
		}
		
		public static Sim_ID Start(Sim_ID sim_ID, string recordFilePath)
		{
			if(sim_ID >= Sim_ID.F12019 && sim_ID <= Sim_ID.Iracing)
				FPS = 180;
			else if(sim_ID == Sim_ID.PMR)
				FPS = 1000;

			FileStream fs;
			
			try
			{
				ZipFilePath = recordFilePath;
				
				if(!File.Exists(ZipFilePath))
				{
					return Sim_ID.None;
				}
					
				// Any earlier extraction is removed first because ExtractToDirectory fails when a
				// target file already exists.
				PLayBackFolder = Path.Combine(Path.GetDirectoryName(ZipFilePath), "PLayBackFolder");
				
				if(Directory.Exists(PLayBackFolder))
					Directory.Delete(PLayBackFolder, true);
				
				ZipFile.ExtractToDirectory(ZipFilePath, PLayBackFolder);
	
				// Only the first .bin file found is replayed; when there is none, the index throws
				// and the outer catch turns that into Sim_ID.None.
				BinFile = Directory.GetFiles(PLayBackFolder, "*.bin", SearchOption.TopDirectoryOnly)[0];
				
				FrameOffsetList = new List<FrameProperty>();
				
				byte[] data = new byte[ 4];
				
				FrameProperty fp = new FrameProperty();
				
				int count = 0;
				
				int newPos = fp.Offset + fp.Size;
				
				using(fs = File.Open(BinFile, FileMode.Open,
						FileAccess.Read, FileShare.Read))
				{
					// Each record is a 4-byte Int32 length in machine byte order followed by that
					// many payload bytes. Example: a prefix at 0 holding 120 gives Offset 4, Size
					// 120 and the next prefix at 124. A record whose payload would run past the
					// end of the file ends the index without being added.
					while(newPos + 4  < fs.Length)
					{
						try
						{
							fs.Position = newPos;
							count = fs.Read(data, 0, data.Length);
						
							if(count != data.Length)
									break;
								
							fp = new FrameProperty();
							fp.Offset = newPos + count;
							fp.Size = BitConverter.ToInt32(data, 0);
							newPos = fp.Offset + fp.Size;
							
							if(newPos > fs.Length)
								break;
							
							FrameOffsetList.Add(fp);
						}
						catch(Exception e)
						{
							ErrorInformer.AddMessage("PlaybackUDP.Start: " + e.Message);
							break;
						}
					}
				}
			}
			catch(Exception e)
			{
				BinFile = "";
				FrameOffsetList = new List<FrameProperty>();
				ErrorInformer.AddMessage("PlaybackUDP.Start: " + e.Message);
				return Sim_ID.None;
			}
			
			CurrentFrame = 0;
			
			// Reset before launching, so a Stop issued right after Start waits for this worker.
			workerDone.Reset();
			worker = new BackgroundWorker();
			worker.DoWork += DoWorkHandler;
			worker.RunWorkerCompleted += WorkCompletedHandler;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerAsync();
			
			ErrorInformer.AddMessage("PlaybackUDP.Start: Started");
			return sim_ID;
		}
		
		private static void DoWorkHandler(object sender, DoWorkEventArgs e)
		{
			#region NEW_IMPL
			
			// Only the Milliseconds component of the interval is kept, so the pause is a whole
			// number of ms; for FPS 1000 it is 1.
			Delta = TimeSpan.FromSeconds((float)1 / FPS).Milliseconds;
			
			long last = 0;
			
			stopWatch = new Stopwatch();
			stopWatch.Start();
			
			FileStream fs;
			
			try
			{
				using(fs = File.Open(BinFile, FileMode.Open,
						FileAccess.Read, FileShare.Read))
				{
					while(!worker.CancellationPending)
					{
						if(isPaused)
						{
							Thread.Sleep(200);
							
							continue;
						}
						
						// While more than 60 items wait in Receive, sending pauses and
						// CurrentFrame does not advance.
						if(Receive.GetReceiveCount() > 60)
						{
							Thread.Sleep(1);
							
							continue;
						}
						
						// A packet goes out only when at least Delta ms have passed since the
						// previous send finished. Because last is taken after the send, read time
						// adds to the interval and the real rate stays at or below FPS.
						if(Delta > stopWatch.ElapsedMilliseconds - last)
						{
							Thread.Sleep(1);
							continue;
							
						}
	
						try
						{
							// Reaching the end of the index ends playback normally; the finally
							// block then signals and the completion handler runs.
							if(CurrentFrame >= FrameOffsetList.Count)
								break;
							
							fs.Position = FrameOffsetList[CurrentFrame].Offset;
							
							byte[] udpBytes = new byte[FrameOffsetList[CurrentFrame].Size];
							
							if(fs.Read(udpBytes, 0, udpBytes.Length) != udpBytes.Length)
								break;  //EOF
							
							Receive.AddData(udpBytes);
							
							if(GlobalData.ConnectionInfo != ConnectionState.Connected )
								GlobalData.SetConnectionState(ConnectionState.Connected);
						
							CurrentFrame++;
													
							last = stopWatch.ElapsedMilliseconds;
						}
						catch(Exception)
						{
							break;
						}
					}
				}
	
			}
			catch(Exception)
			{
			}
			finally
			{
				// Set on every exit path, so the WaitOne in Stop cannot block after the loop has
				// ended.
				workerDone.Set();
			}
			#endregion
		}
		
		private static void WorkCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs after DoWorkHandler returns, whether the playback finished, was cancelled or
			// failed.
			GlobalData.StopUDPPlayBack();
		}
		

	}
}
