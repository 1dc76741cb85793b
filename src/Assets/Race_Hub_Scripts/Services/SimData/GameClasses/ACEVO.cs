/*
 * Reads live telemetry for the ACEVO sim from three named shared-memory blocks (graphics, physics
 * and static) and decodes each into a local struct. It then pushes lap, timing, flag, fuel, car,
 * engine and tyre values into GlobalSimData. The constructor runs the whole polling loop: about
 * every 10 ms it opens the mappings, casts fresh data, then calls ProcessPassiv, ProcessGrafic and
 * ProcessPhysic in that order, and raises OnSimDataUpdated when the last two pushed something.
 * Session changes travel through the shared reset flag, which any of the three steps can raise and
 * which ProcessGrafic consumes by clearing and reseeding GlobalSimData. The loop can instead
 * replay length-prefixed frames from binary files, and can append frames to such files while
 * running live.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Collections.Generic;
using QuavaVex.Services;
using IniParser;
using IniParser.Model;
using Assets.Race_Hub_Scripts.Services.Helpers;
using UGTManager.RaceHub.SimData.SimClasses.AcdFile;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
	public class ACEVO
	{
		/// <summary>
		/// Each wrapper owns one shared-memory mapping and holds the last decoded block in its Data
		/// field, which the Process methods read directly.
		/// </summary>
		private SMMF_AC_Grafic Grafic = new SMMF_AC_Grafic();
		private SMMF_AC_Physic Physic = new SMMF_AC_Physic();
		private SMMF_AC_Static Passive = new SMMF_AC_Static();

		private Sim_ID simID = Sim_ID.ACEVO;

		/// <summary>
		/// Packet id of the last physics or graphics block that was actually processed. An equal id
		/// means nothing changed, so processing is skipped; a smaller id is taken as a restart and
		/// raises reset. Both are set to -1 on reset so the next packet is always processed.
		/// </summary>
		private int Old_Pack_physic = 0;
		private int Old_Pack_Grafic = 0;

		/// <summary>
		/// Set during session setup in ProcessGrafic. Laps are unlimited when numberOfLaps is 0 or
		/// less. Time is marked unlimited in every race session, so races report their countdown
		/// through UpdateTimeLeft calls of their own instead of a time-based race length.
		/// </summary>
		private bool Unlimited_Laps = false;
		private bool Unlimited_Time = false;
		/// <summary>
		/// Stage of the race start. ProcessGrafic compares it with the &gt; operator, so the
		/// declaration order of RaceState matters.
		/// </summary>
		private RaceState StartingState = RaceState.None;
		/// <summary>
		/// Session time left, in seconds, captured at the last reset; Elapsedtime is always derived
		/// as TLeftAtStart minus TimeLeft.
		/// </summary>
		private double TLeftAtStart = 0;

		/// <summary>
		/// Completed lap count from the previous graphics packet; a value that later drops below
		/// this is treated as a session restart.
		/// </summary>
		private float oldLaps = 0;

		public double Elapsedtime = 0;
		public double TimeLeft = 0;  //used for time left in a race, or starting countdown.
		/// <summary>
		/// -1 until the first graphics packet is seen; any change of session type after that raises
		/// reset.
		/// </summary>
		public int SessionID = -1;
		public string Session = "";

		public bool Finished = false;
		public bool HotLap = false;

		/// <summary>
		/// Outside race sessions HotLap is true only while neither of these nor Finished is set.
		/// </summary>
		private bool inLap = false;
		private bool OutLap = false;

		/// <summary>
		/// Raised when the penalty flag appears and dropped once penaltyTime is no longer positive.
		/// </summary>
		private bool Penalty_Pending = false;

		/// <summary>
		/// Starts true so the first graphics packet processed runs the full session setup before
		/// any lap, flag or timing data is pushed.
		/// </summary>
		private bool reset = true;

		/// <summary>
		/// Recording appends each new frame to files; Playback feeds the structs from those files
		/// instead of shared memory.
		/// </summary>
		private bool Recording = false;
		private bool Playback = false;

		private string PlaybackStaticFile = "";
		private string PlaybackPhsXGfxFile = "";
		/// <summary>
		/// Byte position in the playback data file where the next physics/graphics frame pair
		/// begins; it advances after every frame read.
		/// </summary>
		private long OffsetPlayback = 0;

		/// <summary>
		/// isWrittenStatic marks that the static block has been written (recording) or loaded
		/// (playback) once. RecordTicks is an Environment.TickCount deadline that paces both
		/// recording and playback.
		/// </summary>
		bool isWrittenStatic = false;
		int RecordTicks = 0;

		string RecordFolder = "";
		/// <summary>
		/// Taken once at construction and used as the prefix of both recording file names, so the
		/// static file and frame file of one run share it.
		/// </summary>
		string datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

		/// <summary>
		/// Set by ProcessGrafic or ProcessPhysic when they push new values; the loop consumes and
		/// clears it after notifying listeners.
		/// </summary>
		bool refreshLCD = false;



		private string CarName = "";
		private string TrackName = "";

		/// <summary>
		/// Highest gear index known for the current car. It is seeded from car data or the ini file
		/// on a car change and raised by ProcessPhysic whenever a higher gear is seen.
		/// </summary>
		private int maxGear = 0;



		public bool isPaused = true;

		/// <summary>
		/// Per-car data looked up by car model. The constructor gives it empty TC and ABS
		/// dictionaries so it is usable before the first car load.
		/// </summary>
		AcdMain.AcdCarData acdCarData;


		/// <summary>
		/// Previous aid and brake-bias values; ProcessPhysic compares against them so change events
		/// fire only when a value actually moves.
		/// </summary>
		private class LastValues
		{
			public float ABS;
			public float BBias;
			public float StbltyAss;
			public float TC;
		};

		//Important for ERS Mode sound feedback!!!
		//Because some games offer different mode values in the data and ingame and our wheel use the ingame numbers we need to change the values in some cases.
		private class LastERSValues
		{
			/// <summary>
			/// Previous ERS deploy and harvest levels, compared each physics packet so the change
			/// events fire once per change.
			/// </summary>
			public int E_DeployMode;
			public int E_HarvestMode;
		};

		/// <summary>
		/// Both are null until the first physics packet after a reset. ProcessGrafic nulls them on
		/// reset so the next packet reseeds them without firing change events.
		/// </summary>
		LastValues lastValues;
		LastERSValues lastERSValues;


		/// <summary>
		/// Time of the last notification. Once this is older than GlobalData.pauseTimeOut with no
		/// refresh, the loop reports Paused.
		/// </summary>
		private System.DateTime lastReceivedDate = System.DateTime.Now;

		//########################################################################################################

		public ACEVO(List<string> ProcessNames)
		{
			// The constructor does not return while SimRunning reports the process alive: the
			// whole polling session runs here, and the mappings are closed and the state set to
			// Off only after it ends.
			isPaused = true;

			// A placeholder with empty TC and ABS maps, replaced by ProcessPassiv once a car model
			// is read.
			acdCarData = new AcdMain.AcdCarData();
			acdCarData.TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();
			acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
			acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();

			bool newData = false;

			GlobalData.SetConnectionState(ConnectionState.Initializing);

			System.DateTime startTime = System.DateTime.Now;
			// Target period in milliseconds. If the previous pass took 3 ms, the loop sleeps the
			// remaining 7 ms; a pass longer than 10 ms is followed by no sleep.
			float loopTime = 10;
			while (SimConnect.SimRunning(ProcessNames, simID))
			{
				double ElapsedMilliseconds = (System.DateTime.Now - startTime).TotalMilliseconds;
				if (ElapsedMilliseconds < loopTime)
					System.Threading.Thread.Sleep((int)(loopTime - ElapsedMilliseconds));

				startTime = System.DateTime.Now;

				// Live mode tries every pass to reopen any mapping that is closed, so a sim that
				// creates its shared memory later is picked up without restarting the loop.
				if (!Playback)
				{
					if (!Grafic.isOpen)
						Grafic.Open();

					if (!Physic.isOpen)
						Physic.Open();

					if (!Passive.isOpen)
						Passive.Open();
				}
				else
				{
					// Playback reads at most one frame per RecordTicks deadline; before the
					// deadline it sleeps 1 ms and skips the rest of the pass.
					if (RecordTicks < Environment.TickCount)
					{
						if (PhysX_GFX_Read())
							newData = true;
					}
					else
					{
						System.Threading.Thread.Sleep(1);
						continue;
					}
				}

				// All three blocks must be open, live or through playback, before anything is
				// processed; otherwise the state falls back to Initializing.
				if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
				{
					if (!Playback)
						Grafic.CastData();

					// Only the physics cast decides newData, so a pass without new physics data
					// counts as no data even when graphics changed.
					if (!Playback)
					{
						Passive.CastData();

						newData = Physic.CastData();
					}

					if (newData)
					{
						// Static data is processed first so a car or track change raises reset
						// before ProcessGrafic, which consumes it; a reset raised by ProcessPhysic
						// waits for the next pass.
						ProcessPassiv();
						ProcessGrafic();
						ProcessPhysic();

						// refreshLCD is true only when a Process step got past its
						// unchanged-packet check, so listeners are not notified for repeated
						// packets.
						if (refreshLCD)
						{
							GlobalData.SetConnectionState(ConnectionState.Connected);
							lastReceivedDate = System.DateTime.Now;

							GlobalSimData.OnSimDataUpdated();
							refreshLCD = false;
						}
						else if (GlobalData.ConnectionInfo != ConnectionState.Paused && (System.DateTime.Now - lastReceivedDate) > GlobalData.pauseTimeOut)
						{
							// The state stays Connected through short gaps and switches to Paused
							// only once no refresh has arrived for longer than pauseTimeOut.
							GlobalData.SetConnectionState(ConnectionState.Paused);
						}

						// Frames are appended only for passes that produced new data.
						if (Recording)
							PhysX_GFX_2_File();
					}
					else
					{
						// A failed or rejected physics cast marks the session paused at once.
						isPaused = true;
						GlobalData.SetConnectionState(ConnectionState.Paused);
					}
				}
				else
				{
					isPaused = true;
					GlobalData.SetConnectionState(ConnectionState.Initializing);
				}
			}

			// In playback no mappings were opened by this loop, so only the file offset is
			// rewound.
			if (!Playback)
			{
				if (Grafic.isOpen)
					Grafic.Close();
				if (Physic.isOpen)
					Physic.Close();
				if (Passive.isOpen)
					Passive.Close();
			}
			else
			{
				OffsetPlayback = 0;
			}

			GlobalData.SetConnectionState(ConnectionState.Off);
		}

		//####################################################################################################################################################
		private void ProcessGrafic()
		{
			try
			{
				// An unchanged packet id means the sim has not written new graphics, so nothing is
				// pushed.
				if (Old_Pack_Grafic == Grafic.Header.packetId)
					return;

				// A packet id that goes backwards means the shared memory was restarted.
				if (Old_Pack_Grafic > Grafic.Header.packetId)
					reset = true;

				if (oldLaps > (float)Grafic.Data.completedLaps)
					reset = true;

				// An infinite sessionTimeLeft is handled as having no time information; a race
				// already past WaitingForCoutndown that sees it again forces a reset.
				if (!double.IsInfinity(Grafic.Data.sessionTimeLeft))
				{
					// sessionTimeLeft arrives in milliseconds; for example 90000 becomes TimeLeft
					// 90 seconds.
					TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;

					if (SessionID == (int)AC_SESSION_TYPE.AC_RACE)
					{
						// In a race, a negative time left means the start countdown has ended. The
						// start is announced once, guarded by StartingState, and HotLap is set for
						// the racing that follows.
						if (Grafic.Data.sessionTimeLeft < 0)
						{
							if (StartingState != RaceState.Started)
							{
								HotLap = true;
								StartingState = RaceState.Started;
								GlobalSimData.RaceStart();
							}
						}
						else
						{
							// A positive time left in a race is the pre-start countdown, pushed as
							// time left while the in/out lap flags stay cleared.
							StartingState = RaceState.countDown;
							this.inLap = false;
							this.OutLap = false;
							GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 1));
						}
					}

					// Fires when the newly derived elapsed time is more than one second below the
					// previous one, meaning the clock jumped back. Example: TLeftAtStart 600,
					// TimeLeft 540 gives 60; a previous value of 65 raises reset.
					if (Elapsedtime > TLeftAtStart - TimeLeft && Elapsedtime - 1 > TLeftAtStart - TimeLeft)
						reset = true;

					Elapsedtime = TLeftAtStart - TimeLeft;
				}
				else if (SessionID == (int)AC_SESSION_TYPE.AC_RACE && StartingState > RaceState.WaitingForCoutndown)
					reset = true;

				// The session type comes from the header, not the data block; any change from the
				// stored SessionID raises reset.
				if (SessionID != (int)Grafic.Header.AC_SESSION_TYPE)
					reset = true;

				SessionID = (int)Grafic.Header.AC_SESSION_TYPE;



				// Session names passed to GlobalSimData; any type not listed here, including
				// AC_UNKNOWN, becomes "Unknown".
				if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_PRACTICE)
					Session = "Practice";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_QUALIFY)
					Session = "Qualy";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_RACE)
					Session = "Race";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_HOTLAP)
					Session = "Hotlap";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_TIME_ATTACK)
					Session = "TimeAttack";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRIFT)
					Session = "Drift";
				else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRAG)
					Session = "Drag";
				else
					Session = "Unknown";


				// Session setup: clears and reseeds GlobalSimData for the current car, track and
				// session, then returns without pushing flags or laps for this packet.
				if (reset)
				{
					inLap = false;
					OutLap = true;

					// The sector count comes from the static block, which ProcessPassiv has
					// already refreshed in this pass.
					GlobalSimData.Clear(sectorCount:Passive.Data.sectorCount);

					// Fuel is declared in liters with 0.75 as the conversion factor passed to
					// GlobalSimData.
					GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
					GlobalSimData.SetMaxGear(maxGear);

					//fix to reset timeleft
					refreshLCD = false;

					GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session);

					GlobalSimData.SetSessionName(Session);
					GlobalSimData.SetTrackName(TrackName);

					// The car name prefers the short name from car data, then its screen name, and
					// finally the raw model name from shared memory.
					if(acdCarData.carData.carShortName != "")
						GlobalSimData.SetCarName(acdCarData.carData.carShortName);
					else if (acdCarData.carData.carScreenName != "")
						GlobalSimData.SetCarName(acdCarData.carData.carScreenName);
					else
						GlobalSimData.SetCarName(CarName);


					// Only the player is tracked, always under driver id 1, starting from the
					// current completed lap count.
					GlobalSimData.AddDriver(1, Grafic.Data.completedLaps, 1000, Assets.Race_Hub_Scripts.Services.Helpers.PersonalBestData.Unit.Seconds, 1);
					GlobalSimData.SetPlayerID(1);

					//timeleft in classic race mode
					TimeLeft = 0;
					Elapsedtime = 0;

					Penalty_Pending = false;

					//Unlimited Time?
					if (SessionID == (int)AC_SESSION_TYPE.AC_RACE)
					{
						// Every race is marked as unlimited time; the shape of sessionTimeLeft
						// then decides the start stage.
						Unlimited_Time = true;

						//Is legitimately unlimited... but we count the lights until time starts counting[make the Time as a countdown]
						if (double.IsInfinity(Grafic.Data.sessionTimeLeft))
						{
							// An infinite time left in a race means the sim has not started the
							// light countdown yet.
							StartingState = RaceState.WaitingForCoutndown;
						}
						else //normal countdown
						{
							// A positive value is the countdown, stored in seconds as the start
							// reference. Zero or negative means the race is already running, so
							// the reference is 0.
							if (Grafic.Data.sessionTimeLeft > 0)
							{
								StartingState = RaceState.countDown;
								this.TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
							}
							else //false start or double session restart
							{
								StartingState = RaceState.Started;
								this.TLeftAtStart = 0;
							}
						}
					}
					else
					{
						// Outside races the current time left becomes both the start reference and
						// TimeLeft, so Elapsedtime begins at 0.
						Unlimited_Time = false;
						StartingState = RaceState.None;

						if (!double.IsInfinity(Grafic.Data.sessionTimeLeft))
						{
							this.TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
							TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
						}
					}

					//Unlimited Laps?
					if (Grafic.Data.numberOfLaps > 0)
						Unlimited_Laps = false;
					else
						Unlimited_Laps = true;

					// A time-based length is set only outside races and only when time is finite;
					// races rely on their countdown instead.
					if (!Unlimited_Time && !double.IsInfinity(Grafic.Data.sessionTimeLeft))
					{
						//First value [sessionTimeLeft] is in ms  !!! [milliseconds] instead of seconds
						GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(Grafic.Data.sessionTimeLeft / 1000)));
					}

					// When laps are limited, the lap length is set after the time length, so the
					// lap count is the last length applied.
					if (!Unlimited_Laps)
					{
						GlobalSimData.SetRaceLength(new RaceLength(Grafic.Data.numberOfLaps));
					}

					oldLaps = 0;
					inLap = false;
					OutLap = false;
					Finished = false;
					HotLap = false;

					// -1 can never equal a real packet id, so both processors handle the next
					// packet in full.
					Old_Pack_Grafic = -1;
					Old_Pack_physic = -1;

					lastValues = null;
					lastERSValues = null;

					// Clearing reset here ensures the setup runs once per detected change.
					reset = false;
					return; 
				}


				// Only the single current flag value is true; each other tracked flag is written
				// false every packet so a cleared flag turns off.
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLACK_FLAG)
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
				else
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);


				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_BLUE_FLAG)
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
				else
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);


				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_CHECKERED_FLAG)
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
				else
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);


				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_WHITE_FLAG)
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
				else
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);


				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_YELLOW_FLAG)
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
				else
					GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);


				// Penalty_Pending has no output of its own here; it only latches the penalty flag
				// until penaltyTime drops to 0.
				if (Grafic.Data.flag == AC_FLAG_TYPE.AC_PENALTY_FLAG && !Penalty_Pending)
					Penalty_Pending = true;


				if (Penalty_Pending && !(Grafic.Data.penaltyTime > 0))
					Penalty_Pending = false;



				// In non-race sessions a lap counts as a hot lap only when it is not an in-lap,
				// not an out-lap and the session is not finished.
				if (SessionID != (int)AC_SESSION_TYPE.AC_RACE)
				{
					if (!inLap && !OutLap && !Finished)
					{
						HotLap = true;
					}
					else
					{
						HotLap = false;
					}
				}

				
				// The lap now being driven: with 4 completed laps, iLap is 5.
				int iLap = Grafic.Data.completedLaps + 1;


				int id = 1;

				int drLapCount = GlobalSimData.GetDriversLapCount(id);

				// A new lap is added only when GlobalSimData holds fewer laps than iLap, so
				// repeated packets for the same lap add nothing.
				if (drLapCount < iLap)
				{
					// The finish is flagged once completed laps reach the set lap count. With
					// unlimited laps (0) it is never set here.
					if (Grafic.Data.numberOfLaps > 0 && Grafic.Data.completedLaps >= Grafic.Data.numberOfLaps)
						Finished = true;

					GlobalSimData.AddLap(id, new CustomTimes(Grafic.Data.iLastTime), new CustomTimes(Grafic.Data.lastSectorTime), Grafic.Data.completedLaps);
				}



				// currentSectorIndex is zero-based while GlobalSimData counts sectors from 1. A
				// sector time is added only on entering index 1 or higher; the lap line itself is
				// handled by AddLap.
				if (GlobalSimData.GetDriversInSector(id) != Grafic.Data.currentSectorIndex + 1)
				{
					int sectorLoaded = Grafic.Data.currentSectorIndex;
					if (sectorLoaded > 0)
						GlobalSimData.AddCurrentSector(id, new CustomTimes(Grafic.Data.lastSectorTime), sectorLoaded);
				}


				// Being in the box takes precedence over being in the pit lane.
				PitState pitState;
				if (Grafic.Data.isInPit > 0)
					pitState = PitState.Box;
				else if (Grafic.Data.isInPitLane > 0)
					pitState = PitState.FastLane;
				else
					pitState = PitState.None;



				// The sector is passed one-based, matching the comparison above.
				GlobalSimData.UpdateCurrentLapTime(id, new CustomTimes(Grafic.Data.iCurrentTime, false, 1), Grafic.Data.currentSectorIndex + 1, Grafic.Data.normalizedCarPosition, pitState);



				// The car data tank size is used when it is known (above 0); otherwise the static
				// block's maxFuel is used.
				if (acdCarData.carData.MaxFuel > 0)
					GlobalSimData.UpdateFuel(Physic.Data.fuel, acdCarData.carData.MaxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);
				else
					GlobalSimData.UpdateFuel(Physic.Data.fuel, Passive.Data.maxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);

				// The pit limiter LED follows pit-lane presence, not a limiter switch.
				GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Grafic.Data.isInPitLane));


				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Grafic.Data.position));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime));
				// Races in countdown already pushed their time left above, so the general update
				// is skipped when time is unlimited.
				if (!Unlimited_Time)
					GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft));


				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Grafic.Data.Compound_char_x33);

				// Stored only after a successful pass, so a packet that threw is tried again on
				// the next loop.
				Old_Pack_Grafic = Grafic.Header.packetId;
				isPaused = false;

				oldLaps = Grafic.Data.completedLaps;

				refreshLCD = true;
			}
			catch (Exception ex)
			{
				ErrorInformer.AddErrorWithTrace("Unable to process Grafic Data. " + ex.Message, ex.StackTrace);
			}
		}

		//####################################################################################################################################################
		private void ProcessPhysic()
		{
			try
			{
				// Same skip-and-restart rules as for graphics, but using the id inside the physics
				// data.
				if (Old_Pack_physic == Physic.Data.packetId)
					return;

				if (Old_Pack_physic > Physic.Data.packetId)
					reset = true;


				// Battery level is pushed both as a percentage (kersCharge × 100) and as the raw
				// fraction for bars.
				if (Passive.Data.hasKERS > 0 || Passive.Data.hasERS > 0)
				{
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Physic.Data.kersCharge * 100.0));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Physic.Data.kersCharge));


					//########## ERS Data ############

					if (lastERSValues != null)
					{
						// On a change the new level is stored before the event fires, so listeners
						// read the updated value.
						if (lastERSValues.E_DeployMode != Physic.Data.ersPowerLevel)
						{
							lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;

							GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
							GlobalSimData.ERSDeployModeChange();
						}

						if (lastERSValues.E_HarvestMode != Physic.Data.ersRecoveryLevel)
						{
							lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;

							GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
							GlobalSimData.ERSHarvestModeChange();
						}
					}
					else
					{
						// First packet after a reset: the values are seeded and published without
						// firing the change events.
						lastERSValues = new LastERSValues();

						lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
						lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;

						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
					}

					//##########

					if (Passive.Data.hasKERS > 0)
					{
						// kersMaxJ is divided by 1000 to compare with kersCurrentKJ. Example:
						// kersMaxJ 400000 gives 400; with kersCurrentKJ 100 the value left is 300
						// and the bar is 0.75.
						var avelLeft = new CustomDouble(Passive.Data.kersMaxJ / 1000.0 - Physic.Data.kersCurrentKJ);
						var avelLeftBar = avelLeft.val / (Passive.Data.kersMaxJ / 1000.0);

						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, avelLeft);
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(Physic.Data.kersCurrentKJ));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, avelLeft);

						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, avelLeftBar);
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, Physic.Data.kersCurrentKJ / (Passive.Data.kersMaxJ / 1000.0));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, avelLeftBar);
					}
					else if (Passive.Data.hasERS > 0)
					{
						// With ERS only, the used and left values are divided by 10, and the bar
						// is kersCurrentKJ over ersMaxJ/1000; used and left share the same bar
						// value.
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(Physic.Data.kersInput * 100.0));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(Physic.Data.kersCurrentKJ / 10.0));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble((Passive.Data.ersMaxJ / 1000.0 - Physic.Data.kersCurrentKJ) / 10));

						var Bar = Physic.Data.kersCurrentKJ / (Passive.Data.ersMaxJ / 1000.0);
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Physic.Data.kersInput));
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, Bar);
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, Bar);
					}
				}



				// Each aid fires its change event only when its value differs from the stored one.
				if (lastValues != null)
				{
					if (lastValues.ABS != Physic.Data.abs)
					{
						lastValues.ABS = Physic.Data.abs;
						// The ABS and TC LEDs are lit only when the value is exactly 1.
						GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, lastValues.ABS == 1);
						GlobalSimData.ABSChange();
					}

					// A brake bias of 0 is ignored, so the last non-zero bias stays displayed.
					if (Physic.Data.BrakeBias != 0f && lastValues.BBias != Physic.Data.BrakeBias)
					{
						lastValues.BBias = Physic.Data.BrakeBias;
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100.0));
						GlobalSimData.BrakeBiasChange();
					}

					if (lastValues.StbltyAss != Passive.Data.aidStability)
					{
						lastValues.StbltyAss = Passive.Data.aidStability;
						GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss * 100.0));
						GlobalSimData.StabilityAssistChange();
					}

					if (lastValues.TC != Physic.Data.tc)
					{
						lastValues.TC = Physic.Data.tc;
						GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, lastValues.TC == 1);
						GlobalSimData.TCChange();
					}
				}
				else
				{
					// Seeding after a reset publishes brake bias and stability assist without
					// firing change events; ABS and TC LEDs wait for their first change.
					lastValues = new LastValues();
					lastValues.ABS = Physic.Data.abs;
					lastValues.BBias = Physic.Data.BrakeBias;
					lastValues.StbltyAss = Passive.Data.aidStability;
					lastValues.TC = Physic.Data.tc;

					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100.0));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss, fixedNumOfDecimal: 2));
				}



				GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

				// The car's current max RPM overrides the static maxRpm set by ProcessPassiv
				// whenever the two differ.
				if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(Physic.Data.currentMaxRpm))
					GlobalSimData.SetMaxRPM(Physic.Data.currentMaxRpm);

				GlobalSimData.UpdateRPM(Physic.Data.rpms);


				// The raw gear value is shifted down by one: raw 2 becomes 1 and raw 0 becomes -1.
				int gear = Physic.Data.gear - 1;

				// maxGear only grows here; it is reset to the car default on a car change in
				// ProcessPassiv.
				if (gear > maxGear)
				{
					maxGear = gear;
					GlobalSimData.SetMaxGear(maxGear);
				}

				GlobalSimData.UpdateGear(gear);



				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Physic.Data.Clutch);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);


				GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, Physic.Data.airTemp);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Physic.Data.roadTemp);


				// Centre readings give the main tyre temperature of each wheel.
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, Physic.Data.TireTemp_Center.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, Physic.Data.TireTemp_Center.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, Physic.Data.TireTemp_Center.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, Physic.Data.TireTemp_Center.RearRight);


				// The inside edge uses the Right reading on left-hand wheels and the Left reading
				// on right-hand wheels; the outside edge below uses the opposite side.
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Inside, Physic.Data.TireTemp_Right.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Inside, Physic.Data.TireTemp_Left.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Inside, Physic.Data.TireTemp_Right.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Inside, Physic.Data.TireTemp_Left.RearRight);


				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Outside, Physic.Data.TireTemp_Left.FrontLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Outside, Physic.Data.TireTemp_Right.FrontRight);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Outside, Physic.Data.TireTemp_Left.RearLeft);
				GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Outside, Physic.Data.TireTemp_Right.RearRight);



				// Example: a raw wear of 94 gives (94 − 88) / 0.12 = 50.0 for the value and (94 −
				// 88) / 12 = 0.5 for the bar.
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((Physic.Data.tyreWear_x4.FrontLeft - 88) / 0.12, fixedNumOfDecimal: 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((Physic.Data.tyreWear_x4.FrontRight - 88) / 0.12, fixedNumOfDecimal: 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((Physic.Data.tyreWear_x4.RearLeft - 88) / 0.12, fixedNumOfDecimal: 1));
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((Physic.Data.tyreWear_x4.RearRight - 88) / 0.12, fixedNumOfDecimal: 1));

				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, (Physic.Data.tyreWear_x4.FrontLeft - 88) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, (Physic.Data.tyreWear_x4.FrontRight - 88) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, (Physic.Data.tyreWear_x4.RearLeft - 88) / 12.0);
				GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, (Physic.Data.tyreWear_x4.RearRight - 88) / 12.0);


				// Pressures arrive in PSI; GlobalSimData is told the unit.
				GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
				GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
				GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
				GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);



				// DRS state is published only for cars whose static block reports DRS.
				if (Passive.Data.hasDRS > 0)
				{
					GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(Physic.Data.drsAvailable));
					GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(Physic.Data.drsEnabled));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(Physic.Data.drsAvailable));
					GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(Physic.Data.drsEnabled));
				}


				// speedKmh / 3.6 converts to meters per second (108 km/h gives 30), compared with
				// each wheel's angular speed.
				GlobalSimData.WheelLockups(Physic.Data.speedKmh / 3.6, Physic.Data.wheelAngularSpeed_x4.FrontLeft, Physic.Data.wheelAngularSpeed_x4.FrontRight, Physic.Data.wheelAngularSpeed_x4.RearLeft, Physic.Data.wheelAngularSpeed_x4.RearRight);


				// Stored only after a successful pass, so a packet that threw is processed again.
				Old_Pack_physic = Physic.Data.packetId;

				refreshLCD = true;
			}
			catch (Exception ex)
			{
				ErrorInformer.AddErrorWithTrace("Unable to process Physic Data. " + ex.Message, ex.StackTrace);
			}
		}
		//####################################################################################################################################################

		CustomDouble? GetNormalizedTemp(float temp, AcdMain.OptimalWindow optimalTemperature)
		{
			// Maps a temperature onto −2…2 against a window that must be strictly increasing (min
			// < lowOptimal < optimal < highOptimal < max); a missing or unordered window yields
			// null.
			if (optimalTemperature == null)
			{
				return null;
			}
			if (optimalTemperature.lowOptimal <= optimalTemperature.min || optimalTemperature.optimal <= optimalTemperature.lowOptimal || optimalTemperature.highOptimal <= optimalTemperature.optimal || optimalTemperature.max <= optimalTemperature.highOptimal)
			{
				return null;
			}
			double result;

			// Example window 40/70/85/100/120: 30 gives −2; 55 gives 15/30 − 2 = −1.5; 80 gives
			// 10/15 − 1 ≈ −0.33; 110 gives 10/20 + 1 = 1.5; 125 gives 2.
			if (temp < optimalTemperature.min)
			{
				result = -2;
			}
			else if (temp < optimalTemperature.lowOptimal)
			{
				var offset = temp - optimalTemperature.min;
				var range = optimalTemperature.lowOptimal - optimalTemperature.min;
				result = offset / range - 2;
			}
			else if (temp < optimalTemperature.highOptimal)
			{
				// Temperatures between lowOptimal and highOptimal all scale against the
				// lowOptimal-to-optimal span.
				var offset = temp - optimalTemperature.lowOptimal;
				var range = optimalTemperature.optimal - optimalTemperature.lowOptimal;
				result = offset / range - 1;
			}
			else if (temp < optimalTemperature.max)
			{
				var offset = temp - optimalTemperature.highOptimal;
				var range = optimalTemperature.max - optimalTemperature.highOptimal;
				result = offset / range + 1;
			}
			else
			{
				result = 2;
			}
			return new CustomDouble(result, true, 2);
		}

		//####################################################################################################################################################
		private void ProcessPassiv()
		{
			try
			{
				// A new car model reloads car data, resets maxGear and forces a session reset.
				if (CarName != Passive.Data.carModel_char_x33)
				{
					CarName = Passive.Data.carModel_char_x33;

					acdCarData = AcdMain.GetAcdCarData(Passive.Data.carModel_char_x33);

					// Car data loaded from disk may lack the TC or ABS maps; empty maps are added
					// so later lookups find both keys.
					if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.TC))
					{
						acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
					}

					if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.ABS))
					{
						acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();
					}

					// A positive gearMax from car data wins; otherwise the per-car ini value from
					// Load_MaxGear is used.
					if (acdCarData.gearMax > 0)
					{
						maxGear = acdCarData.gearMax;
					}
					else
					{
						maxGear = Load_MaxGear();
					}

					reset = true;
				}

				// The track key joins track and layout, e.g. "trackA" with layout "short" gives
				// "trackA_short"; an empty layout leaves the bare track name.
				string track = Passive.Data.track_char_x33;


				// A failure reading the layout is logged and the bare track name is used.
				try
				{
					string trackLayout = Passive.Data.trackConfiguration_char_x33;

					if (trackLayout != "")
						track = track + "_" + trackLayout;
				}
				catch (Exception ex)
				{
					ErrorInformer.AddException(ex);
				}


				if (TrackName != track)
				{
					TrackName = track;
					reset = true;
				}

				// A sector count that differs from what GlobalSimData holds also forces a reset.
				if (GlobalSimData.GetSectorCount() != Passive.Data.sectorCount)
					reset = true;

				// GlobalSimData is cleared here so the new sector count applies at once;
				// ProcessGrafic clears it again when it consumes reset.
				if (reset)
					GlobalSimData.Clear(sectorCount:Passive.Data.sectorCount);


				// The static maxRpm is set here; ProcessPhysic may replace it with the car's
				// current max RPM.
				if (GlobalSimData.GetMaxRPM() != Passive.Data.maxRpm)
					GlobalSimData.SetMaxRPM(Passive.Data.maxRpm);
			}
			catch (Exception ex)
			{
				ErrorInformer.AddErrorWithTrace("Unable to process Static Data. " + ex.Message, ex.StackTrace);
			}
		}

		//####################################################################################################################################################
		int Load_MaxGear()
		{
			// Looks up CarName in the MaxGear section of the AC MaxGear.ini under the car data
			// path.
			IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();

			string filePath = GlobalSimData.GetCarDataPath() + "AC\\MaxGear.ini";

			// 3 is returned when the file does not exist or holds no entry for this car; 4 when
			// the file or the value cannot be read.
			int Mgear = 3; //if file does not exist

			if (System.IO.File.Exists(filePath))
			{
				try
				{
					IniParser.Model.IniData GearData = parser.ReadFile(filePath);

					string section = "MaxGear";

					if (GearData.Sections.ContainsSection(section) && GearData.Sections[section].ContainsKey(CarName))
					{
						try
						{
							// Parsed with the invariant culture so the result does not depend on
							// system locale.
							Mgear = Convert.ToInt32(GearData.Sections[section][CarName], System.Globalization.CultureInfo.InvariantCulture);
						}
						catch
						{
							Mgear = 4; // Unknown result if I read wrong value from Ini file
						}
					}
				}
				catch
				{
					Mgear = 4;
				}
			}

			return Mgear;
		}

		//####################################################################################################################################################
		void Save_MaxGear(int mGear)
		{
			// Writes CarName = mGear into the MaxGear section, keeping the existing entries when
			// the file exists.
			IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();


			string DirPath = GlobalSimData.GetCarDataPath() + "AC\\";
			string filePath = DirPath + "MaxGear.ini";

			IniParser.Model.IniData GearData;

			if (System.IO.File.Exists(filePath))
			{
				GearData = parser.ReadFile(filePath);
			}
			else
			{
				// If the folder cannot be created, or still does not exist afterwards, nothing is
				// written.
				if (!System.IO.Directory.Exists(DirPath))
				{
					try
					{
						System.IO.Directory.CreateDirectory(DirPath);
					}
					catch
					{
						return;
					}
				}
				if (!System.IO.Directory.Exists(DirPath))
					return;

				GearData = new IniData();
			}

			string section = "MaxGear";

			// The section is created on first use so a new file gets a valid layout.
			if (!GearData.Sections.ContainsSection(section))
				GearData.Sections.AddSection(section);

			GearData.Sections[section][CarName] = mGear.ToString();

			parser.WriteFile(filePath, GearData);
		}

		//######## methods for Recording and Playback, THIS ASSUMES NOT RACING ON OTHERS HOSTED SERVERS !?! #########

		private void PhysX_GFX_2_File()
		{
			// The record folder is created on first write.
			if (!System.IO.Directory.Exists(RecordFolder))
				System.IO.Directory.CreateDirectory(RecordFolder);

			// The static block is written once per recording: an int32 length followed by 686 raw
			// bytes.
			if (!isWrittenStatic)
			{
				byte[] staticBuffer = Passive.ReadFile_2_Buffer(686);

				using (System.IO.FileStream staticStream = System.IO.File.Open(RecordFolder + datestring_Rec + "_static.bin", System.IO.FileMode.Append))
				{
					using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(staticStream))
					{
						writer.Write(staticBuffer.Length);
						writer.Write(staticBuffer);
					}
					isWrittenStatic = true;
				}
			}

			// Frames are written at most once per 25 ms deadline, even when the loop runs faster.
			if (RecordTicks < Environment.TickCount)
			{
				// ReadFile_2_Buffer returns each wrapper's reusable buffer, so both arrays are
				// written out before the next read overwrites them.
				byte[] physicBuffer = Physic.ReadFile_2_Buffer(592);
				byte[] graficBuffer = Grafic.ReadFile_2_Buffer(304);

				using (System.IO.FileStream dataStream = System.IO.File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX.bin", System.IO.FileMode.Append))
				{
					using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(dataStream))
					{
						// Each frame is two length-prefixed records, physics then graphics;
						// PhysX_GFX_Read reads them back in the same order.
						writer.Write(physicBuffer.Length);
						writer.Write(physicBuffer);
						writer.Write(graficBuffer.Length);
						writer.Write(graficBuffer);
					}
					RecordTicks = Environment.TickCount + 25;
				}
			}
		}

		/// <summary>
		/// Returns true only when a frame was read and the static block has been loaded; at the end
		/// of the frame file it returns false without reading.
		/// </summary>
		private bool PhysX_GFX_Read()
		{
			byte[] physicBuffer;
			byte[] graficBuffer;

			// The static file is read once per playback; its buffer is cast straight into the
			// static wrapper, which is marked open.
			if (!isWrittenStatic)
			{
				byte[] staticBuffer;

				using (System.IO.FileStream staticStream = System.IO.File.Open(PlaybackStaticFile, System.IO.FileMode.Open))
				{
					using (System.IO.BinaryReader reader = new System.IO.BinaryReader(staticStream))
					{
						int staticLength = reader.ReadInt32();
						staticBuffer = reader.ReadBytes(staticLength);
					}

					if (staticBuffer != null)
					{
						Passive.isOpen = true;
						Passive.CastData(staticBuffer);
						isWrittenStatic = true;
					}
				}
			}

			// The frame file is reopened on every call and positioned at OffsetPlayback, so each
			// call reads exactly one frame.
			using (System.IO.FileStream dataStream = System.IO.File.Open(PlaybackPhsXGfxFile, System.IO.FileMode.Open))
			{
				using (System.IO.BinaryReader reader = new System.IO.BinaryReader(dataStream))
				{
					if (OffsetPlayback >= reader.BaseStream.Length)
						return false;

					reader.BaseStream.Position = OffsetPlayback;

					// Record order must match PhysX_GFX_2_File: physics length and bytes, then
					// graphics length and bytes.
					int physicLength = reader.ReadInt32();
					physicBuffer = reader.ReadBytes(physicLength);
					int graficLength = reader.ReadInt32();
					graficBuffer = reader.ReadBytes(graficLength);

					// The offset after both records becomes the start of the next frame.
					OffsetPlayback = reader.BaseStream.Position;
				}
			}

			if (physicBuffer != null && graficBuffer != null)
			{
				// Marking the wrappers open lets the main loop's all-open check pass without any
				// shared memory.
				Physic.isOpen = true;
				Physic.CastData(physicBuffer);
				Grafic.isOpen = true;
				Grafic.CastData(graficBuffer);

				// The next frame is due 5 ms later, pacing playback through the RecordTicks check
				// in the loop.
				RecordTicks = Environment.TickCount + 5;

				if (isWrittenStatic)
					return true;
			}

			return false;
		}

		/// <summary>
		/// First 12 bytes of the graphics block, read in this order as three int32 values.
		/// </summary>
		private struct AC_Header
		{
			public int packetId;
			public AC_STATUS AC_STATUS;   //int
			public AC_SESSION_TYPE AC_SESSION_TYPE;   //int
		};

		/// <summary>
		/// Only AC_LIVE lets the graphics cast go on; every other status stops it before the data
		/// fields.
		/// </summary>
		private enum AC_STATUS
		{
			AC_OFF,
			AC_REPLAY,
			AC_LIVE,
			AC_PAUSE
		};

		/// <summary>
		/// Cast from the raw int32 in the header; -1 is the unknown session.
		/// </summary>
		private enum AC_SESSION_TYPE
		{
			AC_UNKNOWN = -1,
			AC_PRACTICE,
			AC_QUALIFY,
			AC_RACE,
			AC_HOTLAP,
			AC_TIME_ATTACK,
			AC_DRIFT,
			AC_DRAG
		};

		/// <summary>
		/// Cast from an int32 in the graphics block; ProcessGrafic compares it against each flag it
		/// publishes.
		/// </summary>
		private enum AC_FLAG_TYPE
		{
			AC_NO_FLAG,
			AC_BLUE_FLAG,
			AC_YELLOW_FLAG,
			AC_BLACK_FLAG,
			AC_WHITE_FLAG,
			AC_CHECKERED_FLAG,
			AC_PENALTY_FLAG
		};

		/// <summary>
		/// Ordered stages; ProcessGrafic relies on this order when it compares with &gt;
		/// WaitingForCoutndown.
		/// </summary>
		enum RaceState
		{
			None,
			WaitingForCoutndown,
			countDown,
			Started
		};

		// MMF Struct
		private struct ACGraphic_New
		{
			/// <summary>
			/// Filled field by field at fixed offsets in SMMF_AC_Grafic.CastData; fields whose
			/// bytes are skipped there keep their defaults.
			/// </summary>
			public string currTime_char_x15;
			public string lastTime_char_x15;
			public string bestTime_char_x15;
			public string split_char_x15;
			public int completedLaps;
			public int position;
			public int iCurrentTime;
			public int iLastTime;
			public int iBestTime;
			public float sessionTimeLeft;
			public float distanceTraveled;
			public int isInPit;
			public int currentSectorIndex;
			public int lastSectorTime;
			public int numberOfLaps;
			public string Compound_char_x33;
			public float replayTimeMultiplier;
			public float normalizedCarPosition;
			public threeFloats carCoordinates_x3;
			public float penaltyTime;
			public AC_FLAG_TYPE flag;
			public int idealLineOn;
			public int isInPitLane;
			public float surfaceGrip;
			public int MandatoryPitDone;
			public float windSpeed;
			public float windDirection;
			public int isSetupMenuVisible;
			public int MainDisplayIndex;
		};

		/// <summary>
		/// Opens the graphics shared memory and copies a consistent snapshot of it into Header and
		/// Data.
		/// </summary>
		class SMMF_AC_Grafic
		{
			private string smName = "Local\\acpmf_graphics";

			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
			private byte[] reusableReadBuffer;

			public bool isOpen;

			public ACGraphic_New Data;
			public AC_Header Header;

			/// <summary>
			/// Set on the first Open call; from then on every Open call waits one second before
			/// trying.
			/// </summary>
			private DateTime timeAtExceptionLog = DateTime.MinValue;

			public SMMF_AC_Grafic()
			{
			}

			public bool Open()
			{
				// The first call tries at once; each later call, such as the loop retrying while
				// the sim is not yet running, sleeps 1000 ms first.
				bool isRetryAfterException = timeAtExceptionLog != DateTime.MinValue;
				if (!isRetryAfterException)
					timeAtExceptionLog = DateTime.Now;
				try
				{
					if (isRetryAfterException)
						System.Threading.Thread.Sleep(1000);

					mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					accessor = mmf.CreateViewAccessor();
					isOpen = true;
					return true;
				}
				catch
				{
					return false;
				}
			}

			/// <summary>
			/// Expects a prior successful Open, since the view and mapping fields are disposed
			/// without null checks; the loop calls it only when isOpen.
			/// </summary>
			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

			/// <summary>
			/// Copies byteLength bytes from the start of the mapping, using the packet id at offset
			/// 0 to detect a copy that overlapped a write.
			/// </summary>
			public byte[] ReadFile_2_Buffer(int byteLength)
			{
				if (!isOpen)
				{
					if (!Open())
						return null;
				}

				if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
					return null;

				// The same array is returned on every call with equal length, so its contents
				// change on the next read.
				if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
					reusableReadBuffer = new byte[byteLength];


				int Retry = 10; // even number !!!

				while (Retry > 0)
				{
					// A packet id of 0 or less means the block holds no data yet.
					int packetIdStart = accessor.ReadInt32(0);

					if (packetIdStart <= 0) // MM data not avaible
						return null;

					// An odd id above 1 is treated as a write in progress: wait 1 ms and retry, at
					// most 10 times in total.
					if (packetIdStart % 2 != 0 && packetIdStart > 1)
					{
						System.Threading.Thread.Sleep(1);
						Retry--;
						continue;
					}

					ViewStr.Position = 0;
					var checkReadBytes = ViewStr.Read(reusableReadBuffer, 0, byteLength);

					// If the id changed during the copy, the snapshot may mix two packets and is
					// retried.
					int packetIdEnd = accessor.ReadInt32(0);

					if (packetIdStart != packetIdEnd)
					{
						System.Threading.Thread.Sleep(1);
						Retry--;
						continue;
					}

					if (checkReadBytes != byteLength)
						return null;

					return reusableReadBuffer;
				}

				return null;
			}

			/// <summary>
			/// With no buffer, a live snapshot of 304 bytes is read. A supplied buffer, as in
			/// playback, is decoded as is.
			/// </summary>
			public bool CastData(byte[] Buffer = null)
			{
				if (!isOpen)
					return false;

				if (Buffer == null)
					Buffer = ReadFile_2_Buffer(304);

				if (Buffer == null)
					return false;


				// o is the running byte offset; each int or float field moves it by 4.
				int o = 0;
				Header.packetId = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, o);
				o += 4;
				Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, o);
				o += 4;

				// For any status other than live, the header is updated but Data keeps its
				// previous values.
				if (Header.AC_STATUS != AC_STATUS.AC_LIVE)
					return false;

				// 120 bytes equal four strings of 15 two-byte characters, matching the four time
				// strings that are not decoded.
				o += 120;

				Data.completedLaps = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.position = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.iCurrentTime = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.iLastTime = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.iBestTime = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.distanceTraveled = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.isInPit = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.currentSectorIndex = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.lastSectorTime = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.numberOfLaps = BitConverter.ToInt32(Buffer, o);
				o += 4;

				// 33 two-byte characters take 66 bytes.
				Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, o, 33);
				o += 66;

				// Two padding bytes bring the offset back to a multiple of 4 after the 66-byte
				// string.
				o += 2;

				Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, o);
				o += 4;

				o += 12; //Vector3f carCoordinates;

				Data.penaltyTime = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.idealLineOn = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.isInPitLane = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.surfaceGrip = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.windSpeed = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.windDirection = BitConverter.ToSingle(Buffer, o);
				o += 4;
				Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, o);
				o += 4;
				Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, o);
				o += 4;

				return true;
			}
		};



		// MMF Struct
		private struct ACPhysics_New
		{
			/// <summary>
			/// Unlike the graphics and static structs, this one is filled whole from the raw buffer
			/// by ByteCaster.GetStructure rather than field by field.
			/// </summary>
			public int packetId;
			public float gas;
			public float brake;
			public float fuel;
			public int gear;
			public int rpms;
			public float steerAngle;
			public float speedKmh;
			public threeFloats velocity_x3;
			public threeFloats accG_x3;

			public Wheel wheelSlip_x4;
			public Wheel wheelLoad_x4;
			public Wheel wheelsPressure_x4;
			public Wheel wheelAngularSpeed_x4;
			public Wheel tyreWear_x4;
			public Wheel tyreDirtyLevel_x4;
			public Wheel tyreCoreTemperature_x4;
			public Wheel camberRAD_x4;
			public Wheel suspensionTravel_x4;

			public float drs;
			public float tc;
			public float heading;
			public float pitch;
			public float roll;
			public float cgHeight;
			public fiveFloats carDamage_x5;
			public int numberOfTyresOut;
			public int pitLimiterOn;
			public float abs;
			public float kersCharge;
			public float kersInput;
			public int autoShifterOn;
			public float rideHeight_1;
			public float rideHeight_2;
			public float turboBoost;
			public float ballast;
			public float airDensity;
			public float airTemp;
			public float roadTemp;
			public threeFloats localAngularVel;
			public float finalFF;
			public float performanceMeter;
			public int engineBrake;
			public int ersRecoveryLevel;
			public int ersPowerLevel;
			public int ersHeatCharging;
			public int ersIsCharging;
			public float kersCurrentKJ;
			public int drsAvailable;
			public int drsEnabled;
			public Wheel brakeTemp;    //No interest for now.
			//*************************
			public float Clutch;
			/// <summary>
			/// Three readings per tyre; ProcessPhysic uses Center for the main temperature and
			/// Left/Right for the inside and outside edges.
			/// </summary>
			public Wheel TireTemp_Left;
			public Wheel TireTemp_Center;
			public Wheel TireTemp_Right;
			public int isAicontrolled;
			public Wheel_threeFloats TirecontactPoint;
			public Wheel_threeFloats TirecontactPoint_Normal;
			public Wheel_threeFloats TirecontactPoint_Heading;
			public float BrakeBias;
			public threeFloats loaclVelocity;
			public int P2P_Activation;
			public int P2P_Status;
			public float currentMaxRpm;
		};

		/// <summary>
		/// Physics counterpart of SMMF_AC_Grafic, using the same packet-id retry scheme but no
		/// delay between Open attempts.
		/// </summary>
		class SMMF_AC_Physic
		{
			private string smName = "Local\\acpmf_physics";

			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
			private byte[] reusableReadBuffer;


			public bool isOpen;

			public ACPhysics_New Data;


			public SMMF_AC_Physic()
			{
			}

			public bool Open()
			{
				try
				{
					mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					// The accessor is opened read-only over the whole mapping and is used only to
					// read the packet id.
					accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
					isOpen = true;
					return true;
				}
				catch
				{
					return false;
				}
			}

			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

			/// <summary>
			/// Same consistent-copy rules as the graphics reader: no data when the id is 0 or less,
			/// retry on an odd id or an id that changes during the copy.
			/// </summary>
			public byte[] ReadFile_2_Buffer(int byteLength)
			{
				if (!isOpen)
				{
					if (!Open())
						return null;
				}

				if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
					return null;

				if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
					reusableReadBuffer = new byte[byteLength];


				int Retry = 10;

				while (Retry > 0)
				{
					int packetIdStart = accessor.ReadInt32(0);

					if (packetIdStart <= 0) // MM data not avaible
						return null;

					if (packetIdStart % 2 != 0 && packetIdStart > 1)
					{
						System.Threading.Thread.Sleep(1);
						Retry--;
						continue;
					}


					ViewStr.Position = 0;

					var checkReadBytes = ViewStr.Read(reusableReadBuffer, 0, byteLength);

					int packetIdEnd = accessor.ReadInt32(0);

					if (packetIdStart != packetIdEnd)
					{
						System.Threading.Thread.Sleep(1);
						Retry--;
						continue;
					}

					if (checkReadBytes != byteLength)
						return null;

					return reusableReadBuffer;
				}


				return null;
			}

			/// <summary>
			/// With no buffer, 800 bytes are read live. It returns false when nothing usable was
			/// read, and the main loop then treats the pass as no new data.
			/// </summary>
			public bool CastData(byte[] Buffer = null)
			{
				if (!isOpen)
					return false;

				if (Buffer == null)
					Buffer = ReadFile_2_Buffer(800);

				if (Buffer == null)
					return false;



				int o = 0;


				// The leading packet id must be at least 1.
				int idStart = BitConverter.ToInt32(Buffer, o);
				o += 4;

				if (idStart < 1)
					return false;

				// A buffer that is all zeros after the id holds no telemetry and is rejected.
				bool isBufferEmpty = true;

				for (int i = o; i < Buffer.Length; i++)
				{
					if (Buffer[i] != 0)
					{
						isBufferEmpty = false;
						break;
					}
				}

				if (isBufferEmpty)
					return false;

				var DataOld = ByteCaster.GetStructure<ACPhysics_New>(Buffer);


				// Data is replaced only after the decoded packet id also passes, so a rejected
				// buffer leaves the previous values in place.
				if (DataOld.packetId < 1)
					return false;


				Data = DataOld;

				return true;
			}
		};



		// MMF Struct
		private struct ACStatic_New
		{
			/// <summary>
			/// Filled field by field at fixed offsets in SMMF_AC_Static.CastData.
			/// </summary>
			public string smVersion_char_x15;
			public string acVersion_char_x15;
			public int numberOfSessions;
			public int numCars;
			public string carModel_char_x33;
			public string track_char_x33;
			public string playerName_char_x33;
			public string playerSurname_char_x33;
			public string playerNick_char_x33;
			public int sectorCount;
			public float maxTorque;
			public float maxPower;
			public int maxRpm;
			public float maxFuel;
			public Wheel suspensionMaxTravel_x4;
			public Wheel tyreRadius_x4;
			public float maxTurboBoost;
			public float airTemp_deprecated;
			public float roadTemp_deprecated;
			public int penaltiesEnabled;
			public float aidFuelRate;
			public float aidTireRate;
			public float aidMechanicalDamage;
			public float aidAllowTyreBlankets;
			public float aidStability;
			public int aidAutoClutch;
			public int aidAutoBlip;
			public int hasDRS;
			public int hasERS;
			public int hasKERS;
			public float kersMaxJ;
			public int engineBrakeSettingsCount;
			public int ersPowerControllerCount;
			public float trackSPlineLength;
			public string trackConfiguration_char_x33;
			public float ersMaxJ;
			public int isTimedRace;
			public int hasExtraLap;
			public string carSkin_char_x33;
			public int reversedGridPositions;
			public int PitWindowStart;
			public int PitWindowEnd;
			public int isOnline;
		};

		/// <summary>
		/// Static block reader. Its content is only read by ProcessPassiv and ProcessPhysic; it is
		/// never written here.
		/// </summary>
		class SMMF_AC_Static
		{
			private string smName = "Local\\acpmf_static";

			private long smSize;
			private MemoryMappedFile mmf;
			private MemoryMappedViewAccessor accessor;
			private MemoryMappedViewStream ViewStr;
			private byte[] reusableReadBuffer;


			public bool isOpen;

			public ACStatic_New Data;


			public SMMF_AC_Static()
			{
			}


			public bool Open()
			{
				try
				{
					mmf = MemoryMappedFile.OpenExisting(smName);
					ViewStr = mmf.CreateViewStream();
					smSize = ViewStr.Capacity;
					accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
					isOpen = true;
					return true;
				}
				catch
				{
					return false;
				}
			}

			public void Close()
			{
				isOpen = false;
				ViewStr.Dispose();
				accessor.Dispose();
				mmf.Dispose();
			}

			/// <summary>
			/// A plain single copy with no packet-id check; it returns null when the mapping is
			/// shorter than requested or the read falls short.
			/// </summary>
			public byte[] ReadFile_2_Buffer(int ByteLength)
			{
				if (ViewStr.Length < ByteLength)
					return null;

				if (reusableReadBuffer == null || reusableReadBuffer.Length != ByteLength)
					reusableReadBuffer = new byte[ByteLength];

				ViewStr.Position = 0;
				if (ViewStr.Read(reusableReadBuffer, 0, ByteLength) != ByteLength)
					return null;

				return reusableReadBuffer;
			}

			/// <summary>
			/// With no buffer, 686 bytes are read live; playback passes in the recorded buffer
			/// instead.
			/// </summary>
			public bool CastData(byte[] buffer = null)
			{
				if (!isOpen)
					return false;

				if (buffer == null)
					buffer = ReadFile_2_Buffer(686);

				if (buffer == null)
					return false;


				// Strings take two bytes per character, so 15 characters use 30 bytes and 33 use
				// 66.
				int o = 0;

				Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, o, 15);
				o += 30;
				Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, o, 15);
				o += 30;
				Data.numberOfSessions = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.numCars = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;
				Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;
				Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;
				Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;
				Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;

				// Two padding bytes restore 4-byte alignment after the five 66-byte strings.
				o += 2;

				Data.sectorCount = BitConverter.ToInt32(buffer, o);
				o += 4;

				Data.maxTorque = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.maxPower = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.maxRpm = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.maxFuel = BitConverter.ToSingle(buffer, o);
				o += 4;

				// Skips 32 bytes, the size of the two four-float Wheel fields
				// suspensionMaxTravel_x4 and tyreRadius_x4, which are not decoded.
				o += 32;

				Data.maxTurboBoost = BitConverter.ToSingle(buffer, o);
				o += 4;

				Data.airTemp_deprecated = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, o);
				o += 4;

				Data.penaltiesEnabled = BitConverter.ToInt32(buffer, o);
				o += 4;

				Data.aidFuelRate = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.aidTireRate = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.aidStability = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.aidAutoClutch = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.aidAutoBlip = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.hasDRS = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.hasERS = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.hasKERS = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.kersMaxJ = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.trackSPlineLength = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;

				// Two padding bytes restore 4-byte alignment after the track configuration string.
				o += 2;

				Data.ersMaxJ = BitConverter.ToSingle(buffer, o);
				o += 4;
				Data.isTimedRace = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.hasExtraLap = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, o, 33);
				o += 66;
				Data.reversedGridPositions = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.PitWindowStart = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.PitWindowEnd = BitConverter.ToInt32(buffer, o);
				o += 4;
				Data.isOnline = BitConverter.ToInt32(buffer, o);
				o += 4;

				return true;
			}
		};

		//###########################################################################

		private struct threeFloats
		{
			/// <summary>
			/// Three consecutive floats, taking 12 bytes.
			/// </summary>
			public float one;
			public float two;
			public float three;
		}

		private struct fiveFloats
		{
			public float A;
			public float B;
			public float C;
			public float D;
			public float E;
		}

		private struct Wheel_threeFloats
		{
			/// <summary>
			/// Three floats per wheel in front-left, front-right, rear-left, rear-right order,
			/// taking 48 bytes.
			/// </summary>
			public float FrontLeft_A;
			public float FrontLeft_B;
			public float FrontLeft_C;
			public float FrontRight_A;
			public float FrontRight_B;
			public float FrontRight_C;
			public float RearLeft_A;
			public float RearLeft_B;
			public float RearLeft_C;
			public float RearRight_A;
			public float RearRight_B;
			public float RearRight_C;
		}

		private struct Wheel
		{
			/// <summary>
			/// Four floats in front-left, front-right, rear-left, rear-right order, taking 16
			/// bytes.
			/// </summary>
			public float FrontLeft;
			public float FrontRight;
			public float RearLeft;
			public float RearRight;
		}

	}
}
