/*
 * Reads a racing simulator's telemetry from three shared-memory mappings (graphics, physics and
 * static), parses each raw buffer into a struct by fixed byte offsets, and publishes timing, laps,
 * sectors, fuel, flags, driver aids, tyres and LEDs through GlobalSimData. The constructor runs
 * the whole polling loop at about one pass per 10 ms. Each pass opens any closed mapping, parses
 * graphics first, and continues only while the status is live. It then runs ProcessPassiv,
 * ProcessPhysic and ProcessGrafic in that order, sharing one reset flag that the first two can
 * raise and ProcessGrafic clears after re-initialising the session. Optional recording writes raw
 * buffers to length-prefixed files, and playback feeds them back through the same parsers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using IniParser;
using IniParser.Model;
using UGTManager.RaceHub.SimData.SimClasses.AcdFile;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Race_Hub_Scripts.Services.SimData.SimClasses.AC.Udp;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    // AssettoCorsa Shared Memory Reader
    public class AC
    {
        /// <summary>
        /// Packet id of the last physics frame that was fully processed. The value -1 means none,
        /// so the next frame always passes the same-id check in ProcessPhysic. An incoming id lower
        /// than this value means the counter restarted, which raises reset.
        /// </summary>
        private int Old_Pack_physic = -1;
        /// <summary>
        /// Packet id of the last graphics frame that was fully processed. ProcessGrafic sets it
        /// back to -1 at the end of a reset, so the next tick is processed in full even if the
        /// simulator's packet id has not advanced.
        /// </summary>
        private int Old_Pack_Grafic = -1;

        /// <summary>
        /// Set at reset when the graphics lap count is zero or below. While it is true, no
        /// lap-based race length is published.
        /// </summary>
        private bool Unlimited_Laps = false;
        /// <summary>
        /// True only for race sessions. While it is true, the reset block publishes no time-based
        /// race length and ProcessGrafic does not push TimeLeft each frame. During a race
        /// countdown, time left is sent from the session-2 branch instead.
        /// </summary>
        private bool Unlimited_Time = false;

        /// <summary>
        /// Tracks the race start. It is WaitingForCoutndown while session time left is infinite,
        /// countDown while it is positive, and Started once it goes negative. The check
        /// StartingState &gt; WaitingForCoutndown in ProcessGrafic relies on the enum order below.
        /// </summary>
        private RaceState StartingState = RaceState.None;
        /// <summary>
        /// Session time left in seconds, captured at reset, that serves as the timing origin.
        /// Elapsedtime is computed as this value minus the current TimeLeft. For example, a
        /// captured 600 s and a current 450 s give 150 s elapsed.
        /// </summary>
        private double TLeftAtStart;
        /// <summary>
        /// Completed-lap count from the last processed graphics frame. A decrease, such as 5
        /// falling to 0 after a session restart, raises reset.
        /// </summary>
        private float oldLaps;

        /// <summary>
        /// While true, each live tick that processed all three buffers also writes them to disk
        /// through PhysX_GFX_2_File.
        /// </summary>
        private bool Recording = false;
        /// <summary>
        /// While true, the loop never opens the shared memory. It replays one recorded frame per
        /// tick through PhysX_GFX_Read instead.
        /// </summary>
        private bool Playback = false;
        /// <summary>
        /// Byte position in the recorded frame file where the next playback record begins. It
        /// advances after each read and is zeroed when the loop ends in playback mode.
        /// </summary>
        private long OffsetPlayback = 0;
        /// <summary>
        /// Shared by recording and playback. It marks that the static buffer has already been
        /// written to, or loaded from, its file, so that step happens only once per run.
        /// </summary>
        private bool isWrittenStatic = false;
        /// <summary>
        /// Environment.TickCount deadline for the next recorded or replayed frame. It is set 25 ms
        /// ahead after a write and 5 ms ahead after a replayed read.
        /// </summary>
        private int RecordTicks = 0;
        /// <summary>
        /// Timestamp text taken at construction. It is the common prefix of both recording file
        /// names, so the static file and the frame file from one run pair up.
        /// </summary>
        private string datestring_Rec;
        private string RecordFolder = @"D:\SMM Recording\AC\";
        /// <summary>
        /// Paths read during playback. They must name files in the layout written by
        /// PhysX_GFX_2_File: one length-prefixed static buffer, and repeated length-prefixed
        /// physics and graphics pairs.
        /// </summary>
        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";

        enum RaceState
        {
            None,
            WaitingForCoutndown,
            countDown,
            Started
        };

        /// <summary>
        /// Seconds since the session timing origin, recomputed each frame as TLeftAtStart -
        /// TimeLeft and published as KeyShort.Elapsedtime.
        /// </summary>
        public double Elapsedtime;
        /// <summary>
        /// Session time left in seconds, taken from the graphics value in milliseconds divided by
        /// 1000. For example, 90500 ms becomes 90.5 s.
        /// </summary>
        public double TimeLeft;
        /// <summary>
        /// Numeric session type from the graphics header. The value 2 equals AC_RACE and selects
        /// the race-start logic throughout ProcessGrafic. A change of value raises reset.
        /// </summary>
        public int SessionID;
        public string Session;
        public bool Finished;
        /// <summary>
        /// Passed into fuel updates. Outside races it is true only while the car is not on an
        /// in-lap or out-lap and has not finished. In races it becomes true at the start.
        /// </summary>
        public bool HotLap;
        private bool inLap;
        private bool OutLap;
        /// <summary>
        /// Latched when a penalty flag appears, and released once penaltyTime is no longer
        /// positive.
        /// </summary>
        private bool Penalty_Pending;

        /// <summary>
        /// Readers for the three mappings. Each CastData call overwrites their Header and Data
        /// structs in place, and the Process methods read those structs directly.
        /// </summary>
        private SMMF_AC_Grafic Grafic = new SMMF_AC_Grafic();
        private SMMF_AC_Physic Physic = new SMMF_AC_Physic();
        private SMMF_AC_Static Passive = new SMMF_AC_Static();

        /// <summary>
        /// Last published ABS, brake bias, stability and TC values. When it is null, the next
        /// ProcessPhysic publishes all four without raising change events. The reset block sets it
        /// to null.
        /// </summary>
        private LastValues lastValues = null;
        /// <summary>
        /// Last published ERS deploy and harvest modes. It works the same way as lastValues: null
        /// means publish without change events, and reset sets it to null.
        /// </summary>
        private LastERSValues lastERSValues = null;

        /// <summary>
        /// Starts true, so the first processed graphics frame initialises the session.
        /// ProcessPassiv raises it on a car, track or sector-count change, ProcessPhysic raises it
        /// on a lower packet id, and ProcessGrafic raises it itself. Only ProcessGrafic's reset
        /// block clears it.
        /// </summary>
        private bool reset = true;
        /// <summary>
        /// Set by ProcessGrafic after it publishes a new frame. The loop then marks the connection
        /// Connected, records lastReceivedDate, raises OnSimDataUpdated and clears the flag.
        /// </summary>
        private bool refreshLCD = false;
        /// <summary>
        /// Set to true by the loop whenever data cannot be processed, and back to false by
        /// ProcessGrafic after a full frame.
        /// </summary>
        public bool isPaused = true;
        private string CarName = "";
        private string TrackName = "";
        private int maxGear;
        /// <summary>
        /// Car data for the current car model. Its TcAbsDict must hold both TC and ABS entries
        /// because ProcessPhysic indexes them without checking. For that reason, the constructor
        /// and ProcessPassiv create empty maps when they are absent.
        /// </summary>
        private AcdMain.AcdCarData acdCarData;
        private Sim_ID simID = Sim_ID.AC;
        /// <summary>
        /// Time of the last published frame. While the connection is not already Paused, a gap
        /// longer than GlobalData.pauseTimeOut switches it to Paused.
        /// </summary>
        private DateTime lastReceivedDate;
        private ACUdpHandler udpHandler = new ACUdpHandler();
        /// <summary>
        /// UTC time of the last failed UDP setup. A new attempt is made only when more than 10
        /// seconds have passed. The initial MinValue lets the first attempt happen immediately.
        /// </summary>
        private DateTime lastUdpHandlerSetupFailedAttempt = DateTime.MinValue;
        /// <summary>
        /// called upon instantiation of this class, sets up default values and runs as long as the simulator process is running
        /// opens the shared memory files, reads and processes them in a loop at about 100hz and updates the connection state
        /// sets up the UDP handler once connected, records or plays back data if enabled
        /// closes the shared memory files once the simulator has been closed
        /// </summary>
        /// <param name="ProcessNames">the process names used to detect whether the simulator is running</param>
        public AC(List<string> ProcessNames)
        {
            datestring_Rec = System.DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");
            refreshLCD = false;
            CarName = "";
            TrackName = "";
            isPaused = true;
            // The empty TC and ABS maps let ProcessPhysic look up keys before any car data has
            // loaded. Those lookups miss and fall back to publishing the raw value times 100.
            acdCarData = new AcdMain.AcdCarData();
            acdCarData.TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();
            acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
            acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();

            // These flags live across iterations. In live mode each one is overwritten by its
            // CastData before use. In playback they are set only when PhysX_GFX_Read returns true.
            bool graphicRead = false;
            bool physicRead = false;
            bool passiveRead = false;

            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            DateTime lastLoopExecution = DateTime.Now;
            while (SimConnect.SimRunning(ProcessNames, simID) && !ApplicationQuitManager.IsQuitting)
            {
                try
                {
                    // Waits out the remainder of the 10 ms period since the last pass began. For
                    // example, 3 ms elapsed gives a 7 ms sleep, while 12 ms elapsed gives no
                    // sleep.
                    double ms = (DateTime.Now - lastLoopExecution).TotalMilliseconds;
                    const float sampleInterval = 10f;
                    if (ms < sampleInterval)
                        Thread.Sleep((int)(sampleInterval - ms)); // NOTE: if ms > 10 => should not wait, or wait only remaining time left.
                    lastLoopExecution = DateTime.Now;

                    // UDP setup is attempted only after the shared-memory path has reached
                    // Connected, and not while a setup is already complete. A failure stamps the
                    // time, which postpones the next try by 10 seconds.
                    if (GlobalData.ConnectionInfo == ConnectionState.Connected && !udpHandler.SetupComplete && DateTime.UtcNow - lastUdpHandlerSetupFailedAttempt > TimeSpan.FromSeconds(10))
                    {
                        if (udpHandler.TrySetup())
                            udpHandler.StartListening();
                        else
                            lastUdpHandlerSetupFailedAttempt = DateTime.UtcNow;
                    }

                    // Live mode opens any closed mapping on every tick. A failed Open leaves
                    // isOpen false, which sends the pass to the Initializing branch below.
                    if (!Playback)
                    {
                        if (!Grafic.isOpen) Grafic.Open();
                        if (!Physic.isOpen) Physic.Open();
                        if (!Passive.isOpen) Passive.Open();
                    }
                    else if (RecordTicks < Environment.TickCount)
                    {
                        // In playback, a frame is read only once the RecordTicks deadline has
                        // passed. A successful read marks all three buffers as parsed, because
                        // PhysX_GFX_Read has already cast them.
                        if (PhysX_GFX_Read())
                        {
                            graphicRead = true;
                            physicRead = true;
                            passiveRead = true;
                        }
                    }
                    else
                    {
                        // Before the playback deadline, the pass sleeps 1 ms and skips everything
                        // else, including the mapping checks.
                        Thread.Sleep(1);
                        continue;
                    }

                    // Processing requires all three readers to report open. In playback,
                    // PhysX_GFX_Read sets isOpen itself because no mapping is opened.
                    if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                    {
                        // In playback the graphics data has already been cast from the file, so it
                        // is not read again here.
                        if (!Playback)
                            graphicRead = Grafic.CastData();

                        // Grafic.CastData fills the header before it returns false for a non-live
                        // status, so this check sees the current status either way. Static and
                        // physics data are read only while the status is live.
                        if (Grafic.Header.AC_STATUS == AC_STATUS.AC_LIVE & graphicRead)
                        {
                            if (!Playback)
                            {
                                // Physics CastData returns false for a packet id below 1 or when
                                // repeated reads never agree. Either result leads to the Paused
                                // branch.
                                passiveRead = Passive.CastData();
                                physicRead = Physic.CastData();
                            }
                            if (passiveRead & physicRead & graphicRead)
                            {
                                // The order matters. ProcessPassiv may load a new car and raise
                                // reset, and ProcessPhysic reads reset for its gear setup before
                                // ProcessGrafic consumes it and clears it.
                                ProcessPassiv();
                                ProcessPhysic();
                                ProcessGrafic();

                                // Only a frame that ProcessGrafic actually published refreshes the
                                // connection state and notifies listeners. Unchanged packet ids
                                // fall through to the timeout check.
                                if (refreshLCD)
                                {
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                                    lastReceivedDate = DateTime.Now;
                                    GlobalSimData.OnSimDataUpdated();
                                    refreshLCD = false;
                                }
                                else if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                                {
                                    // If no new frame has arrived for longer than the timeout, for
                                    // example while the game is stalled on one packet id, the
                                    // connection drops to Paused.
                                    if (DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                                        GlobalData.SetConnectionState(ConnectionState.Paused);
                                }

                                // START FOR DEMO //
                                if (Recording)
                                {
                                    PhysX_GFX_2_File();
                                }
                                // END FOR DEMO //
                            }
                            else
                            {
                                // Live status was seen but the static or physics data could not be
                                // parsed. The pass reports Paused and does nothing else.
                                isPaused = true;
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        else
                        {
                            // A status other than live, or a failed graphics read, reports Paused
                            // without touching any published data.
                            isPaused = true;
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    else
                    {
                        // Any reader still closed means the simulator has not yet created its
                        // mappings, or a playback read has not yet succeeded.
                        isPaused = true;
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues with the next tick, so one bad
                    // frame does not end the session.
                    QuavaVex.Services.ErrorInformer.AddErrorMessage("AC - Exception in While Loop 2063 - 2177");
                    QuavaVex.Services.ErrorInformer.AddException(ex);
                }
            }
            // After the loop ends, the UDP listener is stopped if it was running, live mappings
            // are closed, and the connection is set to Off.
            if (udpHandler.SetupComplete && udpHandler.IsListening)
                udpHandler.StopListening();

            // Only live mode owns mappings to close. Playback just rewinds its file offset.
            if (!Playback)
            {
                if (Grafic.isOpen) Grafic.Close();
                if (Physic.isOpen) Physic.Close();
                if (Passive.isOpen) Passive.Close();
            }
            else
                OffsetPlayback = 0;

            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Determines elapsed time as well as current and total lap times by pulling data relevant to timing from variables within the Grafic shared memory
        /// helps determine what session the player is currently in, sectors, laps and pitstops
        /// collects data on tyre compound, flags, position, fuel etc.
        /// </summary>
        void ProcessGrafic()
        {
            try
            {
                // An unchanged packet id means the frame is the same as the last one processed, so
                // all work is skipped. After a reset, Old_Pack_Grafic is -1, so the next frame
                // always passes this check.
                if (Old_Pack_Grafic == Grafic.Header.packetId) return;
                // A lower packet id than the last processed one means the simulator restarted its
                // counter, so the session is reset.
                if (Old_Pack_Grafic > Grafic.Header.packetId) reset = true;
                if (oldLaps > Grafic.Data.completedLaps) reset = true;

                #region Timing

                // Timing is derived only from a finite sessionTimeLeft. An infinite value leaves
                // TimeLeft and Elapsedtime unchanged, apart from the race check below.
                if (!Double.IsInfinity(Grafic.Data.sessionTimeLeft))
                {
                    TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;

                    // In a race, sessionTimeLeft is positive during the countdown and negative
                    // after the start. The first negative frame switches to Started exactly once,
                    // sets HotLap and calls RaceStart. Positive frames publish the countdown and
                    // clear the in-lap and out-lap flags.
                    if (SessionID == 2)
                    {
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
                            StartingState = RaceState.countDown;
                            inLap = false;
                            OutLap = false;
                            GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 1));
                        }
                    }

                    // Raises reset when elapsed time would move backwards by more than one second.
                    // For example, with Elapsedtime 120, TLeftAtStart 600 and TimeLeft 500, the
                    // new value is 100, and 119 > 100 triggers a reset.
                    if (Elapsedtime > TLeftAtStart - TimeLeft && Elapsedtime - 1 > TLeftAtStart - TimeLeft) reset = true;
                    Elapsedtime = TLeftAtStart - TimeLeft;
                }
                else if (SessionID == 2 && StartingState > RaceState.WaitingForCoutndown) reset = true;

                // A change of session type raises reset before SessionID is updated. The name
                // chosen below then keys the session in CarTrackSessionChange and SetSessionName.
                if (SessionID != (int)Grafic.Header.AC_SESSION_TYPE) reset = true;
                SessionID = (int)Grafic.Header.AC_SESSION_TYPE;

                if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_PRACTICE) Session = "Practice";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_QUALIFY) Session = "Qualy";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_RACE) Session = "Race";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_HOTLAP) Session = "Hotlap";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_TIME_ATTACK) Session = "TimeAttack";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRIFT) Session = "Drift";
                else if (Grafic.Header.AC_SESSION_TYPE == AC_SESSION_TYPE.AC_DRAG) Session = "Drag";
                else Session = "Unknown";

                #endregion

                #region Reset Session

                // The reset block rebuilds the session state and then returns. No flags, laps or
                // outputs are published on this tick.
                if (reset == true)
                {
                    inLap = false;
                    OutLap = true;

                    // The sector count is clamped to at least 1 before clearing, matching the
                    // clamp in ProcessPassiv.
                    int scount = Passive.Data.sectorCount;
                    if (scount <= 0) scount = 1;
                    GlobalSimData.Clear(scount, false, null);

                    GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

                    // Max Gear
                    GlobalSimData.SetMaxGear(maxGear);

                    refreshLCD = false;
                    // Announces the sim, car, track and session combination first, then sets each
                    // name individually.
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session, "", false);

                    GlobalSimData.SetSessionName(Session);
                    GlobalSimData.SetTrackName(TrackName);
                    // The display name prefers the short name from the loaded car data, then its
                    // screen name, and otherwise the raw model name read from static memory.
                    if (acdCarData.carData.carShortName != "") GlobalSimData.SetCarName(acdCarData.carData.carShortName);
                    else if (acdCarData.carData.carScreenName != "") GlobalSimData.SetCarName(acdCarData.carData.carScreenName);
                    else GlobalSimData.SetCarName(CarName);
                    // Registers the player as driver 1, seeded with the current completed laps.
                    // Every later per-driver call in this class uses id 1.
                    GlobalSimData.AddDriver(1, Grafic.Data.completedLaps, 1000, PersonalBestData.Unit.Second, 1);
                    GlobalSimData.SetPlayerID(1);


                    // Timing
                    TimeLeft = 0;
                    Elapsedtime = 0;
                    Penalty_Pending = false;

                    // For races, Unlimited_Time is forced true. An infinite time left means
                    // waiting for the countdown. A positive one means counting down, with the
                    // origin captured (30000 ms becomes 30 s). Otherwise the race has started and
                    // the origin is 0, so Elapsedtime equals -TimeLeft: a TimeLeft of -45 gives 45
                    // s.
                    if (SessionID == 2) // Race
                    {
                        Unlimited_Time = true;

                        if (double.IsInfinity(Grafic.Data.sessionTimeLeft))
                        {
                            StartingState = RaceState.WaitingForCoutndown;
                        }else if (Grafic.Data.sessionTimeLeft > 0)
                        {
                            StartingState = RaceState.countDown;
                            TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
                        }
                        else
                        {
                            StartingState = RaceState.Started;
                            TLeftAtStart = 0;
                        }
                    }
                    else
                    {
                        // Outside races, a finite sessionTimeLeft becomes both the timing origin
                        // and the current TimeLeft, so Elapsedtime starts at 0.
                        Unlimited_Time = false;
                        StartingState = RaceState.None;

                        if (!Double.IsInfinity(Grafic.Data.sessionTimeLeft))
                        {
                            TLeftAtStart = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
                            TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
                        }
                    }

                    // Race Length
                    if (Grafic.Data.numberOfLaps > 0) Unlimited_Laps = false;
                    else Unlimited_Laps = true;
                    
                    // A time-based length, in seconds, is published only for non-race sessions
                    // with finite time. A lap-based length follows whenever the lap count is
                    // positive, so when both apply the lap length is set last.
                    if (!Unlimited_Time && !Double.IsInfinity(Grafic.Data.sessionTimeLeft))
                        GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(Grafic.Data.sessionTimeLeft / 1000f, false, 3)));
                    if (!Unlimited_Laps) GlobalSimData.SetRaceLength(new RaceLength(Grafic.Data.numberOfLaps));

                    // Clears per-session state. Both packet trackers go to -1 so the next frames
                    // are processed in full, and the null last-value holders make ProcessPhysic
                    // republish the aids and ERS modes without change events.
                    oldLaps = 0;
                    inLap = false;
                    OutLap = false;
                    Finished = false;
                    HotLap = false;
                    Old_Pack_Grafic = -1;
                    Old_Pack_physic = -1;
                    lastValues = null;
                    lastERSValues = null;
                    reset = false;
                    // Returning here leaves refreshLCD false, so the loop publishes no update for
                    // the reset tick.
                    return;
                }
                #endregion

                #region Flags

                // Every flag key is written on every frame, and each is true only when the
                // graphics flag equals it. As a result, at most one of these five flags is true at
                // a time.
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

                // A penalty flag latches Penalty_Pending. It is released on a later frame once
                // penaltyTime drops to zero or below.
                if (Grafic.Data.flag == AC_FLAG_TYPE.AC_PENALTY_FLAG && !Penalty_Pending) Penalty_Pending = true;
                if (Penalty_Pending && !(Grafic.Data.penaltyTime > 0)) Penalty_Pending = false;
                #endregion

                #region Hotlap
                // Outside races, HotLap is recomputed each frame. In races it is left as set by
                // the start logic or by the reset.
                if (SessionID != 2)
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
                #endregion

                #region GetLapData

                // Driver Lap Count
                int LapCount = Grafic.Data.completedLaps + 1;
                // The player is always driver 1, matching the AddDriver call in the reset block.
                int id = 1;

                // A new lap is detected when the stored lap count is below completedLaps + 1. For
                // example, stored 3 with completedLaps 3 gives LapCount 4, so the lap is added
                // with the last lap time and last sector time, which also confirms the final
                // sector.
                int driversLC = GlobalSimData.GetDriversLapCount(id);
                if (driversLC < LapCount)
                {
                    // Finished is set once the completed laps reach the race length.
                    if (Grafic.Data.numberOfLaps > 0 && Grafic.Data.completedLaps >= Grafic.Data.numberOfLaps) Finished = true;

                    GlobalSimData.AddLap(id, new CustomTimes(Grafic.Data.iLastTime, false, 3), new CustomTimes(Grafic.Data.lastSectorTime, false, 3), Grafic.Data.completedLaps, Confirmed.LapAndFinalSectorConfirmed);
                }

                // A sector change is detected when the stored sector number differs from
                // currentSectorIndex + 1. Moving from index 0 to 1 adds sector 1 with
                // lastSectorTime. A wrap back to 0 adds nothing here, because AddLap above already
                // confirmed the final sector.
                if (GlobalSimData.GetDriversInSector(id) != Grafic.Data.currentSectorIndex + 1)
                {
                    int previousSectorIndex = Grafic.Data.currentSectorIndex;
                    if (previousSectorIndex > 0)
                        GlobalSimData.AddCurrentSector(id, new CustomTimes(Grafic.Data.lastSectorTime, false, 3), previousSectorIndex, true);
                }

                // Being in the pit box takes priority over being in the pit lane. Any nonzero
                // value of either field counts.
                PitState pitState;
                if (Grafic.Data.isInPit > 0)
                    pitState = PitState.Box;
                else if (Grafic.Data.isInPitLane > 0)
                    pitState = PitState.FastLane;
                else
                    pitState = PitState.None;

                // Current Lap
                GlobalSimData.UpdateCurrentLapTime(id, new CustomTimes(Grafic.Data.iCurrentTime, false, 1), Grafic.Data.currentSectorIndex + 1, Grafic.Data.normalizedCarPosition, pitState);


                // Driver Fuel
                if (acdCarData.carData.MaxFuel > 0)
                    GlobalSimData.UpdateFuel(Physic.Data.fuel, acdCarData.carData.MaxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);
                else
                    GlobalSimData.UpdateFuel(Physic.Data.fuel, Passive.Data.maxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, HotLap);

                // The pit limiter LED follows isInPitLane, so any nonzero value lights it.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Grafic.Data.isInPitLane));

                #endregion

                #region OutPut Variables to SMM

                // Position and elapsed time are published on every processed frame. Time left is
                // published only outside races, where Unlimited_Time is false.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Grafic.Data.position));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime, false, 3));
                if (!Unlimited_Time)
                    GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, 3));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Grafic.Data.Compound_char_x33);
                #endregion

                // Bookkeeping runs only after a full, successful pass. Setting refreshLCD tells
                // the loop to mark the connection Connected and notify listeners.
                Old_Pack_Grafic = Grafic.Header.packetId;
                isPaused = false;
                oldLaps = Grafic.Data.completedLaps;
                refreshLCD = true;
            }
            catch (Exception ex)
            {
                // Old_Pack_Grafic is not updated when an exception is thrown, so the same frame is
                // attempted again on the next tick.
                QuavaVex.Services.ErrorInformer.AddErrorWithTrace("Unable to process Grafic Data. " + ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// method called by the constructor, processes the physics shared memory
        /// collects and stores information on ERS, fuel, speed and gears, RPM
        /// Pedal Readings, which include Braking, Clutch and Throttle pedals, and steering
        /// collects data on ABS, TC, brake bias, temperatures, tyres, DRS and wheel lock-ups.
        /// </summary>
        void ProcessPhysic()
        {            
            try
            {            
                if (Old_Pack_physic == Physic.Data.packetId) return; //avoids redundant data when the packets haven't updated
                // A lower packet id raises reset, but the rest of this method still runs. The
                // reset itself is carried out later in the same tick by ProcessGrafic.
                if (Old_Pack_physic > Physic.Data.packetId) reset = true;

                #region KERS / ERS_Assettocorsa

                // Energy store data is published only for cars whose static data reports KERS or
                // ERS.
                if (Passive.Data.hasKERS > 0 || Passive.Data.hasERS > 0)
                {
                    // kersCharge is a 0 to 1 fraction. Multiplying by 100 gives a percentage, so
                    // 0.42 becomes 42, while the bar keeps 0.42.
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Physic.Data.kersCharge * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Physic.Data.kersCharge));

                    // Mode-change events fire only when a value differs from the last published
                    // one. The first frame after a reset publishes both modes without events.
                    if (lastERSValues != null)
                    {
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
                        lastERSValues = new LastERSValues();
                        lastERSValues.E_DeployMode = Physic.Data.ersPowerLevel;
                        lastERSValues.E_HarvestMode = Physic.Data.ersRecoveryLevel;

                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(lastERSValues.E_DeployMode));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomInt(lastERSValues.E_HarvestMode));
                    }

                    // KERS: kersMaxJ is converted to kJ before the subtraction. For example, a
                    // maximum of 400000 J and 100 kJ used give 300 kJ left, a left bar of 0.75 and
                    // a used bar of 0.25.
                    if (Passive.Data.hasKERS > 0)
                    {
                        CustomDouble kersLeft = new CustomDouble((Passive.Data.kersMaxJ / 1000d - Physic.Data.kersCurrentKJ));
                        double leftBar = kersLeft.val / (Passive.Data.kersMaxJ / 1000d);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, kersLeft);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble((Physic.Data.kersCurrentKJ)));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, kersLeft);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, leftBar);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, (Physic.Data.kersCurrentKJ) / (Passive.Data.kersMaxJ / 1000d));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, leftBar);
                    }
                    else if (Passive.Data.hasERS > 0)
                    {
                        // ERS: Kers and its bar come from kersInput, so 0.3 gives 30 and 0.3.
                        // Energy used and energy left are divided by 10 after the same kJ
                        // conversion of ersMaxJ.
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(Physic.Data.kersInput * 100));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble((Physic.Data.kersCurrentKJ) / 10d));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(((Passive.Data.ersMaxJ / 1000d - Physic.Data.kersCurrentKJ) / 10d)));
                        var barValue = (Physic.Data.kersCurrentKJ) / (Passive.Data.ersMaxJ / 1000d);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(Physic.Data.kersInput));
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, barValue);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, barValue);
                    }
                }
                #endregion

                #region BrakeBias, ABS and Stability Control
                // After the first frame, each aid is republished and its change event raised only
                // when its value differs from the stored one.
                if (lastValues != null)
                {
                    if (lastValues.ABS != Physic.Data.abs)
                    {
                        lastValues.ABS = Physic.Data.abs;
                        // The float level is turned into a decimal key for the car's map. A hit
                        // publishes the mapped integer level. A miss publishes the raw value times
                        // 100, so 0.8 becomes 80.
                        decimal key = Convert.ToDecimal(lastValues.ABS);
                        if (acdCarData.TcAbsDict[KeyShort.ABS].ContainsKey(key))
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(acdCarData.TcAbsDict[KeyShort.ABS][key]));
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS * 100));
                        }

                        GlobalSimData.ABSChange();
                    }
                    // A zero brake bias reading is ignored, so the last nonzero value stays
                    // published.
                    if (Physic.Data.BrakeBias != 0 && lastValues.BBias != Physic.Data.BrakeBias)
                    {                        
                        lastValues.BBias = Physic.Data.BrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100));                        
                        GlobalSimData.BrakeBiasChange();
                    }
                    if (lastValues.StbltyAss != Passive.Data.aidStability)
                    {
                        lastValues.StbltyAss = Passive.Data.aidStability;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss * 100));
                        GlobalSimData.StabilityAssistChange();
                    }

                    // TC uses the same lookup and fallback as ABS, against the TC map.
                    if (lastValues.TC != Physic.Data.tc)
                    {
                        lastValues.TC = Physic.Data.tc;
                        decimal key = Convert.ToDecimal(lastValues.TC);
                        if (acdCarData.TcAbsDict[KeyShort.TC].ContainsKey(key))
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(acdCarData.TcAbsDict[KeyShort.TC][key]));
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC * 100));
                        }
                        GlobalSimData.TCChange();
                    }
                }
                else
                {
                    // On the first frame, or after a reset, all four values are stored and
                    // published without raising change events.
                    lastValues = new LastValues();
                    lastValues.ABS = Physic.Data.abs;
                    lastValues.BBias = Physic.Data.BrakeBias;
                    lastValues.StbltyAss = Passive.Data.aidStability;
                    lastValues.TC = Physic.Data.tc;

                    decimal key = Convert.ToDecimal(lastValues.ABS);
                    if (acdCarData.TcAbsDict[KeyShort.ABS].ContainsKey(key))
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(acdCarData.TcAbsDict[KeyShort.ABS][key]));
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS * 100));
                    }

                    key = Convert.ToDecimal(lastValues.TC);
                    if (acdCarData.TcAbsDict[KeyShort.TC].ContainsKey(key))
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(acdCarData.TcAbsDict[KeyShort.TC][key]));
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC * 100));
                    }

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss, false, 2));
                }
                #endregion

                #region Driver
                GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

                #region RPM
                // The physics rev limit is rounded to an int before comparing, so 7999.6 compares
                // as 8000. ProcessPassiv runs earlier in the tick and also sets the maximum RPM,
                // from static maxRpm.
                if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(Physic.Data.currentMaxRpm)) GlobalSimData.SetMaxRPM(Physic.Data.currentMaxRpm);
                GlobalSimData.UpdateRPM(Physic.Data.rpms, true);
                #endregion RPM

                #region GearNo

                // This check runs before ProcessGrafic clears reset in the same tick. The maximum
                // gear comes from car data when it is known, and otherwise from MaxGear.ini.
                if (reset)
                {
                    if (acdCarData.gearMax > 0)
                        maxGear = acdCarData.gearMax;
                    else
                        maxGear = Load_MaxGear();
                    GlobalSimData.SetMaxGear(maxGear);
                }

                // The raw gear value is reduced by one before publishing. For example, a raw 5 is
                // published as 4.
                var gearC = Physic.Data.gear - 1;

                // A gear above the known maximum raises the maximum, stores it per car in
                // MaxGear.ini, and republishes it. That way later loads for the same car start
                // from the observed value.
                if (gearC > maxGear)
                {
                    maxGear = gearC;
                    Save_MaxGear(maxGear);
                    GlobalSimData.SetMaxGear(maxGear);
                }

                GlobalSimData.UpdateGear(gearC);


                #endregion GearNo

                // Pedal and steering values are passed through unscaled.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Physic.Data.Clutch);


                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);
                #endregion

                #region Weather

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp,   Physic.Data.airTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Physic.Data.roadTemp);
                #endregion

                #region Tyres
                // Centre tread temperatures feed the main tyre temperature keys.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, Physic.Data.TireTemp_Center.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, Physic.Data.TireTemp_Center.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, Physic.Data.TireTemp_Center.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, Physic.Data.TireTemp_Center.RearRight);

                // For left wheels the inside key takes the TireTemp_Right reading and the outside
                // key takes TireTemp_Left. For right wheels the two are swapped.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Inside,  Physic.Data.TireTemp_Right.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Inside,  Physic.Data.TireTemp_Left.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Inside,  Physic.Data.TireTemp_Right.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Inside,  Physic.Data.TireTemp_Left.RearRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Outside, Physic.Data.TireTemp_Left.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Outside, Physic.Data.TireTemp_Right.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Outside, Physic.Data.TireTemp_Left.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Outside, Physic.Data.TireTemp_Right.RearRight);

                // Wear value x is published as (x - 88) / 0.12 and as a bar of (x - 88) / 12. For
                // example, 94 gives 50 and 0.5, and 100 gives 100 and 1.0.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((Physic.Data.tyreWear_x4.FrontLeft - 88)  / 0.12, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((Physic.Data.tyreWear_x4.FrontRight - 88) / 0.12, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((Physic.Data.tyreWear_x4.RearLeft - 88)   / 0.12, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((Physic.Data.tyreWear_x4.RearRight - 88)  / 0.12, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, (Physic.Data.tyreWear_x4.FrontLeft - 88) / 12d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, (Physic.Data.tyreWear_x4.FrontRight - 88) / 12d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, (Physic.Data.tyreWear_x4.RearLeft - 88) / 12d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, (Physic.Data.tyreWear_x4.RearRight - 88) / 12d);

                // Tyre pressures are published in PSI.
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);

                // Normalised temperatures are published only when the car data has tyre data for
                // the current compound on that axle, with an optimal window. TireDataDict must
                // contain both Front and Rear keys.
                if (acdCarData.TireDataDict[AcdMain.Axle.Front].ContainsKey(Grafic.Data.Compound_char_x33) &&
                    acdCarData.TireDataDict[AcdMain.Axle.Front][Grafic.Data.Compound_char_x33].optimalTemperature != null)
                {
                    var lw = acdCarData.TireDataDict[AcdMain.Axle.Front][Grafic.Data.Compound_char_x33].optimalTemperature;
                    // The input is the mean of the core temperature and the average of the three
                    // tread readings. For example, core 80 with treads 70, 75 and 80 gives (80 +
                    // 75) / 2 = 77.5.
                    var fl = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.FrontLeft + (Physic.Data.TireTemp_Center.FrontLeft + Physic.Data.TireTemp_Left.FrontLeft + Physic.Data.TireTemp_Right.FrontLeft) / 3) / 2, lw);
                    if (fl != null)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedTyretemp, fl);

                    var fr = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.FrontRight + (Physic.Data.TireTemp_Center.FrontRight + Physic.Data.TireTemp_Left.FrontRight + Physic.Data.TireTemp_Right.FrontRight) / 3) / 2, lw);
                    if (fr != null)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedTyretemp, fr);
                }
                if (acdCarData.TireDataDict[AcdMain.Axle.Rear].ContainsKey(Grafic.Data.Compound_char_x33) &&
                    acdCarData.TireDataDict[AcdMain.Axle.Rear][Grafic.Data.Compound_char_x33].optimalTemperature != null)
                {
                    var rw = acdCarData.TireDataDict[AcdMain.Axle.Rear][Grafic.Data.Compound_char_x33].optimalTemperature;
                    var rl = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.RearLeft + (Physic.Data.TireTemp_Center.RearLeft + Physic.Data.TireTemp_Left.RearLeft + Physic.Data.TireTemp_Right.RearLeft) / 3) / 2, rw);
                    if (rl != null)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedTyretemp, rl);

                    var rr = GetNormalizedTemp((Physic.Data.tyreCoreTemperature_x4.RearRight + (Physic.Data.TireTemp_Center.RearRight + Physic.Data.TireTemp_Left.RearRight + Physic.Data.TireTemp_Right.RearRight) / 3) / 2, rw);
                    if (rr != null)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedTyretemp, rr);
                }

                #endregion

                #region Vehicle

                // DRS LEDs and values are written only for cars whose static data reports DRS.
                if (Passive.Data.hasDRS > 0)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(Physic.Data.drsAvailable));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(Physic.Data.drsEnabled));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(Physic.Data.drsAvailable));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(Physic.Data.drsEnabled));
                }

                var PhysXDT = Physic.Data;
                // Lock-up detection applies only when ABS reads 0, the brake is pressed and the
                // speed is above 1 km/h. A wheel counts as locked when it has slip and its angular
                // speed is exactly 0. Otherwise all four LEDs are cleared.
                if (PhysXDT.abs == 0 && PhysXDT.brake > 0 && PhysXDT.speedKmh > 1)
                {

                    if (Physic.Data.wheelSlip_x4.FrontLeft > 0 && Physic.Data.wheelAngularSpeed_x4.FrontLeft == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);

                    if (Physic.Data.wheelSlip_x4.FrontRight > 0 && Physic.Data.wheelAngularSpeed_x4.FrontRight == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);


                    if (Physic.Data.wheelSlip_x4.RearLeft > 0 && Physic.Data.wheelAngularSpeed_x4.RearLeft == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);

                    if (Physic.Data.wheelSlip_x4.RearRight > 0 && Physic.Data.wheelAngularSpeed_x4.RearRight == 0)
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, true);
                    else
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
                }
                else
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FL, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_FR, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RL, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LockUp_RR, false);
                }
                #endregion

                // The packet id is recorded last, so a frame that threw an exception is processed
                // again on the next tick.
                Old_Pack_physic = Physic.Data.packetId;
            }
            catch (Exception ex)
            {
                QuavaVex.Services.ErrorInformer.AddErrorWithTrace("Unable to process Physic Data. " + ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Determines a value based on tyre temperature relative to the optimal temperature window of the tyre
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="optimalTemperature"></param>
        /// <returns>normalized tyre temperature on a scale of -2 to 2, or null if the window is invalid</returns>
        private CustomDouble? GetNormalizedTemp(Single temp, AcdMain.OptimalWindow optimalTemperature)
        {
            if (optimalTemperature == null)
                return null;

            double result;
            // The window must increase strictly: min < lowOptimal < optimal < highOptimal < max.
            // Otherwise null is returned and the caller skips publishing.
            if (optimalTemperature.lowOptimal <= optimalTemperature.min || optimalTemperature.optimal <= optimalTemperature.lowOptimal || optimalTemperature.highOptimal <= optimalTemperature.optimal || optimalTemperature.max <= optimalTemperature.highOptimal)
                return null;
            // Piecewise linear map: below min gives -2, min to lowOptimal gives -2 to -1,
            // lowOptimal to optimal gives -1 to 0, optimal to highOptimal gives 0 to 1,
            // highOptimal to max gives 1 to 2, and above max gives 2. For example, with window 50,
            // 70, 80, 90, 110, a temperature of 75 gives -0.5 and 100 gives 1.5.
            if (temp < optimalTemperature.min)
                result = -2;
            else if (temp < optimalTemperature.lowOptimal)
                result = (((double)temp - optimalTemperature.min) / (optimalTemperature.lowOptimal - optimalTemperature.min)) - 2;
            else if (temp < optimalTemperature.optimal)
                result = (((double)temp - optimalTemperature.lowOptimal) / (optimalTemperature.optimal - optimalTemperature.lowOptimal)) - 1;
            else if (temp < optimalTemperature.highOptimal)
                result = ((double)temp - optimalTemperature.optimal) / (optimalTemperature.highOptimal - optimalTemperature.optimal);
            else if (temp < optimalTemperature.max)
                result = (((double)temp - optimalTemperature.highOptimal) / (optimalTemperature.max - optimalTemperature.highOptimal)) + 1;
            else
                result = 2;
            return new CustomDouble(result, true, 2);
        }

        /// <summary>
        /// pulls data from the passive shared memory namely track and car model names
        /// </summary>
        void ProcessPassiv()
        {
            try
            {
                // A new car model loads its car data and guarantees the TC and ABS maps exist. It
                // takes the maximum gear from car data, or from MaxGear.ini when car data has
                // none, and raises reset.
                if (CarName != Passive.Data.carModel_char_x33)
                {
                    CarName = Passive.Data.carModel_char_x33;
                    acdCarData = AcdMain.GetAcdCarData(Passive.Data.carModel_char_x33);
                    if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.TC))
                        acdCarData.TcAbsDict[KeyShort.TC] = new Dictionary<decimal, int>();
                    if (!acdCarData.TcAbsDict.ContainsKey(KeyShort.ABS))
                        acdCarData.TcAbsDict[KeyShort.ABS] = new Dictionary<decimal, int>();
                    if (acdCarData.gearMax > 0)
                        maxGear = acdCarData.gearMax;
                    else
                        maxGear = Load_MaxGear();
                    reset = true;
                }

                // A non-empty track configuration is appended with an underscore, so each layout
                // of a track gets its own TrackName. A failure while building the name is logged
                // and the base track name is kept.
                string trackName = Passive.Data.track_char_x33;
                try
                {
                    string config = Passive.Data.trackConfiguration_char_x33;
                    if (config != "")
                        trackName = trackName + "_" + config;
                }
                catch (Exception ex)
                {
                    QuavaVex.Services.ErrorInformer.AddException(ex);
                }
                if (TrackName != trackName) 
                { 
                    TrackName = trackName; 
                    reset = true; 
                }

                // The sector count is clamped to at least 1. A change against the count stored in
                // GlobalSimData raises reset.
                var sC = Passive.Data.sectorCount;
                if (sC <= 0) sC = 1;
                if (GlobalSimData.GetSectorCount() != sC)
                {
                    reset = true;
                }

                // On reset the data is cleared here, and the reset block in ProcessGrafic clears
                // it again within the same tick.
                if (reset)
                {
                    GlobalSimData.Clear(sC, false, null);
                }

                if (GlobalSimData.GetMaxRPM() != Passive.Data.maxRpm) GlobalSimData.SetMaxRPM(Passive.Data.maxRpm);
            }
            catch (Exception ex)
            {
                QuavaVex.Services.ErrorInformer.AddErrorWithTrace("Unable to process Static Data. " + ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// method to read .ini programatically, finds value of maxGear inside of the .ini file.
        /// </summary>
        /// <returns></returns>
        private int Load_MaxGear()
        {
            FileIniDataParser parser = new FileIniDataParser();
            // MaxGear.ini is read from the AC folder under the car data path, with one entry per
            // CarName in the MaxGear section.
            string path = GlobalSimData.GetCarDataPath() + "AC\\" + "MaxGear.ini";
            // Returns 3 when the file, the section or the car's key is missing. Returns 4 when the
            // file or the value cannot be parsed.
            int mGear = 3;

            if (File.Exists(path))
            {
                try
                {
                    IniData data = parser.ReadFile(path);

                    string section = "MaxGear";
                    if (data.Sections.ContainsSection(section))
                    {
                        if (data.Sections[section].ContainsKey(CarName))
                        {
                            try
                            {
                                mGear = Convert.ToInt32(data.Sections[section][CarName].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                mGear = 4;
                            }
                        }
                    }
                }
                catch
                {
                    mGear = 4;
                }
            }
            return mGear;
        }
        /// <summary>
        /// method that writes to the .ini file
        /// </summary>
        /// <param name="mGear">the gear that needs saving, under what car as evaluated by CarName</param>
        private void Save_MaxGear(int mGear)
        {
            FileIniDataParser parser = new FileIniDataParser();
            string folder = GlobalSimData.GetCarDataPath() + "AC\\";
            string path = folder + "MaxGear.ini";

            IniData data;
            // An existing file is loaded and updated. Otherwise the folder is created, and the
            // method returns without saving if the folder still does not exist.
            if (File.Exists(path))
            {
                data = parser.ReadFile(path);
            }
            else
            {
                if (!Directory.Exists(folder))
                {
                    try
                    {
                        Directory.CreateDirectory(folder);
                    }
                    catch { return; }
                }
                if (!Directory.Exists(folder)) return;

                data = new IniData();
            }

            string section = "MaxGear";
            if (!data.Sections.ContainsSection(section))
            {
                data.Sections.AddSection(section);
            }

            // The entry is keyed by CarName and overwrites any previous value for that car before
            // the whole file is written back.
            data.Sections[section][CarName] = mGear.ToString();
            parser.WriteFile(path, data);
        }
        /// <summary>
        /// creates a physX and graphic .bin file that may be used to relay playback
        /// </summary>
        void PhysX_GFX_2_File()
        {
            //Control if the record folder exist, otherwise, create a new one
            if (!Directory.Exists(RecordFolder))
            {
                Directory.CreateDirectory(RecordFolder);
            }

            // The static buffer is written only once per run, as an int32 length followed by the
            // bytes.
            if (!isWrittenStatic)
            {
                byte[] BufferStatic = Passive.ReadFile_2_Buffer(686); // SMMF_AC_Static_byteSize
                using (FileStream FileStatic = File.Open(RecordFolder + datestring_Rec + "_static.bin", FileMode.Create))
                {
                    using (BinaryWriter BU = new BinaryWriter(FileStatic))
                    {
                        BU.Write(BufferStatic.Length);
                        BU.Write(BufferStatic);
                    }
                    isWrittenStatic = true;
                }
            }

            // Frames are captured at most once every 25 ms, according to the RecordTicks deadline.
            if (RecordTicks < Environment.TickCount)
            {
                byte[] BufferPhysX = Physic.ReadFile_2_Buffer(592); // SMMF_AC_Physic_byteSize
                byte[] BufferGraphic = Grafic.ReadFile_2_Buffer(304); // SMMF_AC_Grafic_byteSize
                // Each record is the physics length, the physics bytes, the graphics length and
                // the graphics bytes. PhysX_GFX_Read reads them back in the same order.
                using (FileStream FileRecord = File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX.bin", FileMode.Create))
                {
                    using (BinaryWriter BU = new BinaryWriter(FileRecord))
                    {
                        BU.Write(BufferPhysX.Length);
                        BU.Write(BufferPhysX);
                        BU.Write(BufferGraphic.Length);
                        BU.Write(BufferGraphic);
                    }
                    RecordTicks = Environment.TickCount + 25; // Add 25 millisecond time delay
                }
            }
        }
        /// <summary>
        /// reads in playback data from physX and gfx static .bin files
        /// </summary>
        /// <returns></returns>
        private bool PhysX_GFX_Read()
        {
            byte[] bufferPhysX, bufferGraphic;

            // The static buffer is loaded and cast once. Passive is marked open so the loop's
            // open-check passes.
            if (!isWrittenStatic)
            {
                byte[] BufferStatic;
                using (FileStream FileStatic = File.Open(PlaybackStaticFile, FileMode.Open))
                {
                    using (BinaryReader reader = new BinaryReader(FileStatic))
                    {
                        int lenght = reader.ReadInt32();
                        BufferStatic = reader.ReadBytes(lenght);
                    }
                    if (BufferStatic != null)
                    {
                        Passive.isOpen = true;
                        Passive.CastData(BufferStatic);
                        isWrittenStatic = true;
                    }
                }
            }

            using (FileStream FileRecord = File.Open(PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(FileRecord))
                {
                    // Returns false once the offset reaches the end of the file. Playback then
                    // stops feeding new frames.
                    if (OffsetPlayback >= reader.BaseStream.Length)
                        return false;

                    // Each call reads one physics and graphics pair, starting at the stored
                    // offset, and saves the position after it for the next call.
                    reader.BaseStream.Position = OffsetPlayback;
                    int lenght = reader.ReadInt32();
                    bufferPhysX = reader.ReadBytes(lenght);

                    int lenght2 = reader.ReadInt32();
                    bufferGraphic = reader.ReadBytes(lenght2);

                    OffsetPlayback = reader.BaseStream.Position;
                }
            }

            // Both buffers are cast into the readers and the next frame is delayed 5 ms. The
            // method returns true only when the static data has also been loaded.
            if (bufferPhysX != null && bufferGraphic != null)
            {
                Physic.isOpen = true;
                Physic.CastData(bufferPhysX);
                Grafic.isOpen = true;
                Grafic.CastData(bufferGraphic);
                RecordTicks = Environment.TickCount + 5; // Add 5 millisecond time delay

                if (isWrittenStatic)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// MemoryMappedFile Class, represents data points
        /// </summary>
        class SMMF_AC_Grafic
        {
            /// <summary>
            /// Set by Open on success and cleared by Close. In playback, PhysX_GFX_Read sets it
            /// directly.
            /// </summary>
            public bool isOpen = false;
            public ACGraphic_New Data;
            public AC_Header Header;

            private long smSize = 0;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Name of the graphics mapping opened with OpenExisting. Opening fails until the
            /// simulator has created it.
            /// </summary>
            private string smName = "Local\\acpmf_graphics";
            /// <summary>
            /// Set on the first Open call and never cleared. From then on, every Open call sleeps
            /// one second before trying, which spaces out the loop's retries while the mapping is
            /// missing.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;

            public bool Open()
            {
                bool timeLog = timeAtExceptionLog != DateTime.MinValue;
                if (!timeLog) timeAtExceptionLog = DateTime.Now;
                try
                {
                    if (timeLog) Thread.Sleep(1000);

                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor();

                    isOpen = true;
                }
                catch
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Disposes the view stream, the accessor and the mapping. It relies on a prior
            /// successful Open, so callers check isOpen first.
            /// </summary>
            public void Close()
            {
                isOpen = false;

                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// The same array is returned by every successful read and overwritten by the next one,
            /// so CastData must parse it before reading again.
            /// </summary>
            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;
            private const int maxReadRetryTries = 10;
            /// <summary>
            /// Reads the first byteLength bytes twice and returns them only when both copies match,
            /// which guards against a frame torn by a concurrent write. A missing mapping, a length
            /// longer than the view, or a short read returns null.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength)
                    return null;
                if (byteLength > 0 && isOpen)
                {
                    if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                        reusableReadBuffer = new byte[byteLength];
                    if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                        reusableValidationBuffer = new byte[byteLength];
                    int tries = maxReadRetryTries;
                    while (tries > 0)
                    {
                        // Returns null when the first int32 of the mapping is below 2. This value
                        // is checked again on every retry.
                        int shared_memory_version = accessor.ReadInt32(0);
                        if (shared_memory_version < 2)
                            return null;

                        ViewStr.Position = 0;
                        int readLength = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                        ViewStr.Position = 0;
                        int readLength2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);
                        if (readLength != byteLength || readLength2 != byteLength)
                            return null;
                        
                        // On a mismatch it sleeps 1 ms and retries, up to 10 times, so a mapping
                        // that keeps changing returns null after roughly 10 ms.
                        if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                        {
                            Thread.Sleep(1);
                            --tries;
                        }
                        else
                            return reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// Parses a 304-byte graphics buffer. With no argument it reads live memory, and in
            /// playback the recorded buffer is passed in.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen) return false;
                if (Buffer == null)
                    Buffer = ReadFile_2_Buffer(304); // SMMF_AC_Grafic_byteSize
                if (Buffer == null)
                    return false;

                int Pos = 0;

                Header.packetId = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                // The header is parsed before the status check, so the loop can read the status
                // even when this returns false. Data keeps its previous values when the status is
                // not live.
                if (Header.AC_STATUS != AC_STATUS.AC_LIVE) return false;

                // Skips four 15-character UTF-16 strings: 4 × 15 × 2 = 120 bytes.
                Pos = Pos + 120; // currTime_char_x15, lastTime_char_x15, bestTime_char_x15, split_char_x15
                Data.completedLaps = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.position = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.iCurrentTime = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.iLastTime = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.iBestTime = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.distanceTraveled = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.isInPit = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.currentSectorIndex = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.lastSectorTime = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.numberOfLaps = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                // 33 UTF-16 characters take 66 bytes, followed by 2 padding bytes that restore
                // 4-byte alignment.
                Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, Pos, 33); Pos = Pos + 66;
                Pos = Pos + 2;//Align(4)
                Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                // Skips three 4-byte floats.
                Pos = Pos + 12; // carCoordinates_3x4
                Data.penaltyTime = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.idealLineOn = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.isInPitLane = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.surfaceGrip = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.windSpeed = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.windDirection = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;

                return true;
            }
        }

        /// <summary>
        /// Assetto Corsa Physics Shared Memory Class
        /// </summary>
        class SMMF_AC_Physic
        {
            public bool isOpen = false;
            public ACPhysics_New Data;

            private long smSize = 0;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private string smName = "Local\\acpmf_physics";

            /// <summary>
            /// Opens the physics mapping and creates a read-only accessor over its full capacity.
            /// Unlike the graphics reader, it retries without any delay.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);

                    isOpen = true;
                }
                catch { return false; }
                return true;
            }

            public void Close()
            {
                isOpen = false;

                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;
            private const int maxReadRetryTries = 10;
            /// <summary>
            /// Uses the same double-read, compare and retry logic as the graphics reader, including
            /// the first int32 below 2 check.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength)
                    return null;
                if (byteLength > 0 && isOpen)
                {
                    if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                        reusableReadBuffer = new byte[byteLength];
                    if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                        reusableValidationBuffer = new byte[byteLength];
                    int tries = maxReadRetryTries;
                    while (tries > 0)
                    {
                        int shared_memory_version = accessor.ReadInt32(0);
                        if (shared_memory_version < 2)
                            return null;

                        ViewStr.Position = 0;
                        int readLength = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                        ViewStr.Position = 0;
                        int readLength2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);
                        if (readLength != byteLength || readLength2 != byteLength)
                            return null;

                        if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                        {
                            Thread.Sleep(1);
                            --tries;
                        }
                        else
                            return reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// parses the data of the physics shared memory into the Data struct
            /// </summary>
            /// <param name="Buffer"></param>
            /// <returns></returns>
            public bool CastData(byte[] Buffer = null)
            {
                // Parses a 592-byte physics buffer. A packet id below 1 returns false and leaves
                // Data unchanged.
                if (!isOpen) return false;
                if (Buffer == null)
                    Buffer = ReadFile_2_Buffer(592); // SMMF_AC_Physic_byteSize
                if (Buffer == null)
                    return false;
                int Pos = 0;
                int packetId = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                if (packetId < 1)
                {
                    return false;
                }

                Data.packetId = packetId;
                Data.gas = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.brake = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.fuel = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.gear = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.rpms = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.steerAngle = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.speedKmh = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.velocity_x3.one = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.velocity_x3.two = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.velocity_x3.three = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.accG_x3.one = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.accG_x3.two = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.accG_x3.three = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.wheelSlip_x4.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelSlip_x4.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelSlip_x4.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelSlip_x4.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.wheelLoad_x4.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelLoad_x4.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelLoad_x4.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelLoad_x4.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.wheelsPressure_x4.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelsPressure_x4.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelsPressure_x4.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelsPressure_x4.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.wheelAngularSpeed_x4.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelAngularSpeed_x4.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelAngularSpeed_x4.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.wheelAngularSpeed_x4.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.tyreWear_x4.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.tyreWear_x4.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.tyreWear_x4.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.tyreWear_x4.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                // Skips four dirt-level floats (16 bytes).
                Pos = Pos + 16; // tyreDirtyLevel_x4

                Data.tyreCoreTemperature_x4.FrontLeft = accessor.ReadSingle(Pos); Pos = Pos + 4;
                Data.tyreCoreTemperature_x4.FrontRight = accessor.ReadSingle(Pos); Pos = Pos + 4;
                Data.tyreCoreTemperature_x4.RearLeft = accessor.ReadSingle(Pos); Pos = Pos + 4;
                Data.tyreCoreTemperature_x4.RearRight = accessor.ReadSingle(Pos); Pos = Pos + 4;

                // Skips two four-float arrays: 2 × 4 × 4 = 32 bytes.
                Pos = Pos + 32; // camberRAD_x4, suspensionTravel_x4

                Data.drs = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.tc = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.heading = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.pitch = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.roll = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.cgHeight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.carDamage_x5.A = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4; // carDamage_x5
                Data.carDamage_x5.B = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4; // carDamage_x5
                Data.carDamage_x5.C = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4; // carDamage_x5
                Data.carDamage_x5.D = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4; // carDamage_x5
                Data.carDamage_x5.E = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4; // carDamage_x5
                Data.numberOfTyresOut = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.pitLimiterOn = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;

                Data.abs = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.kersCharge = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.kersInput = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.autoShifterOn = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.rideHeight_1 = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.rideHeight_2 = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.turboBoost = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.ballast = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.airDensity = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.airTemp = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.roadTemp = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Pos = Pos + 12; // localAngularVel_3

                Data.finalFF = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.performanceMeter = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.engineBrake = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.ersRecoveryLevel = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.ersPowerLevel = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.ersHeatCharging = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.ersIsCharging = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.kersCurrentKJ = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.drsAvailable = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.drsEnabled = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;


                Data.brakeTemp.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.brakeTemp.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.brakeTemp.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.brakeTemp.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.Clutch = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.TireTemp_Left.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Left.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Left.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Left.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Center.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Center.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Center.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Center.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Right.FrontLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Right.FrontRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Right.RearLeft = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.TireTemp_Right.RearRight = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.isAicontrolled = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                // Skips three arrays of 12 floats: 3 × 12 × 4 = 144 bytes.
                Pos = Pos + 144; // TirecontactPoint_12x3, TirecontactPoint_Normal_12x3, TirecontactPoint_Heading_12x3

                Data.BrakeBias = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.loaclVelocity.one = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.loaclVelocity.two = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;
                Data.loaclVelocity.three = BitConverter.ToSingle(Buffer, Pos); Pos = Pos + 4;

                Data.P2P_Activation = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.P2P_Status = BitConverter.ToInt32(Buffer, Pos); Pos = Pos + 4;
                Data.currentMaxRpm = BitConverter.ToUInt16(Buffer, Pos); Pos = Pos + 4;

                return true;
            }
        }

        /// <summary>
        /// wraps the passive (static) shared memory as a memory mapped file
        /// maps static config information for display and settings etc
        /// </summary>
        class SMMF_AC_Static
        {
            public bool isOpen = false;
            public ACStatic_New Data;

            private long smSize = 0;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            private string smName = "Local\\acpmf_static";

            /// <summary>
            /// Opens the static mapping, with a read-only accessor like the physics reader and no
            /// retry delay.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);

                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);

                    isOpen = true;
                }
                catch { return false; }
                return true;
            }

            public void Close()
            {
                isOpen = false;

                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            private byte[] reusableReadBuffer;
            private byte[] reusableValidationBuffer;
            private const int maxReadRetryTries = 10;
            /// <summary>
            /// Same double-read comparison as the other readers, but without a check on the first
            /// int32.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength)
                    return null;
                if (byteLength > 0 && isOpen)
                {
                    if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                        reusableReadBuffer = new byte[byteLength];
                    if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                        reusableValidationBuffer = new byte[byteLength];
                    int tries = maxReadRetryTries;
                    while (tries > 0)
                    {
                        ViewStr.Position = 0;
                        int readLength = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                        ViewStr.Position = 0;
                        int readLength2 = ViewStr.Read(reusableValidationBuffer, 0, byteLength);
                        if (readLength != byteLength || readLength2 != byteLength)
                            return null;

                        if (!ByteCaster.BuffersEqual(reusableReadBuffer, reusableValidationBuffer, byteLength))
                        {
                            Thread.Sleep(1);
                            --tries;
                        }
                        else
                            return reusableReadBuffer;
                    }
                }
                return null;
            }

            /// <summary>
            /// Parses a 686-byte static buffer. It returns false only when the reader is closed or
            /// the read fails, and has no packet or status check.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (!isOpen) return false;
                if (buffer == null)
                    buffer = ReadFile_2_Buffer(686); // SMMF_AC_Static_byteSize
                if (buffer == null)
                    return false;

                int Pos = 0;

                // Each 15-character UTF-16 string takes 30 bytes.
                Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, Pos, 15); Pos = Pos + 30;
                Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, Pos, 15); Pos = Pos + 30;
                Data.numberOfSessions = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.numCars = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;
                Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;
                Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;
                Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;
                Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;

                // Five 66-byte strings leave the offset 2 bytes short of 4-byte alignment, and
                // this skip restores it.
                Pos = Pos + 2; //Align(4)

                Data.sectorCount = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.maxTorque = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.maxPower = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.maxRpm = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                // The field is declared as float, and it is read here as a 4-byte float.
                Data.maxFuel = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                // Skips two four-float arrays (32 bytes).
                Pos = Pos + 32; //suspensionMaxTravel_4x4, tyreRadius_4x4
                Data.maxTurboBoost = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.airTemp_deprecated = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.penaltiesEnabled = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.aidFuelRate = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.aidTireRate = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.aidStability = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.aidAutoClutch = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.aidAutoBlip = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;

                Data.hasDRS = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.hasERS = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.hasKERS = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.kersMaxJ = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.trackSPlineLength = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                // The track configuration is appended to the track name by ProcessPassiv when it
                // is not empty.
                Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;

                Pos = Pos + 2; //Align(4)

                Data.ersMaxJ = BitConverter.ToSingle(buffer, Pos); Pos = Pos + 4;
                Data.isTimedRace = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.hasExtraLap = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, Pos, 33); Pos = Pos + 66;
                Data.reversedGridPositions = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.PitWindowStart = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.PitWindowEnd = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;
                Data.isOnline = BitConverter.ToInt32(buffer, Pos); Pos = Pos + 4;

                return true;
            }
        }
        /// <summary>
        /// stores the last values of ABS, brake bias, stability assist and TC
        /// </summary>
        class LastValues
        {
            public float ABS;
            public float BBias;
            public float StbltyAss;
            public float TC;
        }
        /// <summary>
        /// class with the sole purphose of storing values on ERS deployment and harvest mode
        /// </summary>
        class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }

        /// <summary>
        /// struct acting as a packagingContainer on all information in the grafic struct
        /// </summary>
        private struct ACGraphic_New
        {
            public string currTime_char_x15;
            public string lastTime_char_x15;
            public string bestTime_char_x15;
            public string split_char_x15;
            public int completedLaps;
            public int position;
            public int iCurrentTime;
            public int iLastTime;
            public int iBestTime;
            /// <summary>
            /// Session time left in milliseconds. It can be infinite (waiting) or negative (a race
            /// under way), and ProcessGrafic handles both cases.
            /// </summary>
            public float sessionTimeLeft;
            public float distanceTraveled;
            public int isInPit;
            /// <summary>
            /// Zero-based sector index. ProcessGrafic adds 1 to compare it with stored sector
            /// numbers.
            /// </summary>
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
        }
        /// <summary>
        /// struct acting as a packagingContainer on all information in the physx struct
        /// </summary>
        private struct ACPhysics_New
        {
            public int packetId;
            public float gas;
            public float brake;
            public float fuel;
            public int gear;
            public int rpms;
            public float steerAngle;
            public float speedKmh;
            public threeFloats velocity_x3;               // car speed X Y Z
            public threeFloats accG_x3;                   // acceleration X Y Z
            public Wheel wheelSlip_x4;             // slip risk on 4 wheels
            public Wheel wheelLoad_x4;             // load on tyre
            public Wheel wheelsPressure_x4;        // wheels psi
            public Wheel wheelAngularSpeed_x4;     // angular speed
            public Wheel tyreWear_x4;              // tyre wear
            public Wheel tyreDirtyLevel_x4;        // tyre dirty level
            public Wheel tyreCoreTemperature_x4;   // tyre temperature
            public Wheel camberRAD_x4;             // camber
            public Wheel suspensionTravel_x4;      // suspension travel
            public float drs;                              // drs 1 = yes 0 = no
            public float tc;                               // tc 0-1
            public float heading;                          // car heading
            public float pitch;                            // car pitch
            public float roll;                             // car roll
            public float cgHeight;                         // how low is the center of gravity
            public fiveFloats carDamage_x5;                // zones 5 - 0 no dmg more dmg
            public int numberOfTyresOut;
            public int pitLimiterOn;                       // 0 = no 1 = yes
            public float abs;                              // 1 = level0 0.9 = level1 0.8 = level2 0.7 = level3 0.6 = level4 0.5 = level5 0.4 = level6 0.3 = level7 0.2 = level8 0.1 = level9 0.0 = level10
            public float kersCharge;                       //kers battery 0 - 1
            public float kersInput;                        //0 - 1
            public int autoShifterOn;                      // 0 = no 1 = yes 0 manual 1 shifter
            public float rideHeight_1;                    
            public float rideHeight_2;                   
            public float turboBoost;                      
            public float ballast;                        
            public float airDensity;                      // density 0.0 - 1.5
            public float airTemp;                         // air temperature
            public float roadTemp;                        // road temperature
            public threeFloats localAngularVel;           // horizontal vertical heading
            public float finalFF;                        
            public float performanceMeter;
            public int engineBrake;                       // 1 to 11
            public int ersRecoveryLevel;                  // 1 to 11
            public int ersPowerLevel;                     // 1 to 11
            public int ersHeatCharging;                   // 1 = heat charging 0 = battery charging
            public int ersIsCharging;                     // 1 = yes 0 = no
            public float kersCurrentKJ;                   // kers used this lap
            public int drsAvailable;                      // 0 = not yet 1 can use
            public int drsEnabled;                        // 0 = not yet 1 = using
            public Wheel brakeTemp;                // temperature
            public float Clutch;                          // 0.0 - 1.0
            public Wheel TireTemp_Left;                    // tyre inside temp
            public Wheel TireTemp_Center;                  // tyre center temp
            public Wheel TireTemp_Right;                   // tyre outside temp
            public int isAicontrolled;                    // 1
            public Wheel_threeFloats TirecontactPoint;
            public Wheel_threeFloats TirecontactPoint_Normal;
            public Wheel_threeFloats TirecontactPoint_Heading;
            public float BrakeBias;
            public threeFloats loaclVelocity;

            public int P2P_Activation;                    // KERS with time limit
            public int P2P_Status;
            public float currentMaxRpm;                   // real time RPM limit
        }

        /// <summary>
        /// struct acting as a packagingContainer on all information in the static struct
        /// </summary>
        private struct ACStatic_New
        {
            public string smVersion_char_x15;
            public string acVersion_char_x15;
            // session static info
            public int numberOfSessions;
            public int numCars;
            public string carModel_char_x33;
            public string track_char_x33;
            public string playerName_char_x33;
            public string playerSurname_char_x33;
            public string playerNick_char_x33;
            public int sectorCount;
            // car static info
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
        }
        /// <summary>
        /// flag types as they may appear in game
        /// </summary>
        private enum AC_FLAG_TYPE
        {
            AC_NO_FLAG = 0,
            AC_BLUE_FLAG = 1,
            AC_YELLOW_FLAG = 2,
            AC_BLACK_FLAG = 3,
            AC_WHITE_FLAG = 4,
            AC_CHECKERED_FLAG = 5,
            AC_PENALTY_FLAG = 6
        }

        /// <summary>
        /// assetto corsa header type for the header file
        /// </summary>
        private struct AC_Header
        {
            public int packetId;
            public AC_STATUS AC_STATUS;
            public AC_SESSION_TYPE AC_SESSION_TYPE;
        }
        /// <summary>
        /// AC_RACE = 2 is the value that the SessionID == 2 checks in ProcessGrafic test for.
        /// </summary>
        private enum AC_SESSION_TYPE
        {
            AC_UNKNOWN = -1,
            AC_PRACTICE = 0,
            AC_QUALIFY = 1,
            AC_RACE = 2,
            AC_HOTLAP = 3,
            AC_TIME_ATTACK = 4,
            AC_DRIFT = 5,
            AC_DRAG = 6
        }
        /// <summary>
        /// Only AC_LIVE lets the loop parse static and physics data and run processing. Every other
        /// status reports Paused.
        /// </summary>
        private enum AC_STATUS
        {
            AC_OFF = 0,
            AC_REPLAY = 1,
            AC_LIVE = 2,
            AC_PAUSE = 3
        }
        /// <summary>
        /// Four floats in front-left, front-right, rear-left, rear-right order, the order in which
        /// CastData reads each four-wheel field.
        /// </summary>
        private struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }
        private struct Wheel_threeFloats
        {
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
        private struct fiveFloats
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
        }
        private struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }
    }
}
