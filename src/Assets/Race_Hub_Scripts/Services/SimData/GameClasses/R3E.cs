/*
 * Polls a shared-memory block named by smName, turns each changed frame into a Shared struct, and
 * pushes car, session, timing, driver-list and telemetry values into GlobalSimData while reporting
 * connection state through GlobalData. The constructor runs the whole polling loop and returns
 * only once SimConnect.SimRunning reports false, so creating an instance blocks the calling
 * thread. Each pass reads through the nested SMMF_R3E reader and skips unopened, torn, unchanged
 * or session-less frames. It keeps an elapsed-time estimate in GameSimTime, then hands the frame
 * to Processr3edata, whose completion sets refreshLCD so the loop raises OnSimDataUpdated. Reset
 * clears per-session state before a new session's frames are handled, and the one-byte-packed
 * sequential structs at the end define the byte layout each frame is cast into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO.MemoryMappedFiles;
using Assets.Race_Hub_Scripts.Services.Helpers;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds all per-session tracking state in instance fields, and reads the current frame from
    /// the r3edata field rather than from parameters, so its methods are meant to run only on the
    /// thread that runs the constructor's loop.
    /// </summary>
    public class R3E
    {
        private const int VersionMajor = 3;
        
        private const int VersionMinorMin = 4;
        
        private const int VersionMinorMax = 4;
        
        /// <summary>
        /// Frame currently being handled. The loop assigns it before calling Processr3edata, which
        /// reads only this field, so Processr3edata can't be called on its own before a frame has
        /// been stored.
        /// </summary>
        private Shared r3edata;
        
        /// <summary>
        /// Previous accepted frame, matched slot by slot against the current one to derive elapsed
        /// time while the player isn't in control. Reset replaces it with a default Shared whose
        /// NumCars is 0, so the matching loop does nothing until a real frame has been stored.
        /// </summary>
        private Shared lastData;
        
        private SMMF_R3E R3E_MappedFile = new SMMF_R3E();
        
        /// <summary>
        /// Session type of the last accepted frame; a change triggers Reset. It starts as
        /// Unavailable, and frames with that session type are skipped before this comparison, so
        /// the first real session always counts as a change.
        /// </summary>
        private Session lastValidSession = Session.Unavailable;
        
        /// <summary>
        /// Together with lastValidGameSimulationTime, remembers the player's simulation clock from
        /// the last player-controlled frame. A frame whose tick count or time is lower than these
        /// values is taken as a restarted simulation and triggers Reset.
        /// </summary>
        private int lastValidGameSimulationTicks = 0;
        
        private double lastValidGameSimulationTime = 0;
        
        /// <summary>
        /// Elapsed session time in seconds, published as Elapsedtime and used as the start stamp of
        /// each new lap. Under player control it is copied from the player's simulation time;
        /// otherwise it is built up from per-frame deltas.
        /// </summary>
        private double GameSimTime = 0;
        
        /// <summary>
        /// True when GameSimTime moved forward on a trustworthy source during the latest frame. Lap
        /// times estimated from lapStartedDict are produced only while it holds; otherwise a
        /// default time is passed on.
        /// </summary>
        private bool isOkSimTime = false;
        
        /// <summary>
        /// Last positive session countdown, so the non-player branch can measure how far the
        /// countdown fell between frames.
        /// </summary>
        private float lastRemainingTime = 0;
        
        /// <summary>
        /// Seconds of simulation time between the last two accepted frames, as worked out by
        /// whichever branch of the loop ran.
        /// </summary>
        private double UpdateDelta = 0;
        
        private Sim_ID simID = Sim_ID.R3E;
        
        /// <summary>
        /// Class id to display name. Ids missing from the table fall back to the id's decimal text
        /// wherever a class name is needed.
        /// </summary>
        public Dictionary<int, string> CarClasses;

        /// <summary>
        /// Baseline of the player's adjustable settings. It is null after Reset; the first
        /// player-controlled frame fills it without raising change events, and later frames raise
        /// an event only when a value differs from it.
        /// </summary>
        private LastValues lastValues;

        /// <summary>
        /// True from Reset until Processr3edata finishes its one-time session setup. It also turns
        /// a repeated Reset into a no-op until that setup has run.
        /// </summary>
        private bool isReset;

        /// <summary>
        /// Set by Processr3edata when it reaches its end; the loop then publishes the update and
        /// clears it. An early return leaves it false, so that frame counts toward the pause
        /// timeout.
        /// </summary>
        private bool refreshLCD;

        private string CarName;

        private string CarClass;

        private string TrackName;

        private float TrackSize;

        private bool started;

        /// <summary>
        /// Driver SlotId mapped to the simulation time at which that driver's current lap began. It
        /// is used to estimate lap times when the frame reports none, and entries are dropped when
        /// the driver leaves.
        /// </summary>
        private Dictionary<int, double> lapStartedDict;

        /// <summary>
        /// Player's SlotId, or -1 until one is read from VehicleInfo on a player-controlled frame.
        /// Reset sets it back to -1, which forces Processr3edata to learn it again.
        /// </summary>
        private int playerSlotID;

        /// <summary>
        /// Time of the last published update; CheckPaused compares the time since then with
        /// GlobalData.pauseTimeOut.
        /// </summary>
        private DateTime lastReceivedDate;

        /// <summary>
        /// Runs the whole read-and-publish loop inside the constructor and sets the connection
        /// state to Off when the watched process is gone. Frames are processed in order: pacing,
        /// read, validity checks, session and restart checks, time estimation, then either the
        /// pause branch or processing and publishing.
        /// </summary>
        public R3E(List<string> ProcessNames)
        {
            // The class table has to exist before any frame is processed, because Processr3edata
            // looks class names up in it.
            LoadCarClassDictionary();

            // Sets isReset to true, so the later session-change Reset on the first real frame does
            // nothing.
            Reset();
            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            var lastUpdateDate = DateTime.Now;
            // Keeps passes at least 10 ms apart. If 4 ms have passed since the last pass, the loop
            // sleeps 6 ms; if 10 ms or more have passed, it doesn't sleep.
            const float updatePeriod = 10f;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                var timeDelta = (DateTime.Now - lastUpdateDate).TotalMilliseconds;
                if (timeDelta < updatePeriod)
                {
                    Thread.Sleep((int) (updatePeriod - timeDelta));
                }

                lastUpdateDate = DateTime.Now;

                // Read returns the outcome, and on success stores the decoded frame in
                // R3E_MappedFile.Data.
                var result = R3E_MappedFile.Read();


                // Memory block not found yet. Open already waited one second on every attempt
                // after the first, and this adds half a second more before the next try.
                if (result == SMM_Result.NotOpen)
                {
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                    Thread.Sleep(500);
                    continue;
                }

                // The view was shorter than the expected frame, or a read came back short. There
                // is no extra sleep here, so retries run at the 10 ms pace.
                if (result == SMM_Result.ReadError)
                {
                    GlobalData.SetConnectionState(ConnectionState.UnknownError);
                    continue;
                }

                // The two copies of the frame kept differing past the retry limit. The frame is
                // dropped, and only the pause timeout can change the connection state.
                if (result == SMM_Result.Invalid)
                {
                    CheckPaused();
                    continue;
                }

                // Frame identical to the previous one: nothing to process, but a long run of these
                // moves the state to Paused through CheckPaused.
                if (result == SMM_Result.NoUpdtate)
                {
                    CheckPaused();
                    continue;
                }

                r3edata = R3E_MappedFile.Data;

                // Unavailable (-1) is the only Session value below Practice (0), so this check
                // drops frames that carry no session.
                if (r3edata.SessionType < Session.Practice) // Main Menu
                {
                    CheckPaused();
                    continue;
                }

                // A new session type means new drivers, laps and settings, so all tracked state is
                // cleared before this frame is processed.
                if (lastValidSession != r3edata.SessionType)

                {
                    Reset();
                    lastValidSession = r3edata.SessionType;
                }

                // Under player control the player's own simulation clock is used directly as
                // elapsed time.
                if (r3edata.ControlType == Control.Player)
                {
                    // A tick count or time lower than the stored one means the simulation started
                    // over, for example on a session restart, so the tracked state is cleared.
                    if (lastValidGameSimulationTicks > r3edata.Player.GameSimulationTicks ||
                        lastValidGameSimulationTime > r3edata.Player.GameSimulationTime)
                    {
                        Reset();
                    }

                    GameSimTime = r3edata.Player.GameSimulationTime;
                    isOkSimTime = true;

                    // The countdown is remembered only while positive, so the non-player branch
                    // measures its drop from the last real value.
                    if (r3edata.SessionTimeRemaining > 0)
                    {
                        lastRemainingTime = r3edata.SessionTimeRemaining;
                    }

                    // Taken before the stored time is overwritten on the next line; after a Reset
                    // the stored time is 0, so the delta equals the full simulation time.
                    UpdateDelta = r3edata.Player.GameSimulationTime - lastValidGameSimulationTime;

                    lastValidGameSimulationTicks = r3edata.Player.GameSimulationTicks;
                    lastValidGameSimulationTime = r3edata.Player.GameSimulationTime;
                }
                else
                {
                    // Without the player's clock, elapsed time comes from the session countdown.
                    // If the remaining time fell from 600.0 to 599.5, GameSimTime grows by 0.5 and
                    // the new remaining time is stored.
                    if (lastRemainingTime > r3edata.SessionTimeRemaining)
                    {
                        UpdateDelta = lastRemainingTime - r3edata.SessionTimeRemaining;
                        GameSimTime = GameSimTime + UpdateDelta;

                        lastRemainingTime = r3edata.SessionTimeRemaining;
                        isOkSimTime = true;
                    }
                    else if (isOkSimTime)
                    {
                        // The countdown didn't move, for example in a lap-based session, so the
                        // code falls back on drivers' lap clocks. isOkSimTime is cleared first and
                        // set again only if a driver can be matched with the previous frame; while
                        // it is false, this branch is skipped until the countdown moves again.
                        isOkSimTime = false;
                        // Uses the first driver in array order whose current lap time is positive
                        // and whose SlotId also appears in lastData.
                        for (int i = 0; i < r3edata.NumCars; i++)
                        {
                            if (r3edata.DriverData[i].LapTimeCurrentSelf > 0)
                            {
                                for (int j = 0; j < lastData.NumCars; j++)
                                {
                                    if (lastData.DriverData[j].DriverInfo.SlotId ==
                                        r3edata.DriverData[i].DriverInfo.SlotId)
                                    {
                                        // The lap clock moved forward: if it went from 42.10 to
                                        // 42.35, GameSimTime grows by 0.25 s.
                                        if (r3edata.DriverData[i].LapTimeCurrentSelf >
                                            lastData.DriverData[j].LapTimeCurrentSelf
                                            && lastData.DriverData[j].LapTimeCurrentSelf > 0)
                                        {
                                            UpdateDelta = Convert.ToDouble(r3edata.DriverData[i].LapTimeCurrentSelf -
                                                                           lastData.DriverData[j].LapTimeCurrentSelf);
                                            GameSimTime += UpdateDelta;
                                            isOkSimTime = true;
                                            break;
                                        }
                                        else if (r3edata.DriverData[i].LapTimeCurrentSelf > 0
                                                 && lastData.DriverData[j].LapTimeCurrentSelf > 0)
                                        {
                                            // Both lap times are positive but the clock didn't go
                                            // up (the same value, or a lower one): time is treated
                                            // as valid but nothing is added.
                                            UpdateDelta = 0;
                                            isOkSimTime = true;
                                            break;
                                        }
                                    }
                                }

                                // Stops scanning once a driver has supplied the time for this
                                // frame.
                                if (isOkSimTime)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // Stored before the pause check, so the next frame is compared with this one even
                // when this frame isn't processed.
                lastData = r3edata;

                // can't add/remove driver when paused. wait.
                if (r3edata.GameInReplay == 1 || r3edata.GamePaused != 0)
                {
                    // While paused or in replay, Processr3edata isn't called, so drivers are
                    // neither added nor removed. The 50 ms sleep comes on top of the 10 ms pacing.
                    GlobalData.SetConnectionState(ConnectionState.Paused);
                    Thread.Sleep(50);
                }
                else
                {
                    Processr3edata();

                    // refreshLCD is true only when Processr3edata ran to its end; an early return
                    // during session setup leaves it false, and CheckPaused runs instead.
                    if (refreshLCD)
                    {
                        lastReceivedDate = DateTime.Now;
                        GlobalData.SetConnectionState(ConnectionState.Connected);
                        GlobalSimData.OnSimDataUpdated();
                        refreshLCD = false;
                    }
                    else
                    {
                        CheckPaused();
                    }
                }
            }

            // Reached only after the process check fails; the memory view is released only when it
            // had been opened.
            if (R3E_MappedFile.isOpen)
            {
                R3E_MappedFile.Close();
            }

            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Moves the connection state to Paused once no update has been published for longer than
        /// GlobalData.pauseTimeOut; when the state is already Paused it is left alone.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Paused
                && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
            {
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// Turns the frame in r3edata into GlobalSimData updates. It runs a one-time session setup
        /// while isReset is set or the player slot is unknown, then syncs the driver list,
        /// publishes timing and the player's telemetry, records laps and sectors per driver, and
        /// finally re-ranks positions when something changed. It sets refreshLCD only when it
        /// reaches the end.
        /// </summary>
        public void Processr3edata()
        {
            if (isReset || playerSlotID < 0)
            {
                if (playerSlotID < 0)
                {
                    // The player's slot can only be learned under player control; an AI or replay
                    // frame before that ends the pass with nothing published.
                    if (r3edata.ControlType == Control.Player)
                    {
                        playerSlotID = r3edata.VehicleInfo.SlotId;
                    }
                    else
                    {
                        return;
                    }
                }

                int ClassID;
                if (r3edata.ControlType == Control.Player)
                {
                    // Re-read on every setup, so a player slot that changed after a Reset is
                    // picked up.
                    playerSlotID = r3edata.VehicleInfo.SlotId;
                    ClassID = r3edata.VehicleInfo.ClassId;
                    CarName = Misc.UTF8_Array_2_String(r3edata.VehicleInfo.Name, 0, r3edata.VehicleInfo.Name.Length);
                }
                else
                {
                    if (playerSlotID < 0)
                    {
                        return;
                    }

                    // Here playerSlotID is used directly as an index into DriverData, unlike the
                    // player block further down, which goes through the SlotId-to-index map.
                    ClassID = r3edata.DriverData[playerSlotID].DriverInfo.ClassId;
                    CarName = Misc.UTF8_Array_2_String(r3edata.DriverData[playerSlotID].DriverInfo.Name, 0,
                        r3edata.DriverData[playerSlotID].DriverInfo.Name.Length);
                }


                // Unknown ids show their number, so a class id of 99999 would display as "99999".
                if (CarClasses.ContainsKey(ClassID))
                {
                    CarClass = CarClasses[ClassID];
                }
                else
                {
                    CarClass = ClassID.ToString();
                }

                // An empty track name ends the pass with isReset still true, so the whole setup is
                // tried again on the next frame.
                TrackName = Misc.UTF8_Array_2_String(r3edata.TrackName, 0, r3edata.TrackName.Length);

                if (TrackName == "")
                {
                    return;
                }

                var layoutName = Misc.UTF8_Array_2_String(r3edata.LayoutName, 0, r3edata.LayoutName.Length);
                // A non-empty layout is added in brackets: track "Alpha" with layout "Short"
                // becomes "Alpha [Short]".
                if (layoutName != "")
                {
                    TrackName += " [" + layoutName + "]";
                }

                TrackSize = r3edata.LayoutLength;

                // A track length of zero or less, or a negative car count, also leaves setup
                // pending for the next frame, because TrackSize is used as a divisor and as each
                // driver's track length.
                if (TrackSize <= 0)
                {
                    return;
                }

                if (r3edata.NumCars < 0)
                {
                    return;
                }

                // Split factors are the track length times each sector's start fraction, divided
                // by 5 and rounded: 5000 m with Sector2 at 0.3 gives 300. The first split is fixed
                // at 0.
                var SectorSplitFactors = new int[3];
                SectorSplitFactors[0] = 0;
                SectorSplitFactors[1] = Convert.ToInt32(TrackSize * r3edata.SectorStartFactors.Sector2 / 5d);
                SectorSplitFactors[2] = Convert.ToInt32(TrackSize * r3edata.SectorStartFactors.Sector3 / 5d);

                // Clears global data again, now with split factors, before the session-change
                // call, so the names and lengths set below land on the cleared state.
                GlobalSimData.Clear(3, true, SectorSplitFactors);

                GlobalSimData.CarTrackSessionChange(simID.ToString(), ClassID.ToString(), TrackName,
                    r3edata.SessionType.ToString(), "");
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                GlobalSimData.SetSessionName(r3edata.SessionType.ToString());
                GlobalSimData.SetTrackName(TrackName);
                RaceLength raceLen;

                // Picks the race-length form from the session format: laps, a duration, or both.
                // Any other value, including Unavailable, gives a default RaceLength.
                if (r3edata.SessionLengthFormat != SessionLengthFormat.Unavailable)
                {
                    if (r3edata.SessionLengthFormat == SessionLengthFormat.LapBased)
                    {
                        raceLen = new RaceLength(r3edata.NumberOfLaps);
                    }
                    else if (r3edata.SessionLengthFormat == SessionLengthFormat.TimeBased)
                    {
                        raceLen = new RaceLength(
                            new CustomTimes(r3edata.SessionTimeDuration, false, 3, false, TimeType.First));
                    }
                    else if (r3edata.SessionLengthFormat == SessionLengthFormat.TimeAndLapBased)
                    {
                        raceLen = new RaceLength(r3edata.NumberOfLaps,
                            new CustomTimes(r3edata.SessionTimeDuration, false, 3, false, TimeType.First));
                    }
                    else
                    {
                        raceLen = new RaceLength();
                    }
                }
                else
                {
                    raceLen = new RaceLength();
                }

                GlobalSimData.SetRaceLength(raceLen);
                GlobalSimData.SetMaxGear(r3edata.NumGears);
                // 9.549296 is 60 / (2π), which turns radians per second into revolutions per
                // minute: 800 rad/s gives about 7639.
                GlobalSimData.SetMaxRPM(r3edata.MaxEngineRps*9.549296);

                // Cleared only here, after every early return has been passed, so the setup counts
                // as done only when all of it succeeded.
                isReset = false;
            }

            // driverid2SlotID maps each SlotId in this frame to its index in DriverData;
            // New_driverid2SlotID keeps the subset that GlobalSimData doesn't know yet.
            var New_driverid2SlotID = new Dictionary<int, int>();
            var driverid2SlotID = new Dictionary<int, int>();
            var Current_driver_idList = GlobalSimData.GetDriverIDs();

            for (int f = 0; f < r3edata.NumCars; f++)
            {
                // SlotId -1 marks an unused entry, and such entries are left out of both maps.
                if (r3edata.DriverData[f].DriverInfo.SlotId >= 0)
                {
                    // If two entries share a SlotId, the first index wins; the duplicate is
                    // ignored rather than throwing.
                    if (!driverid2SlotID.Keys.Contains(r3edata.DriverData[f].DriverInfo.SlotId))
                    {
                        driverid2SlotID.Add(r3edata.DriverData[f].DriverInfo.SlotId, f);
                    }

                    if (!Current_driver_idList.Contains(r3edata.DriverData[f].DriverInfo.SlotId)
                        && !New_driverid2SlotID.ContainsKey(r3edata.DriverData[f].DriverInfo.SlotId))
                    {
                        New_driverid2SlotID.Add(r3edata.DriverData[f].DriverInfo.SlotId, f);
                    }
                }
            }

            // Drivers known to GlobalSimData but missing from this frame are removed, and their
            // lap start time is dropped so a later driver with the same slot starts fresh.
            foreach (var driver_id in Current_driver_idList)
            {
                if (!driverid2SlotID.Keys.Contains(driver_id))
                {
                    if (lapStartedDict.ContainsKey(driver_id))
                    {
                        lapStartedDict.Remove(driver_id);
                    }

                    GlobalSimData.RemoveDriver(driver_id);
                }
            }

            // New drivers are registered with their completed laps, the track length and their
            // class id as text, then get name, car and class entries.
            foreach (KeyValuePair<int, int> driverid_slot in New_driverid2SlotID)
            {
                GlobalSimData.AddDriver(driverid_slot.Key, r3edata.DriverData[driverid_slot.Value].CompletedLaps,
                        TrackSize,
                        r3edata.DriverData[driverid_slot.Value].DriverInfo.ClassId.ToString()
            );
                
                var driverName = Misc.UTF8_Array_2_String(r3edata.DriverData[driverid_slot.Value].DriverInfo.Name, 0,
                    r3edata.DriverData[driverid_slot.Value].DriverInfo.Name.Length);
                string driverClass;
                if (CarClasses.ContainsKey(r3edata.DriverData[driverid_slot.Value].DriverInfo.ClassId))
                {
                    driverClass = CarClasses[r3edata.DriverData[driverid_slot.Value].DriverInfo.ClassId];
                }
                else
                {
                    driverClass = r3edata.DriverData[driverid_slot.Value].DriverInfo.ClassId.ToString();
                }

                GlobalSimData.AddorUpdate_Drivers_InfoDict(driverid_slot.Key, KeyShort.Name, driverName);
                // The player's entry gets the decoded car name; other drivers get their ModelId
                // number as car text.
                if (driverid_slot.Key == r3edata.VehicleInfo.SlotId)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverid_slot.Key, KeyShort.Car, CarName);
                }
                else
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverid_slot.Key, KeyShort.Car,
                        r3edata.DriverData[driverid_slot.Value].DriverInfo.ModelId.ToString());
                }

                GlobalSimData.AddorUpdate_Drivers_InfoDict(driverid_slot.Key, KeyShort.CarClass, driverClass);
            }

            // Reports the player slot only when it differs from what GlobalSimData already holds.
            if (GlobalSimData.GetPlayerID() != playerSlotID)
            {
                GlobalSimData.SetPlayerID(playerSlotID);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime,
                new CustomTimes(GameSimTime, false, 0, false, TimeType.First));

            // Time left is published only for sessions that have a duration, so purely lap-based
            // sessions don't report a countdown.
            if (r3edata.SessionTimeDuration > 0)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(r3edata.SessionTimeRemaining, false, 0, false, TimeType.First));
            }

            // On the first green-phase race frame, every driver's lap start is set to the player's
            // simulation time and the race start is announced. started may already be true from
            // the sector check further down, in which case this block is skipped.
            if (!started && r3edata.SessionType == Session.Race && r3edata.SessionPhase == SessionPhase.Green)
            {
                foreach (int driverid in driverid2SlotID.Keys)
                {
                    lapStartedDict[driverid] = r3edata.Player.GameSimulationTime;
                }

                GlobalSimData.RaceStart();
                started = true;
            }

            // Player telemetry is published only under player control; AI, remote and replay
            // frames update timing and positions only.
            if (r3edata.ControlType == Control.Player)
            {
                // Needs the player's SlotId to be present in this frame's driver array; the map
                // lookup throws otherwise.
                int playerIndex = driverid2SlotID[playerSlotID];

                // Left/right detection runs unless the player's InPitlane value equals 3.
                if (r3edata.DriverData[playerIndex].InPitlane != 3)
                {
                    // Coordinates are passed in Z, X, Y order from the world position.
                    var pCCorrds = new CoordinateSystem.CarCoordinates(r3edata.DriverData[playerIndex].Position.Z,
                        r3edata.DriverData[playerIndex].Position.X, r3edata.DriverData[playerIndex].Position.Y);
                    // 57.29577951308232 is 180 / π, turning radians into degrees, and 90 is then
                    // taken off: a yaw of π/2 gives 90 − 90 = 0.
                    pCCorrds.Angle = Convert.ToSingle(r3edata.CarOrientation.Yaw * 57.29577951308232) - 90;

                    var oppCCoords = new List<CoordinateSystem.CarCoordinates>();
                    // Collects every other entry up to NumCars, whatever its SlotId, as an
                    // opponent for the side check.
                    for (int i = 0; i < r3edata.NumCars; i++)
                    {
                        if (i != playerIndex)
                        {
                            oppCCoords.Add(new CoordinateSystem.CarCoordinates(r3edata.DriverData[i].Position.Z,
                                r3edata.DriverData[i].Position.X, r3edata.DriverData[i].Position.Y)
                            {
                                Angle = Convert.ToSingle(r3edata.DriverData[i].Orientation.Yaw * 57.29577951308232) -
                                        90
                            });
                        }
                    }

                    CoordinateSystem.CheckCarLeftAndRight(pCCorrds, oppCCoords);
                }


                // ABS status
                if (r3edata.AidSettings.Abs != -1)
                {
                    // -1 means the aid isn't fitted and leaves the LED untouched; the value 5
                    // lights it, and any other value clears it.
                    if (r3edata.AidSettings.Abs == 5)
                    {
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, false);
                    }
                }

                // TC status
                if (r3edata.AidSettings.Tc != -1)
                {
                    // Same rule as ABS, but the traction-control state also goes into the data
                    // dictionary.
                    if (r3edata.AidSettings.Tc == 5)
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Active, true);
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, true);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Active, false);
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, false);
                    }
                }

                if (lastValues != null)
                {
                    // verify changes at levels of TC, and ABS

                    if (r3edata.AbsSetting != -1)
                    {
                        // A level of -1 means unavailable and is never copied into the baseline;
                        // any other change is published and raises the ABS change event.
                        if (lastValues.ABS != r3edata.AbsSetting)

                        {
                            lastValues.ABS = r3edata.AbsSetting;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                            GlobalSimData.ABSChange();
                        }
                    }


                    // Brake bias has no unavailable check. It is shown as its complement in
                    // percent: 0.58 is published as 42.0.
                    if (lastValues.BBias != r3edata.BrakeBias)
                    {
                        lastValues.BBias = r3edata.BrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias,
                            new CustomDouble(100d - lastValues.BBias * 100d, false, 1));
                        GlobalSimData.BrakeBiasChange();
                    }

                    if (r3edata.AidSettings.Esp != -1)
                    {
                        // The stability level is tracked only when the aid value isn't 5; while it
                        // is 5, only the LED changes.
                        if (r3edata.AidSettings.Esp == 5)
                        {
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, true);
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, false);
                            if (lastValues.StbltyAss != r3edata.AidSettings.Esp)
                            {
                                lastValues.StbltyAss = r3edata.AidSettings.Esp;
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss,
                                    new CustomInt(lastValues.StbltyAss, false));
                                GlobalSimData.StabilityAssistChange();
                            }
                        }
                    }

                    if (r3edata.AidSettings.Tc != -1)
                    {
                        // Gated on the aid flag, but the compared and published level comes from
                        // TractionControlSetting.
                        if (lastValues.TC != r3edata.TractionControlSetting)
                        {
                            lastValues.TC = r3edata.TractionControlSetting;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                            GlobalSimData.TCChange();
                        }
                    }

                    // Negative engine-map values are ignored; a change raises the engine-mode
                    // event.
                    if (r3edata.EngineMapSetting >= 0 && lastValues.EngineMode != r3edata.EngineMapSetting)
                    {
                        lastValues.EngineMode = r3edata.EngineMapSetting;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode,
                            new CustomInt(r3edata.EngineMapSetting, false));
                        GlobalSimData.EngineModeChange();
                    }
                }
                else
                {
                    // First player frame after a Reset: values are stored and published, but no
                    // change event is raised, so a session start doesn't look like a driver
                    // adjustment.
                    lastValues = new LastValues();
                    if (r3edata.AbsSetting != -1)
                    {
                        lastValues.ABS = r3edata.AbsSetting;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                    }

                    lastValues.BBias = r3edata.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias,
                        new CustomDouble(100d - lastValues.BBias * 100d, false, 1));
                    if (r3edata.AidSettings.Esp != -1)
                    {
                        lastValues.StbltyAss = r3edata.AidSettings.Esp;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss,
                            new CustomInt(lastValues.StbltyAss, false));
                    }

                    // Unlike the change branch above, the baseline is gated on
                    // TractionControlSetting itself rather than on the aid flag.
                    if (r3edata.TractionControlSetting != -1)
                    {
                        lastValues.TC = r3edata.TractionControlSetting;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                    }

                    if (r3edata.EngineMapSetting >= 0)
                    {
                        lastValues.EngineMode = r3edata.EngineMapSetting;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode,
                            new CustomInt(r3edata.EngineMapSetting, false));
                    }
                }
                
                // A negative state of charge means unavailable. The bar takes a 0–1 fraction, so
                // 75 becomes 0.75.
                if (r3edata.BatterySoC >= 0)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(r3edata.BatterySoC, false, 1));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, r3edata.BatterySoC/100d);
                }

                // Push-to-pass text, in order of precedence: engaged with time left shows the
                // time, engaged without time shows "ON", not engaged with uses left shows the
                // count, otherwise "OFF".
                if (r3edata.PushToPass.Available == 1)
                {
                    if (r3edata.PushToPass.Engaged == 1)
                    {
                        if (r3edata.PushToPass.EngagedTimeLeft > 0)
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass,
                                new CustomTimes(r3edata.PushToPass.EngagedTimeLeft, false, 1, false, TimeType.First))
                                ;
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "ON");
                        }
                    }
                    else
                    {
                        if (r3edata.PushToPass.AmountLeft > 0)
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass,
                                new CustomInt(r3edata.PushToPass.AmountLeft, false));
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "OFF");
                        }
                    }
                }

                // Inputs are passed through unchanged, as the frame's mapped values.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, r3edata.Throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, r3edata.Brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, r3edata.Clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, r3edata.SteerInputRaw);


                // Any non-zero limiter value counts as on.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(r3edata.PitLimiter));
                // Same radians-per-second to rpm factor as the max-RPM setting.
                GlobalSimData.UpdateRPM((r3edata.EngineRps*9.549296));
                GlobalSimData.UpdateGear(r3edata.Gear);

                // The shift light is on only while the engine speed is strictly above the upshift
                // speed.
                if (r3edata.EngineRps > r3edata.UpshiftRps)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, false);
                }

                GlobalSimData.UpdateSpeedMeterPerSecond(r3edata.CarSpeed);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, r3edata.EngineWaterTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, r3edata.EngineOilTemp);
                // Pressures are given to GlobalSimData in kPa, matching the frame's units.
                GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, r3edata.EngineOilPressure);
                GlobalSimData.UpdatePressure(KeyShort.FuelPress, Unit_Pressure.kPa, r3edata.FuelPressure);

                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.kPa,
                    r3edata.TirePressure.FrontLeft);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.kPa,
                    r3edata.TirePressure.FrontRight);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.kPa,
                    r3edata.TirePressure.RearLeft);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.kPa,
                    r3edata.TirePressure.RearRight);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp,
                    r3edata.BrakeTemp.FrontLeft.CurrentTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp,
                    r3edata.BrakeTemp.FrontRight.CurrentTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp,
                    r3edata.BrakeTemp.RearLeft.CurrentTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp,
                    r3edata.BrakeTemp.RearRight.CurrentTemp);

                // The centre reading is used as each tyre's single temperature.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp,
                    r3edata.TireTemp.FrontLeft.CurrentTemp.Center);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp,
                    r3edata.TireTemp.FrontRight.CurrentTemp.Center);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp,
                    r3edata.TireTemp.RearLeft.CurrentTemp.Center);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp,
                    r3edata.TireTemp.RearRight.CurrentTemp.Center);

                // Left and right readings are mirrored by side: left-hand tyres use Left as
                // outside and Right as inside, right-hand tyres use Right as outside and Left as
                // inside.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Outside,
                    r3edata.TireTemp.FrontLeft.CurrentTemp.Left);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TyreTemp_Inside,
                    r3edata.TireTemp.FrontLeft.CurrentTemp.Right);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Outside,
                    r3edata.TireTemp.FrontRight.CurrentTemp.Right);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FR_TyreTemp_Inside,
                    r3edata.TireTemp.FrontRight.CurrentTemp.Left);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Outside,
                    r3edata.TireTemp.RearLeft.CurrentTemp.Left);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RL_TyreTemp_Inside,
                    r3edata.TireTemp.RearLeft.CurrentTemp.Right);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Outside,
                    r3edata.TireTemp.RearRight.CurrentTemp.Right);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RR_TyreTemp_Inside,
                    r3edata.TireTemp.RearRight.CurrentTemp.Left);

                // Each normalized value is published only when its input has no -1 reading;
                // otherwise the earlier value stays in the dictionary.
                CustomDouble? normalizedTemp;

                normalizedTemp = GetNormalizedTemp(r3edata.TireTemp.FrontLeft);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedTyretemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.TireTemp.FrontRight);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedTyretemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.TireTemp.RearLeft);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedTyretemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.TireTemp.RearRight);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedTyretemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.BrakeTemp.FrontLeft);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FLNormalizedBraketemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.BrakeTemp.FrontRight);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FRNormalizedBraketemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.BrakeTemp.RearLeft);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RLNormalizedBraketemp, normalizedTemp);
                }

                normalizedTemp = GetNormalizedTemp(r3edata.BrakeTemp.RearRight);
                if (normalizedTemp != null)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.RRNormalizedBraketemp, normalizedTemp);
                }

                // Wear runs from 0.0 for new to 1.0 for worn, so 0.37 is shown as 37 while the bar
                // entries get the raw fraction.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL,
                    new CustomDouble(r3edata.TireWear.FrontLeft * 100d, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR,
                    new CustomDouble(r3edata.TireWear.FrontRight * 100d, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL,
                    new CustomDouble(r3edata.TireWear.RearLeft * 100d, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR,
                    new CustomDouble(r3edata.TireWear.RearRight * 100d, false, 0));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar,
                    new CustomDouble(r3edata.TireWear.FrontLeft, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar,
                    new CustomDouble(r3edata.TireWear.FrontRight, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar,
                    new CustomDouble(r3edata.TireWear.RearLeft, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar,
                    new CustomDouble(r3edata.TireWear.RearRight, false, 0));
                // Only the rear tyre type is published as the compound.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, r3edata.TireTypeRear);

                // Each flag counts as shown only when its value is above 0, so an unavailable -1
                // turns it off.
                if (r3edata.Flags.Green > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }

                if (r3edata.Flags.Blue > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                }

                if (r3edata.Flags.Yellow > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                }

                if (r3edata.Flags.Black > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                }

                if (r3edata.Flags.White > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                }

                if (r3edata.Flags.Checkered > 0)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                }

                // DRS entries are updated only on cars that have it; otherwise they are left as
                // they are.
                if (r3edata.Drs.Equipped > 0)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(r3edata.Drs.Engaged));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(r3edata.Drs.Engaged));
                }

                // Passes car speed and all four wheel speeds, in metres per second, for lockup
                // detection.
                GlobalSimData.WheelLockups(r3edata.CarSpeed, r3edata.TireSpeed.FrontLeft, r3edata.TireSpeed.FrontRight,
                    r3edata.TireSpeed.RearLeft,
                    r3edata.TireSpeed.RearRight);

                // Fuel is reported with the player's completed laps and lap fraction.
                GlobalSimData.UpdateFuel(r3edata.FuelLeft, r3edata.FuelCapacity,
                    r3edata.DriverData[playerIndex].CompletedLaps, r3edata.LapDistanceFraction, true);
            }

            // Collects whether any lap, sector or lap-time change happened, so positions are
            // recalculated only when needed.
            bool updatePositions = false;
            
            // Every id from GlobalSimData is expected in driverid2SlotID, since missing drivers
            // were removed and new ones added above.
            foreach (int driverid in GlobalSimData.GetDriverIDs())
            {
                int slotID = driverid2SlotID[driverid];
                
                int DriversCurrentLap = GlobalSimData.GetDriversLapCount(driverid);
                // When in sync, the tracked lap counter is completed laps plus one. A counter of 4
                // with 4 completed laps in the frame (expecting 5) records a finished lap.
                if (DriversCurrentLap < r3edata.DriverData[slotID].CompletedLaps + 1)
                {
                    // The lap time is taken from the previous lap's Sector3 value when that is
                    // positive. Otherwise, for a driver still running who has a lap start and a
                    // valid clock, it is estimated from the player's simulation time minus the lap
                    // start; failing both, a default time is passed.
                    var lapMillies =
                        r3edata.DriverData[slotID].SectorTimePreviousSelf.Sector3 <= 0
                            ? (r3edata.DriverData[slotID].FinishStatus == FinishStatus.None
                               && lapStartedDict.ContainsKey(driverid) && isOkSimTime
                                ? new CustomTimes(
                                    r3edata.Player.GameSimulationTime - lapStartedDict[driverid],
                                    true, 1)
                                : default)
                            : new CustomTimes(
                                r3edata.DriverData[slotID].SectorTimePreviousSelf.Sector3, false, 3);

                    // Stamps the new lap's start, so later estimates for this driver measure from
                    // here.
                    lapStartedDict[driverid] = GameSimTime;
                    updatePositions = true;
                    GlobalSimData.AddLap(
                        driverid, lapMillies,
                        r3edata.DriverData[slotID].CompletedLaps,
                        Confirmed.LapAndFinalSectorConfirmed, false);
                }
                else if (DriversCurrentLap !=
                         (r3edata.DriverData[slotID].CompletedLaps + 1))
                {
                    // The tracked counter is ahead of the frame, for example after a rewind: a
                    // counter of 6 with 3 completed laps removes laps down to 4.
                    GlobalSimData.RemoveLaps(driverid, r3edata.DriverData[slotID].CompletedLaps + 1);
                }


                // Sector and current-lap updates are made only for drivers with no finish status
                // yet.
                if (r3edata.DriverData[slotID].FinishStatus == FinishStatus.None)
                {
                    bool removeCurrentLapSector = false;
                    if (GlobalSimData.GetDriversInSector(driverid) != r3edata.DriverData[slotID].TrackSector)
                    {
                        updatePositions = true;
                        var sectorA = r3edata.DriverData[slotID].TrackSector;
                        // Entering sector 2 or 3 closes the previous sector. Sector values are
                        // treated as cumulative from the lap start, which is why sector 2 is the
                        // difference of the first two.
                        if (sectorA > 1)
                        {
                            var convertBoolean = Convert.ToBoolean(r3edata.DriverData[slotID].CurrentLapValid);
                            // With Sector1 at 31.2 and Sector2 at 65.0, entering sector 3 reports
                            // 33.8 s for sector 2. The timing is marked invalid when the lap is
                            // flagged invalid.
                            var currSectorTiming = sectorA == 2
                                ? new CustomTimes(r3edata.DriverData[slotID].SectorTimeCurrentSelf.Sector1,
                                    !convertBoolean, 3)
                                : new CustomTimes(
                                    r3edata.DriverData[slotID].SectorTimeCurrentSelf.Sector2 -
                                    r3edata.DriverData[slotID].SectorTimeCurrentSelf.Sector1,
                                    !convertBoolean, 3);
                            // A non-positive sector time isn't recorded; the current-lap update
                            // below is told to drop the open sector instead.
                            if (currSectorTiming.totalTimeInMS > 0)
                            {
                                GlobalSimData.AddCurrentSector(driverid, currSectorTiming, sectorA - 1, true);
                            }
                            else
                            {
                                removeCurrentLapSector = true;
                            }
                        }
                        else if (!started)
                        {
                            // The first crossing into sector 1 before the race-start block has run
                            // marks the session started and stamps this driver's lap start.
                            started = true;
                            lapStartedDict[driverid] = GameSimTime;
                        }
                    }

                    // Current lap times are tracked in non-race sessions at any time, and in races
                    // only once started.
                    if (started || r3edata.SessionType != Session.Race)
                    {
                        CustomTimes currentLapTime;
                        // A negative current lap time means the frame has none, so it is estimated
                        // the same way as the finished-lap fallback.
                        if (r3edata.DriverData[slotID].LapTimeCurrentSelf < 0)
                        {
                            currentLapTime = lapStartedDict.ContainsKey(driverid) && isOkSimTime
                                ? new CustomTimes(
                                    r3edata.Player.GameSimulationTime - lapStartedDict[driverid],
                                    true, 1)
                                : default;
                        }
                        else
                        {
                            currentLapTime = new CustomTimes(r3edata.DriverData[slotID].LapTimeCurrentSelf,
                                !Convert.ToBoolean(r3edata.DriverData[slotID].CurrentLapValid), 1);
                        }

                        // The raw InPitlane integer is cast straight to PitState.
                        var pitState = (PitState)r3edata.DriverData[slotID].InPitlane;

                        // Only positive lap times are passed on. The lap fraction is distance over
                        // track length, so 2500 m on a 5000 m track gives 0.5; a true result from
                        // the update marks positions for recalculation.
                        if (currentLapTime.totalTimeInMS > 0 &&
                            GlobalSimData.UpdateCurrentLapTime(driverid, currentLapTime,
                                r3edata.DriverData[slotID].TrackSector,
                                r3edata.DriverData[slotID].LapDistance / TrackSize,
                                pitState,
                                removeCurrentLapSector))
                        {
                            updatePositions = true;
                        }
                    }
                }
            }

            // Positions are also recalculated when GlobalSimData's position count no longer
            // matches the frame's car count.
            bool update = GlobalSimData.GetPosCount() != r3edata.NumCars || updatePositions;
            
            if (update)
            {
                // Races rank by race order; all other sessions rank qualifying style.
                if (r3edata.SessionType == Session.Race)
                {
                    GlobalSimData.UpdatePositionsRaceStyle();
                    GlobalSimData.UpdateGapsRaceStyle();
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }

            // Reaching this line is what lets the loop publish the update.
            refreshLCD = true;
        }

        /// <summary>
        /// Maps a brake temperature onto a −2…2 scale, piecewise linear. Cold or below gives −2,
        /// hot or above gives 2, and exactly optimal gives 0. The midpoints between cold and
        /// optimal, and between optimal and hot, mark −1 and 1. Any -1 reading returns null, and
        /// the caller then publishes nothing.
        /// </summary>
        private CustomDouble? GetNormalizedTemp(BrakeTemp brakeTempInformation)
        {
            if (brakeTempInformation.CurrentTemp == -1 || brakeTempInformation.ColdTemp == -1 ||
                brakeTempInformation.OptimalTemp == -1 || brakeTempInformation.HotTemp == -1)
            {
                return null;
            }

            var currentTemp = brakeTempInformation.CurrentTemp;

            if (currentTemp < brakeTempInformation.ColdTemp)
            {
                return new CustomDouble(-2, true, 2);
            }

            if (currentTemp > brakeTempInformation.HotTemp)
            {
                return new CustomDouble(2, true, 2);
            }

            if (currentTemp == brakeTempInformation.OptimalTemp)
            {
                return new CustomDouble(0, false, 2);
            }

            double normalizedTemp;

            // With cold 200, optimal 400 and hot 600, the midpoints are 300 and 500.
            double coldDevTemp = brakeTempInformation.OptimalTemp -
                                 (brakeTempInformation.OptimalTemp - brakeTempInformation.ColdTemp) / 2;
            double hotDevTemp = brakeTempInformation.OptimalTemp +
                                (brakeTempInformation.HotTemp - brakeTempInformation.OptimalTemp) / 2;

            // Continuing the example: 250 gives 50/100 − 2 = −1.5, 350 gives 50/100 − 1 = −0.5,
            // 450 gives 0.5, and 550 gives 50/100 + 1 = 1.5. The bands meet at −1 and 1, so the
            // scale has no jumps.
            if (currentTemp < coldDevTemp)
            {
                var currentMinusCold = currentTemp - brakeTempInformation.ColdTemp;
                var suboptimalColdMinusCold = coldDevTemp - brakeTempInformation.ColdTemp;
                normalizedTemp = currentMinusCold / suboptimalColdMinusCold - 2;
            }
            else if (currentTemp < brakeTempInformation.OptimalTemp)
            {
                var currentMinusSuboptCold = currentTemp - coldDevTemp;
                var optimalMinusSuboptCold = brakeTempInformation.OptimalTemp - coldDevTemp;
                normalizedTemp = currentMinusSuboptCold / optimalMinusSuboptCold - 1;
            }
            else if (currentTemp < hotDevTemp)
            {
                var currentMinusOpt = currentTemp - brakeTempInformation.OptimalTemp;
                var suboptHotMinusOpt = hotDevTemp - brakeTempInformation.OptimalTemp;
                normalizedTemp = currentMinusOpt / suboptHotMinusOpt;
            }
            else
            {
                var currentMinusSuboptHot = currentTemp - hotDevTemp;
                var hotMinusSuboptHot = brakeTempInformation.HotTemp - hotDevTemp;
                normalizedTemp = currentMinusSuboptHot / hotMinusSuboptHot + 1;
            }


            return new CustomDouble(normalizedTemp, true, 2);
        }

        /// <summary>
        /// Same −2…2 scale as for brakes, but the tyre temperature is the average of the left,
        /// centre and right readings, and only the centre reading is checked for -1.
        /// </summary>
        private CustomDouble? GetNormalizedTemp(TireTempInformation tireTempInformation)
        {
            if (tireTempInformation.CurrentTemp.Center == -1 || tireTempInformation.ColdTemp == -1 ||
                tireTempInformation.OptimalTemp == -1 || tireTempInformation.HotTemp == -1)
            {
                return null;
            }

            // For example, 80, 85 and 90 average to 85.
            var currentTemp = (tireTempInformation.CurrentTemp.Left + tireTempInformation.CurrentTemp.Center +
                               tireTempInformation.CurrentTemp.Right) / 3;

            if (currentTemp < tireTempInformation.ColdTemp)
            {
                return new CustomDouble(-2, true, 2);
            }

            if (currentTemp > tireTempInformation.HotTemp)
            {
                return new CustomDouble(2, true, 2);
            }

            if (currentTemp == tireTempInformation.OptimalTemp)
            {
                return new CustomDouble(0, false, 2);
            }

            var normalizedTemp = 0d;

            double coldDevTemp;
            // A wide gap caps the band at 6 degrees: cold 60 and optimal 85 differ by 25, so the
            // −1 point sits at 79. A gap of 10 or less uses the midpoint: cold 80 and optimal 88
            // put it at 84.
            if (tireTempInformation.OptimalTemp - tireTempInformation.ColdTemp > 10f)
            {
                coldDevTemp = tireTempInformation.OptimalTemp - 6;
            }
            else
            {
                coldDevTemp = tireTempInformation.OptimalTemp -
                              (tireTempInformation.OptimalTemp - tireTempInformation.ColdTemp) / 2;
            }

            double hotDevTemp;

            // Mirrors the cold side: optimal 85 and hot 105 differ by 20, so the 1 point sits at
            // 91.
            if (tireTempInformation.HotTemp - tireTempInformation.OptimalTemp > 10f)
            {
                hotDevTemp = tireTempInformation.OptimalTemp + 6;
            }
            else
            {
                hotDevTemp = tireTempInformation.OptimalTemp +
                             (tireTempInformation.HotTemp - tireTempInformation.OptimalTemp) / 2;
            }


            // With points 79, 85 and 91 and hot at 105: 82 gives 3/6 − 1 = −0.5, and 100 gives
            // 9/14 + 1 ≈ 1.64.
            if (currentTemp < coldDevTemp)
            {
                var currentMinusCold = currentTemp - tireTempInformation.ColdTemp;
                var suboptimalColdMinusCold = coldDevTemp - tireTempInformation.ColdTemp;
                normalizedTemp = currentMinusCold / suboptimalColdMinusCold - 2;
            }
            else if (currentTemp < tireTempInformation.OptimalTemp)
            {
                var currentMinusSuboptCold = currentTemp - coldDevTemp;
                var optimalMinusSuboptCold = tireTempInformation.OptimalTemp - coldDevTemp;
                normalizedTemp = currentMinusSuboptCold / optimalMinusSuboptCold - 1;
            }
            else if (currentTemp < hotDevTemp)
            {
                var currentMinusOpt = currentTemp - tireTempInformation.OptimalTemp;
                var suboptHotMinusOpt = hotDevTemp - tireTempInformation.OptimalTemp;
                normalizedTemp = currentMinusOpt / suboptHotMinusOpt;
            }
            else
            {
                var currentMinusSuboptHot = currentTemp - hotDevTemp;
                var hotMinusSuboptHot = tireTempInformation.HotTemp - hotDevTemp;
                normalizedTemp = currentMinusSuboptHot / hotMinusSuboptHot + 1;
            }


            return new CustomDouble(normalizedTemp, true, 2);
        }

        /// <summary>
        /// Clears global data and all per-session fields. isReset makes repeated calls no-ops until
        /// Processr3edata has finished a setup.
        /// </summary>
        private void Reset()
        {
            if (isReset)
            {
                return;
            }

            // Clears without sector splits; the setup in Processr3edata clears again with them
            // once the track is known.
            GlobalSimData.Clear(3, true, null);
            
            //Car Width/Length
            CoordinateSystem.SetCarDimensions(2.00f, 4.4f);
            
            started = false;
            lastValues = null;
            lapStartedDict = new Dictionary<int, double>();
            lastData = new Shared();
            // Forces the player slot to be learned again on the next player-controlled frame.
            playerSlotID = -1;
            GameSimTime = 0;
            isOkSimTime = false;

            lastValidGameSimulationTicks = 0;
            lastValidGameSimulationTime = 0;
            lastRemainingTime = 0;

            isReset = true;
        }

        private void LoadCarClassDictionary()
        {
            // Dictionary.Add throws on a duplicate key, so each id can appear in this list only
            // once.
            CarClasses = new Dictionary<int, string>();

            CarClasses.Add(5824, "FR X-17 Cup");
            CarClasses.Add(10050, "FR X-22 Cup");
            CarClasses.Add(5383, "FR US Cup");
            CarClasses.Add(7214, "FR X-90 Cup");
            CarClasses.Add(4597, "FR2 Cup");
            CarClasses.Add(1714, "P1");
            CarClasses.Add(1923, "P2");
            CarClasses.Add(1921, "DTM 2013");
            CarClasses.Add(3086, "DTM 2014");
            CarClasses.Add(4260, "DTM 2015");
            CarClasses.Add(5262, "DTM 2016");
            CarClasses.Add(9205, "DTM 2020");
            CarClasses.Add(10396, "DTM 2021");
            CarClasses.Add(5623, "Mercedes-AMG Motorsport");
            CarClasses.Add(7168, "C-Klasse DTM 2005");
            CarClasses.Add(2322, "BL Cup");
            CarClasses.Add(7167, "CLK DTM 2003");
            CarClasses.Add(1685, "Hillclimb Icons");
            CarClasses.Add(5652, "FR3 Cup");
            CarClasses.Add(4121, "Group C");
            CarClasses.Add(1687, "GTR 1");
            CarClasses.Add(1704, "GTR 2");
            CarClasses.Add(1703, "GTR 3");
            CarClasses.Add(2922, "ADAC GT Masters 2013");
            CarClasses.Add(3375, "ADAC GT Masters 2014");
            CarClasses.Add(4516, "ADAC GT Masters 2015");
            CarClasses.Add(7278, "ADAC GT Masters 2018");
            CarClasses.Add(7767, "ADAC GT Masters 2020");
            CarClasses.Add(11566, "ADAC GT Masters 2021");
            CarClasses.Add(7110, "Zonda R Cup");
            CarClasses.Add(6794, "Mercedes-AMG Motorsport 30 Years of DTM");
            CarClasses.Add(7075, "C-Klasse DTM 1995");
            CarClasses.Add(1708, "Group 5");
            CarClasses.Add(1713, "GTO Classics");
            CarClasses.Add(6345, "Porsche 911 GT3 Cup");
            CarClasses.Add(7041, "Super Racer");
            CarClasses.Add(3905, "WTCC 2014");
            CarClasses.Add(4517, "WTCC 2015");
            CarClasses.Add(6036, "WTCC 2016");
            CarClasses.Add(6309, "WTCC 2017");
            CarClasses.Add(6172, "eSports WTCC");
            CarClasses.Add(4867, "Tatuus F4 Cup");
            CarClasses.Add(2378, "Procar");
            CarClasses.Add(5385, "KTM X-Bow RR Cup");
            CarClasses.Add(3499, "DTM 1992");
            CarClasses.Add(1712, "Touring Classics");
            CarClasses.Add(5234, "Audi TT RS Cup");
            CarClasses.Add(1922, "WTCC 2013");
            CarClasses.Add(255, "Aquila CR1 Cup");
            CarClasses.Add(7009, "WTCR 2018");
            CarClasses.Add(7844, "WTCR 2019");
            CarClasses.Add(6783, "Esports WTCR Prologue");
            CarClasses.Add(5825, "GTR 4");
            CarClasses.Add(1717, "Silhouette Series");
            CarClasses.Add(1706, "German Nationals");
            CarClasses.Add(6648, "Cayman GT4 Trophy by Manthey-Racing");
            CarClasses.Add(4680, "Audi Sport TT Cup 2015");
            CarClasses.Add(5726, "Audi Sport TT Cup 2016");
            CarClasses.Add(7304, "Group 4");
            CarClasses.Add(253, "FRJ Cup");
            CarClasses.Add(6344, "BMW M235i Racing Cup");
            CarClasses.Add(7287, "Porsche Carrera Cup Classic");
            CarClasses.Add(4813, "NSU TTS Cup");
            CarClasses.Add(8682, "Cupra Leon E-Racer");
            CarClasses.Add(10266, "Ford Mustang Mach E 1400");
            CarClasses.Add(8483, "Group 2");
            CarClasses.Add(8248, "GT2");
            CarClasses.Add(8600, "GTE");
            CarClasses.Add(7982, "Porsche Carrera Cup Deutschland 2019");
            CarClasses.Add(8680, "Shopping Cart");
            CarClasses.Add(8660, "Touring Cars Cup");
            CarClasses.Add(9989, "Truck Racing");
            CarClasses.Add(7765, "Volkswagen ID. R");
            CarClasses.Add(9233, "WTCR 2020");
            CarClasses.Add(10344, "WTCR 2021");
            CarClasses.Add(11317, "WTCR 2022");
        }

        /// <summary>
        /// Reads frames either from the named shared-memory block or, after StartReplay, from a
        /// file of fixed-size frames. In live mode each frame is copied twice and compared to
        /// reject torn copies, then compared with the previous copy to tell updates from repeats.
        /// Read is the single entry point and reports the outcome through SMM_Result.
        /// </summary>
        private class SMMF_R3E
        {
            /// <summary>
            /// Size of one frame in a replay file; used only when reading in replay mode.
            /// </summary>
            private int framesize = 39320;
            private byte[] ReplayBuffer;

            /// <summary>
            /// Last accepted live copy, compared byte for byte with each new copy to detect
            /// updates.
            /// </summary>
            private byte[] lastBuffer;
            /// <summary>
            /// Set on the first Open call and not cleared anywhere in this class, so every later
            /// Open sleeps first and the logged times count from that first attempt.
            /// </summary>
            public DateTime timeAtExceptionLog = DateTime.MinValue;

            public bool isOpen = false;
            public Shared Data;
            public bool loggedExceptionOnTryOpen = false;
            public bool loggedTimeToFindMemoryMappedFile = false;
            private bool replayMode;

            /// <summary>
            /// Number of bytes copied from the live view per read; the view must be at least this
            /// long or the read fails.
            /// </summary>
            private int byteLength = 43996;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;

            private string Replay_file_Path;
            private long replayPos;
            private int readCount;

            private MemoryMappedViewStream ViewStr = null;
            private long smSize;
            private string smName = "$R3E";
            private SMM_Result lastReadResult;

            /// <summary>
            /// Extra double reads allowed when the two copies differ.
            /// </summary>
            private int retryMax = 10;


            public SMMF_R3E()
            {
            }

            /// <summary>
            /// Opens the named block read-only and sets isOpen. A failure is logged, with a user
            /// notification, only once, and only after at least a minute of failed attempts; the
            /// time taken to find the block is logged once, on the first success.
            /// </summary>
            public bool Open()
            {
                // Every call after the first sleeps one second before opening.
                var isReopen = timeAtExceptionLog != DateTime.MinValue;

                if (!isReopen)
                {
                    timeAtExceptionLog = DateTime.Now;
                }

                try
                {
                    if (isReopen)
                    {
                        // prevents a lock when closing/opening the shared memory file
                        Thread.Sleep(1000);
                    }

                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();

                    // The view's capacity sets the accessor's range.
                    smSize = ViewStr.Capacity;

                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch (Exception ex)
                {
                    if (!loggedExceptionOnTryOpen)
                    {
                        if ((DateTime.Now - timeAtExceptionLog).TotalMinutes >= 1.0)
                        {
                            loggedExceptionOnTryOpen = true;
                            ErrorInformer.AddMessage(
                                "Didn't find shared memory file " + smName +
                                " | User may not have set up game yet.");
                            ErrorInformer.AddException(ex);
                            MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueError(
                                    "Couldn't get data from detected game. It may not have started correctly.", 15, false
                            );
                        }
                    }

                    isOpen = false;
                }

                if (isOpen && !loggedTimeToFindMemoryMappedFile)
                {
                    loggedTimeToFindMemoryMappedFile = true;
                    ErrorInformer.AddMessage(string.Format("Found memory mapped file for {0} after {1} seconds",
                        smName, (DateTime.Now - timeAtExceptionLog).TotalSeconds));
                }

                return isOpen;
            }

            /// <summary>
            /// Disposes the stream, the accessor and the mapping, in that order, and needs Open to
            /// have succeeded first.
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Returns one stable copy of the frame, or null with the reason in lastReadResult. It
            /// opens the block on demand and reads the same range twice; if the copies differ, the
            /// memory was written during the copy and the read is retried.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int retryCountAtOnce = 0)
            {
                if (!isOpen)
                {
                    if (!Open())
                    {
                        lastReadResult = SMM_Result.NotOpen;
                        return null;
                    }
                }


                // Checked before copying so that a short read can't end in a partial frame.
                if (ViewStr.Length < byteLength || byteLength <= 0)
                {
                    lastReadResult = SMM_Result.ReadError;
                    return null;
                }

                var fileBuffer1 = new byte[byteLength];
                var fileBuffer2 = new byte[byteLength];


                // The position is rewound before each copy, so both copies start at byte 0.
                ViewStr.Position = 0;
                int size1 = ViewStr.Read(fileBuffer1, 0, byteLength);
                ViewStr.Position = 0;
                int size2 = ViewStr.Read(fileBuffer2, 0, byteLength);

                if (size1 != byteLength || size2 != byteLength)
                {
                    lastReadResult = SMM_Result.ReadError;
                    return null;
                }

                // Despite its name, this flag is true when the two copies differ.
                bool correctFileBuffer = false;
                for (int i = 0; i < fileBuffer1.Length; i++)
                {
                    if (fileBuffer1[i] != fileBuffer2[i])
                    {
                        correctFileBuffer = true;
                        break;
                    }
                }

                // Starting from 0, the count reaches 11 on the eleventh mismatch, and that exceeds
                // retryMax of 10. So at most 11 double reads are made before Invalid is returned.
                if (correctFileBuffer)
                {
                    retryCountAtOnce++;
                    if (retryCountAtOnce > retryMax)
                    {
                        lastReadResult = SMM_Result.Invalid;
                        return null;
                    }

                    return ReadFile_2_Buffer(retryCountAtOnce);
                }
                else
                {
                    // Starts as no update. It becomes Update when there is no previous copy, when
                    // the length differs, or when any byte differs from the previous copy.
                    lastReadResult = SMM_Result.NoUpdtate;
                    if (lastBuffer == null)
                    {
                        lastReadResult = SMM_Result.Update;
                    }
                    else if (lastBuffer.Length != fileBuffer1.Length)
                    {
                        lastReadResult = SMM_Result.Update;
                    }
                    else
                    {
                        for (int i = 0; i < fileBuffer1.Length; i++)
                        {
                            if (lastBuffer[i] != fileBuffer1[i])
                            {
                                lastReadResult = SMM_Result.Update;
                                break;
                            }
                        }
                    }

                    // The new copy becomes the reference even when it is identical.
                    lastBuffer = fileBuffer1;

                    return fileBuffer1;
                }
            }

            /// <summary>
            /// Picks replay or live reading. On null it returns the stored reason without touching
            /// Data; otherwise it casts the bytes into Shared, whether or not the frame changed.
            /// </summary>
            public SMM_Result Read()
            {
                byte[] eb;
                if (replayMode)
                {
                    eb = ReplayFile_2_Buffer(framesize);
                }
                else
                {
                    eb = ReadFile_2_Buffer();
                }

                if (eb == null)
                {
                    return lastReadResult;
                }

                if (lastReadResult == SMM_Result.Update)
                {
                    Data = ByteCaster.GetStructure<Shared>(eb);
                }
                else
                {
                    Data = ByteCaster.GetStructure<Shared>(eb);
                }

                return lastReadResult;
            }

            /// <summary>
            /// Returns false for a missing file. Otherwise replayMode is set first so that
            /// FrameRead accepts the call, and it ends up true only if the first frame could be
            /// read.
            /// </summary>
            public bool StartReplay(string fileFullPath)
            {
                if (!File.Exists(fileFullPath))
                {
                    return false;
                }
                else
                {
                    replayMode = true;
                    Replay_file_Path = fileFullPath;
                    ReplayBuffer = new byte[framesize];
                    replayPos = 0;
                    readCount = 0;
                    replayMode = FrameRead();
                    return replayMode;
                }
            }

            /// <summary>
            /// Serves the buffered frame and moves to the next frame every second partial request,
            /// or after each full-frame request. Once the file runs out it returns null, and Read
            /// reports the last stored result.
            /// </summary>
            public byte[] ReplayFile_2_Buffer(int byteLength)
            {
                if (!replayMode)
                {
                    return null;
                }
                else if (byteLength > ReplayBuffer.Length)
                {
                    return null;
                }

                // After two reads of the current frame, the position moves one frame on; at the
                // end of the file the call returns null.
                if (readCount > 1)
                {
                    replayPos++;
                    if (FrameRead())
                    {
                        readCount = 0;
                    }
                    else
                    {
                        return null;
                    }
                }

                // A full-frame request returns the shared buffer itself and sets the counter to 2,
                // so the next call moves to the next frame.
                if (byteLength == ReplayBuffer.Length)
                {
                    readCount = 2;
                    return ReplayBuffer;
                }

                // A shorter request gets a fresh copy of the frame's first bytes.
                readCount++;
                var eb = new byte[byteLength];
                Array.Copy(ReplayBuffer, eb, eb.Length);
                return eb;
            }

            /// <summary>
            /// Loads frame replayPos into ReplayBuffer, opening the file for each frame.
            /// </summary>
            private bool FrameRead()
            {
                if (!replayMode)
                {
                    return false;
                }
                else if (!File.Exists(Replay_file_Path))
                {
                    return false;
                }

                // Frames lie end to end, so frame 3 starts at 3 × the frame size.
                var fileStreamPosition = replayPos * ReplayBuffer.Length;

                using (var fs = new FileStream(Replay_file_Path, FileMode.Open, FileAccess.Read))
                {
                    // A frame that would run past the end of the file isn't read, and false is
                    // returned.
                    if (fileStreamPosition + ReplayBuffer.Length > fs.Length)
                    {
                        return false;
                    }
                    else
                    {
                        fs.Position = fileStreamPosition;
                        fs.Read(ReplayBuffer, 0, ReplayBuffer.Length);
                    }
                }

                return true;
            }
        }

        private class LastValues
        {
            // Variables used to detect changes in TC/ABS levels
            public int ABS;
            /// <summary>
            /// Brake bias as read from the frame, before the percent conversion used for display.
            /// </summary>
            public float BBias;
            public int StbltyAss;
            public int TC;
            public int EngineMode;
        }

        /// <summary>
        ///     Aid Settings
        ///     Tells the current assist settings the player has selected for his car.
        ///     -1 indicates that an aid is unavailable in the car.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct AidSettings
        {
            /// <summary>
            /// The struct is packed with no padding, so field order and four-byte int widths have
            /// to match the mapped bytes; adding, removing or reordering fields shifts everything
            /// after it in Shared.
            /// </summary>
            public int Abs;
            public int Tc;
            public int Esp;
            public int Countersteer;

            public int Cornering;
        };

        /// <summary>
        ///     Brake Temperatures
        ///     Holds the information about the temperature of a single brake.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct BrakeTemp
        {
            /// <summary>
            /// All four readings are in the same unit; -1 in any of them makes GetNormalizedTemp
            /// return null.
            /// </summary>
            public float CurrentTemp;
            public float OptimalTemp;
            public float ColdTemp;
            public float HotTemp;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CarDamage
        {
            /// <summary>
            /// The two Unused fields still take up space in the layout and have to stay.
            /// </summary>
            public float Engine;
            public float Transmission;
            public float Aerodynamics;
            public float Suspension;

            public float
                Unused1;
            public float Unused2;
        };

        // A list of possible vehicle controls
        internal enum Control
        {
            Unavailable = -1, // n/a
            /// <summary>
            /// Player is 0 and is the only value that enables player telemetry and the
            /// simulation-clock branch.
            /// </summary>
            Player = 0, // player control
            AI,
            Remote,
            Replay
        };

        // Information about the kind and number of penalties
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CutTrackPenalties
        {
            /// <summary>
            /// Part of each DriverData entry, so its size affects every driver's offset.
            /// </summary>
            public float DriveThrough;
            public float StopAndGo;
            public float PitStop;
            public float TimeDeduction;
            public float SlowDown;
        };

        /// <summary>
        ///     DRS
        ///     Tells if there is an drs present on the car, how many uses are remaining and if it's prepared/active.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct DRS
        {
            // DRS info, -1 = unavailable
            public int Equipped; // Whether DRS is equipped
            public int Available; // Whether DRS is available to be used (not necessarily activated yet)
            public int NumActivationsLeft; // If there is a limited amount of DRS activations per lap, how many are remaining
            public int Engaged; // Whether DRS is activated
        };

        /// <summary>
        ///     Driver Data
        ///     Vehicle and driver information
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct DriverData
        {
            // Driver info
            public DriverInfo DriverInfo;

            /// <summary>
            /// Enum fields are int-sized, which keeps this entry's byte size fixed. The struct
            /// repeats 128 times in Shared.DriverData, so any change to it moves every later
            /// driver.
            /// </summary>
            public FinishStatus FinishStatus; // 0 = none, 1 = finished, 2 = dnf, 3 = dnq, 4 = dns, 5 = dsq

            // Place
            public int Place; // Place
            public int PlaceClass; // Place within class

            // Position and track info
            public float LapDistance; // meters
            public float LapDistanceFraction; // [0.0 = Start/Finish Line] [0.5 = Opposite side of track from start/finish line]

            /// <summary>
            /// Read as Z, X, Y when building side-detection coordinates.
            /// </summary>
            public Vector3<float> Position; // world position in meters

            // Track sector (1-3  as in Sector1, Sector2, Sector3)
            public int TrackSector;

            // Timing & Score
            public int CompletedLaps; // The number of laps that the car has completed

            public int CurrentLapValid; // 0 = lap invalidated, 1 = lap valid
            /// <summary>
            /// A negative value is treated as missing, and the lap time is then estimated from the
            /// simulation clock.
            /// </summary>
            public float LapTimeCurrentSelf; // Time it has taken the car to complete the current lap
            public Sectors<float> SectorTimeCurrentSelf; // The current time it has taken the car to reach the 'end' of the reported sector
            public Sectors<float> SectorTimePreviousSelf; // The times the car achieved on the last completed lap
            public Sectors<float> SectorTimeBestSelf; // Personal best sector times for the car

            public float TimeDeltaFront;
            public float TimeDeltaBehind;

            // Additional pit info
            public PitStopStatus PitStopStatus;
            /// <summary>
            /// Cast to PitState for lap-time updates and compared with 3 for side detection.
            /// </summary>
            public int InPitlane; // Whether the car is currently in the pit lane
            public int NumPitstops; // Number of pitstops made

            public CutTrackPenalties Penalties; // Active cut track penalties

            public float CarSpeed; // speed m/s

            public TireType TireTypeFront;
            public TireType TireTypeRear;
            public TireSubtype TireSubtypeFront;
            public TireSubtype TireSubtypeRear;

            public float BasePenaltyWeight;
            public float AidPenaltyWeight;

            public int DrsState;
            public int PtpState;
            public float VirtualEnergy;
            public int PenaltyType;
            public int PenaltyReason;
            public int EngineState;

            public Orientation<float> Orientation; // rad
            public float Unused1;
            public float Unused2;
            public float Unused3;
        };

        /// <summary>
        ///     Driver Info
        ///     This structure contains a share of driver and car information that is relevant both for the player in vehicleData,
        ///     and all other drivers in driverData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct DriverInfo
        {
            // General ids
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Name; // Name as shown on the scoreboard

            public int CarNumber; // Car number displayed on scoreboards
            /// <summary>
            /// Key into CarClasses; also sent to GlobalSimData as the class text when a driver is
            /// added.
            /// </summary>
            public int ClassId; // Unique identifier for the vehicle class used
            /// <summary>
            /// Published as the car text for drivers other than the player.
            /// </summary>
            public int ModelId; // Unique identifier for the vehicle model used
            public int TeamId;
            public int LiveryId;
            public int ManufacturerId; // Manufacturer identifier
            public int UserId;

            // Slot id overview:
            // -1 = n/a 
            //  0 = player/vehicleInfo
            //  1 = opponent 1
            //  2 = opponent 2 
            // 63 = opponent 63
            public int SlotId; // Unique id of the driver in the current session

            public int ClassPerformanceIndex;

            public Enginetype EngineType;

            public float CarWidth; // Width of the car in meters
            public float CarLength; // Length of the car in meters
            public float Rating;
            public float Reputation;

            public float Unused1;
            public float Unused2;
        };

        // What kind of engine the engine is.
        internal enum Enginetype
        {
            /// <summary>
            /// Counted from 0 in the order shown.
            /// </summary>
            COMBUSTION = 0,
            ELECTRIC,
            HYBRID
        };

        // How a driver finished the race
        internal enum FinishStatus
        {
            Unavailable = -1, // n/a
            /// <summary>
            /// None is the only status that allows estimated lap times and sector updates.
            /// </summary>
            None = 0, // still running, no finish status yet
            Finished = 1, // he/she finished
            DNF = 2, // Did not finish
            DNQ = 3, // Did not qualify
            DNS = 4, // Did not start
            DQ = 5 // was disqualified
        };

        /// <summary>
        ///     All Flags
        ///     -1 indicates a value is not available.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Flags
        {
            // Yellow flags
            public int Yellow;
            public int YellowCausedIt;
            public int YellowOvertake;
            public int YellowPositionsGained;
            public Sectors<int> SectorYellow;
            public float ClosestYellowDistanceIntoTrack;

            /// <summary>
            /// Each of these flags is compared with 0 when publishing.
            /// </summary>
            public int Blue;
            public int Black;
            public int Green;
            public int Checkered;
            public int White;
            public int BlackAndWhite;
        };

        // What game mode the player has selected.
        internal enum GameMode
        {
            /// <summary>
            /// Values are fixed here so that the int field in Shared decodes to the right name.
            /// </summary>
            Unavailable = -1,
            TrackTest = 0,
            LeaderboardChallenge = 1,
            Competition = 2,
            SingleRace = 3,
            Championship = 4,
            Multiplayer = 5,
            MultiplayerRanked = 6,
            TryBeforeYouBuy = 7,
        };

        // What material combination a surface is made up of.
        internal enum MtrlType
        {
            /// <summary>
            /// Values are fixed here so that integer material codes map to these names.
            /// </summary>
            Unavailable = -1,
            None = 0, // not set
            Tarmac = 1,
            Grass = 2,
            Dirt = 3,
            Gravel = 4,
            Rumble = 5
        };

        /// <summary>
        ///     Orientation
        ///     Representation of orientation in roll, pitch and yaw (Euler angles).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Orientation<T>
        {
            public T Pitch;
            /// <summary>
            /// Yaw in radians is the only orientation component read, for the side-detection angle.
            /// </summary>
            public T Yaw;
            public T Roll;
        };

        /// <summary>
        ///     Pit Menu Selection
        ///     Reports the currently selected pitmenu toggle selection.
        /// </summary>
        internal enum PitMenuSelection
        {
            /// <summary>
            /// Unavailable is -1 and the others count up from 0 in the order shown, so inserting a
            /// member changes later values.
            /// </summary>
            Unavailable = -1,
            Preset = 0,
            Penalty,
            Driverchange,
            Fuel,
            Fronttires,
            Reartires,
            Frontwing,
            Rearwing,
            Suspension,
            ButtonTop,
            ButtonBottom,
            Max
        };

        /// <summary>
        ///     Pit Menu State
        ///     Reports the value of each option in the pit menu.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PitMenuState
        {
            /// <summary>
            /// Twelve ints, one per button; the order must match the mapped bytes.
            /// </summary>
            public int Preset;
            public int Penalty;
            public int Driverchange;
            public int Fuel;
            public int FrontTires;
            public int RearTires;
            public int Body;
            public int FrontWing;
            public int RearWing;
            public int Suspension;
            public int ButtonTop;
            public int ButtonBottom;
        };

        internal enum PitStopStatus
        {
            /// <summary>
            /// Counted from 0 after Unavailable; used as a field type in DriverData.
            /// </summary>
            Unavailable = -1,
            UnservedTwoTyres = 0,
            UnservedFourTyres,
            Served
        };

        // What state the pitwindow is in.
        internal enum PitWindow
        {
            /// <summary>
            /// Closed, Open, Stopped and Completed follow Disabled as 1 to 4.
            /// </summary>
            Unavailable = -1,
            Disabled = 0,
            Closed,
            Open,
            Stopped,
            Completed
        };

        //  Player Data
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PlayerData
        {
            // Player info
            public int UserId;

            // Timing & Score
            public int GameSimulationTicks;
            /// <summary>
            /// Feeds GameSimTime under player control and is the base for estimated lap and
            /// current-lap times.
            /// </summary>
            public double GameSimulationTime;

            // Vehicle state
            public Vector3<double> Position;
            public Vector3<double> Velocity;
            public Vector3<double> LocalVelocity;
            public Vector3<double> Acceleration;
            public Vector3<double> LocalAcceleration;
            public Vector3<double> Orientation;
            public Vector3<double> Rotation;
            public Vector3<double> AngularAcceleration;
            public Vector3<double> AngularVelocity;
            public Vector3<double> LocalAngularVelocity;
            public Vector3<double> LocalGforce;
            public double SteeringForce;
            public double SteeringForcePercentage;
            public double EngineTorque;
            public double CurrentDownforce;

            public double Voltage;
            public double ErsLevel;
            public double PowerMguH;
            public double PowerMguK;
            public double TorqueMguK;

            // Wheel info (front left, front right, rear left, rear right)
            public TireData<double> SuspensionDeflection;
            public TireData<double> SuspensionVelocity;
            public TireData<double> Camber;
            public TireData<double> RideHeight;

            public double FrontWingHeight;
            public double FrontRollAngle;
            public double RearRollAngle;

            public double ThirdSpringSuspensionDeflectionFront;
            public double ThirdSpringSuspensionVelocityFront;
            public double ThirdSpringSuspensionDeflectionRear;
            public double ThirdSpringSuspensionVelocityRear;

            public double Unused1;
            public double Unused2;
            public double Unused3;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct PushToPass
        {
            /// <summary>
            /// Push-to-pass text is published only when this equals 1.
            /// </summary>
            public int Available;
            public int Engaged; // Whether PTP is activated
            public int AmountLeft; // no of PTP left (if limited per session)
            public float EngagedTimeLeft;
            public float WaitTimeLeft; // Time missing to re-arm PTP system
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct RaceDuration<T>
        {
            /// <summary>
            /// Three values for race sessions A, B and C, in that order.
            /// </summary>
            public T Race1;
            public T Race2;
            public T Race3;
        };

        private enum SMM_Result
        {
            /// <summary>
            /// Outcome of one read. NoUpdtate and Update both come with a frame in Data; the other
            /// three mean Data wasn't changed.
            /// </summary>
            NotOpen,
            ReadError,
            Invalid,
            NoUpdtate,
            Update
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SectorStarts<T>
        {
            // Fraction of lap distance that marks the transition between one sector and another
            public T Sector1;
            /// <summary>
            /// Sector2 and Sector3 are the fractions used for the split factors given to
            /// GlobalSimData.
            /// </summary>
            public T Sector2;
            public T Sector3;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Sectors<T>
        {
            /// <summary>
            /// Timing values are read as cumulative from the lap start, as the sector-2 subtraction
            /// in Processr3edata shows.
            /// </summary>
            public T Sector1;
            public T Sector2;
            public T Sector3;
        };

        internal enum Session
        {
            /// <summary>
            /// Practice is 0, so the main-menu check relies on Unavailable being the only negative
            /// value.
            /// </summary>
            Unavailable = -1,
            Practice,
            Qualy,
            Race,
            Warmup
        };

        internal enum SessionLengthFormat
        {
            /// <summary>
            /// TimeBased is 0 and LapBased 1; the race-length choice compares against these names.
            /// </summary>
            Unavailable = -1,
            TimeBased,
            LapBased,
            TimeAndLapBased
        };

        internal enum SessionPhase
        {
            /// <summary>
            /// Garage starts at 1, which makes Green 5.
            /// </summary>
            Unavailable = -1,
            Garage = 1,
            Gridwalk,
            Formation,
            Countdown,
            Green,
            Checkered
        };

        /// <summary>
        ///     Shared memory
        ///     This is a representation of RaceRoom's shared memory structure:
        ///     https://game.raceroom.com/utilities/shared-memory-example/
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Shared
        {
            // Version numbers
            public int VersionMajor;
            /// <summary>
            /// Mapped byte for byte from the start of the block; each field sits at a fixed offset,
            /// so the declaration order is part of the format.
            /// </summary>
            public int VersionMinor;

            public int AllDriversOffset;
            public int DriverDataSize; // Size of one driver entry in the array

            // Player related information
            public int GameMode; // Which game mode we are in
            public int GamePaused; // Tells if the game is paused
            public int GameInMenus; // Tells if we are in the menus
            public int GameInReplay; // Tells if we are in a replay or live
            public int GameUsingVr;  

            public int GameUnused1;

            // Individual (player) telemetry and state values
            public PlayerData Player;

            /// <summary>
            /// Fixed 64-byte UTF-8 buffer, decoded with Misc.UTF8_Array_2_String; an empty result
            /// stops session setup.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] TrackName; // This defines the full name of a track, such as "Autodromo Nazionale Monza"
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[]
                LayoutName; // This defines the current track layout / track configuration, such as "GP Circuit"

            public int TrackId; // Unique ID for track variations
            public int LayoutId; // Unique ID for track layout configurations
            /// <summary>
            /// Becomes TrackSize; it must be positive for setup to finish, and it is the divisor
            /// for lap fractions.
            /// </summary>
            public float LayoutLength; // Total length in meters

            public SectorStarts<float> SectorStartFactors;
            public RaceDuration<int>
                RaceSessionLaps; // How many laps Race session A/B/C are set for
            public RaceDuration<int>
                RaceSessionMinutes; // How many minutes Race session A/B/C are set for

            public int EventIndex;

            /// <summary>
            /// A change from the previous frame triggers Reset.
            /// </summary>
            public Session SessionType; // What kind of session this is, practice, race etc.
            public int SessionIteration;

            public SessionLengthFormat SessionLengthFormat; // How the session will end
            public float SessionPitSpeedLimit; // Pit speed limit in meters per second
            public SessionPhase SessionPhase;
            public int StartLights;
            public int TireWearActive; // If tire wear is enabled or not
            public int FuelUseActive; // If fuel use is enabled or not
            public int NumberOfLaps; // Number of race laps if series is using lap based race format
            public float SessionTimeDuration; // session duration in seconds
            /// <summary>
            /// Drives elapsed time when the player isn't in control; its drop between frames is
            /// added to GameSimTime.
            /// </summary>
            public float SessionTimeRemaining; // time remaining in seconds
            public int MaxIncidentPoints;
            public float EventUnused1;
            public float EventUnused2;

            public PitWindow PitWindowStatus; // Is the pit window open?
            public int PitWindowStart; // At which lap the pit window opens
            public int PitWindowEnd; // At which lap the pit window closes

            public int InPitlane;
            public int PitMenuSelection; // What is currently selected in the pit menu
            public PitMenuState PitMenuState; // The state of each button in the pit menu

            public int PitState;
            public float PitTotalDuration;
            public float PitElapsedTime;
            public int PitAction;

            public int NumPitstopsPerformed;
            public float
                PitMinDurationTotal;
            public float
                PitMinDurationLeft;

            public Flags Flags;

            public int Position;
            public int PositionClass;
            public FinishStatus FinishStatus; // 0 = none, 1 = finished, 2 = dnf, 3 = dnq, 4 = dns, 5 = dsq

            public int CutTrackWarnings;
            public CutTrackPenalties Penalties;
            public int NumPenalties;

            public int CompletedLaps;
            public int CurrentLapValid;
            public int TrackSector;

            public float LapDistance;
            public float LapDistanceFraction; // LapDistance / Layout length

            public float LapTimeBestLeader; // Best lap of overall session leader
            public float LapTimeBestLeaderClass; // Best lap of class session leader
            public Sectors<float> SectorTimesSessionBestLap;

            public float LapTimeBestSelf;
            public Sectors<float> SectorTimesBestSelf;
            public float LapTimePreviousSelf;
            public Sectors<float> SectorTimesPreviousSelf;
            public float LapTimeCurrentSelf;
            public Sectors<float> SectorTimesCurrentSelf;
            public float LapTimeDeltaLeader;
            public float LapTimeDeltaLeaderClass;
            public float TimeDeltaFront;
            public float TimeDeltaBehind;
            public float
                TimeDeltaBestSelf;
            public Sectors<float> BestIndividualSectorTimeSelf;
            public Sectors<float> BestIndividualSectorTimeLeader;
            public Sectors<float> BestIndividualSectorTimeLeaderClass;
            public int IncidentPoints;

            public int LapValidState;
            public int PrevLapValid;
            public float ScoreUnused1;
            public float ScoreUnused2;
            public float ScoreUnused3;

            // "Vehicle and Driver Info"
            public DriverInfo VehicleInfo;

            // Additional player info
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte [] PlayerName;

            // Control / Steering
            public Control ControlType; // Who's in control: -1=nobody, 0=player, 1=AI, 2=remote, 3=replay
            public float CarSpeed; // meters per second
            /// <summary>
            /// Multiplied by 9.549296 to publish rpm; compared with UpshiftRps for the shift light.
            /// </summary>
            public float EngineRps; // radians per second
            public float MaxEngineRps; // radians per second
            public float UpshiftRps; // radians per second
            public int Gear; // -1 = reverse, 0 = neutral, 1+ = drive
            public int NumGears;

            public Vector3<float>
                CarCgLocation;
            public Orientation<float>
                CarOrientation; // roll, pitch & yaw, expressed in Euler angles (rad)
            public Vector3<float> LocalAcceleration;

            public float TotalMass; // total vehicle mass in kilograms including fuel
            public float FuelLeft; // liters
            public float FuelCapacity; // liters
            public float FuelPerLap;
            public float
                VirtualEnergyLeft;
            public float
                VirtualEnergyCapacity;
            public float VirtualEnergyPerLap;

            public float EngineWaterTemp; // Celsius
            public float EngineOilTemp; // Celsius
            public float FuelPressure; // kPa
            public float EngineOilPressure; // kPa
            public float TurboPressure;

            // Input
            public float Throttle; // (after mapping, if mapped)
            public float ThrottleRaw;
            public float Brake; // (after mapping, if mapped)
            public float BrakeRaw;
            public float Clutch; // (after mapping, if mapped)
            public float ClutchRaw;
            public float SteerInputRaw;
            public int SteerLockDegrees;
            public int SteerWheelRangeDegrees;
            public AidSettings AidSettings;
            public DRS Drs; // DRS info, -1 = unavailable
            public int PitLimiter;
            public PushToPass PushToPass;
            /// <summary>
            /// Published as 100 minus this times 100.
            /// </summary>
            public float
                BrakeBias;
            public int DrsNumActivationsTotal;
            public int PtpNumActivationsTotal;
            public float BatterySoC; // Battery state of charge, -1.0 = unavailable
            public float
                WaterLeft;
            /// <summary>
            /// -1 leaves the ABS level unpublished.
            /// </summary>
            public int AbsSetting;
            public int HeadLights;

            public float VehicleUnused1;

            public int TireType;

            public TireData<float> TireRps; // Radians per second
            public TireData<float> TireSpeed; // Meters per second
            public TireData<float> TireGrip;
            public TireData<float> TireWear; // 0.0 = new, 1.0 = Fully worn
            public TireData<int> TireFlatspot;
            public TireData<float> TirePressure;
            public TireData<float> TireDirt;
            /// <summary>
            /// Feeds the per-point tyre temperatures and the normalized tyre scale.
            /// </summary>
            public TireData<TireTempInformation> TireTemp;

            public TireType TireTypeFront;
            public TireType TireTypeRear;
            public TireSubtype TireSubtypeFront;
            public TireSubtype TireSubtypeRear;

            public TireData<BrakeTemp> BrakeTemp;
            public TireData<float> BrakePressure; // kPa
            /// <summary>
            /// Compared with lastValues.TC to detect level changes.
            /// </summary>
            public int
                TractionControlSetting;
            public int
                EngineMapSetting;
            public int
                EngineBrakeSetting;
            public float TractionControlPercent;
            public TireData<int> TireOnMtrl; // What material each tire is on
            public TireData<float> TireLoad; // Newton
            public CarDamage CarDamage;
            /// <summary>
            /// Upper bound for every loop over DriverData; a negative count stops session setup.
            /// </summary>
            public int NumCars; // number of cars

            /// <summary>
            /// 128 fixed entries are marshalled on every read, whatever NumCars says.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public DriverData[] DriverData;

        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TireData<T>
        {
            /// <summary>
            /// Wheel order is front-left, front-right, rear-left, rear-right everywhere this is
            /// used.
            /// </summary>
            public T FrontLeft;
            public T FrontRight;
            public T RearLeft;
            public T RearRight;
        };

        internal enum TireSubtype
        {
            Unavailable = -1,
            Primary,
            Alternate,
            Soft,
            Medium,
            Hard,
            Max
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TireTempInformation
        {
            /// <summary>
            /// The three readings are averaged for the normalized scale, and each is also published
            /// on its own.
            /// </summary>
            public TireTemperature<float> CurrentTemp;
            public float OptimalTemp;

            public float ColdTemp;
            public float HotTemp;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TireTemperature<T>
        {
            /// <summary>
            /// Which side counts as outside depends on the wheel, as mapped in Processr3edata.
            /// </summary>
            public T Left;
            public T Center;
            public T Right;
        };

        internal enum TireType
        {
            // Type of Tire
            Unavailable = -1,
            /// <summary>
            /// Option is 0 and Prime 1; Max is fixed at 5.
            /// </summary>
            Option,
            Prime,

            Max = 5
        };

        /// <summary>
        ///     Raw vector
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct Vector3<T>
        {
            /// <summary>
            /// Generic so that the same layout serves float and double vectors.
            /// </summary>
            public T X;
            public T Y;
            public T Z;
        };
    }
}
