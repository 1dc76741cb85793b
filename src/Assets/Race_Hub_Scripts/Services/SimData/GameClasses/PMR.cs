/*
 * Reads this sim's UDP packets while its process runs and turns them into the shared GlobalSimData
 * model: session, drivers, laps, sectors, positions, gaps and the player's car telemetry.
 * Race-state and telemetry packets are only buffered per vehicle id in PMR_Driver lists, and each
 * race-info packet starts a processing pass that drains those buffers, so race info marks the
 * frame boundary. Several dictionaries keyed by vehicle id carry per-driver lap bookkeeping from
 * one pass to the next. Reset_All_Data rebuilds all of them whenever the session identity changes,
 * the race state goes backwards, or the player id or sector count changes.
 */
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using static Assets.Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance runs the whole receive loop on the calling thread; the constructor
    /// only returns once SimConnect reports that the sim has stopped.
    /// </summary>
    public class PMR
    {
        /// <summary>
        /// Passed to SimConnect.SimRunning on every loop and used as the sim label in
        /// CarTrackSessionChange.
        /// </summary>
        private Sim_ID simID = Sim_ID.PMR;
        private SimTickUtil simTickUtil = new SimTickUtil();
        /// <summary>
        /// Latest decoded race-info packet. AddRaceState sets it to null on a player mismatch, so
        /// race-state and telemetry packets are dropped until the next race-info packet arrives.
        /// </summary>
        private RaceInfo packetRaceInfo;
        /// <summary>
        /// Previous race info, compared field by field to detect a new session. It is null right
        /// after a reset, so the first race info after a reset has nothing to compare against.
        /// </summary>
        private RaceInfo lastPacketRaceInfo;
        /// <summary>
        /// Per-vehicle buffers keyed by vehicle id. Only AddRaceState creates entries, so telemetry
        /// for a vehicle that has not yet sent a race state is discarded.
        /// </summary>
        private Dictionary<int, PMR_Driver> pMR_DriversDict;
        /// <summary>
        /// Race positions gathered during one ProcessDrivers pass. They are filled only for
        /// finished or disqualified drivers and for race drivers still behind the line on lap 0.
        /// </summary>
        private Dictionary<int, int> posDictionary;
        /// <summary>
        /// Vehicle id to the lap index (current lap minus one) of a lap stored as Unconfirmed with
        /// a provisional time. The lap is replaced later with either the new best lap time or a
        /// validity-checked provisional time.
        /// </summary>
        private Dictionary<int, int> lapTimesToConfirm;
        /// <summary>
        /// Player only: sector index whose preceding sector time is sent once the sim reports a
        /// positive time at that index.
        /// </summary>
        private Dictionary<int, int> sectorTimesToAdd;
        /// <summary>
        /// Seconds added to a race driver's first lap, and to its first sector, when the driver
        /// crossed the start with negative lap progress. The value comes from
        /// GetHighestCurrLaptimeFromOthers.
        /// </summary>
        private Dictionary<int, float> firstLapTimeAdd;
        /// <summary>
        /// Best lap time captured once lap progress passes 0.8. If the sim's best differs from this
        /// snapshot after the line, the lap just finished set the new best, so its exact time
        /// equals that best.
        /// </summary>
        private Dictionary<int, float> previousBestLaptime;
        /// <summary>
        /// Set when a driver's lap number drops. Holds the new lap number, and that driver's
        /// packets are skipped until its lap number rises above it.
        /// </summary>
        private Dictionary<int, int> removedLapTime;
        /// <summary>
        /// Race-session drivers whose lap progress leapt forward within one lap. Their sector and
        /// progress stay frozen at the values stored here until the next lap is added.
        /// </summary>
        private Dictionary<int, JumpStruct> jumpedForward;
        private struct JumpStruct
        {
            public JumpStruct(int sect, float progress)
            {
                sector = sect;
                lapProgress = progress;
            }

            public int sector { get; }
            public float lapProgress { get; }
        }

        /// <summary>
        /// Guard that makes Reset_All_Data a no-op until new data arrives. AddRaceState,
        /// AddVehicleTelemetry and SetSession clear it again.
        /// </summary>
        private bool isReset;
        private bool isSessionSet;
        /// <summary>
        /// -1 means the player's vehicle id has not been found in the buffered race states yet.
        /// </summary>
        private int playerIndex = -1;
        /// <summary>
        /// Set by ProcessDrivers when any driver changed. ProcessPacketRaceInfo then publishes
        /// temperatures and raises OnSimDataUpdated before clearing it.
        /// </summary>
        private bool refreshLCD;
        private string Session;
        private string Track;
        /// <summary>
        /// Layout length from race info. It is passed to GlobalSimData.AddDriver and scales lap
        /// progress into distance for jump detection.
        /// </summary>
        private double TrackSize;
        /// <summary>
        /// Number of sectors taken from the player's sector-time array, never below 1. AddRaceState
        /// resets everything when a later player packet reports a different count.
        /// </summary>
        private int sectorCount;
        /// <summary>
        /// Last brake bias, ABS and TC values seen, so their change events fire only on a real
        /// change. It is null until the first player telemetry after a reset.
        /// </summary>
        private LastValues lastValues;
        /// <summary>
        /// Drives the connection state shown to the rest of the app. It is cleared only when
        /// ProcessDrivers updates a driver, and set again on a two-second silence or when a
        /// race-info pass cannot proceed.
        /// </summary>
        private bool isPaused;

        public PMR(List<string> ProcessNames)
        {
            // isReset must be false here so that Reset_All_Data really runs and creates the
            // dictionaries, which are still null at this point.
            isReset = false;
            refreshLCD = false;
            // Starts paused so the connection shows Paused until the first complete processing
            // pass.
            isPaused = true;
            Reset_All_Data();

            // Time of the last packet handled, in Environment.TickCount milliseconds, used for the
            // silence timeout.
            int lastRead = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // Paces each loop iteration before polling the receiver.
                simTickUtil.NewTickSleep();

                // Receive.GetData hands over every packet queued since the last call, or null when
                // there is none.
                List<byte[]> bytes = Receive.GetData();
                if (bytes == null)
                {
                    // Switches to Paused after 2000 ms with no packets, and only once. Example:
                    // last packet at tick 10000, so Paused is set on the first empty poll after
                    // tick 12000.
                    if (!isPaused && lastRead + 2000 < Environment.TickCount)
                    {
                        isPaused = true;
                        if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                    }
                    Thread.Sleep(1);
                    continue;
                }
                else
                {
                    // A single try covers the whole batch, so an exception on one packet skips the
                    // rest of that batch. The outer while loop still continues.
                    try
                    {
                        foreach (var receiveBytes in bytes)
                        {
                            DoStuff(receiveBytes);

                            // The connection state is re-checked after every packet but written
                            // only when it differs, which avoids repeated state-change calls.
                            if (isPaused)
                            {
                                if (GlobalData.ConnectionInfo != ConnectionState.Paused)
                                    GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                            else
                            {
                                if (GlobalData.ConnectionInfo != ConnectionState.Connected)
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                            }

                            // Updated per packet, so the timeout counts from the last packet of
                            // the batch.
                            lastRead = Environment.TickCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorInformer.AddMessageWithTrace("Exception: " + ex.Message, "PMR Line 114");
                    }
                }
            }
            // Runs once the sim process is gone and leaves GlobalSimData cleared with a single
            // sector.
            GlobalSimData.Clear(1);
        }

        /// <summary>
        /// The first byte selects the packet type and decoding starts at offset 1. Types other than
        /// 0, 1 and 2 are ignored, and decode errors are logged per packet.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null) return;
            try
            {
                byte packetNum = receiveBytes[0];
                switch (packetNum)
                {
                    case 0:
                        // Only race-info packets trigger processing. Race-state and telemetry
                        // packets are just queued until the next one arrives.
                        packetRaceInfo = RaceInfo.decode(ref receiveBytes, 1);
                        ProcessPacketRaceInfo();
                        break;

                    case 1:
                        ParticipantRaceState packetParticipantRaceState = ParticipantRaceState.decode(ref receiveBytes, 1);
                        AddRaceState(packetParticipantRaceState);
                        break;

                    case 2:
                        VehicleTelemetry packetVehicleTelemetry = VehicleTelemetry.decode(ref receiveBytes, 1);
                        AddVehicleTelemetry(packetVehicleTelemetry);
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddMessageWithTrace("Exception: " + ex.Message, "PMR Line 153");
            }
        }

        /// <summary>
        /// Order matters here: detect a session change and reset, remember this race info, find the
        /// player, set up the session once, register new drivers, drain the buffers, then publish.
        /// Each early return leaves the buffers intact, so they keep growing until a pass can
        /// finish.
        /// </summary>
        private void ProcessPacketRaceInfo()
        {
            // The first race info after a reset calls Reset_All_Data, which does nothing when
            // isReset is still true.
            if (lastPacketRaceInfo == null)
            {
                Reset_All_Data();
            }
            else
            {
                // A change in any of these session-identity fields, for example a different layout
                // or duration, starts over with empty state.
                if (lastPacketRaceInfo.m_track != packetRaceInfo.m_track
                    || lastPacketRaceInfo.m_layout != packetRaceInfo.m_layout
                    || lastPacketRaceInfo.m_season != packetRaceInfo.m_season
                    || lastPacketRaceInfo.m_session != packetRaceInfo.m_session
                    || lastPacketRaceInfo.m_gameMode != packetRaceInfo.m_gameMode
                    || lastPacketRaceInfo.m_layoutLength != packetRaceInfo.m_layoutLength
                    || lastPacketRaceInfo.m_duration != packetRaceInfo.m_duration
                    || lastPacketRaceInfo.m_overtime != packetRaceInfo.m_overtime
                    || lastPacketRaceInfo.m_isLaps != packetRaceInfo.m_isLaps
                    )
                {
                    Reset_All_Data();
                }
            }
            if (lastPacketRaceInfo != null)
            {
                // A race state lower than the previous one, compared by enum value, also means the
                // session restarted.
                if (packetRaceInfo.m_state < lastPacketRaceInfo.m_state)
                {
                    Reset_All_Data();
                }
            }
            // Stored after the comparisons and also after any reset, because Reset_All_Data sets
            // this field to null.
            lastPacketRaceInfo = packetRaceInfo;

            if (pMR_DriversDict.Count <= 0)
            {
                isPaused = true;
                return;
            }

            if (playerIndex < 0)
            {
                // Scans every buffered state. If more than one is flagged as the player, the last
                // one found in dictionary order wins.
                foreach (var pair in pMR_DriversDict)
                {
                    foreach (ParticipantRaceState racestate in pair.Value.raceStateList)
                    {
                        if (racestate.m_isPlayer == true)
                        {
                            playerIndex = pair.Key;
                        }
                    }
                }
            }

            if (playerIndex < 0)
            {
                isPaused = true;
                return;
            }

            // SetSession needs at least one buffered race state and one telemetry packet from the
            // player in the same pass. Otherwise the code stays paused and retries on the next
            // race info.
            if (!isSessionSet)
            {
                if (pMR_DriversDict.ContainsKey(playerIndex))
                {
                    if (pMR_DriversDict[playerIndex].raceStateList.Count > 0)
                    {
                        if (pMR_DriversDict[playerIndex].vehicleTelemetryList.Count > 0)
                        {
                            SetSession(pMR_DriversDict[playerIndex].raceStateList[0], pMR_DriversDict[playerIndex].vehicleTelemetryList[0]);
                        }
                    }
                }
            }

            if (!isSessionSet)
            {
                isPaused = true;
                return;
            }

            // New vehicles are registered first because ProcessDrivers only walks ids that
            // GlobalSimData already knows.
            AddDriver();
            ProcessDrivers();

            // Ambient and track temperatures, and the update event, are published only after a
            // pass that changed some driver.
            if (refreshLCD)
            {
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetRaceInfo.m_ambientTemperature);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetRaceInfo.m_trackTemperature);
                GlobalSimData.OnSimDataUpdated();
            }
            refreshLCD = false;
        }

        /// <summary>
        /// Configures GlobalSimData for a new session from the current race info plus the player's
        /// first buffered race state and telemetry, then marks the session as set.
        /// </summary>
        private void SetSession(ParticipantRaceState raceState, VehicleTelemetry vehicleTelemetry)
        {
            // Empty session or track strings keep the earlier value, which is "Unknown" after a
            // reset.
            if (!string.IsNullOrEmpty(packetRaceInfo.m_session))
            {
                Session = packetRaceInfo.m_session;
            }
            if (!string.IsNullOrEmpty(packetRaceInfo.m_track))
            {
                Track = packetRaceInfo.m_track;
            }
            TrackSize = packetRaceInfo.m_layoutLength;
            string trackName = Track;
            // Track and layout are joined with an underscore; for example, track "A" with layout
            // "B" gives "A_B".
            if (!string.IsNullOrEmpty(packetRaceInfo.m_layout))
            {
                trackName += "_" + packetRaceInfo.m_layout;
            }
            // Example: a player state with three sector times gives Clear(3, true); an empty array
            // still gives one sector.
            sectorCount = raceState.m_sectorTimes.Count;
            if (sectorCount < 1)
            {
                sectorCount = 1;
            }

            GlobalSimData.Clear(sectorCount, true);
            // Clear wipes GlobalSimData, so the fuel unit is set again right after it.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            // The sim's "race" session name is published as "Race"; any other session name is
            // passed on unchanged.
            if (Session == "race")
            {
                GlobalSimData.CarTrackSessionChange(simID.ToString(), raceState.m_vehicleName.ToString(), trackName, "Race", "");
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, "Race");
            }
            else
            {
                GlobalSimData.CarTrackSessionChange(simID.ToString(), raceState.m_vehicleName.ToString(), trackName, Session, "");
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, trackName);
            // The lap argument is the current lap minus one, so a driver on lap 1 starts with 0.
            GlobalSimData.AddDriver(playerIndex, raceState.m_currentLap - 1, TrackSize, raceState.m_vehicleClass);
            GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Name, raceState.m_driverName);
            GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Car, raceState.m_vehicleName);
            GlobalSimData.SetPlayerID(playerIndex);

            // Only lap-based races use the duration as a lap count; every other case treats it as
            // seconds.
            if (packetRaceInfo.m_session == "race" && packetRaceInfo.m_isLaps)
            {
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(packetRaceInfo.m_duration)));
            }
            else
            {
                GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetRaceInfo.m_duration, false, 3, false, TimeType.Seconds)));
            }

            // The max RPM starts at 1000 and rises to the largest of the engine max RPM and every
            // gear's upshift RPM. Example: engine max 7500 and a gear upshifting at 7800 gives
            // 7800.
            float topRPM = 1000;
            if (vehicleTelemetry.m_constant.m_engineMaxRPM > topRPM)
            {
                topRPM = vehicleTelemetry.m_constant.m_engineMaxRPM;
            }

            // The max gear is at least 1 and the larger of the forward-gear count and the number
            // of gear entries.
            int maxGear = 1;
            if (vehicleTelemetry.m_constant.m_numberOfForwardGears > maxGear)
            {
                maxGear = vehicleTelemetry.m_constant.m_numberOfForwardGears;
            }

            if (vehicleTelemetry.m_drivetrain.m_gears != null)
            {
                foreach (var gear in vehicleTelemetry.m_drivetrain.m_gears)
                {
                    if (gear.m_upshiftRPM > topRPM)
                    {
                        topRPM = gear.m_upshiftRPM;
                    }
                }

                if (vehicleTelemetry.m_drivetrain.m_gears.Count > maxGear)
                {
                    maxGear = vehicleTelemetry.m_drivetrain.m_gears.Count;
                }
            }

            GlobalSimData.SetMaxRPM((int)topRPM);
            GlobalSimData.SetMaxGear(maxGear);
            // The session counts as set from here on, and a following Reset_All_Data call will
            // really clear data.
            isReset = false;
            isSessionSet = true;
        }

        /// <summary>
        /// Registers with GlobalSimData each buffered vehicle id it does not know yet, using that
        /// vehicle's first buffered race state. Entries with an empty buffer are skipped until a
        /// state arrives.
        /// </summary>
        private void AddDriver()
        {
            ICollection<int> driverIDs = GlobalSimData.GetDriverIDs();
            foreach (var pair in pMR_DriversDict)
            {
                if (!driverIDs.Contains(pair.Key))
                {
                    if (pair.Value.raceStateList.Count > 0)
                    {
                        GlobalSimData.AddDriver(pair.Key, pair.Value.raceStateList[0].m_currentLap - 1, TrackSize, pair.Value.raceStateList[0].m_vehicleClass);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(pair.Key, KeyShort.Name, pair.Value.raceStateList[0].m_driverName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(pair.Key, KeyShort.Car, pair.Value.raceStateList[0].m_vehicleName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest current lap time among all drivers except originalIndex, or 0 if
        /// none has a state. It uses each driver's newest buffered state, or lastRaceState when the
        /// buffer is empty. Example: others at 2.4 s and 3.1 s gives 3.1.
        /// </summary>
        private float GetHighestCurrLaptimeFromOthers(int originalIndex)
        {
            float highest = 0;
            foreach (var pair in pMR_DriversDict)
            {
                if (originalIndex != pair.Key)
                {
                    int lastIndex = pair.Value.raceStateList.Count - 1;
                    if (lastIndex >= 0)
                    {
                        if (highest < pair.Value.raceStateList[lastIndex].m_currentLapTime)
                        {
                            highest = pair.Value.raceStateList[lastIndex].m_currentLapTime;
                        }
                    }
                    else
                    {
                        if (pair.Value.lastRaceState != null)
                        {
                            if (highest < pair.Value.lastRaceState.m_currentLapTime)
                            {
                                highest = pair.Value.lastRaceState.m_currentLapTime;
                            }
                        }
                    }
                }
            }
            return highest;
        }

        /// <summary>
        /// Drains each known driver's buffered race states in arrival order and applies lap,
        /// sector, finish and position logic, then publishes the player's telemetry, proximity and
        /// standings. lastRaceState only advances after a driver's buffer is handled, so every
        /// state in one pass is compared against the previous pass's last state.
        /// </summary>
        private void ProcessDrivers()
        {
            // Positions are rebuilt on every pass from the states seen in that pass.
            posDictionary.Clear();
            bool updatedDriver = false;

            foreach (var driverID in GlobalSimData.GetDriverIDs())
            {
                if (pMR_DriversDict.ContainsKey(driverID))
                {

                    bool updatedRaceState = false;
                    bool updatedTelemetry = false;

                    foreach (var packetParticipantRaceState in pMR_DriversDict[driverID].raceStateList)
                    {
                        updatedRaceState = true;

                        // A finished or disqualified driver gets any pending lap settled, its
                        // finish state set once, a final lap added when the lap count is behind,
                        // and its position recorded.
                        if (packetParticipantRaceState.m_sessionFinished || packetParticipantRaceState.m_dq)
                        {
                            if (lapTimesToConfirm.ContainsKey(driverID))
                            {
                                // A best lap different from the snapshot means the pending lap is
                                // the new best. On a race's lap 2 with a first-lap offset, the
                                // pending lap is lap 1, so the offset is added to the best time.
                                if (previousBestLaptime.ContainsKey(driverID) && packetParticipantRaceState.m_bestLapTime != previousBestLaptime[driverID])
                                {
                                    bool complete = true;
                                    if (firstLapTimeAdd.ContainsKey(driverID))
                                    {
                                        if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 2)
                                        {
                                            GlobalSimData.iRacingReplaceLap(driverID,
                                                         new CustomTimes(packetParticipantRaceState.m_bestLapTime + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds),
                                                         lapTimesToConfirm[driverID]);
                                            complete = false;
                                        }
                                        firstLapTimeAdd.Remove(driverID);
                                    }
                                    if (complete)
                                    {
                                        GlobalSimData.iRacingReplaceLap(driverID,
                                                                     new CustomTimes(packetParticipantRaceState.m_bestLapTime, false, 3, false, TimeType.Seconds),
                                                                     lapTimesToConfirm[driverID]);
                                    }
                                    lapTimesToConfirm.Remove(driverID);
                                    previousBestLaptime.Remove(driverID);
                                }
                                else
                                {
                                    // The best lap did not change, so the provisional time is kept
                                    // but marked invalid if it beats the stored best or if no
                                    // valid stored best exists. Example: provisional 88.2 s
                                    // against a stored best of 90.0 s gives invalid.
                                    CustomTimes usedTime = GlobalSimData.GetDriversLapTime(driverID, lapTimesToConfirm[driverID]);
                                    CustomTimes usedBestLap = GlobalSimData.GetBestLaptime(driverID);
                                    if (usedTime.totalTimeInMS < usedBestLap.totalTimeInMS || usedBestLap.totalTimeInMS <= 0 || usedBestLap.inValid)
                                    {
                                        usedTime.inValid = true;
                                    }

                                    GlobalSimData.iRacingReplaceLap(driverID,
                                                                 usedTime,
                                                                 lapTimesToConfirm[driverID]);
                                    lapTimesToConfirm.Remove(driverID);

                                    if (firstLapTimeAdd.ContainsKey(driverID))
                                    {
                                        firstLapTimeAdd.Remove(driverID);
                                    }
                                }
                            }

                            // The finish state is written only once; a disqualification shows as
                            // "DSQ" and anything else as "Fin".
                            if (!GlobalSimData.GetDriversFinishedState(driverID))
                            {
                                string finished;
                                if (packetParticipantRaceState.m_dq)
                                {
                                    finished = "DSQ";
                                }
                                else
                                {
                                    finished = "Fin";
                                }
                                GlobalSimData.SetDriversFinishedState(driverID, finished);
                            }

                            // Adds the missing lap with the time GlobalSimData returns for lap
                            // index 0, and queues it for confirmation.
                            if (GlobalSimData.GetDriversLapCount(driverID) < packetParticipantRaceState.m_currentLap)
                            {
                                CustomTimes customTimes = GlobalSimData.GetDriversLapTime(driverID, 0);
                                GlobalSimData.AddLap(driverID, customTimes, packetParticipantRaceState.m_currentLap - 1, Confirmed.Unconfirmed);
                                lapTimesToConfirm[driverID] = packetParticipantRaceState.m_currentLap - 1;
                            }

                            posDictionary[driverID] = packetParticipantRaceState.m_racePos;
                        }
                        else
                        {
                            // Transition checks need a previous state, so they are skipped on a
                            // driver's first pass.
                            if (pMR_DriversDict[driverID].lastRaceState != null)
                            {
                                // A race driver still behind the line on lap 0 reports its grid
                                // position.
                                if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 0 && packetParticipantRaceState.m_lapProgress < 0)
                                {
                                    posDictionary[driverID] = packetParticipantRaceState.m_racePos;
                                }

                                // The lap number went backwards. Any pending lap is dropped first,
                                // then laps from the new lap number onward are removed, the sector
                                // returns to 1, and further packets are skipped until the lap
                                // rises again. Example: lap 5 to 3 stores 3 and resumes at lap 4.
                                if (pMR_DriversDict[driverID].lastRaceState.m_currentLap > packetParticipantRaceState.m_currentLap)
                                {
                                    if (lapTimesToConfirm.ContainsKey(driverID))
                                    {
                                        GlobalSimData.RemoveLaps(driverID, packetParticipantRaceState.m_currentLap);
                                        GlobalSimData.UpdateSector(driverID, 1);
                                        lapTimesToConfirm.Remove(driverID);
                                    }
                                    if (packetParticipantRaceState.m_currentLap > 0)
                                    {
                                        removedLapTime[driverID] = packetParticipantRaceState.m_currentLap;
                                        GlobalSimData.RemoveLaps(driverID, packetParticipantRaceState.m_currentLap + 1);
                                        GlobalSimData.UpdateSector(driverID, 1);
                                    }
                                }
                                else if (packetRaceInfo.m_session == "race" && !jumpedForward.ContainsKey(driverID)
                                    && pMR_DriversDict[driverID].lastRaceState.m_currentLap == packetParticipantRaceState.m_currentLap
                                    && (packetParticipantRaceState.m_lapProgress - pMR_DriversDict[driverID].lastRaceState.m_lapProgress) * TrackSize > 110)
                                {
                                    jumpedForward.Add(driverID, new JumpStruct(GlobalSimData.GetDriversInSector(driverID), pMR_DriversDict[driverID].lastRaceState.m_lapProgress));
                                }

                                // The skip still lets lastRaceState advance after the loop, so the
                                // lap comparison stays current.
                                if (removedLapTime.ContainsKey(driverID))
                                {
                                    if (packetParticipantRaceState.m_currentLap > removedLapTime[driverID])
                                    {
                                        removedLapTime.Remove(driverID);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // The lap number left 0. In a race, crossing from negative to
                                // non-negative progress on lap 1 records the first-lap offset. The
                                // player's crossing starts the race in GlobalSimData; any other
                                // driver just moves to sector 1.
                                if (pMR_DriversDict[driverID].lastRaceState.m_currentLap == 0 && packetParticipantRaceState.m_currentLap > 0)
                                {
                                    if (packetRaceInfo.m_session == "race")
                                    {
                                        if (packetParticipantRaceState.m_currentLap == 1 && pMR_DriversDict[driverID].lastRaceState.m_lapProgress < 0 && packetParticipantRaceState.m_lapProgress >= 0)
                                        {
                                            float currMaxLaptime = GetHighestCurrLaptimeFromOthers(driverID);
                                            if (currMaxLaptime > 0)
                                            {
                                                firstLapTimeAdd[driverID] = currMaxLaptime;
                                            }
                                        }

                                        if (driverID == playerIndex)
                                        {
                                            GlobalSimData.RaceStart();
                                        }
                                        else
                                        {
                                            GlobalSimData.UpdateSector(driverID, 1);
                                        }
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateSector(driverID, 1);
                                    }
                                }
                                else if (pMR_DriversDict[driverID].lastRaceState.m_currentLap == packetParticipantRaceState.m_currentLap
                                            && pMR_DriversDict[driverID].lastRaceState.m_lapProgress < 0 && packetParticipantRaceState.m_lapProgress >= 0)
                                {
                                    if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 1)
                                    {
                                        float currMaxLaptime = GetHighestCurrLaptimeFromOthers(driverID);
                                        if (currMaxLaptime > 0)
                                        {
                                            firstLapTimeAdd[driverID] = currMaxLaptime;
                                        }
                                    }
                                    GlobalSimData.UpdateSector(driverID, 1);
                                }
                            }

                            // Settles a pending lap when the best changed since the snapshot.
                            // Otherwise it stops waiting once the new lap is over 1 s old and
                            // under half done, for example 1.2 s at progress 0.02.
                            if (lapTimesToConfirm.ContainsKey(driverID))
                            {
                                if (previousBestLaptime.ContainsKey(driverID) && packetParticipantRaceState.m_bestLapTime != previousBestLaptime[driverID])
                                {
                                    bool complete = true;
                                    if (firstLapTimeAdd.ContainsKey(driverID))
                                    {
                                        if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 2)
                                        {
                                            GlobalSimData.iRacingReplaceLap(driverID,
                                                                 new CustomTimes(packetParticipantRaceState.m_bestLapTime + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds),
                                                                 lapTimesToConfirm[driverID]);
                                            complete = false;
                                        }
                                        firstLapTimeAdd.Remove(driverID);
                                    }
                                    if (complete)
                                    {
                                        GlobalSimData.iRacingReplaceLap(driverID,
                                                         new CustomTimes(packetParticipantRaceState.m_bestLapTime, false, 3, false, TimeType.Seconds),
                                                         lapTimesToConfirm[driverID]);
                                    }
                                    lapTimesToConfirm.Remove(driverID);
                                    previousBestLaptime.Remove(driverID);
                                }
                                else if (packetParticipantRaceState.m_currentLapTime > 1.0f
                                    && packetParticipantRaceState.m_lapProgress < 0.5
                                    )
                                {
                                    CustomTimes usedTime = GlobalSimData.GetDriversLapTime(driverID, lapTimesToConfirm[driverID]);
                                    CustomTimes usedBestLap = GlobalSimData.GetBestLaptime(driverID);
                                    if (usedTime.totalTimeInMS < usedBestLap.totalTimeInMS || usedBestLap.totalTimeInMS <= 0 || usedBestLap.inValid)
                                    {
                                        usedTime.inValid = true;
                                    }

                                    GlobalSimData.iRacingReplaceLap(driverID,
                                                                 usedTime,
                                                                 lapTimesToConfirm[driverID]);
                                    lapTimesToConfirm.Remove(driverID);

                                    if (firstLapTimeAdd.ContainsKey(driverID))
                                    {
                                        firstLapTimeAdd.Remove(driverID);
                                    }
                                }
                            }

                            // A new lap appeared. Any jump and pending lap are dropped. The lap is
                            // stored as confirmed with the best lap time when the best changed
                            // against the snapshot or against the last state; otherwise it is
                            // stored as provisional and pending.
                            if (GlobalSimData.GetDriversLapCount(driverID) < packetParticipantRaceState.m_currentLap)
                            {
                                if (jumpedForward.ContainsKey(driverID))
                                {
                                    jumpedForward.Remove(driverID);
                                }
                                if (lapTimesToConfirm.ContainsKey(driverID))
                                {
                                    lapTimesToConfirm.Remove(driverID);
                                }

                                Confirmed confirmLap = Confirmed.Unconfirmed;
                                if (previousBestLaptime.ContainsKey(driverID) && packetParticipantRaceState.m_bestLapTime != previousBestLaptime[driverID])
                                {
                                    confirmLap = Confirmed.LapAndFinalSectorConfirmed;
                                    previousBestLaptime.Remove(driverID);
                                }
                                else if (pMR_DriversDict[driverID].lastRaceState != null && packetParticipantRaceState.m_bestLapTime != pMR_DriversDict[driverID].lastRaceState.m_bestLapTime)
                                {
                                    confirmLap = Confirmed.LapAndFinalSectorConfirmed;
                                }

                                if (confirmLap == Confirmed.Unconfirmed)
                                {
                                    CustomTimes customTimes = GlobalSimData.GetDriversLapTime(driverID, 0);
                                    GlobalSimData.AddLap(driverID, customTimes, packetParticipantRaceState.m_currentLap - 1, Confirmed.Unconfirmed);
                                    lapTimesToConfirm[driverID] = packetParticipantRaceState.m_currentLap - 1;
                                }
                                else
                                {
                                    bool complete = true;
                                    if (firstLapTimeAdd.ContainsKey(driverID))
                                    {
                                        if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 2)
                                        {
                                            // On a race's lap 2, the finished lap is lap 1, so its
                                            // confirmed time includes the first-lap offset.
                                            GlobalSimData.AddLap(driverID, new CustomTimes(packetParticipantRaceState.m_bestLapTime + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds),
                                            packetParticipantRaceState.m_currentLap - 1, Confirmed.LapAndFinalSectorConfirmed);
                                            complete = false;
                                        }
                                        firstLapTimeAdd.Remove(driverID);
                                    }
                                    if (complete)
                                    {
                                        GlobalSimData.AddLap(driverID, new CustomTimes(packetParticipantRaceState.m_bestLapTime, false, 3, false, TimeType.Seconds), packetParticipantRaceState.m_currentLap - 1, Confirmed.LapAndFinalSectorConfirmed);
                                    }
                                }

                                // Right after the lap counter increments, a state still at
                                // progress above 0.9 or lap time above 5 s describes the end of
                                // the previous lap, so the live update is skipped.
                                if (packetParticipantRaceState.m_lapProgress > 0.9 || packetParticipantRaceState.m_currentLapTime > 5)
                                {
                                    continue;
                                }
                            }

                            // && binds tighter than ||, so this reads: no pending lap, or progress
                            // at most 0.9 and lap time at most 5 s.
                            if (!lapTimesToConfirm.ContainsKey(driverID) || !(packetParticipantRaceState.m_lapProgress > 0.9) && !(packetParticipantRaceState.m_currentLapTime > 5))
                            {
                                // The best-lap snapshot is taken once per lap, after progress
                                // passes 0.8, and read when the next lap is added.
                                if (!previousBestLaptime.ContainsKey(driverID) && packetParticipantRaceState.m_lapProgress > 0.8)
                                {
                                    previousBestLaptime[driverID] = packetParticipantRaceState.m_bestLapTime;
                                }

                                int originalSector = GlobalSimData.GetDriversInSector(driverID);
                                // m_currentSector is zero-based while GlobalSimData sectors start
                                // at 1. For example, sector index 1 becomes sector 2 unless a jump
                                // froze the sector.
                                int sectorTimesToCheck = packetParticipantRaceState.m_currentSector + 1;
                                if (jumpedForward.ContainsKey(driverID))
                                {
                                    sectorTimesToCheck = jumpedForward[driverID].sector;
                                }

                                // For the player only, a sector change remembers the new sector
                                // index when it lies between 1 and the last index of the
                                // sector-time array.
                                if (sectorTimesToCheck != (originalSector) && driverID == playerIndex)
                                {
                                    if (packetParticipantRaceState.m_currentSector > 0 && packetParticipantRaceState.m_currentSector < packetParticipantRaceState.m_sectorTimes.Count)
                                    {
                                        sectorTimesToAdd[driverID] = packetParticipantRaceState.m_currentSector;
                                    }
                                }
                                if (sectorTimesToAdd.ContainsKey(driverID))
                                {
                                    // Once the sim reports a positive time at the remembered
                                    // index, the time at the preceding index is sent as a finished
                                    // sector. Example: index 1 sends m_sectorTimes[0].
                                    if (packetParticipantRaceState.m_sectorTimes[sectorTimesToAdd[driverID]] > 0)
                                    {
                                        CustomTimes customTimes = new CustomTimes(packetParticipantRaceState.m_sectorTimes[sectorTimesToAdd[driverID] - 1], false, 3, false, TimeType.Seconds);
                                        // The first sector of the first race lap also carries the
                                        // first-lap offset.
                                        if (sectorTimesToAdd[driverID] == 1 && firstLapTimeAdd.ContainsKey(driverID))
                                        {
                                            if (packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 1)
                                            {
                                                customTimes = new CustomTimes(packetParticipantRaceState.m_sectorTimes[0] + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds);
                                            }
                                        }
                                        GlobalSimData.AddCurrentSector(driverID, customTimes, packetParticipantRaceState.m_currentSector);
                                        sectorTimesToAdd.Remove(driverID);
                                    }
                                }


                                // Any pit flag is reported as FastLane; no other pit state is
                                // derived.
                                PitState pitType = PitState.None;
                                if (packetParticipantRaceState.m_inPits)
                                {
                                    pitType = PitState.FastLane;
                                }

                                // Live lap time, sector and progress are sent. On the first race
                                // lap with an offset, the offset is added to the time. A jumped
                                // driver reports the frozen sector and progress, and the last
                                // argument is true for every driver except the player.
                                bool complete = true;
                                if (firstLapTimeAdd.ContainsKey(driverID) && packetRaceInfo.m_session == "race" && packetParticipantRaceState.m_currentLap == 1)
                                {
                                    if (jumpedForward.ContainsKey(driverID))
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverID,
                                                                            new CustomTimes(packetParticipantRaceState.m_currentLapTime + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds),
                                                                            jumpedForward[driverID].sector,
                                                                            jumpedForward[driverID].lapProgress,
                                                                            pitType,
                                                                            driverID != playerIndex);
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverID,
                                                                            new CustomTimes(packetParticipantRaceState.m_currentLapTime + firstLapTimeAdd[driverID], false, 3, false, TimeType.Seconds),
                                                                            sectorTimesToCheck,
                                                                            packetParticipantRaceState.m_lapProgress,
                                                                            pitType,
                                                                            driverID != playerIndex);
                                    }
                                    complete = false;
                                }
                                if (complete)
                                {
                                    if (jumpedForward.ContainsKey(driverID))
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverID,
                                                                            new CustomTimes(packetParticipantRaceState.m_currentLapTime, false, 3, false, TimeType.Seconds),
                                                                            jumpedForward[driverID].sector,
                                                                            jumpedForward[driverID].lapProgress,
                                                                            pitType,
                                                                            driverID != playerIndex);
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverID,
                                                                            new CustomTimes(packetParticipantRaceState.m_currentLapTime, false, 3, false, TimeType.Seconds),
                                                                            sectorTimesToCheck,
                                                                            packetParticipantRaceState.m_lapProgress,
                                                                            pitType,
                                                                            driverID != playerIndex);
                                    }
                                }

                                if (driverID == playerIndex)
                                {
                                    // Flags are tested as bits of FlagEnum; only yellow, blue and
                                    // white are published, and only for the player.
                                    FlagEnum flagsKey = (FlagEnum)packetParticipantRaceState.m_flags;
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, flagsKey.HasFlag(FlagEnum.Yellow));
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, flagsKey.HasFlag(FlagEnum.Blue));
                                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, flagsKey.HasFlag(FlagEnum.White));
                                }
                            }
                        }
                    }
                    if (updatedRaceState)
                    {
                        // Advances to the newest state so the next pass compares against it.
                        pMR_DriversDict[driverID].lastRaceState = pMR_DriversDict[driverID].raceStateList[pMR_DriversDict[driverID].raceStateList.Count - 1];
                    }

                    // This loop only detects whether any telemetry was buffered.
                    foreach (var packetVehicleTelemetry in pMR_DriversDict[driverID].vehicleTelemetryList)
                    {
                        updatedTelemetry = true;
                        break;
                    }
                    if (updatedTelemetry)
                    {
                        pMR_DriversDict[driverID].lastTelemetry = pMR_DriversDict[driverID].vehicleTelemetryList[pMR_DriversDict[driverID].vehicleTelemetryList.Count - 1];
                    }

                    // Player outputs need a race state from this pass and some telemetry. That
                    // telemetry may come from an earlier pass, because lastTelemetry persists.
                    if (driverID == playerIndex)
                    {
                        if (updatedRaceState && pMR_DriversDict[driverID].lastTelemetry != null)
                        {
                            var raceState = pMR_DriversDict[driverID].lastRaceState;
                            var packetVehicleTelemetry = pMR_DriversDict[driverID].lastTelemetry;
                            // Fuel use is tied to the frozen progress while a jump is active.
                            if (jumpedForward.ContainsKey(driverID))
                            {
                                GlobalSimData.UpdateFuel(packetVehicleTelemetry.m_drivetrain.m_fuelRemaining, raceState.m_currentLap, jumpedForward[driverID].lapProgress, true);
                            }
                            else
                            {
                                GlobalSimData.UpdateFuel(packetVehicleTelemetry.m_drivetrain.m_fuelRemaining, raceState.m_currentLap, raceState.m_lapProgress, true);
                            }

                            GlobalSimData.UpdateSpeedMeterPerSecond(packetVehicleTelemetry.m_chassis.m_forwardSpeed);
                            GlobalSimData.UpdateGear(packetVehicleTelemetry.m_input.m_gear);
                            GlobalSimData.UpdateRPM(packetVehicleTelemetry.m_drivetrain.m_engineRPM);

                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, packetVehicleTelemetry.m_drivetrain.m_speedLimiterEnabled);
                            // Neutral and reverse (gear below 1) read the first gear's data, and
                            // gear 3 reads index 2.
                            int gearIndex = packetVehicleTelemetry.m_input.m_gear < 1 ? 0 : packetVehicleTelemetry.m_input.m_gear - 1;
                            float currentRPM = packetVehicleTelemetry.m_drivetrain.m_engineRPM;
                            // The rev window runs from 80.5% of the current gear's upshift RPM to
                            // the upshift RPM. Example: upshift 8000 gives 6440 to 8000, so 7220
                            // RPM maps to (7220-6440)/1560 = 0.5.
                            float redLineStart = packetVehicleTelemetry.m_drivetrain.m_gears[gearIndex].m_upshiftRPM * .805f;
                            float redLineEnd = packetVehicleTelemetry.m_drivetrain.m_gears[gearIndex].m_upshiftRPM;
                            double percentOfRevRange;
                            if (redLineEnd < redLineStart || currentRPM < redLineStart)
                            {
                                percentOfRevRange = 0;
                            }
                            else if (currentRPM > redLineEnd)
                            {
                                percentOfRevRange = 1;
                            }
                            else
                            {
                                float difference = redLineEnd - redLineStart;
                                difference = (float)Math.Abs(difference);
                                currentRPM -= redLineStart;
                                percentOfRevRange = currentRPM / difference;
                            }

                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(percentOfRevRange));
                            // The over-speed LED is lit only when the percentage is exactly 1,
                            // which the branch above gives for any RPM past the upshift RPM.
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, percentOfRevRange == 1);

                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, packetVehicleTelemetry.m_drivetrain.m_tractionControlActive);
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, packetVehicleTelemetry.m_general.m_absActive);

                            GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, packetVehicleTelemetry.m_drivetrain.m_engineCoolantTemperature);
                            GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, packetVehicleTelemetry.m_drivetrain.m_engineOilTemperature);

                            // An oil pressure of zero is not published, so the last value stays in
                            // place.
                            if (packetVehicleTelemetry.m_drivetrain.m_engineOilPressure != 0)
                            {
                                GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, packetVehicleTelemetry.m_drivetrain.m_engineOilPressure);
                            }

                            if (packetVehicleTelemetry.m_constant.m_isHybrid && packetVehicleTelemetry.m_constant.m_batteryCapacity > 0)
                            {
                                // Example: 2.5 remaining of a 5.0 capacity gives 0.5, shown as 50
                                // with the bar at 0.5.
                                float batteryPercentage = packetVehicleTelemetry.m_drivetrain.m_batteryRemaining / packetVehicleTelemetry.m_constant.m_batteryCapacity;
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(batteryPercentage * 100f, false, 2));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, batteryPercentage);
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomDouble(packetVehicleTelemetry.m_setup.m_deployLimit));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_HarvestMode, new CustomDouble(packetVehicleTelemetry.m_setup.m_regenLimit));
                            }

                            // Brake bias, ABS and TC raise their change events only when a value
                            // differs from the stored one. The first telemetry after a reset just
                            // publishes the values.
                            if (lastValues != null)
                            {
                                if (lastValues.BBias != packetVehicleTelemetry.m_setup.m_brakeBias)
                                {
                                    lastValues.BBias = packetVehicleTelemetry.m_setup.m_brakeBias;
                                    // Bias is shown as a percentage with one decimal; for example,
                                    // 0.56 becomes 56.0.
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 1));
                                    GlobalSimData.BrakeBiasChange();
                                }

                                if (lastValues.ABS != packetVehicleTelemetry.m_setup.m_absLevel)
                                {
                                    lastValues.ABS = packetVehicleTelemetry.m_setup.m_absLevel;
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                                    GlobalSimData.ABSChange();
                                }

                                if (lastValues.TC != packetVehicleTelemetry.m_setup.m_tcsLevel)
                                {
                                    lastValues.TC = packetVehicleTelemetry.m_setup.m_tcsLevel;
                                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                                    GlobalSimData.TCChange();
                                }
                            }
                            else
                            {
                                lastValues = new LastValues();
                                lastValues.BBias = packetVehicleTelemetry.m_setup.m_brakeBias;
                                lastValues.ABS = packetVehicleTelemetry.m_setup.m_absLevel;
                                lastValues.TC = packetVehicleTelemetry.m_setup.m_tcsLevel;

                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 1));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                            }

                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetVehicleTelemetry.m_input.m_accelerator);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetVehicleTelemetry.m_input.m_brake);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetVehicleTelemetry.m_input.m_clutch);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetVehicleTelemetry.m_input.m_steering);

                            // At most four wheels are published. Wheel i uses the KeyShort value i
                            // steps after each FL_ key.
                            for (int i = 0; i < packetVehicleTelemetry.m_wheels.Count; i++)
                            {
                                if (i > 3)
                                    break;

                                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_BrkTemp + i, packetVehicleTelemetry.m_wheels[i].m_brake);
                                // Each tread temperature is truncated before averaging. Example:
                                // 80.6, 82.2 and 85.9 give (80+82+85)/3 = 82.
                                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FL_TireTemp + i, ((int)packetVehicleTelemetry.m_wheels[i].m_tread.x + (int)packetVehicleTelemetry.m_wheels[i].m_tread.y + (int)packetVehicleTelemetry.m_wheels[i].m_tread.z) / 3);
                                // The raw pressure is divided by 1000 and reported as kPa; for
                                // example, 180000 becomes 180.
                                GlobalSimData.UpdatePressure(KeyShort.FL_TirePress + i, Unit_Pressure.kPa, packetVehicleTelemetry.m_wheels[i].m_pressure / 1000);
                            }
                            // Lockup detection compares body speed with all four wheel speeds, so
                            // it runs only with exactly four wheels.
                            if (packetVehicleTelemetry.m_wheels.Count == 4)
                            {
                                GlobalSimData.WheelLockups(packetVehicleTelemetry.m_chassis.m_forwardSpeed,
                                                           packetVehicleTelemetry.m_wheels[0].m_linearSpeed,
                                                           packetVehicleTelemetry.m_wheels[1].m_linearSpeed,
                                                           packetVehicleTelemetry.m_wheels[2].m_linearSpeed,
                                                           packetVehicleTelemetry.m_wheels[3].m_linearSpeed);
                            }
                        }
                    }
                    if (updatedRaceState || updatedTelemetry)
                    {
                        updatedDriver = true;
                    }

                    // Buffers are emptied so the next race-info pass handles only packets received
                    // after this one.
                    pMR_DriversDict[driverID].raceStateList.Clear();
                    pMR_DriversDict[driverID].vehicleTelemetryList.Clear();
                }
            }
            // Side-by-side checks and standings run only if some driver changed in this pass.
            if (updatedDriver)
            {
                if (pMR_DriversDict.ContainsKey(playerIndex))
                {
                    if (pMR_DriversDict[playerIndex].lastTelemetry != null)
                    {
                        // World x and z form the flat plane and y goes third. Each car's heading
                        // is the angle from its position to that position plus its 2D forward
                        // vector.
                        CarCoordinates playerCoords = new CarCoordinates(pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.x,
                                                                         pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.z,
                                                                         pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_posWS.y);

                        Vector2 forwardVector = CoordinateSystem.Get2DForwardVectorFromQuat(pMR_DriversDict[playerIndex].lastTelemetry.m_chassis.m_quat);
                        playerCoords.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(playerCoords.X, playerCoords.Y, playerCoords.X + forwardVector.X, playerCoords.Y + forwardVector.Y);

                        List<CarCoordinates> otherCoordinates = new List<CarCoordinates>();
                        foreach (var id in pMR_DriversDict.Keys)
                        {
                            if (id != playerIndex && pMR_DriversDict[id].lastTelemetry != null)
                            {
                                CarCoordinates coords = new CarCoordinates(pMR_DriversDict[id].lastTelemetry.m_chassis.m_posWS.x,
                                                                           pMR_DriversDict[id].lastTelemetry.m_chassis.m_posWS.z,
                                                                           pMR_DriversDict[id].lastTelemetry.m_chassis.m_posWS.y);
                                forwardVector = CoordinateSystem.Get2DForwardVectorFromQuat(pMR_DriversDict[id].lastTelemetry.m_chassis.m_quat);
                                coords.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(coords.X, coords.Y, coords.X + forwardVector.X, coords.Y + forwardVector.Y);
                                otherCoordinates.Add(coords);
                            }
                        }

                        CoordinateSystem.CheckCarLeftAndRight(playerCoords, otherCoordinates);
                    }
                }

                // Races rank using the positions collected above; other sessions use
                // qualifying-style ordering and gaps.
                if (packetRaceInfo.m_session == "race")
                {
                    GlobalSimData.UpdatePositionsRaceStyle(posDictionary);
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
                else
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }

                // A completed update unpauses the connection and asks ProcessPacketRaceInfo to
                // publish.
                isPaused = false;
                refreshLCD = true;
            }
        }

        /// <summary>
        /// Checks each race-state packet against the current race info and player, then queues it
        /// for the next processing pass.
        /// </summary>
        private void AddRaceState(ParticipantRaceState packetParticipantRaceState)
        {
            if (packetRaceInfo == null)
            {
                return;
            }
            if (packetParticipantRaceState.m_vehicleId < 0)
            {
                return;
            }
            if (packetRaceInfo.m_numParticipants <= 0)
            {
                return;
            }
            // The player's vehicle id and sector count must stay stable. A different player id or
            // sector count resets everything and drops race info until the next race-info packet.
            if (packetParticipantRaceState.m_isPlayer)
            {
                if (playerIndex >= 0)
                {
                    if (playerIndex != packetParticipantRaceState.m_vehicleId)
                    {
                        Reset_All_Data();
                        packetRaceInfo = null;
                        return;
                    }
                    // Parsed as (best-sector count set and different) or (sector count set and
                    // different). Example: sectorCount 3 and a packet with 4 sector times causes a
                    // reset.
                    if (packetParticipantRaceState.m_bestSectorTimes.Count > 0 && packetParticipantRaceState.m_bestSectorTimes.Count != sectorCount
                        || packetParticipantRaceState.m_sectorTimes.Count > 0 && packetParticipantRaceState.m_sectorTimes.Count != sectorCount)
                    {
                        Reset_All_Data();
                        packetRaceInfo = null;
                        return;
                    }
                }
            }
            else
            {
                // A non-player packet carrying the current player's id also means the player
                // changed.
                if (playerIndex == packetParticipantRaceState.m_vehicleId)
                {
                    Reset_All_Data();
                    packetRaceInfo = null;
                    return;
                }
            }
            // With no race state, only states that look untouched are kept: not finished or
            // disqualified, lap at most 1, sector at most 0, and no current or best lap time.
            if (packetRaceInfo.m_state == RaceState.RS_NONE)
            {
                if (!(packetParticipantRaceState.m_sessionFinished == false && packetParticipantRaceState.m_dq == false && packetParticipantRaceState.m_currentLap <= 1 && packetParticipantRaceState.m_currentSector <= 0
                    && packetParticipantRaceState.m_currentLapTime <= 0 && packetParticipantRaceState.m_bestLapTime <= 0))
                {
                    return;
                }
            }

            int key = packetParticipantRaceState.m_vehicleId;
            if (!pMR_DriversDict.ContainsKey(key))
            {
                pMR_DriversDict.Add(key, new PMR_Driver());
            }

            pMR_DriversDict[key].raceStateList.Add(packetParticipantRaceState);
            // New data means a following Reset_All_Data call must actually clear.
            isReset = false;
        }

        /// <summary>
        /// Queues a telemetry packet only for vehicles that already have a buffer entry from a race
        /// state.
        /// </summary>
        private void AddVehicleTelemetry(VehicleTelemetry packetVehicleTelemetry)
        {
            if (packetRaceInfo == null)
            {
                return;
            }
            if (packetRaceInfo.m_numParticipants <= 0)
            {
                return;
            }
            if (packetVehicleTelemetry.m_vehicleId < 0)
            {
                return;
            }

            int key = packetVehicleTelemetry.m_vehicleId;
            if (!pMR_DriversDict.ContainsKey(key))
            {
                return;
            }

            pMR_DriversDict[key].vehicleTelemetryList.Add(packetVehicleTelemetry);
            isReset = false;
        }

        /// <summary>
        /// Rebuilds every per-session dictionary, clears GlobalSimData to one sector, and forgets
        /// the player, session and track. The isReset guard makes back-to-back calls do nothing
        /// until new data arrives. packetRaceInfo, isPaused and refreshLCD are left unchanged.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
            {
                return;
            }
            // The fuel unit is restored after the clear, in the same way as SetSession.
            GlobalSimData.Clear(1, true);
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            sectorCount = 1;
            lastPacketRaceInfo = null;

            pMR_DriversDict = new Dictionary<int, PMR_Driver>();
            lapTimesToConfirm = new Dictionary<int, int>();
            sectorTimesToAdd = new Dictionary<int, int>();
            firstLapTimeAdd = new Dictionary<int, float>();
            previousBestLaptime = new Dictionary<int, float>();
            removedLapTime = new Dictionary<int, int>();
            jumpedForward = new Dictionary<int, JumpStruct>();
            posDictionary = new Dictionary<int, int>();
            playerIndex = -1;
            Session = "Unknown";
            Track = "Unknown";

            lastValues = null;
            isSessionSet = false;
            isReset = true;
        }

        /// <summary>
        /// Per-vehicle state. The two lists buffer packets until the next pass, and the last fields
        /// keep the newest state and telemetry from earlier passes.
        /// </summary>
        private class PMR_Driver
        {
            public ParticipantRaceState lastRaceState = null;
            public VehicleTelemetry lastTelemetry = null;
            public List<ParticipantRaceState> raceStateList = new List<ParticipantRaceState>();
            public List<VehicleTelemetry> vehicleTelemetryList = new List<VehicleTelemetry>();
            public PMR_Driver()
            {
            }
        }

        /// <summary>
        /// Holds the last published brake bias, ABS and TC levels for change detection.
        /// </summary>
        private class LastValues
        {
            public float BBias;
            public byte ABS;
            public byte TC;
            public LastValues()
            {
            }
        }
        /// <summary>
        /// Bits of the race state's m_flags field. Only bits 1 to 3 are named, and bit 0 is unused.
        /// </summary>
        private enum FlagEnum
        {
            None        = 0,
            Yellow      = 1 << 1,
            White       = 1 << 2,
            Blue        = 1 << 3,
        }
    }
}
