/*
 * Polls a named memory-mapped telemetry block published by a running sim, decodes it byte by byte
 * into a private mirror struct, and pushes the results into GlobalSimData: drivers, laps, sectors,
 * positions, inputs, temperatures, energy, brake bias and flags. The constructor runs the whole
 * polling loop on its caller's thread at roughly 10 ms intervals until SimConnect reports the sim
 * gone, so creating an instance blocks until the session ends. Each pass first reads a cheap
 * 20-byte header, skips frames whose sequence number is zero or unchanged, and drops out-of-play
 * states. It then decides whether a reset is due, decodes the full frame with CastData, calls
 * Reset if flagged, and runs ProcessData. State shared across passes lives in instance fields: the
 * driver map keyed by stable IDs, the player key, the session text, the energy counters, and the
 * reset and refresh flags.
 */
using GarneVo;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using MenuHandling.DialogBoxes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using IniParser;
using IniParser.Model;
using static Assets.Race_Hub_Scripts.Services.Helpers.CoordinateSystem;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Not a reusable service object: all work happens inside the constructor, which returns only
    /// when the sim stops, so callers must run it on a dedicated thread.
    /// </summary>
    public class pCARS_23_AMS_2
    {
        /// <summary>
        /// Maps the stable driver IDs handed to GlobalSimData onto the slot each driver currently
        /// occupies in the per-participant arrays of the frame (CarData.currentIndex). The keys
        /// stay fixed while slots may shift. ProcessData reconciles the map on every frame, and
        /// Reset replaces it with an empty one.
        /// </summary>
        System.Collections.Generic.Dictionary<int, CarData> originalCarDataDict;
        System.Collections.Generic.Dictionary<int, CarData> currentCarDataDict;
        /// <summary>
        /// Set once by the constructor; chooses the folder for Energy.ini, the label passed with
        /// car and track changes, and whether the pit limiter LED is read from CarFlags.
        /// </summary>
        Sim_ID simID;

        /// <summary>
        /// Reader bound to the fixed mapping name; it is only opened inside the polling loop, and
        /// until then isOpen stays false so the loop keeps calling Open.
        /// </summary>
        SharedMemory_New_Test MappedFile = new SharedMemory_New_Test("$pcars2$");
        /// <summary>
        /// Key into originalCarDataDict, not a frame slot, for the player's car; -1 means no player
        /// could be chosen yet, and ProcessData retries adoption on each frame while it stays
        /// negative.
        /// </summary>
        private int MyCar_idx;
        /// <summary>
        /// Last decoded frame. CastData writes it through a ref parameter and allocates fresh
        /// per-participant arrays on every successful decode, so the arrays are null only before
        /// the first frame is decoded.
        /// </summary>
        SlightlyMad_extended data;
        /// <summary>
        /// Header from the most recent cheap read; its sequence number is what the loop compares
        /// against the value captured at the start of the next pass to tell a new frame from a
        /// repeated one.
        /// </summary>
        Header header;
        /// <summary>
        /// Integer form of the last session state ProcessData mapped to text; Reset sets it to 0 so
        /// the next frame with any other state rebuilds Session and republishes the names.
        /// </summary>
        int SessionID;
        IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
        /// <summary>
        /// Display text for the session, derived in ProcessData and passed with car and track
        /// changes; "Unknown" after Reset until a valid state is mapped.
        /// </summary>
        string Session = "";
        /// <summary>
        /// Both start at their MAX sentinels, which no accepted frame can carry, so the first
        /// accepted frame always counts as a change and sets reset.
        /// </summary>
        private SessionState LastValidSessState = SessionState.MAX;
        private RaceState LastValidRaceState = RaceState.RACESTATE_MAX;
        /// <summary>
        /// Holds the brake bias published last; null after Reset, which makes the next ProcessData
        /// publish the current bias without checking for a change.
        /// </summary>
        LastValues lastValues;
        /// <summary>
        /// Event time remaining captured by Reset; 0 when the value was outside 0 to 90000, in
        /// which case elapsed time is never computed and stays at whatever Reset left it.
        /// </summary>
        private float TLeftAtStart;
        private int Last_Received_Tks = Environment.TickCount;
        //////// variables /////////
        private double TimeLeft;
        private double Elapsedtime;
        private double Kers_percent;
        private double Bat_Lvl;
        private double E_LapUsed;
        private double E_LapUsed_Percent;
        private int E_LapLeft;
        private double E_LapLeft_Percent;
        /// <summary>
        /// Energy still available, computed each frame as MaxEnergy minus Kers_Used; e.g. 100 minus
        /// 12.5 leaves 87.5, shown as 87 in E_LapLeft after the int cast.
        /// </summary>
        private double Kers_Avail;
        /// <summary>
        /// Energy consumed since the last Reset, accumulated only from frame-to-frame drops in
        /// mBoostAmount; rises never subtract from it.
        /// </summary>
        private double Kers_Used;
        /// <summary>
        /// Boost amount from the previous frame, used to tell a drop (energy being spent) from a
        /// rise; seeded when the energy config is loaded.
        /// </summary>
        private double Old_Kers;
        /// <summary>
        /// True from the first boost drop of a push-to-pass activation until the boost rises again,
        /// so one activation decrements Push2Pass_Left only once.
        /// </summary>
        private Boolean Push2Pass_Active = false;
        /// <summary>
        /// Version number the header is compared against for each of the accepted sim IDs.
        /// </summary>
        private const int SHARED_MEMORY_VERSION = 9;
        /// <summary>
        /// Width in bytes of every fixed name field in the frame, and the number of participant
        /// records CastData reads; the shared string buffer is sized by it.
        /// </summary>
        private const int STRING_LENGTH_MAX = 64;
        /// <summary>
        /// Length of every per-participant array CastData allocates; the sim may report fewer in
        /// mNumParticipants, so ProcessData bounds its loops by that count rather than by array
        /// length.
        /// </summary>
        private const int STORED_PARTICIPANTS_MAX = 64;
        /// <summary>
        /// Width of each tyre compound name field; it fits inside the 64-byte string buffer
        /// CastData reuses.
        /// </summary>
        private const int TYRE_COMPOUND_NAME_LENGTH_MAX = 40;
        //////////Variables/////////
        CarEnergy EnergyObject;
        /// <summary>
        /// False after Reset or any session change; while false, ProcessData re-reads car, class
        /// and track names and republishes them along with the session text, then sets it true.
        /// </summary>
        bool isLaodedP_best = false;
        /// <summary>
        /// Starts true so the first accepted frame triggers Reset; set again by restarts,
        /// race-state and session changes, and cleared only at the end of Reset.
        /// </summary>
        bool reset = true;
        /// <summary>
        /// Ensures Load_CarEnergy runs once per Reset; it must run after the name block in
        /// ProcessData because the lookup matches on CarName.
        /// </summary>
        Boolean isKersChecked = false;
        /// <summary>
        /// Set only when ProcessData reaches its end; the loop consumes it to mark the connection
        /// Connected and raise the update event, otherwise it falls back to CheckPaused.
        /// </summary>
        bool refreshLCD = false;
        string CarName = "";
        string CarClass = "";
        string TrackName = "";
        /// <summary>
        /// Time the last frame was fully processed; CheckPaused measures the pause timeout from
        /// here.
        /// </summary>
        DateTime lastReceivedDate;
        /// <summary>
        /// Runs the entire polling session and returns only when SimConnect.SimRunning turns false
        /// or a replay file is exhausted. For any Sim_ID other than the three it accepts, it
        /// returns at once and no fields are set up. On exit it closes the mapping if open and sets
        /// the connection state to Off.
        /// </summary>
        public pCARS_23_AMS_2(System.Collections.Generic.List<string> ProcessNames, Sim_ID ID)
        {
            if (ID != Sim_ID.AMS_2 && ID != Sim_ID.pCARS_2 && ID != Sim_ID.pCARS_3)
            {
                return;
            }

            simID = ID;

            // Clears state up front so the first accepted frame triggers Reset and nothing is
            // published before ProcessData completes once.
            reset = true;
            refreshLCD = false;

            CarName = "";
            TrackName = "";
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();

            Last_Received_Tks = Environment.TickCount;

            // Recording and replay switches: write and writeRaw append raw frames to a file named
            // under fRec, and read replays frames from setfilename in 24576-byte chunks, the same
            // size as the reader's frameSize. With all three false, frames come only from the live
            // mapping.
            bool write = false;
            bool writeRaw = false;

            string fRec = "";
            string filename = "";
            string setfilename = "";

            int LastStreamedWriteTks = 0;

            bool read = false;
            // Replay chunk buffer; its length must match frameSize, because CastData rejects
            // shorter buffers.
            byte[] buffer = new byte[24576];
            long pos = 0;

            // The recording name is the folder prefix fRec plus local time formatted as
            // year-month-day_(hour.minute) with a .bin extension, so runs started in different
            // minutes get separate files.
            if (write || writeRaw)
            {
                var currentTime = DateTime.Now;
                string otherTime = currentTime.ToString("yyyy-MM-dd_(HH.mm)") + ".bin";
                filename = fRec + otherTime;

                if (!Directory.Exists(fRec))
                {
                    Directory.CreateDirectory(fRec);
                }
            }
            lastReceivedDate = DateTime.Now;
            // Stays Initializing until the first frame is processed; ProcessData success later
            // flips it to Connected.
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            DateTime oldTime = DateTime.Now;
            // Despite its name, hz is a period in milliseconds: each pass waits until at least 10
            // ms have passed since the previous pass began.
            float hz = 10;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // Example: if the last pass took 3.6 ms, the sleep is (int)(10 - 3.6) = 6 ms;
                // passes taking 10 ms or more do not sleep at all.
                var elapsedTime = (DateTime.Now - oldTime).TotalMilliseconds;
                if (elapsedTime < hz)
                {
                    Thread.Sleep((int)(hz - elapsedTime));
                }
                oldTime = DateTime.Now;
                try
                {
                    // Captured before anything is read this pass, while header still holds the
                    // previous pass's value, so a match after the new read means the sim has
                    // published nothing new.
                    uint oldseqNum = header.mSequenceNumber;
                    if (write || writeRaw)
                    {
                        if (MappedFile.isOpen)
                        {
                            // Appends a frame only when the tick count has moved past
                            // LastStreamedWriteTks plus 50 ms.
                            if ((LastStreamedWriteTks + 50) < Environment.TickCount)
                            {
                                // ReadFile_2_Buffer returns null while the sim is mid-write or the
                                // copy was torn, so only consistent frames are recorded.
                                test memMapStruct = MappedFile.ReadFile_2_Buffer(MappedFile.frameSize);
                                if (memMapStruct != null)
                                {
                                    // Append mode creates the file on first use and reopens it per
                                    // frame, so each record lands after the previous one.
                                    using (FileStream file = new FileStream(filename, FileMode.Append))
                                    {
                                        file.Write(memMapStruct.buffer, 0, memMapStruct.buffer.Length);
                                    }
                                }
                            }
                        }
                        else
                        {
                            MappedFile.Open();
                        }
                        // Raw recording stops here each pass, skipping all validation and
                        // decoding.
                        if (writeRaw)
                        {
                            continue;
                        }
                    }

                    // Replay path: reads the next chunk from the saved position after a 10 ms
                    // pause, then decodes it exactly as a live frame would be.
                    if (read)
                    {
                        Thread.Sleep(10);
                        using (FileStream fileStream = new FileStream(setfilename, FileMode.Open))
                        {
                            // A chunk is read only if it ends strictly before the end of the file:
                            // with a 49152-byte file, pos 0 reads a chunk, then pos 24576 gives
                            // 49152 < 49152, which is false, and the loop ends.
                            if (pos + buffer.Length < fileStream.Length)
                            {
                                fileStream.Position = pos;
                                fileStream.Read(buffer, 0, buffer.Length);
                                pos = fileStream.Position;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Passing an explicit buffer makes CastData decode it without touching the
                        // mapping.
                        MappedFile.CastData(ref data, buffer);

                        // Replayed frames with a zero or repeated sequence number are skipped
                        // before any processing.
                        if (data.mSequenceNumber <= 0)
                        {
                            continue;
                        }
                        else if (oldseqNum == data.mSequenceNumber)
                        {
                            continue;
                        }

                    }

                    // The rest of the pass needs either an open mapping or replay data; otherwise
                    // the else branch keeps trying to open the mapping.
                    if (MappedFile.isOpen || read)
                    {
                        if (read)
                        {
                            // In replay, the header comes from the decoded frame, whose sequence
                            // number CastData copied from the frame's own field.
                            header = data.header;
                        }
                        else
                        {
                            // Live path reads only the first 20 bytes; if that read is torn,
                            // header is left unchanged, its old sequence number matches oldseqNum,
                            // and the pass ends in CheckPaused.
                            MappedFile.GetHeader(ref header);
                        }

                        // A zero sequence number means nothing has been published yet, so the
                        // state goes to Paused at once instead of waiting for the timeout.
                        if (header.mSequenceNumber <= 0)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            continue;
                        } else if (oldseqNum == header.mSequenceNumber)
                        {
                            // An unchanged frame only counts toward the pause timeout, so short
                            // gaps between sim updates do not flicker the connection state.
                            CheckPaused();
                            continue;
                        } else
                        {
                            if (simID == Sim_ID.pCARS_2 || simID == Sim_ID.pCARS_3)
                            {
                                if (header.mVersion != SHARED_MEMORY_VERSION)
                                {
                                }
                            }
                            else if (simID == Sim_ID.AMS_2)
                            {
                                if (header.mVersion != SHARED_MEMORY_VERSION)
                                {
                                }
                            }
                        }
                        // Accepts only frames whose session and race states lie strictly between
                        // their INVALID and MAX values and whose game state is playing or in a
                        // menu with time ticking. A paused game, for example, sets Paused and
                        // skips the pass. A restarting game also sets reset, so the next accepted
                        // frame rebuilds everything.
                        if ((header.mSessionState <= SessionState.INVALID || header.mSessionState >= SessionState.MAX) || (header.mRaceState <= RaceState.INVALID || header.mRaceState >= RaceState.RACESTATE_MAX) || (header.mGameState != GameState.INGAME_PLAYING && header.mGameState != GameState.INGAME_INMENU_TIME_TICKING))
                        {
                            if (header.mGameState == GameState.INGAME_RESTARTING)
                            {
                                reset = true;
                            }
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                            continue;
                        }

                        // Race-state changes that start a new run force a reset: entering
                        // NOT_STARTED, or returning to RACING from any later state such as
                        // FINISHED or RETIRED. Other transitions only update the remembered state.
                        if (header.mRaceState != LastValidRaceState)
                        {
                            if (header.mRaceState == RaceState.NOT_STARTED)
                            {
                                reset = true;
                            }

                            if (LastValidRaceState > RaceState.RACING && header.mRaceState == RaceState.RACING)
                            {
                                reset = true;
                            }

                            LastValidRaceState = header.mRaceState;
                        }
                        // Any change of session, for example qualifying to race, rebuilds all
                        // driver and lap data.
                        if (header.mSessionState != LastValidSessState)
                        {
                            reset = true;
                            LastValidSessState = header.mSessionState;
                        }

                        // The full decode happens only after all header checks pass. CastData does
                        // its own guarded read; if that read is torn, data keeps the previous
                        // frame's contents.
                        if (!read)
                        {
                            MappedFile.CastData(ref data);
                        }

                        // Reset must run before ProcessData so that ProcessData sees the emptied
                        // driver map and a fresh MyCar_idx. Reset reads data, which is why the
                        // decode comes first.
                        if (reset)
                        {
                            Reset();
                        }
                        ProcessData();
                        // refreshLCD is true only if ProcessData ran to the end; early returns
                        // leave it false, so the connection can time out to Paused.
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
                    else
                    {
                        // While the mapping is not open, each pass retries Open; after the first
                        // failure every attempt sleeps 1 s, slowing the loop to about one try per
                        // second.
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        MappedFile.Open();
                    }

                }
                catch (Exception e)
                {
                    // Any exception in a pass is logged and the loop carries on with the next
                    // pass; no state is reset, so the next frame continues from the current
                    // fields.
                    ErrorInformer.AddMessageWithTrace("AMS_2 Exception: " + e.Message + e, e.StackTrace);
                }
            }

            // Close is only safe after a successful Open, because it disposes the stream, accessor
            // and mapping that Open created.
            if (MappedFile.isOpen)
            {
                MappedFile.Close();
            }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Switches to Paused only once pauseTimeOut has passed since the last fully processed
        /// frame, and only if not already Paused, so repeated calls during a stall set the state
        /// once.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
            {
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// Turns the decoded frame into GlobalSimData updates. It first checks that the arrays it
        /// needs exist and handles timer restarts and session changes. It then adopts the player,
        /// reconciles the driver list against frame slots, and updates laps, sectors and live lap
        /// time per driver. Positions are recomputed when anything moved, followed by the player's
        /// car data, energy, brake bias, flags and LEDs. Any early return skips the final
        /// refreshLCD, so the loop does not mark the frame as received.
        /// </summary>
        public void ProcessData()
        {
            // Each per-participant array is checked in turn; CastData allocates them all together,
            // so in practice they are null only before the first successful decode. The first
            // missing one is reported with its tag and the frame is abandoned.
            if (data.mParticipantInfo == null)
            {
                GlobalSimData.AddKeyNotFount("mParticipantInfo", "null] @ 2500");
                return;
            }
            if (data.mRaceStates == null)
            {
                GlobalSimData.AddKeyNotFount("mRaceStates", "null] @ 2506");
                return;
            }
            if (data.mCurrentSector1Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector1Times", "null] @ 2512");
                return;
            }
            if (data.mCurrentSector2Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector2Times", "null] @ 2518");
                return;
            }
            if (data.mCurrentSector3Times == null)
            {
                GlobalSimData.AddKeyNotFount("mCurrentSector3Times", "null] @ 2524");
                return;
            }
            if (data.mFastestSector1Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector1Times", "null] @ 2530");
                return;
            }
            if (data.mFastestSector2Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector2Times", "null] @ 2536");
                return;
            }
            if (data.mFastestSector3Times == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestSector3Times", "null] @ 2542");
                return;
            }
            if (data.mFastestLapTimes == null)
            {
                GlobalSimData.AddKeyNotFount("mFastestLapTimes", "null] @ 2548");
                return;
            }
            if (data.mLastLapTimes == null)
            {
                GlobalSimData.AddKeyNotFount("mLastLapTimes", "null] @ 2554");
                return;
            }
            if (data.mLapsInvalidated == null)
            {
                GlobalSimData.AddKeyNotFount("mLapsInvalidated", "null] @ 2560");
                return;
            }
            if (data.mPitModes == null)
            {
                GlobalSimData.AddKeyNotFount("mPitModes", "null] @ 2566");
                return;
            }
            if (data.mOrientations == null)
            {
                GlobalSimData.AddKeyNotFount("mOrientations", "null] @ 2572");
                return;
            }
            if (data.mSpeeds == null)
            {
                GlobalSimData.AddKeyNotFount("mSpeeds", "null] @ 2578");
                return;
            }
            if (data.mCarNames == null)
            {
                GlobalSimData.AddKeyNotFount("mCarNames", "null] @ 2584");
                return;
            }
            if (data.mCarClassNames == null)
            {
                GlobalSimData.AddKeyNotFount("mCarClassNames", "null] @ 2590");
                return;
            }
            if (data.mPitSchedules == null)
            {
                GlobalSimData.AddKeyNotFount("mPitSchedules", "null] @ 2596");
                return;
            }
            if (data.mHighestFlagColours == null)
            {
                GlobalSimData.AddKeyNotFount("mHighestFlagColours", "null] @ 2602");
                return;
            }
            if (data.mHighestFlagReasons == null)
            {
                GlobalSimData.AddKeyNotFount("mHighestFlagReasons", "null] @ 2608");
                return;
            }
            if (data.mNationalities == null)
            {
                GlobalSimData.AddKeyNotFount("mNationalities", "null] @ 2614");
                return;
            }

            bool Finished = true;
            for (int i = 0; i < data.mNumParticipants; i++)
            {
                if (data.mRaceStates[i] <= RaceState.RACING)
                {
                    Finished = false;
                }
            }
            /// event is time based
            if (data.mEventTimeRemaining > 0)
            {
                ///Detect Restart of timer
                if ((TimeLeft + 0.5) < data.mEventTimeRemaining)
                {
                    Reset();
                    TimeLeft = data.mEventTimeRemaining;
                    return;
                }
                TimeLeft = data.mEventTimeRemaining;
                // Elapsed time is the start value minus what remains: e.g. 1800 - 1200 = 600 s.
                // With no valid start value it is not updated.
                if (TLeftAtStart > 0)
                {
                    Elapsedtime = TLeftAtStart - TimeLeft;
                }
            }
            else // event is lap base
            {
                TimeLeft = 0;
                Elapsedtime = 0;
            }

            // Session text is rebuilt only when the state differs from the one last mapped.
            // Formation laps are shown as "Race", and SessionID is set to 5, the RACE value.
            // Because the header still reports FORMATION_LAP (4), this branch runs again on every
            // formation-lap frame, clearing isLaodedP_best and republishing the names each time.
            if (SessionID != (int)data.header.mSessionState)
            {
                isLaodedP_best = false;
                SessionID = (int)data.header.mSessionState;
                // An INVALID session ends processing before anything is published for this frame.
                if (SessionID == (int)SessionState.INVALID)
                {
                    Session = "INVALID";
                    return;
                }
                if (SessionID == (int)SessionState.PRACTICE)
                {
                    Session = "Practice";
                }
                else if (SessionID == (int)SessionState.TEST)
                {
                    Session = "Test";
                }
                else if (SessionID == (int)SessionState.QUALIFY)
                {
                    Session = "Qualy";
                }
                else if (SessionID == (int)SessionState.FORMATION_LAP)
                {
                    Session = "Race";
                    SessionID = 5;
                }
                else if (SessionID == (int)SessionState.RACE)
                {
                    Session = "Race";
                }
                else if (SessionID == (int)SessionState.TIME_ATTACK)
                {
                    Session = "Time Attack";
                }
                else if (SessionID >= (int)SessionState.MAX || SessionID <= (int)SessionState.INVALID)
                {
                    Session = "Unknown";
                }
            }

            // Elapsed and remaining time are pushed every frame, including zeros for lap-based
            // events.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime));
            GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft));

            // After a Reset that found no valid viewed slot, the viewed index is adopted as soon
            // as it falls inside the participant count; until then, nothing past this point is
            // updated.
            if (MyCar_idx < 0)
            {
                if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
                {
                    MyCar_idx = data.mViewedParticipantIndex;
                }
                else
                {
                    return;
                }
            }

            // The sector count follows the sim whenever it changes, so sector arrays in
            // GlobalSimData match mNumSectors before any sector time is added.
            if (data.mNumSectors != GlobalSimData.GetSectorCount())
            {
                GlobalSimData.ChangeSectorCount(data.mNumSectors);
            }

            // Runs once per Reset or session change. TrackName joins location and variation as
            // "location [variation]". CarName set here is what Load_CarEnergy matches against
            // below.
            if (!isLaodedP_best)
            {
                CarName = data.mCarName;
                CarClass = data.mCarClassName;
                TrackName = data.mTrackLocation + " [" + data.mTrackVariation + "]";
                GlobalSimData.CarTrackSessionChange(simID.ToString(), CarName, TrackName, Session);
                isLaodedP_best = true;
                GlobalSimData.SetCarName(CarName);
                GlobalSimData.SetCarClassName(CarClass);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);
            }

            // Loads energy settings once per Reset. With push-to-pass configured, Old_Kers starts
            // at MaxEnergy divided by the activation count: e.g. 100 / 5 = 20. Otherwise it starts
            // at the current boost. With no config but a positive boost, MaxEnergy defaults to
            // 100, so boost is then read as a percentage.
            if (!isKersChecked)
            {
                Push2Pass_Active = false;
                EnergyObject = Load_CarEnergy();

                if (EnergyObject.MaxEnergy > 0)
                {
                    if (EnergyObject.hasPush2Pass)
                    {
                        Old_Kers = EnergyObject.MaxEnergy / EnergyObject.Push2Pass_Max;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left));
                    }
                    else
                    {
                        Old_Kers = data.mBoostAmount;
                    }
                }
                else if (data.mBoostAmount > 0)
                {
                    EnergyObject.MaxEnergy = 100;
                    Old_Kers = data.mBoostAmount;
                }
                isKersChecked = true;
            }

            // First reconciliation pass: each known driver is matched by name to an active slot
            // among the first mNumParticipants, and its currentIndex is updated. If two active
            // slots carry the same name, both map to the lower slot. Unmatched drivers are queued
            // for removal.
            List<int> foundIDs = new List<int>();
            foreach (System.Collections.Generic.KeyValuePair<int, CarData> pair in originalCarDataDict)
            {
                bool found = false;
                for (int i = 0; i < data.mParticipantInfo.Length; i++)
                {
                    if (i >= data.mNumParticipants)
                    {
                        break;
                    }
                    if (data.mParticipantInfo[i].mIsActive)
                    {
                        if (pair.Value.mName == data.mParticipantInfo[i].mName)
                        {
                            pair.Value.currentIndex = i;
                            found = true;
                            break;
                        }
                    }
                }
                // Removals are collected and applied after the loop because the dictionary cannot
                // be modified while it is being enumerated.
                if (!found)
                {
                    foundIDs.Add(pair.Key);
                }
            }
            // Each vanished driver is removed from GlobalSimData and then from the map; the
            // ContainsKey check only reports a missing key and moves on.
            foreach (int id in foundIDs)
            {
                GlobalSimData.RemoveDriver(id);
                if (!originalCarDataDict.ContainsKey(id))
                {
                    GlobalSimData.AddKeyNotFount("originalCarDataDict", id + "] @ 2805");
                    continue;
                }
                originalCarDataDict.Remove(id);
            }

            // Second pass: every active slot not claimed by any known driver gets a new stable ID.
            // The ID is the slot number if that key is free, else the lowest free key from 0 to
            // 199. Example: keys 0 to 3 are used and slot 3 appears unclaimed, so it gets key 4.
            // If all 200 keys are taken, the slot is not tracked.
            for (int i = 0; i < data.mParticipantInfo.Length; i++)
            {
                if (i >= data.mNumParticipants)
                {
                    break;
                }
                if (data.mParticipantInfo[i].mIsActive)
                {
                    bool found = false;
                    foreach (System.Collections.Generic.KeyValuePair<int, CarData> pair in originalCarDataDict)
                    {
                        if (pair.Value.currentIndex == i)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        int searchIndex = -1;
                        if (!originalCarDataDict.ContainsKey(i))
                        {
                            searchIndex = i;
                        }
                        else
                        {
                            for (int j = 0; j < 200; j++)
                            {
                                if (!originalCarDataDict.ContainsKey(j))
                                {
                                    searchIndex = j;
                                    break;
                                }
                            }
                        }
                        if (searchIndex >= 0)
                        {
                            CarData carData = new CarData();
                            carData.currentIndex = i;
                            carData.mName = data.mParticipantInfo[i].mName;
                            carData.mCarName = data.mCarNames[i];
                            originalCarDataDict.Add(searchIndex, carData);
                            // A new driver is registered with the completed laps reported now, so
                            // mid-session joins do not replay earlier laps.
                            GlobalSimData.AddDriver(searchIndex, (int)data.mParticipantInfo[i].mLapsCompleted, (double)data.mTrackLength, data.mCarClassNames[i]);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(searchIndex, KeyShort.Name, data.mParticipantInfo[i].mName);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(searchIndex, KeyShort.Car, data.mCarNames[i]);
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(searchIndex, KeyShort.CarClass, data.mCarClassNames[i]);
                            // For drivers joining with at least one completed lap and a positive
                            // fastest lap, that lap is seeded as their best, with fastest sectors
                            // 1 to 3. Sectors beyond the third, or with a non-positive time,
                            // become empty entries. Example: sectors 30.1, 0 and 29.8 give an
                            // empty second sector.
                            if (data.mParticipantInfo[i].mLapsCompleted > 0 && data.mFastestLapTimes[i] > 0)
                            {
                                CustomTimes[] currentLap = new CustomTimes[data.mNumSectors];
                                for (int j = 0; j < currentLap.Length; j++)
                                {
                                    float time;
                                    if (j == 0)
                                    {
                                        time = data.mFastestSector1Times[i];
                                    }
                                    else if (j == 1)
                                    {
                                        time = data.mFastestSector2Times[i];
                                    }
                                    else if (j == 2)
                                    {
                                        time = data.mFastestSector3Times[i];
                                    }
                                    else
                                    {
                                        time = -1;
                                    }
                                    if (time > 0)
                                    {
                                        currentLap[j] = new CustomTimes(time, false, Confirmed.Confirmed, false, TimeType.CleanedUp);
                                    }
                                    else
                                    {
                                        currentLap[j] = new CustomTimes();
                                    }
                                }
                                GlobalSimData.ReplaceLap(searchIndex, new Lap(new CustomTimes(data.mFastestLapTimes[i], false, Confirmed.Confirmed, false, TimeType.CleanedUp), currentLap), (int)data.mParticipantInfo[i].mLapsCompleted);
                            }
                        }
                    }
                }
            }

            // If the player's key has no entry (e.g. the viewed slot is inactive), per-driver,
            // position and car updates are skipped for this frame.
            if (!originalCarDataDict.ContainsKey(MyCar_idx))
            {
                return;
            }
            // Slot of the player's car in this frame; all of the player's car data below is
            // indexed by it, not by MyCar_idx.
            int myCarIndex = originalCarDataDict[MyCar_idx].currentIndex;

            if (MyCar_idx != GlobalSimData.GetPlayerID())
            {
                GlobalSimData.SetPlayerID(MyCar_idx);
            }

            // Collects whether any lap, sector or live-time change needs positions and gaps
            // recomputed after the loop.
            bool addNewPos = false;
            foreach (int id in GlobalSimData.GetDriverIDs())
            {
                // Drivers known to GlobalSimData but missing from the map are reported and skipped
                // rather than processed with a stale slot.
                if (!originalCarDataDict.ContainsKey(id))
                {
                    GlobalSimData.AddKeyNotFount("originalCarDataDict", id + "] @ 2954");
                    continue;
                }
                int currentIndex = originalCarDataDict[id].currentIndex;
                int driverLaps = GlobalSimData.GetDriversLapCount(id);
                int driversSectors = GlobalSimData.GetDriversInSector(id);

                //New Lap?
                if (driverLaps < data.mParticipantInfo[currentIndex].mCurrentLap)
                {
                    addNewPos = true;
                    GlobalSimData.AddLap(id, new CustomTimes(data.mLastLapTimes[currentIndex], false, Confirmed.Confirmed, false, TimeType.CleanedUp),
                        (int)data.mParticipantInfo[currentIndex].mLapsCompleted, Confirmed.LapAndFinalSectorConfirmed, false);
                    driverLaps = GlobalSimData.GetDriversLapCount(id);
                }
                // Restart ?
                else if (driverLaps != data.mParticipantInfo[currentIndex].mCurrentLap)
                {
                    addNewPos = true;
                    GlobalSimData.RemoveLaps(id, (int)(data.mParticipantInfo[currentIndex].mLapsCompleted + 1), -1, true);
                    driverLaps = GlobalSimData.GetDriversLapCount(id);

                }

                //Has the driver entered a new sector?
                if (driversSectors > 0)
                {
                    if (driversSectors != (data.mParticipantInfo[currentIndex].mCurrentSector + 1))
                    {
                        addNewPos = true;

                        int previousSector = data.mParticipantInfo[currentIndex].mCurrentSector;
                        if (previousSector > 0)
                        {
                            CustomTimes sectorTime;
                            // Moving from sector 1 to index 1: stored 1, sim+1 is 2, so
                            // previousSector is 1 and mCurrentSector1Times is stored as sector 1.
                            if (previousSector == 1)
                            {
                                sectorTime = new CustomTimes(data.mCurrentSector1Times[currentIndex], data.mLapsInvalidated[currentIndex], Confirmed.Confirmed, false, TimeType.CleanedUp);
                            }
                            else
                            {
                                //Check if we have skipped a sector
                                if (driversSectors == 1)
                                {
                                    sectorTime = new CustomTimes(data.mCurrentSector1Times[currentIndex], data.mLapsInvalidated[currentIndex], Confirmed.Confirmed, false, TimeType.CleanedUp);
                                    GlobalSimData.AddCurrentSector(id, sectorTime, 1, true);
                                }
                                else if (GlobalSimData.GetSectortime(id, 0, 1).totalTimeInMS <= 0)
                                {
                                    sectorTime = new CustomTimes(data.mCurrentSector1Times[currentIndex], data.mLapsInvalidated[currentIndex], Confirmed.Confirmed, false, TimeType.CleanedUp);
                                    GlobalSimData.AddCurrentSector(id, sectorTime, 1);
                                }
                                sectorTime = new CustomTimes(data.mCurrentSector2Times[currentIndex], data.mLapsInvalidated[currentIndex], Confirmed.Confirmed, false, TimeType.CleanedUp);
                            }
                            // Adds the finished sector with the invalidation flag for this
                            // driver's lap.
                            GlobalSimData.AddCurrentSector(id, sectorTime, previousSector, true);
                        }
                    }
                }

                int driversSectorsCompleted = GlobalSimData.GetDriversSectorCompleted(id);

                /// On which track the car is (normal, Pitlane, Pitbox)
                PitState Tstate = PitState.None;
                if (data.mPitModes[currentIndex] == PitMode.DRIVING_INTO_PITS || data.mPitModes[currentIndex] == PitMode.DR_OUT_OF_PITS)
                {
                    Tstate = PitState.FastLane;
                }
                else if (data.mPitModes[currentIndex] == PitMode.IN_GARAGE || data.mPitModes[currentIndex] == PitMode.DR_OUT_OF_GARAGE)
                {
                    Tstate = PitState.Garage;
                }
                else if (data.mPitModes[currentIndex] == PitMode.IN_PIT)
                {
                    Tstate = PitState.Box;
                }

                // Current LapTime += variable current Time

                CustomTimes curTime;
                if (data.mParticipantInfo[currentIndex].mCurrentSector == 0)
                {
                    curTime = new CustomTimes(data.mCurrentSector1Times[currentIndex], data.mLapsInvalidated[currentIndex],
                        Confirmed.InvalidatedFromBefore,false, TimeType.Current);
                }
                else if (data.mParticipantInfo[currentIndex].mCurrentSector == 1)
                {
                    curTime = new CustomTimes(data.mCurrentSector1Times[currentIndex] + data.mCurrentSector2Times[currentIndex], data.mLapsInvalidated[currentIndex],
                        Confirmed.InvalidatedFromBefore,false, TimeType.Current);
                }
                else if (data.mParticipantInfo[currentIndex].mCurrentSector == 2)
                {
                    curTime = new CustomTimes(data.mCurrentSector1Times[currentIndex] + data.mCurrentSector2Times[currentIndex] + data.mCurrentSector3Times[currentIndex], data.mLapsInvalidated[currentIndex],
                        Confirmed.InvalidatedFromBefore,false, TimeType.Current);
                }
                else
                {
                    curTime = new CustomTimes();
                }

                // distance 0 -> beginning of lap
                float distance = Math.Abs(data.mParticipantInfo[currentIndex].mCurrentLapDistance) / data.mTrackLength;
                if (distance < 0)
                {
                    distance = 0;
                }

                // Sector is passed 1-based; a true result means the driver's standing may have
                // changed, so positions are recomputed.
                if (GlobalSimData.UpdateCurrentLapTime(id, curTime, data.mParticipantInfo[currentIndex].mCurrentSector + 1, distance, Tstate))
                {
                    addNewPos = true;
                }
            }

            // Positions are recomputed when fewer positions exist than participants, or when
            // anything moved this frame.
            if (GlobalSimData.GetPosCount() < data.mNumParticipants || addNewPos)
            {
                if (data.header.mSessionState == SessionState.RACE)
                {
                    GlobalSimData.UpdatePositionsRaceStyle();
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
                else if (data.header.mSessionState == SessionState.FORMATION_LAP)
                {
                    // During the formation lap, the order comes straight from the sim's race
                    // position, converted to 0-based: P1 becomes 0 and P12 becomes 11.
                    ConcurrentDictionary<int, int> orders = new ConcurrentDictionary<int, int>();
                    foreach (int id in GlobalSimData.GetDriverIDs())
                    {
                        if (!originalCarDataDict.ContainsKey(id))
                        {
                            GlobalSimData.AddKeyNotFount("originalCarDataDict", id + "] @ 3134");
                            continue;
                        }
                        int currentIndex = originalCarDataDict[id].currentIndex;
                        orders[id] = (int)data.mParticipantInfo[currentIndex].mRacePosition - 1;
                    }
                    GlobalSimData.UpdatePositionsOverallAbsolut(orders);
                }
                else
                {
                    // Practice, qualifying and other non-race sessions use the qualifying-style
                    // ordering and gaps.
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
            }
            // Fuel is only updated while the viewed car is the player's. Litres are capacity times
            // level: 100 × 0.4 = 40. Lap progress uses the same distance-over-length ratio as
            // above.
            if (data.mViewedParticipantIndex == myCarIndex)
            {
                GlobalSimData.UpdateFuel(data.mFuelCapacity * data.mFuelLevel, (int)data.mParticipantInfo[myCarIndex].mLapsCompleted,
                  data.mParticipantInfo[myCarIndex].mCurrentLapDistance / data.mTrackLength, data.mFuelLevel, true);
            }

            // Left and right proximity is computed only outside the garage. World coordinates are
            // passed in the order third, first, second, and heading is the second orientation
            // value converted from radians to degrees minus 90: 1.5708 rad becomes 90° and then 0.
            if (data.mPitModes[myCarIndex] != PitMode.IN_GARAGE)
            {
                CarCoordinates player = new CarCoordinates
                (
                    data.mParticipantInfo[myCarIndex].mWorldPosition.three,
                    data.mParticipantInfo[myCarIndex].mWorldPosition.one,
                    data.mParticipantInfo[myCarIndex].mWorldPosition.two
                )
                {
                    Angle = Convert.ToSingle(data.mOrientations[myCarIndex].two * (180 / Math.PI))
                };
                player.Angle -= 90;
                List<CarCoordinates> others = new List<CarCoordinates>();
                // All slots below the participant count except the player's are included, whether
                // active or not.
                for (int i = 0; i < data.mNumParticipants; i++)
                {
                    if (i == myCarIndex)
                    {
                        continue;
                    }
                    CarCoordinates newcar = new CarCoordinates
                    (data.mParticipantInfo[i].mWorldPosition.three,
                    data.mParticipantInfo[i].mWorldPosition.one,
                    data.mParticipantInfo[i].mWorldPosition.two);

                    newcar.Angle = Convert.ToSingle(data.mOrientations[i].two * (180 / Math.PI));
                    newcar.Angle -= 90;
                    others.Add(newcar);
                }
                CoordinateSystem.CheckCarLeftAndRight(player, others);
            }
            else
            {
                // In the garage, both proximity LEDs are forced off so they do not stay lit from
                // the last frame on track.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.mThrottle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.mBrake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.mClutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.mSteering);
            // Max RPM is republished only when its rounded value differs: 7999.6 rounds to 8000,
            // so a stored 8000 is left alone.
            if (GlobalSimData.GetMaxRPM() != Convert.ToInt32(data.mMaxRPM))
            {
                GlobalSimData.SetMaxRPM((data.mMaxRPM));
            }
            GlobalSimData.UpdateRPM(data.mRpm);
            GlobalSimData.UpdateGear(data.mGear);
            // Only for this sim ID is the pit limiter LED driven from the speed limiter bit of
            // CarFlags; for the others it is never set here.
            if (simID == Sim_ID.AMS_2)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, data.mCarFlags.HasFlag(CarFlags.SPEED_LIMITER));
            }

            // Speed is passed as metres per second; GlobalSimData does any unit conversion.
            GlobalSimData.UpdateSpeedMeterPerSecond(data.mSpeed);
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, data.mOilPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.FuelPress, Unit_Pressure.kPa, data.mFuelPressureKPa);
            GlobalSimData.UpdatePressure(KeyShort.WaterPress, Unit_Pressure.kPa, data.mWaterPressureKPa);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, data.mOilTempCelsius);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, data.mWaterTempCelsius);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, data.mTrackTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, data.mAmbientTemperature);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.mBrakeTempCelsius.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.mBrakeTempCelsius.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.mBrakeTempCelsius.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.mBrakeTempCelsius.RearRight);

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, data.mTyreTemp.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, data.mTyreTemp.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, data.mTyreTemp.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, data.mTyreTemp.RearRight);

            // The frame gives wear, so remaining tread is shown: wear 0.25 displays as 75 and the
            // bar value is 0.75.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble((1 - data.mTyreWear.FrontLeft) * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble((1 - data.mTyreWear.FrontRight) * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble((1 - data.mTyreWear.RearLeft) * 100d, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble((1 - data.mTyreWear.RearRight) * 100d, false, 0));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(1 - data.mTyreWear.FrontLeft, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(1 - data.mTyreWear.FrontRight, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(1 - data.mTyreWear.RearLeft, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(1 - data.mTyreWear.RearRight, false, 0));

            // Tyre pressures are divided by 100 and reported in bar: a raw 180 becomes 1.8 bar.
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.Bar, data.mAirPressure.FrontLeft / 100d);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.Bar, data.mAirPressure.FrontRight / 100d);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.Bar, data.mAirPressure.RearLeft / 100d);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.Bar, data.mAirPressure.RearRight / 100d);

            // A single compound is shown, taken from the rear-right tyre.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, data.mTyreCompound_Rear_Right);

            // Energy accounting runs only when a MaxEnergy is known. A drop in boost adds to
            // Kers_Used and, with push-to-pass, starts one activation. A rise ends the activation
            // and shows the remaining count again. Example: Old_Kers 80, boost 78, so Kers_Used
            // grows by 2.
            if (EnergyObject.MaxEnergy > 0)
            {
                if (Old_Kers > data.mBoostAmount)
                {
                    Kers_Used += (Old_Kers - data.mBoostAmount);
                    if (EnergyObject.hasPush2Pass)
                    {
                        if (Push2Pass_Active == false)
                        {
                            EnergyObject.Push2Pass_Left = EnergyObject.Push2Pass_Left - 1;
                            Push2Pass_Active = true;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "ON");
                        }
                    }

                }
                else if (Old_Kers < data.mBoostAmount)
                {
                    /// End of Push2pass
                    if (Push2Pass_Active == true)
                    {
                        Push2Pass_Active = false;
                        if (EnergyObject.hasPush2Pass)
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(EnergyObject.Push2Pass_Left));
                        }
                    }
                }
                // Updated every frame so each comparison sees only the change since the previous
                // frame.
                Old_Kers = data.mBoostAmount;

                // With MaxEnergy 100 and 12.5 used: available 87.5, both percentages 0.875, and
                // E_LapUsed_Percent 0.125.
                Kers_Avail = (EnergyObject.MaxEnergy - Kers_Used);
                Kers_percent = (Kers_Avail / EnergyObject.MaxEnergy);

                Bat_Lvl = data.mBoostAmount;
                E_LapUsed = Kers_Used;
                E_LapUsed_Percent = (Kers_Used / EnergyObject.MaxEnergy);
                E_LapLeft = (int)Kers_Avail;
                E_LapLeft_Percent = (Kers_Avail / EnergyObject.MaxEnergy);

                // The battery level is the raw boost amount; the bar forms divide it by 100, so a
                // boost of 64 gives 0.64.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(Bat_Lvl, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, new CustomDouble(Bat_Lvl / 100, false, 0));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble((double)Bat_Lvl / 100, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(Kers_Avail)));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(E_LapUsed_Percent * 100, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(E_LapLeft_Percent * 100, false, 2));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, E_LapUsed_Percent);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, E_LapLeft_Percent);
            }
            else
            {
                // Without an energy config, all energy figures are zeroed, but nothing is
                // published for them in this branch.
                Kers_percent = 0;
                Bat_Lvl = 0;
                E_LapUsed = 0;
                E_LapUsed_Percent = 0;
                E_LapLeft = 0;
                E_LapLeft_Percent = 0;

            }

            // Brake bias is republished only when it changes, and it is shown as 1 minus the raw
            // value, times 100: raw 0.42 displays 58. The first frame after Reset publishes it
            // without calling BrakeBiasChange.
            if (lastValues != null)
            {
                if (lastValues.BBias != data.mBrakeBias)
                {
                    lastValues.BBias = data.mBrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble(1 - data.mBrakeBias) * 100, false, 0));
                    GlobalSimData.BrakeBiasChange();
                }
            }
            else
            {
                lastValues = new LastValues();
                lastValues.BBias = data.mBrakeBias;
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(Convert.ToDouble(1 - data.mBrakeBias) * 100, false, 0));
            }

            //FIA FLAGS
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, data.mHighestFlagColour == FlagColours.GREEN);
            // Each flag compares the single highest colour, so at most one flag is on at a time.
            // Colours without a mapping here, such as BLACK_AND_WHITE, turn every flag off.
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, data.mHighestFlagColour == FlagColours.YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, data.mHighestFlagColour == FlagColours.DOUBLE_YELLOW);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, data.mHighestFlagColour == FlagColours.BLUE);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, data.mHighestFlagColour == FlagColours.RED);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, data.mHighestFlagColour == FlagColours.BLACK);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, data.mHighestFlagColour == FlagColours.WHITE_FINAL_LAP);
            GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, data.mHighestFlagColour == FlagColours.CHEQUERED);

            //LEDS
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, data.mAntiLockActive);

            // Lockup detection is given car speed and the four wheel rotation rates, in
            // front-left, front-right, rear-left, rear-right order.
            GlobalSimData.WheelLockups(data.mSpeed,
                data.mTyreRPS.FrontLeft, data.mTyreRPS.FrontRight,
                data.mTyreRPS.RearLeft, data.mTyreRPS.RearRight);

            // Tells the loop this frame was processed to the end, which marks the connection
            // Connected and raises the update event.
            refreshLCD = true;
        }
        /// <summary>
        /// Restores session state from the current frame. It is called by the loop when reset is
        /// set, after CastData has filled data, and by ProcessData when the event timer restarts.
        /// Driver and lap data in GlobalSimData are cleared, and the energy, name and time trackers
        /// are rearmed so that ProcessData rebuilds them on the next frames.
        /// </summary>
        void Reset()
        {
            lastValues = null;
            originalCarDataDict = new Dictionary<int, CarData>();
            currentCarDataDict = new Dictionary<int, CarData>();
            // GlobalSimData is cleared with the sim's sector count, or with 1 if none is reported
            // yet.
            if (data.mNumSectors > 0)
            {
                GlobalSimData.Clear(data.mNumSectors);
            }
            else
            {
                GlobalSimData.Clear(1);
            }

            // Fuel is declared in litres with a 0.75 factor.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            // Car width and length, 2 m by 4.4 m, used by the left and right proximity check.
            CoordinateSystem.SetCarDimensions(2f, 4.4f);

            isLaodedP_best = false;
            isKersChecked = false;
            SessionID = 0;
            Session = "Unknown";
            TimeLeft = 0;
            Elapsedtime = 0;
            Kers_Used = 0;

            // Because the driver map is now empty, ProcessData gives every active slot i the key i
            // on the next frame, so taking the viewed slot as the player key matches that driver's
            // entry.
            if (data.mViewedParticipantIndex >= 0 && data.mViewedParticipantIndex < data.mNumParticipants)
            {
                MyCar_idx = data.mViewedParticipantIndex;
            }
            else
            {
                MyCar_idx = -1;
            }

            // Remaining time between 0 and 90000 s is taken as the event length: e.g. 1800 sets
            // TimeLeft and TLeftAtStart to 1800 and publishes a time-based race length. Any other
            // value leaves TLeftAtStart at 0.
            if (data.mEventTimeRemaining >= 0 && data.mEventTimeRemaining <= 90000)
            {
                TimeLeft = data.mEventTimeRemaining;
                TLeftAtStart = data.mEventTimeRemaining;
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(data.mEventTimeRemaining, false, Confirmed.Confirmed, false, TimeType.CleanedUp)));
            }
            else
            {
                TLeftAtStart = 0;
            }
            // A positive lap count is set after the time length, so when both are present the
            // lap-based length is the one set last.
            if (data.mLapsInEvent > 0)
            {
                GlobalSimData.SetRaceLength(new RaceLength((int)data.mLapsInEvent));
            }

            if (data.mNumGears > 0)
            {
                GlobalSimData.SetMaxGear(data.mNumGears);
            }
            // An RPM limit of 500 or less is ignored, so a frame without engine data does not
            // shrink the rev range.
            if (data.mMaxRPM > 500)
            {
                GlobalSimData.SetMaxRPM((data.mMaxRPM));
            }

            // The flag is cleared only at the very end, so an exception inside Reset leaves it set
            // and the next accepted frame retries.
            reset = false;
            return;
        }

        /// <summary>
        /// Looks up energy settings for the current CarName in Energy.ini under the car data path,
        /// inside a folder named after simID. The first section whose Car key matches decides the
        /// result. A missing file, no matching section, or a failed parse returns an object with
        /// MaxEnergy 0 and no push-to-pass, which turns off energy output in ProcessData.
        /// </summary>
        public CarEnergy Load_CarEnergy()
        {

            string filepath = GlobalSimData.GetCarDataPath() + simID.ToString() + "\\Energy.ini";
            string value;
            CarEnergy energy = new CarEnergy();
            {
                if (File.Exists(filepath))
                {
                    IniData data = parser.ReadFile(filepath);
                    foreach (SectionData section in data.Sections)
                    {
                        if (section.Keys.ContainsKey("Car"))
                        {
                            if (section.Keys["Car"] == CarName)
                            {
                                // With both keys present, the values are parsed with invariant
                                // culture, so "62.5" is valid for MaxEnergy. Push-to-pass is
                                // enabled only if both values are positive, and its counter starts
                                // full.
                                if (section.Keys.ContainsKey("Push2Pass") && section.Keys.ContainsKey("MaxEnergy"))
                                {
                                    try
                                    {
                                        value = section.Keys["Push2Pass"];
                                        energy.Push2Pass_Max = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);

                                        value = section.Keys["MaxEnergy"];
                                        energy.MaxEnergy = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

                                        if (energy.Push2Pass_Max > 0 && energy.MaxEnergy > 0)
                                        {
                                            energy.hasPush2Pass = true;
                                            energy.Push2Pass_Left = energy.Push2Pass_Max;
                                        }
                                        break;
                                    }
                                    catch
                                    {

                                        // A parse failure on either value zeroes the energy
                                        // settings and stops the search.
                                        energy.hasPush2Pass = false;
                                        energy.MaxEnergy = 0;
                                        energy.Push2Pass_Max = 0;
                                        break;
                                    }
                                }
                                else if (section.Keys.ContainsKey("MaxEnergy"))
                                {
                                    // With only MaxEnergy, the value is parsed as an integer, so
                                    // "50" works while "50.5" throws and leaves MaxEnergy at 0.
                                    try
                                    {
                                        value = section.Keys["MaxEnergy"];
                                        energy.MaxEnergy = Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture);
                                        break;
                                    }
                                    catch
                                    {
                                        energy.MaxEnergy = 0;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A matching section without MaxEnergy stops the search and
                                    // leaves the defaults.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return energy;
        }


        //#############################---pcars 2$ struct---#############################

        private struct threeFloats
        {
            /// <summary>
            /// Three floats in read order; ProcessData passes world positions to CarCoordinates as
            /// third, first, second, and uses the second orientation value as heading.
            /// </summary>
            public float one;
            public float two;
            public float three;
        }

        /// <summary>
        /// Bit flags read as a uint from the frame; only the speed limiter bit is tested, through
        /// HasFlag.
        /// </summary>
        [Flags]
        private enum CarFlags
        {
            HEADLIGHT     = 1 << 0,
            ENGINE_ACTIVE = 1 << 1,
            ENGINE_WARNING = 1 << 2,
            SPEED_LIMITER = 1 << 3,
            ABS = 1 << 4,
            HANDBRAKE = 1 << 5,
        };
        private enum CrashDamageState
        {
            NONE = 0,
            OFFTRACK = 1,
            LARGE_PROP = 2,
            SPINNING = 3,
            ROLLING = 4,
            CRASH_MAX = 5
        };
        private enum CurrentSector
        {
            INVALID = 0,
            START,
            S_1,
            S_2,
            FINISH,
            STOP,
            SECTOR_MAX,
        };
        /// <summary>
        /// Values follow declaration order from 0 and are cast directly from the uint in the frame;
        /// a number outside the list still casts and simply matches no flag in ProcessData.
        /// </summary>
        private enum FlagColours
        {
            NONE = 0,
            GREEN,
            BLUE,
            SLOW_CAR,
            WHITE_FINAL_LAP,
            RED,
            YELLOW,
            DOUBLE_YELLOW,
            BLACK_AND_WHITE,
            BLACK_ORANGE_CIRCLE,
            BLACK,
            CHEQUERED,
            MAX,
        };
        private enum FlagReason
        {
            FLAG_REASON_NONE = 0,   // None / Clear
            FLAG_REASON_SOLO_CRASH, // Solo crash
            FLAG_REASON_VEHICLE_CRASH, // Vehicle crash
            FLAG_REASON_VEHICLE_OBSTRUCTION, // Vehicle obstruction
            FLAG_REASON_MAX,
        };
        private enum GameState
        {
            EXITED = 0,
            FRONT_END,
            INGAME_PLAYING,
            INGAME_PAUSED,
            INGAME_INMENU_TIME_TICKING,
            INGAME_RESTARTING,
            INGAME_REPLAY,
            FRONT_END_REPLAY,
            MAX,
        };
        /// <summary>
        /// Mirrors the first 20 bytes of the frame, five uints in this order. mSequenceNumber is
        /// not among those bytes and is filled from a separate read.
        /// </summary>
        private struct Header
        {          // [Guessed] Holds the shared memory version, always first member in the struct
            public uint mVersion;
            // [Guessed] build version number, second member of this share struct.
            public uint mBuildVersionNumber;

            // [Confirmed] Current stage of frontend/game
            public GameState mGameState;

            // [Confirmed] pre-race, practice, qualifying, race
            public SessionState mSessionState;

            // [Guessed] not-started, racing, finished
            public RaceState mRaceState;
            // [Confirmed] If odd then we are currently updating the shared memory
            public uint mSequenceNumber;
        };

        private enum Nationalities
        {
            None = 0
        };
        /// <summary>
        /// One participant record of 100 bytes in the frame: a 1-byte active flag, a 64-byte name
        /// plus 3 skipped bytes, three position floats, lap distance, three uints and the sector
        /// int.
        /// </summary>
        private struct ParticipantInfo
        {
            public bool mIsActive;

            public string mName;

            public threeFloats mWorldPosition;

            public float mCurrentLapDistance;

            public uint mRacePosition;
            public uint mLapsCompleted;
            public uint mCurrentLap;

            public int mCurrentSector;
        };
        /// <summary>
        /// Order matters: ProcessData maps into and out of the pits to the fast lane, in the garage
        /// or leaving it to Garage, and in the pit to Box.
        /// </summary>
        private enum PitMode
        {
            NONE = 0,
            DRIVING_INTO_PITS,
            IN_PIT,
            DR_OUT_OF_PITS,
            IN_GARAGE,
            DR_OUT_OF_GARAGE,
            MAX
        };
        private enum PitStopSchedule
        {
            NONE = 0,
            PLAYER_REQUESTED,
            ENGINEER_REQUESTED,
            DAMAGE_REQUESTED,
            MANDATORY,
            DRIVE_THROUGH,
            STOP_GO,
            PITSPOT_OCCUPIED,
            MAX
        };
        /// <summary>
        /// Order matters: the loop treats any value above RACING followed by RACING as a restart,
        /// and values from 0 up to RACING as not finished.
        /// </summary>
        private enum RaceState
        {
            INVALID = 0,
            NOT_STARTED,
            RACING,
            FINISHED,
            DISQUALIFIED,
            RETIRED,
            DNF,
            RACESTATE_MAX
        };
        /// <summary>
        /// The loop accepts only values strictly between INVALID and MAX. RACE is 5, the value
        /// SessionID is forced to during a formation lap.
        /// </summary>
        private enum SessionState
        {
            INVALID = 0,
            PRACTICE,
            TEST,
            QUALIFY,
            FORMATION_LAP,
            RACE,
            TIME_ATTACK,
            MAX,
        };

        /// <summary>
        /// Decoded copy of one frame; CastData fills the fields in this order from consecutive byte
        /// offsets. Every array has STORED_PARTICIPANTS_MAX entries indexed by frame slot.
        /// </summary>
        private struct SlightlyMad_extended
        {
            // ------------------ version 1 data start -------------------
            public Header header;

            public int mViewedParticipantIndex;

            public int mNumParticipants;
            public ParticipantInfo[] mParticipantInfo;
            // ------------------ version 2 data start -------------------
            // NB: These unfiltered values may mismatch the filtered equivalents provided earlier in this structure.
            public float mUnfilteredThrottle;
            public float mUnfilteredBrake;
            public float mUnfilteredSteering;
            public float mUnfilteredClutch;

            public string mCarName;
            public string mCarClassName;

            public uint mLapsInEvent;
            public string mTrackLocation;
            public string mTrackVariation;
            public float mTrackLength;

            public int mNumSectors;

            public bool mLapInvalidated;
            public float mBestLapTime;
            public float mLastLapTime;
            public float mCurrentTime;

            public float mSplitTimeAhead;
            public float mSplitTimeBehind;
            public float mSplitTime;

            public float mEventTimeRemaining;
            public float mPersonalFastestLapTime;
            public float mWorldFastestLapTime;

            public float mCurrentSector1Time;
            public float mCurrentSector2Time;
            public float mCurrentSector3Time;

            public float mFastestSector1Time;
            public float mFastestSector2Time;
            public float mFastestSector3Time;

            public float mPersonalFastestSector1Time;
            public float mPersonalFastestSector2Time;
            public float mPersonalFastestSector3Time;

            public float mWorldFastestSector1Time;
            public float mWorldFastestSector2Time;
            public float mWorldFastestSector3Time;


            public FlagColours mHighestFlagColour;
            public FlagReason mHighestFlagReason;

            public PitMode mPitMode;
            public PitStopSchedule mPitSchedule;

            // 1 << 0 = SPHEADLIMITS, 1 << 1 = SPENGINE, 1 << 2 = SPENGINEWARN, 1 << 3 = SPSPEEDLIM, 1 << 4 = SPABS, 1 << 5 = SPHANDBRAKE
            public CarFlags mCarFlags;

            public float mOilTempCelsius;
            public float mOilPressureKPa;
            public float mWaterTempCelsius;
            public float mWaterPressureKPa;
            public float mFuelPressureKPa;
            public float mFuelLevel;
            public float mFuelCapacity;
            public float mSpeed;
            public float mRpm;
            public float mMaxRPM;
            public float mBrake;
            public float mThrottle;
            public float mClutch;
            public float mSteering;
            public int mGear;
            public int mNumGears;
            // Odometer
            public float mOdometerKM;
            public bool mAntiLockActive;                // ABS
            public int mLastOpponentCollisionIndex;
            public float mLastOpponentCollisionMagnitude;
            public bool mBoostActive;
            public float mBoostAmount;
            public threeFloats mOrientation;
            public threeFloats mLocalVelocity;
            public threeFloats mWorldVelocity;
            public threeFloats mAngularVelocity;
            public threeFloats mLocalAcceleration;
            public threeFloats mWorldAcceleration;
            public threeFloats mExtentsCentre;

            public TyreFlags mTyreFlagsew_Front_Left;
            public TyreFlags mTyreFlagsew_Front_Right;
            public TyreFlags mTyreFlagsew_Rear_Left;
            public TyreFlags mTyreFlagsew_Rear_Right;

            public TerrainMaterials mTerrain_Front_Left;
            public TerrainMaterials mTerrain_Front_Right;
            public TerrainMaterials mTerrain_Rear_Left;
            public TerrainMaterials mTerrain_Rear_Right;

            public Wheel mTyreY;
            public Wheel mTyreRPS;
            public Wheel mTyreSlipSpeed;
            public Wheel mTyreTemp;
            public Wheel mTyreGrip;
            public Wheel mTyreHeightAboveGround;
            public Wheel mTyreLateralStiffness;
            public Wheel mTyreWear;

            public Wheel mBrakeDamage;

            public Wheel mSuspensionDamage;
            public Wheel mBrakeTempCelsius;
            public Wheel mTyreTreadTemp;
            public Wheel mTyreLayerTemp;
            public Wheel mTyreCarcassTemp;
            public Wheel mTyreRimTemp;
            public Wheel mTyreInternalAirTemp;

            public CrashDamageState mCrashState;

            public float mAeroDamage;
            public float mEngineDamage;

            public float mAmbientTemperature;
            public float mTrackTemperature;
            public float mRainDensity;
            public float mWindSpeed;
            public float mWindDirectionX;
            public float mWindDirectionY;
            public float mCloudBrightness;

            /// <summary>
            /// Filled from its own position near the middle of the frame; CastData copies it into
            /// header.mSequenceNumber so replayed frames can be compared like live ones.
            /// </summary>
            public volatile uint mSequenceNumber;                // If odd then we are currently updating the shared memory.

            public Wheel mWheelLocalPositionY;
            public Wheel mSuspensionTravel;
            public Wheel mSuspensionVelocity;
            public Wheel mAirPressure;
            public float mEngineSpeed;
            public float mEngineTorque;

            public float mWingFront;
            public float mWingRear;

            public float mHandBrake;              // "Hand brake" status (0-1)

            // ------------------ version 3 data start -------------------
            public float[] mCurrentSector1Times;

            public float[] mCurrentSector2Times;

            public float[] mCurrentSector3Times;

            public float[] mFastestSector1Times;

            public float[] mFastestSector2Times;

            public float[] mFastestSector3Times;

            public float[] mFastestLapTimes;

            public float[] mLastLapTimes;

            public bool[] mLapsInvalidated;

            public RaceState[] mRaceStates;

            public PitMode[] mPitModes;

            public threeFloats[] mOrientations;

            public float[] mSpeeds;

            public string[] mCarNames;

            public string[] mCarClassNames;

            public int mEnforcedPitStopLap;
            public string mTranslatedTrackLocation;
            public string mTranslatedTrackVariation;
            public float mBrakeBias;
            public float mTurboBoostPressure;
            public string mTyreCompound_Front_Left;
            public string mTyreCompound_Front_Right;
            public string mTyreCompound_Rear_Left;
            public string mTyreCompound_Rear_Right;

            public PitStopSchedule[] mPitSchedules;
            public FlagColours[] mHighestFlagColours;
            public FlagReason[] mHighestFlagReasons;
            public Nationalities[] mNationalities;
            public float mSnowDensity;
        };
        private enum TerrainMaterials
        {
            TERRAIN_ROAD = 0,
            TERRAIN_LOW_GRIP_ROAD,
            TERRAIN_BUMPY_ROAD1,
            TERRAIN_BUMPY_ROAD2,
            TERRAIN_BUMPY_ROAD3,
            TERRAIN_MARBLES,
            TERRAIN_GRASSY_BERMS,
            TERRAIN_GRASS,
            TERRAIN_GRAVEL,
            TERRAIN_BUMPY_GRAVEL,
            TERRAIN_RUMBLE_STRIPS,
            TERRAIN_DRAINS,
            TERRAIN_TYREWALLS,
            TERRAIN_CEMENTWALLS,
            TERRAIN_GUARDRAILS,
            TERRAIN_SAND,
            TERRAIN_BUMPY_SAND,
            TERRAIN_DIRT,
            TERRAIN_BUMPY_DIRT,
            TERRAIN_DIRT_ROAD,
            TERRAIN_BUMPY_DIRT_ROAD,
            TERRAIN_PAVEMENT,
            TERRAIN_DIRT_BANK,
            TERRAIN_WOOD,
            TERRAIN_DRY_VERGE,
            TERRAIN_EXIT_RUMBLE_STRIPS,
            TERRAIN_GRASSCRETE,
            TERRAIN_LONG_GRASS,
            TERRAIN_SLOPE_GRASS,
            TERRAIN_COBBLES,
            TERRAIN_SAND_ROAD,
            TERRAIN_BAKED_CLAY,
            TERRAIN_ASTROTURF,
            TERRAIN_SNOWHALF,
            TERRAIN_SNOWFULL,
            TERRAIN_DAMAGED_ROAD1,
            TERRAIN_TRAIN_TRACK_ROAD,
            TERRAIN_BUMPYCOBBLES,
            TERRAIN_ARIES_ONLY,
            TERRAIN_ORION_ONLY,
            TERRAIN_B1RUMBLES,
            TERRAIN_B2RUMBLES,
            TERRAIN_ROUGH_SAND_MEDIUM,
            TERRAIN_ROUGH_SAND_HEAVY,
            TERRAIN_SNOWWALLS,
            TERRAIN_ICE_ROAD,
            TERRAIN_RUNOFF_ROAD,
            TERRAIN_ILLEGAL_STRIP,
            TERRAIN_PAINT_CONCRETE,
            TERRAIN_PAINT_CONCRETE_ILLEGAL,
            TERRAIN_RALLY_TARMAC,
            TERRAIN_MAX,
        };
        /// <summary>
        /// Per-tyre bit flags read as uints, one per wheel.
        /// </summary>
        [Flags]
        private enum TyreFlags
        {
            ATTACHED = 1 << 0,
            INFLATED = 1 << 1,
            IS_ON_GROUND = 1 << 2
        };
        /// <summary>
        /// Four per-wheel floats, read from the frame in front-left, front-right, rear-left,
        /// rear-right order.
        /// </summary>
        private struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        };

        //#############################---SHARED_MEMORY_READER---#############################\\

        private class SharedMemory_New_Test
        {
            string smName;
            long smSize;
            private MemoryMappedFile mmf;
            MemoryMappedViewAccessor accessor;
            public bool isOpen = false;
            MemoryMappedViewStream ViewStr;

            /// <summary>
            /// Reused while reads request the same length; because GetHeader asks for 20 bytes and
            /// CastData for frameSize, alternating calls allocate anew each time. The returned
            /// test.buffer points at this array, so the next read overwrites what an earlier result
            /// holds.
            /// </summary>
            byte[] reusableReadBuffer = null;
            /// <summary>
            /// Ensures the setup notification is shown at most once per reader instance.
            /// </summary>
            public bool loggedExceptionOnTryOpen = false;
            /// <summary>
            /// Bytes copied for one full frame; CastData refuses any buffer shorter than this.
            /// </summary>
            public int frameSize = 24576;
            /// <summary>
            /// MinValue marks the first attempt. It is set on the first call and never cleared, so
            /// minutes and seconds are measured from the first try, and every later call to Open
            /// sleeps first.
            /// </summary>
            public DateTime timeAtExceptionLog = DateTime.MinValue;
            //Constructor
            public SharedMemory_New_Test(string name)
            {

                smName = name;
            }
            //Open mmf
            public bool Open()
            {
                // The first attempt runs at once; every later attempt sleeps 1 s first. After at
                // least one minute of failures, one error and one notification are queued; earlier
                // failures just return false.
                bool retry = timeAtExceptionLog != DateTime.MinValue;
                if (!retry)
                {
                    timeAtExceptionLog = DateTime.Now;
                }

                try
                {
                    if (retry)
                        Thread.Sleep(1000);

                    // OpenExisting throws when no mapping with this name exists, which sends
                    // control to the catch block.
                    mmf = MemoryMappedFile.OpenExisting(smName);//"$pcars2$"
                    ViewStr = mmf.CreateViewStream();
                    // The view's capacity sets the size of the read-only accessor used to sample
                    // the sequence number.
                    smSize = ViewStr.Capacity;

                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);

                    isOpen = true;
                }
                catch (Exception e)
                {
                    if (!loggedExceptionOnTryOpen && (DateTime.Now - timeAtExceptionLog).TotalMinutes >= 1)
                    {
                        loggedExceptionOnTryOpen = true;
                        ErrorInformer.AddMessage("Didn't find shared memory file " + smName + " | User may not have set up game yet.");
                        ErrorInformer.AddException(e);

                        DialogBoxHandler.AddToNotificationQueueError("Couldn't get data from detected game. It may not be set up correctly.\nYou can find a guide in the Game Setup menu.", 15f, false);
                    }
                    return false;
                }
                ErrorInformer.AddMessage(string.Format("Found memory mapped file for {0} after {1} seconds", smName, (DateTime.Now - timeAtExceptionLog).TotalSeconds));
                return true;
            }

            //Close mmf
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            //Get info from MMF
            public void GetHeader(ref Header header)
            {
                test memMapStruct = ReadFile_2_Buffer(20);
                if (memMapStruct == null)
                {
                    return;
                }
                byte[] ReadBuffer = memMapStruct.buffer;
                if (ReadBuffer == null)
                {
                    return;
                }
                int i = 0;
                header.mVersion = BitConverter.ToUInt32(ReadBuffer, i);
                i += Marshal.SizeOf(typeof(uint));
                header.mBuildVersionNumber = BitConverter.ToUInt32(ReadBuffer, i);
                i += Marshal.SizeOf(typeof(uint));
                header.mGameState = (GameState)BitConverter.ToUInt32(ReadBuffer, i);
                i += Marshal.SizeOf(typeof(uint));
                header.mSessionState = (SessionState)BitConverter.ToUInt32(ReadBuffer, i);
                i += Marshal.SizeOf(typeof(uint));
                header.mRaceState = (RaceState)BitConverter.ToUInt32(ReadBuffer, i);
                i += Marshal.SizeOf(typeof(uint));

                header.mSequenceNumber = memMapStruct.sequenceNumber;
            }

            /// <summary>
            /// Copies byteLength bytes from offset 0 under a sequence check. The uint at offset
            /// 7320 is read before and after the copy; an odd value, or a change between the two
            /// reads, returns null. Example: 1042 then 1042 is accepted, 1043 is rejected, and 1042
            /// then 1044 is rejected. It also returns null for a closed view, a non-positive
            /// length, or a view shorter than the request or than 7320 bytes.
            /// </summary>
            public test ReadFile_2_Buffer(int byteLength)
            {
                if (ViewStr.Length < byteLength || ViewStr.Length < 7320 || byteLength <= 0 || !isOpen)
                {
                    return null;
                }

                uint SeqNum = accessor.ReadUInt32(7320);
                if (SeqNum % 2 != 0)
                {
                    return null;
                }
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }

                // The stream is rewound because each read must start at the beginning of the
                // frame.
                ViewStr.Position = 0;
                int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);


                uint SeqName2 = accessor.ReadUInt32(7320);
                if (bytesRead != byteLength || SeqNum != SeqName2)
                {
                    return null;
                }

                // Carries the even sequence number seen on both sides of the copy, which GetHeader
                // stores as the header's sequence number.
                test memMapStruct = new test();
                memMapStruct.buffer = reusableReadBuffer;
                memMapStruct.sequenceNumber = SeqNum;
                return memMapStruct;


            }

            /// <summary>
            /// Decodes a frame with one moving cursor c; each field's offset is the sum of the
            /// sizes read before it, so any size change shifts everything after it. Without a
            /// buffer, it takes a guarded live read. If that read fails or the buffer is shorter
            /// than frameSize, data is left untouched.
            /// </summary>
            public void CastData(ref SlightlyMad_extended data, byte[] ReadBuffer = null)
            {


                if (ReadBuffer == null)
                {
                    test memMapStruct = ReadFile_2_Buffer(frameSize);
                    if (memMapStruct == null)
                    {
                        return;
                    }
                    ReadBuffer = memMapStruct.buffer;
                }
                // A 20-byte header buffer, for example, is rejected here rather than decoded past
                // its end.
                if (ReadBuffer.Length < frameSize)
                {
                    return;
                }

                /////////////////////-------- Read Data from Buffer --------/////////////////////
                int c = 0;
                // The header takes bytes 0 to 19, the viewed index starts at 20, the participant
                // count at 24, and participant records at 28.
                data.header.mVersion = BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.header.mBuildVersionNumber = BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.header.mGameState = (GameState)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.header.mSessionState = (SessionState)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.header.mRaceState = (RaceState)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mViewedParticipantIndex = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(int));
                data.mNumParticipants = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(int));

                // Fresh arrays are allocated on every decode. stringBuffer is shared by all
                // strings, and count starts at 64 for names.
                data.mParticipantInfo = new ParticipantInfo[STORED_PARTICIPANTS_MAX];
                byte[] stringBuffer = new byte[STRING_LENGTH_MAX];
                int count = STRING_LENGTH_MAX;
                // Reads 64 participant records of 100 bytes, so they span bytes 28 to 6427 and the
                // next field starts at 6428.
                for (int i = 0; i < (int)STRING_LENGTH_MAX; i++)
                {
                    data.mParticipantInfo[i] = default(ParticipantInfo);

                    // ToBoolean reads one byte and treats any non-zero value as true.
                    data.mParticipantInfo[i].mIsActive = BitConverter.ToBoolean(ReadBuffer, c);
                    c += 1;

                    Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                    data.mParticipantInfo[i].mName = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                    // Skips the 64-byte name plus 3 more bytes, so the record's floats start 68
                    // bytes after the record begins.
                    c += STRING_LENGTH_MAX + 3;

                    data.mParticipantInfo[i].mWorldPosition.one = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                    data.mParticipantInfo[i].mWorldPosition.two = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                    data.mParticipantInfo[i].mWorldPosition.three = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                    data.mParticipantInfo[i].mCurrentLapDistance = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));

                    data.mParticipantInfo[i].mRacePosition = BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                    data.mParticipantInfo[i].mLapsCompleted = BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                    data.mParticipantInfo[i].mCurrentLap = BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));

                    data.mParticipantInfo[i].mCurrentSector = BitConverter.ToInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(int));
                }

                data.mUnfilteredThrottle = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mUnfilteredBrake = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mUnfilteredSteering = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mUnfilteredClutch = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                // Car name, class, track location and variation each take a fixed 64-byte field,
                // read whole and converted by Misc.UTF8_Array_2_String.
                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mCarName = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mCarClassName = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                data.mLapsInEvent = BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTrackLocation = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTrackVariation = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                data.mTrackLength = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mNumSectors = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(int));

                // Read as one byte, but the cursor moves 4 bytes, the width of the field in the
                // frame.
                data.mLapInvalidated = BitConverter.ToBoolean(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(int));

                data.mBestLapTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLastLapTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mCurrentTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mSplitTimeAhead = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSplitTimeBehind = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSplitTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mEventTimeRemaining = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mPersonalFastestLapTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldFastestLapTime = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mCurrentSector1Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mCurrentSector2Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mCurrentSector3Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mFastestSector1Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mFastestSector2Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mFastestSector3Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mPersonalFastestSector1Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mPersonalFastestSector2Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mPersonalFastestSector3Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mWorldFastestSector1Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldFastestSector2Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldFastestSector3Time = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mHighestFlagColour = (FlagColours)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mHighestFlagReason = (FlagReason)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mPitMode = (PitMode)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mPitSchedule = (PitStopSchedule)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mCarFlags = (CarFlags)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mOilTempCelsius = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mOilPressureKPa = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWaterTempCelsius = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWaterPressureKPa = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mFuelPressureKPa = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mFuelLevel = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mFuelCapacity = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mSpeed = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mRpm = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mMaxRPM = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mBrake = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mThrottle = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mClutch = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSteering = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                // Gear fields are read as ints but advanced by the size of float; both are 4
                // bytes, so the offsets match.
                data.mGear = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mNumGears = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mOdometerKM = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                // Boolean fields here occupy 4 bytes each, so the cursor moves by 4 after reading
                // their first byte.
                data.mAntiLockActive = BitConverter.ToBoolean(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mLastOpponentCollisionIndex = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLastOpponentCollisionMagnitude = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mBoostActive = BitConverter.ToBoolean(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBoostAmount = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mOrientation.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mOrientation.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mOrientation.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mLocalVelocity.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLocalVelocity.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLocalVelocity.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mWorldVelocity.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldVelocity.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldVelocity.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mAngularVelocity.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mAngularVelocity.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mAngularVelocity.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mLocalAcceleration.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLocalAcceleration.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mLocalAcceleration.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mWorldAcceleration.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldAcceleration.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWorldAcceleration.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mExtentsCentre.one = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mExtentsCentre.two = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mExtentsCentre.three = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                // 1 << 0 = ATTACHED, 1 << 1 = INFLATED, 1 << 2 = ISONGROUND
                data.mTyreFlagsew_Front_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTyreFlagsew_Front_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTyreFlagsew_Rear_Left = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTyreFlagsew_Rear_Right = (TyreFlags)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mTerrain_Front_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTerrain_Front_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTerrain_Rear_Left = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));
                data.mTerrain_Rear_Right = (TerrainMaterials)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mTyreY.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreY.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreY.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreY.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreRPS.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRPS.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRPS.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRPS.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreSlipSpeed.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreSlipSpeed.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreSlipSpeed.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreSlipSpeed.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreGrip.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreGrip.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreGrip.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreGrip.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreHeightAboveGround.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreHeightAboveGround.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreHeightAboveGround.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreHeightAboveGround.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreLateralStiffness.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLateralStiffness.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLateralStiffness.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLateralStiffness.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreWear.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreWear.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreWear.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreWear.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mBrakeDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeDamage.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mSuspensionDamage.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionDamage.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionDamage.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionDamage.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mBrakeTempCelsius.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeTempCelsius.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeTempCelsius.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mBrakeTempCelsius.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreTreadTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTreadTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTreadTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreTreadTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLayerTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLayerTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLayerTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreLayerTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreCarcassTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreCarcassTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreCarcassTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreCarcassTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreRimTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRimTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRimTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreRimTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mTyreInternalAirTemp.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreInternalAirTemp.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreInternalAirTemp.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTyreInternalAirTemp.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mCrashState = (CrashDamageState)BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mAeroDamage = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mEngineDamage = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mAmbientTemperature = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTrackTemperature = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mRainDensity = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mWindSpeed = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWindDirectionX = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWindDirectionY = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mCloudBrightness = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                // The frame's own copy of the sequence number, later mirrored into the header.
                data.mSequenceNumber = BitConverter.ToUInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(uint));

                data.mWheelLocalPositionY.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWheelLocalPositionY.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWheelLocalPositionY.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWheelLocalPositionY.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mSuspensionTravel.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionTravel.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionTravel.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionTravel.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mSuspensionVelocity.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionVelocity.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionVelocity.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mSuspensionVelocity.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mAirPressure.FrontLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mAirPressure.FrontRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mAirPressure.RearLeft = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mAirPressure.RearRight = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mEngineSpeed = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mEngineTorque = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                data.mWingFront = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mWingRear = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mHandBrake = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));

                // Each per-participant float array takes 64 × 4 = 256 bytes, in slot order.
                data.mCurrentSector1Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector1Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mCurrentSector2Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector2Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mCurrentSector3Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mCurrentSector3Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mFastestSector1Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector1Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mFastestSector2Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector2Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mFastestSector3Times = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestSector3Times[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mFastestLapTimes = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mFastestLapTimes[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mLastLapTimes = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mLastLapTimes[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                // Lap invalidation flags take one byte per slot, 64 bytes in total.
                data.mLapsInvalidated = new bool[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mLapsInvalidated[i] = BitConverter.ToBoolean(ReadBuffer, c);
                    c += 1;
                }
                data.mRaceStates = new RaceState[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mRaceStates[i] = (RaceState)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }
                data.mPitModes = new PitMode[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mPitModes[i] = (PitMode)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }
                data.mOrientations = new threeFloats[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {

                    data.mOrientations[i].one = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                    data.mOrientations[i].two = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                    data.mOrientations[i].three = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                data.mSpeeds = new float[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mSpeeds[i] = BitConverter.ToSingle(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(float));
                }
                // Car names take 64 × 64 = 4096 bytes, and class names take the same again.
                data.mCarNames = new string[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                    data.mCarNames[i] = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                    c += STRING_LENGTH_MAX;
                }
                data.mCarClassNames = new string[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                    data.mCarClassNames[i] = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                    c += STRING_LENGTH_MAX;
                }



                data.mEnforcedPitStopLap = BitConverter.ToInt32(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(int));

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTranslatedTrackLocation = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTranslatedTrackVariation = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += STRING_LENGTH_MAX;

                data.mBrakeBias = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));
                data.mTurboBoostPressure = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));


                // Compound names are 40 bytes wide. The 64-byte buffer is reused, and conversion
                // is limited to the first 40 bytes, so leftover bytes from earlier copies are not
                // read.
                count = (int)TYRE_COMPOUND_NAME_LENGTH_MAX;
                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTyreCompound_Front_Left = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += (int)TYRE_COMPOUND_NAME_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTyreCompound_Front_Right = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += (int)TYRE_COMPOUND_NAME_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTyreCompound_Rear_Left = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += (int)TYRE_COMPOUND_NAME_LENGTH_MAX;

                Array.Copy(ReadBuffer, c, stringBuffer, 0, count);
                data.mTyreCompound_Rear_Right = Misc.UTF8_Array_2_String(stringBuffer, 0, count);
                c += (int)TYRE_COMPOUND_NAME_LENGTH_MAX;

                data.mPitSchedules = new PitStopSchedule[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mPitSchedules[i] = (PitStopSchedule)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }
                data.mHighestFlagColours = new FlagColours[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mHighestFlagColours[i] = (FlagColours)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }
                data.mHighestFlagReasons = new FlagReason[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mHighestFlagReasons[i] = (FlagReason)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }
                data.mNationalities = new Nationalities[STORED_PARTICIPANTS_MAX];
                for (int i = 0; i < STORED_PARTICIPANTS_MAX; i++)
                {
                    data.mNationalities[i] = (Nationalities)BitConverter.ToUInt32(ReadBuffer, c);
                    c += Marshal.SizeOf(typeof(uint));
                }

                data.mSnowDensity = BitConverter.ToSingle(ReadBuffer, c);
                c += Marshal.SizeOf(typeof(float));


                // Copies the frame's sequence number into the header so that the replay path,
                // which takes its header from data, sees the same number the live path reads.
                data.header.mSequenceNumber = data.mSequenceNumber;
            }
        }
        /// <summary>
        /// Result of a guarded read: buffer refers to the reader's reusable array rather than a
        /// private copy, and sequenceNumber is the even value seen before and after the copy.
        /// </summary>
        public class test
        {
            public byte[] buffer;
            public uint sequenceNumber;
        }
        /// <summary>
        /// One tracked driver. mName is the only field used to match the driver across frames, and
        /// currentIndex is the slot that indexes the frame arrays for this driver.
        /// </summary>
        private class CarData
        {
            public string mName;
            public string mCarName;
            public int currentIndex;
        }
        /// <summary>
        /// Holds the last published brake bias so ProcessData republishes it only when the raw
        /// value changes.
        /// </summary>
        private class LastValues
        {
            public float BBias;
        }
    }
}
