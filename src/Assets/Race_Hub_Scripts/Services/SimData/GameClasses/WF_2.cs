/*
 * Reads telemetry packets for one simulator and turns them into the shared race data held by
 * GlobalSimData. The constructor blocks in a receive loop for as long as the sim process runs, and
 * hands each datagram to DoStuff. DoStuff checks the header, drops packets while the game is
 * paused, replaying, spectating or out of a race, then caches the packet by type and runs the
 * matching Process method. Main packets set up the session once after each reset and then publish
 * player telemetry, while leaderboard, timing and sector packets work as a chain. Leaderboard
 * queues finished laps, timing records them and queues sector changes, and the sectors handler
 * fills in those sector times.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.WF_2UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses {
    /// <summary>
    /// Each decoded packet is kept in a field next to an isValid flag that turns true when a packet
    /// of that type arrives and false on every reset; later handlers read other packets' cached
    /// fields.
    /// </summary>
    public class WF_2 {
        /// <summary>
        /// Overwritten by every packet before its type is known, so inside ProcessMain it holds the
        /// Main packet's own header, whose statusFlags the session setup reads.
        /// </summary>
        Header header;
        Main main;
        bool isValidmain;
        ParticipantsDamage participantsDamage;
        bool isValidparticipantsDamage;
        ParticipantsInfo participantsInfo;
        bool isValidparticipantsInfo;
        ParticipantsLeaderboard participantsLeaderboard;
        bool isValidparticipantsLeaderboard;
        ParticipantsMotion participantsMotion;
        bool isValidparticipantsMotion;
        ParticipantsTiming participantsTiming;
        bool isValidparticipantsTiming;
        ParticipantsTimingSectors participantsTimingSectors;
        bool isValidparticipantsTimingSectors;

        /// <summary>
        /// Maps driver ID to finishing position, and only for drivers no longer racing; it is
        /// cleared and rebuilt on each leaderboard packet and feeds the race-style position update.
        /// </summary>
        Dictionary<int, int> posDictionary;
        /// <summary>
        /// The reverse of posDictionary: maps position to driver ID for every active driver, so two
        /// drivers reporting the same position leave only the later one.
        /// </summary>
        ConcurrentDictionary<int, int> overallPosDictionary;
        /// <summary>
        /// Driver ID to the sector number (1 or 2) whose time is still awaited from the sectors
        /// packet; timing sets it and the sectors handler removes it once a positive time arrives.
        /// </summary>
        Dictionary<int, int> sectorTimesToAdd;
        /// <summary>
        /// Driver ID to the lap number that has just ended; the leaderboard handler sets it and the
        /// timing handler records the lap and removes the entry.
        /// </summary>
        Dictionary<int, int> lapTimesToAdd;
        /// <summary>
        /// Driver ID to a lap that was recorded with a provisional time because the game's timing
        /// data had not caught up; it is replaced once the lap numbers match.
        /// </summary>
        Dictionary<int, int> lapTimesToConfirm;

        /// <summary>
        /// Clocks of the last Main packet, used to detect a session time or race time that goes
        /// backwards.
        /// </summary>
        int lastSessionTime;
        int lastRaceTime;
        /// <summary>
        /// Race time at the last Main packet without the green marshal flag; green is shown for
        /// 5000 ms from that point.
        /// </summary>
        int lastGreenFlagchange;

        /// <summary>
        /// True from Reset_All_Data until ProcessMain finishes the session setup, so it both
        /// triggers that one-time setup and stops repeated clears.
        /// </summary>
        bool isReset;
        /// <summary>
        /// Set only at the end of ProcessMain and cleared by DoStuff after every packet, so the
        /// update event fires at most once per accepted Main packet.
        /// </summary>
        bool refreshLCD;

        string Session;
        double TrackSize;
        bool offLine;
        bool hasLapTimes;
        int sectorCount;

        Sim_ID simID = Sim_ID.WF_2;
        SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// -1 until the first completed session setup, then the player's participant index.
        /// </summary>
        int playerIndex = -1;
        /// <summary>
        /// Null after a reset, so the first Main packet seeds the assist levels without raising
        /// change events.
        /// </summary>
        LastValues lastValues;
        /// <summary>
        /// Starts true and becomes false only when a Main packet runs to the end of ProcessMain;
        /// every early exit sets it back to true.
        /// </summary>
        bool isPaused;

        /// <summary>
        /// Blocks the calling thread for the whole life of the sim process, and clears
        /// GlobalSimData with one sector once the process is gone.
        /// </summary>
        public WF_2(List<string> ProcessNames) {
            isReset = false;
            refreshLCD = false;
            isPaused = true;

            // Must run before the loop, because the pending lap, sector and position dictionaries
            // stay null until Reset_All_Data creates them; isReset is still false here, so the
            // reset is not skipped.
            Reset_All_Data();

            // Environment.TickCount is in milliseconds and is refreshed after every packet
            // handled, whether or not DoStuff used it.
            int lastUDPData = System.Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID)) {
                simTickUtil.NewTickSleep();

                List<byte[]> receivedDataList = Receive.GetData();
                if (receivedDataList == null) {
                    // Only after 2000 ms of silence while unpaused does the state switch to
                    // Paused; for example, with the last packet at tick 10000, the first empty
                    // poll at 12001 or later pauses it.
                    if (!isPaused && lastUDPData + 2000 < System.Environment.TickCount) {
                        isPaused = true;
                        if (GlobalData.ConnectionInfo != ConnectionState.Paused) {
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    // Sleeps briefly when nothing arrived, so polling does not spin the CPU.
                    System.Threading.Thread.Sleep(1);
                    continue;
                }

                // DoStuff catches its own exceptions, so this handler mostly covers the
                // connection-state calls; an exception here drops the rest of the current batch.
                try {
                    foreach (byte[] receiveBytes in receivedDataList) {
                        DoStuff(receiveBytes);
                        // The connection state follows whatever isPaused DoStuff left after each
                        // packet, and is set only when it differs from the current state.
                        if (isPaused) {
                            if (GlobalData.ConnectionInfo != ConnectionState.Paused) {
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        } else {
                            if (GlobalData.ConnectionInfo != ConnectionState.Connected) {
                                GlobalData.SetConnectionState(ConnectionState.Connected);
                            }
                        }

                        // Any packet, even one DoStuff rejects by signature or status, resets the
                        // silence timer.
                        lastUDPData = System.Environment.TickCount;
                    }
                } catch (System.Exception e) {
                    QuavaVex.Services.ErrorInformer.AddMessageWithTrace("Exception: " + e.Message, "WF_2 Line 98");
                }
            }

            GlobalSimData.Clear(1, false);
        }

        /// <summary>
        /// Parses just the header first to learn the packet type and status, then parses the whole
        /// datagram again as the matching structure.
        /// </summary>
        void DoStuff(byte[] receiveBytes) {
            if (receiveBytes == null) {
                return;
            }

            try {
                header = ByteCaster.GetStructure<Header>(receiveBytes);

                // Datagrams whose signature field does not match are dropped without touching the
                // pause state or any cached packet.
                if (header.signature != 1869769584) {
                    return;
                }

                // Either clock running backwards between Main packets means a new session or a
                // restart, so all cached packets, pending laps and driver data are dropped.
                // Reset_All_Data returns early while isReset is still set, so repeated rewinds
                // before the next accepted Main packet clear only once.
                if (header.packetType == PacketType.PACKET_TYPE_MAIN && (header.sessionTime < lastSessionTime || header.raceTime < lastRaceTime)) {
                    Reset_All_Data();
                }

                // The clocks are stored after the rewind check so the next Main packet compares
                // against this one; storing them first would hide every rewind.
                if (header.packetType == PacketType.PACKET_TYPE_MAIN) {
                    lastSessionTime = header.sessionTime;
                    lastRaceTime = header.raceTime;
                }

                // Each of these states sets isPaused and returns before dispatch, so no cached
                // packet is updated while the game is not in a live race; the Main clocks above
                // are still stored.
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_PAUSED)) {
                    isPaused = true;
                    return;
                }
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_REPLAY)) {
                    isPaused = true;
                    return;
                }
                if (header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_SPECTATE)) {
                    isPaused = true;
                    return;
                }
                if (!header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_IN_RACE)) {
                    isPaused = true;
                    return;
                }
                // Once a cached Main packet shows GAME_MODE_OTHER, every other packet type is
                // ignored; Main itself still gets through, so a change of mode is seen.
                if (header.packetType != PacketType.PACKET_TYPE_MAIN && isValidmain && main.session.gameMode == GameMode.GAME_MODE_OTHER) {
                    return;
                }

                // Each case overwrites the cache, marks it valid and then processes it; packet
                // types not listed here pass through with no effect.
                switch (header.packetType) {
                    case PacketType.PACKET_TYPE_MAIN:
                        main = ByteCaster.GetStructure<Main>(receiveBytes);
                        isValidmain = true;
                        ProcessMain();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_DAMAGE:
                        participantsDamage = ByteCaster.GetStructure<ParticipantsDamage>(receiveBytes);
                        isValidparticipantsDamage = true;
                        ProcessParticipantsDamage();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_INFO:
                        participantsInfo = ByteCaster.GetStructure<ParticipantsInfo>(receiveBytes);
                        isValidparticipantsInfo = true;
                        ProcessParticipantsInfo();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_LEADERBOARD:
                        participantsLeaderboard = ByteCaster.GetStructure<ParticipantsLeaderboard>(receiveBytes);
                        isValidparticipantsLeaderboard = true;
                        ProcessParticipantsLeaderboard();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_MOTION:
                        participantsMotion = ByteCaster.GetStructure<ParticipantsMotion>(receiveBytes);
                        isValidparticipantsMotion = true;
                        ProcessParticipantsMotion();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING:
                        participantsTiming = ByteCaster.GetStructure<ParticipantsTiming>(receiveBytes);
                        isValidparticipantsTiming = true;
                        ProcessParticipantsTiming();
                        break;
                    case PacketType.PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS:
                        participantsTimingSectors = ByteCaster.GetStructure<ParticipantsTimingSectors>(receiveBytes);
                        isValidparticipantsTimingSectors = true;
                        ProcessParticipantsTimingSectors();
                        break;
                }

                // Only ProcessMain sets this flag, so leaderboard, timing and sector packets
                // change the shared data without raising the update event themselves.
                if (refreshLCD) {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;
            } catch (System.Exception e) {
                // If an exception is thrown after ProcessMain set refreshLCD, the flag stays set
                // and the next packet that completes raises the update.
                QuavaVex.Services.ErrorInformer.AddMessageWithTrace("Exception: " + e.Message, "WF_2 Line 235");
            }
        }

        /// <summary>
        /// Either of the two player flags missing sets isPaused and returns before the setup block,
        /// so the setup waits for the next Main packet that passes them.
        /// </summary>
        void ProcessMain() {
            if (!main.playerStatusFlags.HasFlag(PlayerStatusFlags.PLAYER_STATUS_IN_RACE)) {
                isPaused = true;
                return;
            }
            if (!main.playerStatusFlags.HasFlag(PlayerStatusFlags.PLAYER_STATUS_PHYSICS_RUNNING)) {
                isPaused = true;
                return;
            }

            // Runs once after each reset: it sets the session type, sectors, race length and
            // player identity, then clears isReset.
            if (isReset) {
                // Leaving isReset true here means the setup is tried again on every later Main
                // packet until the mode changes.
                if (main.session.gameMode == GameMode.GAME_MODE_OTHER) {
                    isPaused = true;
                    return;
                }

                // offLine is only ever set to true here and is cleared by Reset_All_Data, so it
                // records whether the first set-up session had neither multiplayer flag.
                if (!header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_MULTIPLAYER_CLIENT) &&
                    !header.statusFlags.HasFlag(GameStatusFlags.GAME_STATUS_MULTIPLAYER_SERVER)) {
                    offLine = true;
                }

                // Only race mode has lap timing; in the other modes the later timing and sector
                // handlers do no lap or sector work.
                if (main.session.gameMode == GameMode.GAME_MODE_RACE) {
                    hasLapTimes = true;
                    Session = "Banger";
                }
                else if (main.session.gameMode == GameMode.GAME_MODE_DEATHMATCH) {
                    hasLapTimes = false;
                    Session = "Deathmatch";
                }
                else if (main.session.gameMode == GameMode.GAME_MODE_LAST_MAN_STANDING) {
                    hasLapTimes = false;
                    Session = "LastManStanding";
                }
                else {
                    hasLapTimes = false;
                    Session = "Unknown";
                }

                TrackSize = main.session.trackLength;
                // Builds sector start distances from the track length. For example, TrackSize 1000
                // with sectorFract1 1.5 and sectorFract2 3.5 gives [0, 300, 700]. A boundary that
                // is not greater than the one before it is stored as -1, and any index past 2
                // stays -1 because only the first two fractions are read.
                if (main.session.sectorCount > 0 && hasLapTimes) {
                    sectorCount = main.session.sectorCount;
                    int[] sectorFractions = new int[main.session.sectorCount];
                    sectorFractions[0] = 0;

                    for (int i = 1; i < sectorFractions.Length; i++) {
                        int sectorFraction = -1;

                        if (i == 1) {
                            // Convert.ToInt32 rounds to the nearest whole number rather than
                            // truncating, with halves going to the even number.
                            sectorFraction = System.Convert.ToInt32(TrackSize * main.session.sectorFract1  / 5); //has value of 0 - 5, so denominator
                        }
                        else if (i == 2) {
                            sectorFraction = System.Convert.ToInt32(TrackSize * main.session.sectorFract2 / 5);
                        }

                        if (sectorFraction > sectorFractions[i - 1]) {
                            sectorFractions[i] = sectorFraction;
                        }
                        else {
                            sectorFractions[i] = -1;
                        }
                    }

                    GlobalSimData.Clear(main.session.sectorCount, true, sectorFractions);
                }
                else {
                    // With no sectors, or a mode without laps, the data is cleared as a single
                    // sector and no sector changes are ever queued.
                    sectorCount = 0;
                    GlobalSimData.Clear(1, true);
                }

                // Only the part of carId before the first ':' is passed on; without a colon the
                // whole string is used.
                string[] carNameArray = main.participantPlayerInfo.carId.Split(':');
                if (offLine) {
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), carNameArray[0], main.session.trackId, Session, "offline", false);
                }
                else {
                    GlobalSimData.CarTrackSessionChange(simID.ToString(), carNameArray[0], main.session.trackId, Session, "online_v2", false);
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Track, main.session.trackName);

                playerIndex = main.participantPlayerInfo.participantIndex;
                // The player is added with lapCurrent - 1, the same completed-lap count
                // ProcessParticipantsInfo uses for other drivers.
                GlobalSimData.AddDriver(playerIndex, main.participantPlayerLeaderboard.lapCurrent - 1, main.session.trackLength);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Car, main.participantPlayerInfo.carName);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Name, main.participantPlayerInfo.playerName);
                GlobalSimData.AddorUpdate_Drivers_InfoDict(playerIndex, KeyShort.Car, main.participantPlayerInfo.carName);

                GlobalSimData.SetPlayerID(playerIndex);
                GlobalSimData.SetMaxRPM(main.carPlayer.engine.rpmMax);
                GlobalSimData.SetMaxGear(main.carPlayer.driveline.gearMax);
                // Race mode is measured in laps; other modes use eventLength multiplied by 1000
                // and tagged as milliseconds, so 300 becomes 300000 ms.
                if (main.session.gameMode == GameMode.GAME_MODE_RACE) {
                    GlobalSimData.SetRaceLength(new RaceLength(main.session.laps));
                }
                else {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(main.session.eventLength * 1000, false, 3, false, TimeType.Milliseconds)));
                }

                isReset = false;
            }

            // Time left is the event length in milliseconds minus race time; for example,
            // eventLength 300 and raceTime 120000 give 180000 ms, and the value can go below zero
            // after the event length.
            if (main.session.gameMode == GameMode.GAME_MODE_DEATHMATCH || main.session.gameMode == GameMode.GAME_MODE_LAST_MAN_STANDING) {
                GlobalSimData.UpdateTimeLeft(new CustomTimes((main.session.eventLength * 1000) - main.header.raceTime, false, 3, false, TimeType.Milliseconds));
            }
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(main.header.sessionTime, false, 3, false, TimeType.Milliseconds));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomInt((int)main.participantPlayerLeaderboard.health));
            // Health goes out twice: as a whole number, and divided by 100 as a bar fraction, so
            // 75 becomes 0.75.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, main.participantPlayerLeaderboard.health / 100.0);

            // Green shows only for the first 5000 ms after the flag appears. If it was last absent
            // at race time 60000, it shows until 64999 and is off from 65000 on. If green is
            // present from the first packet after a reset, the stored time is 0, so it shows only
            // while race time is under 5000.
            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_GREEN)) {
                if (main.header.raceTime - lastGreenFlagchange < 5000) { //5 seconds
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }
            }
            else {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                // Recording the time on every packet without green means the 5000 ms window starts
                // from the last packet before green came back.
                lastGreenFlagchange = main.header.raceTime;
            }

            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_BLUE)) {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }

            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_LASTLAP)) {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }

            if (main.marshalFlagsPlayer.HasFlag(MarshalFlags.MARSHAL_FLAGS_FINISH)) {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }

            GlobalSimData.UpdateSpeedMeterPerSecond(main.carPlayer.driveline.speed);
            GlobalSimData.UpdateGear(main.carPlayer.driveline.gear - 1);
            GlobalSimData.UpdateRPM(main.carPlayer.engine.rpm);

            // The over-speed LED lights when rpm is strictly above rpmRedline.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, main.carPlayer.engine.rpmRedline < main.carPlayer.engine.rpm);

            GlobalSimData.UpdateTemperatureKelvin(KeyShort.WaterTemp, main.carPlayer.engine.tempWater);
            GlobalSimData.UpdatePressure(KeyShort.OilPress, Unit_Pressure.kPa, main.carPlayer.engine.pressureOil);

            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_ABS_ACTIVE)) {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, true);
            }
            else {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, false);
            }

            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_TCS_ACTIVE)) {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, true);
            }
            else {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, false);
            }

            if (main.carPlayer.assists.flags.HasFlag(AssistFlags.ASSIST_FLAGS_ESC_ACTIVE)) {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, true);
            }
            else {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ESP_Active, false);
            }

            // After the first Main packet, each assist level is pushed and its change event raised
            // only when it differs from the stored value; the first Main packet after a reset just
            // stores and publishes the three levels.
            if (lastValues != null) {
                if (lastValues.ABS != main.carPlayer.assists.levelAbs) {
                    lastValues.ABS = main.carPlayer.assists.levelAbs;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt((byte)lastValues.ABS));
                    GlobalSimData.ABSChange();
                }

                if (lastValues.TC != main.carPlayer.assists.levelTcs) {
                    lastValues.TC = main.carPlayer.assists.levelTcs;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt((byte)lastValues.TC));
                    GlobalSimData.TCChange();
                }

                if (lastValues.StbltyAss != main.carPlayer.assists.levelEsc) {
                    lastValues.StbltyAss = main.carPlayer.assists.levelEsc;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt((byte)main.carPlayer.assists.levelEsc));
                    GlobalSimData.StabilityAssistChange();
                }
            }
            else {
                lastValues = new LastValues();

                lastValues.ABS = main.carPlayer.assists.levelAbs;
                lastValues.TC = main.carPlayer.assists.levelTcs;
                lastValues.StbltyAss = main.carPlayer.assists.levelEsc;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt((byte)main.carPlayer.assists.levelAbs));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt((byte)main.carPlayer.assists.levelTcs));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomInt((byte)main.carPlayer.assists.levelEsc));
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, main.carPlayer.input.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, main.carPlayer.input.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, main.carPlayer.input.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, main.carPlayer.input.steering);

            // Tyres 0 to 3 map onto four consecutive KeyShort values from Tire_Left_Front_Inner.
            // Inner temperature is preferred and tread temperature is the fallback. When neither
            // is positive, that tyre gets no update and keeps its previous value.
            for (byte i = 0; i < 4; i++) {
                int tireID = i;
                KeyShort tempKey = (KeyShort)(KeyShort.Tire_Left_Front_Inner + i); // This is why it's so important that the KeyShorts for the tires be ordered how they are!
                if (main.carPlayer.tires[tireID].temperatureInner > 0) {
                    GlobalSimData.UpdateTemperatureKelvin(tempKey, main.carPlayer.tires[tireID].temperatureInner);
                }
                else if (main.carPlayer.tires[tireID].temperatureTread > 0) {
                    GlobalSimData.UpdateTemperatureKelvin(tempKey, main.carPlayer.tires[tireID].temperatureTread);
                }
            }

            // Passes road speed and all four tyre rotation rates together so GlobalSimData can
            // compare them for lock-ups.
            GlobalSimData.WheelLockups(main.carPlayer.driveline.speed, main.carPlayer.tires[0].rps, main.carPlayer.tires[1].rps, main.carPlayer.tires[2].rps, main.carPlayer.tires[3].rps);

            // Reached only when every early exit above was passed, which is what makes the
            // connection show as Connected and raises the update event.
            isPaused = false;
            refreshLCD = true;
        }

        /// <summary>
        /// Damage packets are still cached and marked valid, but nothing reads them.
        /// </summary>
        void ProcessParticipantsDamage() {
            // We don't process it
        }

        /// <summary>
        /// Adds drivers not yet known, reading lapCurrent from the cached leaderboard and track
        /// length from the cached Main, so info packets that arrive before both are dropped and a
        /// later info packet must add the drivers.
        /// </summary>
        void ProcessParticipantsInfo() {
            if (!isValidparticipantsLeaderboard) {
                return;
            }
            if (!isValidmain) {
                return;
            }

            ICollection<int> driverIDs = GlobalSimData.GetDriverIDs();
            for (int i = 0; i < participantsInfo.participantsInfo.Length; i++) {
                // The index is range-checked against the info array and then also used to index
                // the leaderboard array.
                if (participantsInfo.participantsInfo[i].participantIndex < participantsInfo.participantsInfo.Length &&
                    participantsInfo.participantsInfo[i].participantIndex >= 0) {

                    int participantIndex = participantsInfo.participantsInfo[i].participantIndex;
                    // Known drivers are skipped, so each driver's name and car are set only once
                    // per reset.
                    if (driverIDs.Contains(participantIndex)) {
                        continue;
                    }

                    string sCar = participantsInfo.participantsInfo[i].carName;
                    string sName = participantsInfo.participantsInfo[i].playerName;
                    GlobalSimData.AddDriver(participantIndex, participantsLeaderboard.participantsLeaderboard[participantIndex].lapCurrent - 1, main.session.trackLength);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(participantIndex, KeyShort.Name, sName);
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(participantIndex, KeyShort.Car, sCar);
                }
            }
        }

        /// <summary>
        /// Rebuilds both position maps on every packet, records each driver's first change out of
        /// racing status as a finish, and queues completed laps for the timing handler.
        /// </summary>
        void ProcessParticipantsLeaderboard() {
            posDictionary.Clear();
            overallPosDictionary.Clear();

            foreach (int driverID in GlobalSimData.GetDriverIDs()) {
                // Check that we got our driver in the dictionary
                if (driverID < 0 || driverID >= participantsLeaderboard.participantsLeaderboard.Length) {
                    continue;
                }
                // Check that driver status is not unused or none
                if (participantsLeaderboard.participantsLeaderboard[driverID].status == Status.STATUS_UNUSED ||
                    participantsLeaderboard.participantsLeaderboard[driverID].status == Status.STATUS_NONE) {
                    continue;
                }

                // Every active driver goes into the overall map, whether racing or not.
                overallPosDictionary[(int)participantsLeaderboard.participantsLeaderboard[driverID].position] = driverID;
                // Any status other than racing counts as done; the finish state is set only the
                // first time it is seen.
                if (participantsLeaderboard.participantsLeaderboard[driverID].status != Status.STATUS_RACING) {
                    if (GlobalSimData.GetDriversFinishedState(driverID) == false) {
                        // Driver just finished
                        string finState;
                        // A successful finish queues lapCurrent as the final lap and drops any
                        // pending sector, because the lap record now covers it.
                        if (participantsLeaderboard.participantsLeaderboard[driverID].status == Status.STATUS_FINISH_SUCCESS) {
                            finState = "Fin";
                            if (hasLapTimes) {
                                lapTimesToAdd[driverID] = (int)participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent;
                                if (sectorTimesToAdd.ContainsKey(driverID)) {
                                    sectorTimesToAdd.Remove(driverID);
                                }
                            }
                        }
                        else if (participantsLeaderboard.participantsLeaderboard[driverID].status == Status.STATUS_FINISH_ELIMINATED) {
                            finState = "K.O";
                        }
                        else if (participantsLeaderboard.participantsLeaderboard[driverID].status == Status.STATUS_DNF_DQ) {
                            finState = "DSQ";
                        }
                        else {
                            finState = "DNF";
                        }

                        GlobalSimData.SetDriversFinishedState(driverID, finState);
                    }

                    // The race-style position map holds only drivers who are no longer racing.
                    posDictionary[driverID] = (int)participantsLeaderboard.participantsLeaderboard[driverID].position;
                }
                else {
                    // Driver is racing
                    if (hasLapTimes) {
                        // A lap ends when the stored lap count differs from lapCurrent. For
                        // example, a stored 3 and lapCurrent 4 queue lap 3. The same value is
                        // queued again on each packet until GlobalSimData's count catches up, and
                        // nothing is queued while lapCurrent is 1.
                        if (GlobalSimData.GetDriversLapCount(driverID) != participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent) {
                            if (participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent > 1) {
                                lapTimesToAdd[driverID] = participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent - 1;
                                if (sectorTimesToAdd.ContainsKey(driverID)) { sectorTimesToAdd.Remove(driverID); }
                            }
                        }
                    }
                }
            }

            // Race mode ranks by the finished drivers' positions and then computes gaps; other
            // modes use the game's overall positions directly.
            if (main.session.gameMode == GameMode.GAME_MODE_RACE) {
                GlobalSimData.UpdatePositionsRaceStyle(posDictionary);
                GlobalSimData.UpdateGapsRaceStyle();
            }
            else {
                GlobalSimData.UpdatePositionsOverallAbsolut(overallPosDictionary);
            }
        }

        /// <summary>
        /// Motion packets are cached and marked valid but not used.
        /// </summary>
        void ProcessParticipantsMotion() {
            // We don't process it right now
        }

        void ProcessParticipantsTiming() {
            // Comparing with the cached leaderboard's race time keeps the lap numbers read from
            // that leaderboard from getting ahead of this timing data.
            if (participantsTiming.header.raceTime < participantsLeaderboard.header.raceTime) //sometimes this packet is running slightly slower
            {
                return;
            }

            foreach (int driverID in GlobalSimData.GetDriverIDs()) {
                if (driverID < 0 || driverID >= participantsTiming.participantsTiming.Length) {
                    continue;
                }

                // Finished drivers only have their last queued or provisional lap handled; their
                // running lap time is no longer updated.
                if (GlobalSimData.GetDriversFinishedState(driverID) == true) {
                    if (lapTimesToAdd.ContainsKey(driverID)) {
                        // When lapNumTimingData differs from lapCurrent, the game's last-lap time
                        // is not for this lap yet, so the running time from GlobalSimData is
                        // recorded as Unconfirmed and the lap number moves to lapTimesToConfirm.
                        if (participantsLeaderboard.participantsLeaderboard[driverID].lapNumTimingData != participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent) {
                            CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                            GlobalSimData.AddLap(driverID, currentTime, lapTimesToAdd[driverID], Confirmed.Unconfirmed);
                            lapTimesToConfirm[driverID] = lapTimesToAdd[driverID];
                        }
                        else {
                            // When the numbers match, lapTimeLast is used if it is positive, and
                            // otherwise the running time is used; either way the lap is recorded
                            // as confirmed.
                            if (participantsTiming.participantsTiming[driverID].lapTimeLast > 0) {
                                GlobalSimData.AddLap(driverID, new CustomTimes(participantsTiming.participantsTiming[driverID].lapTimeLast, false, 3, false, TimeType.Milliseconds), lapTimesToAdd[driverID], Confirmed.LapAndFinalSectorConfirmed);
                            }
                            else {
                                CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                                GlobalSimData.AddLap(driverID, currentTime, lapTimesToAdd[driverID], Confirmed.LapAndFinalSectorConfirmed);
                            }
                        }

                        // Removing the entry in both branches means each queued lap is added
                        // exactly once.
                        lapTimesToAdd.Remove(driverID);
                    }
                    else if (lapTimesToConfirm.ContainsKey(driverID)) {
                        if (participantsLeaderboard.participantsLeaderboard[driverID].lapNumTimingData == participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent) {
                            if (participantsTiming.participantsTiming[driverID].lapTimeLast > 0) {
                                GlobalSimData.iRacingReplaceLap(driverID, new CustomTimes(participantsTiming.participantsTiming[driverID].lapTimeLast, false, 3, false, TimeType.Milliseconds), lapTimesToConfirm[driverID]);
                            }
                            else {
                                CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                                GlobalSimData.iRacingReplaceLap(driverID, currentTime, lapTimesToConfirm[driverID]);
                            }

                            lapTimesToConfirm.Remove(driverID);
                        }
                    }
                }
                else {
                    uint lapTime = participantsTiming.participantsTiming[driverID].lapTimeCurrent;
                    float lapProgress = participantsTiming.participantsTiming[driverID].lapProgress;

                    // In modes without lap times, racing drivers get no update at all from this
                    // packet, not even a running lap time.
                    if (hasLapTimes) {
                        if (lapTimesToAdd.ContainsKey(driverID)) {
                            if (participantsLeaderboard.participantsLeaderboard[driverID].lapNumTimingData != participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent) {
                                CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                                GlobalSimData.AddLap(driverID, currentTime, lapTimesToAdd[driverID], Confirmed.Unconfirmed);
                                lapTimesToConfirm[driverID] = lapTimesToAdd[driverID];
                            }
                            else {
                                if (participantsTiming.participantsTiming[driverID].lapTimeLast > 0) {
                                    GlobalSimData.AddLap(driverID, new CustomTimes(participantsTiming.participantsTiming[driverID].lapTimeLast, false, 3, false, TimeType.Milliseconds), lapTimesToAdd[driverID], Confirmed.LapAndFinalSectorConfirmed);
                                }
                                else {
                                    CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                                    GlobalSimData.AddLap(driverID, currentTime, lapTimesToAdd[driverID], Confirmed.LapAndFinalSectorConfirmed);
                                }
                            }

                            lapTimesToAdd.Remove(driverID);
                        }
                        else if (lapTimesToConfirm.ContainsKey(driverID)) {
                            if (participantsLeaderboard.participantsLeaderboard[driverID].lapNumTimingData == participantsLeaderboard.participantsLeaderboard[driverID].lapCurrent) {
                                if (participantsTiming.participantsTiming[driverID].lapTimeLast > 0) {
                                    GlobalSimData.iRacingReplaceLap(driverID, new CustomTimes(participantsTiming.participantsTiming[driverID].lapTimeLast, false, 3, false, TimeType.Milliseconds), lapTimesToConfirm[driverID]);
                                }
                                else {
                                    CustomTimes currentTime = GlobalSimData.GetDriversLapTime(driverID, 0);
                                    GlobalSimData.iRacingReplaceLap(driverID, currentTime, lapTimesToConfirm[driverID]);
                                }

                                lapTimesToConfirm.Remove(driverID);
                            }
                        }

                        // The sector comes from lapProgress: above sectorFract2 is sector 3, above
                        // sectorFract1 is sector 2, and anything else is sector 1. For example,
                        // fractions 0.3 and 0.7 with progress 0.5 give sector 2.
                        int driverSector = GlobalSimData.GetDriversInSector(driverID);
                        int lastSector;
                        if (sectorCount > 1) {
                            if (lapProgress > main.session.sectorFract2) {
                                lastSector = 3;
                            }
                            else if (lapProgress > main.session.sectorFract1) {
                                lastSector = 2;
                            }
                            else {
                                lastSector = 1;
                            }
                        }
                        else {
                            lastSector = 1;
                        }

                        // Moving into sector 2 or 3 queues the sector just left (1 or 2). Moving
                        // back to sector 1 queues nothing, because the finished lap is handled
                        // through the lap queue.
                        if (lastSector != driverSector) {
                            if (lastSector > 1) {
                                sectorTimesToAdd[driverID] = lastSector - 1;
                            }
                        }

                        // The running lap time, detected sector and progress are pushed on every
                        // timing packet for each racing driver.
                        GlobalSimData.UpdateCurrentLapTime(driverID, new CustomTimes(lapTime, false, 3, false, TimeType.Milliseconds), lastSector, lapProgress);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same stale-packet check as the timing handler, then fills in only the sector
        /// times that the timing handler queued for drivers still racing.
        /// </summary>
        void ProcessParticipantsTimingSectors() {
            if (participantsTimingSectors.header.raceTime < participantsLeaderboard.header.raceTime) { //sometimes this packet is running slightly slower
                return;
            }

            if (hasLapTimes) {
                foreach (int driverID in GlobalSimData.GetDriverIDs()) {
                    if (driverID < 0 || driverID >= participantsTimingSectors.participantsTimingSectors.Length) {
                        continue;
                    }
                    if (GlobalSimData.GetDriversFinishedState(driverID) == true) {
                        continue;
                    }
                    if (sectorTimesToAdd.ContainsKey(driverID) == false) {
                        continue;
                    }

                    // An entry is removed only once the game reports a positive time for that
                    // sector, so a zero time leaves it queued for the next sectors packet; only
                    // sectors 1 and 2 are ever queued.
                    if (sectorTimesToAdd[driverID] == 1) {
                        if (participantsTimingSectors.participantsTimingSectors[driverID].sectorTimeCurrentLap1 > 0) {
                            GlobalSimData.AddCurrentSector(driverID, new CustomTimes(participantsTimingSectors.participantsTimingSectors[driverID].sectorTimeCurrentLap1, false, 3, false, TimeType.Milliseconds), 1);
                            sectorTimesToAdd.Remove(driverID);
                        }
                    }
                    else if (sectorTimesToAdd[driverID] == 2) {
                        if (participantsTimingSectors.participantsTimingSectors[driverID].sectorTimeCurrentLap2 > 0) {
                            GlobalSimData.AddCurrentSector(driverID, new CustomTimes(participantsTimingSectors.participantsTimingSectors[driverID].sectorTimeCurrentLap2, false, 3, false, TimeType.Milliseconds), 2);
                            sectorTimesToAdd.Remove(driverID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The isReset guard makes repeated calls before the next session setup do nothing.
        /// Otherwise it clears GlobalSimData as one sector and invalidates every cached packet. It
        /// also sets isReset, so the next accepted Main packet runs the session setup.
        /// </summary>
        void Reset_All_Data() {
            if (isReset) {
                return;
            }

            GlobalSimData.Clear(1, true);
            isValidmain = false;
            isValidparticipantsDamage = false;
            isValidparticipantsInfo = false;
            isValidparticipantsLeaderboard = false;
            isValidparticipantsMotion = false;
            isValidparticipantsTiming = false;
            isValidparticipantsTimingSectors = false;
            // Zeroing the clocks means the first Main packet after a reset is not taken as another
            // rewind unless its times are negative.
            lastRaceTime = 0;
            lastSessionTime = 0;
            lastGreenFlagchange = 0;
            // The pending and position maps are replaced with new instances rather than cleared,
            // so nothing left over from the old session can be read.
            sectorTimesToAdd = new Dictionary<int, int>();
            lapTimesToAdd = new Dictionary<int, int>();
            lapTimesToConfirm = new Dictionary<int, int>();
            posDictionary = new Dictionary<int, int>();
            overallPosDictionary = new ConcurrentDictionary<int, int>();
            // With lastValues null, the next Main packet publishes the assist levels without
            // firing the change events.
            lastValues = null;
            playerIndex = -1;
            TrackSize = 0;
            Session = "Unknown";
            offLine = false;
            hasLapTimes = false;
            sectorCount = 0;

            isReset = true;
        }

        /// <summary>
        /// Assist levels from the previous Main packet, compared field by field to detect changes.
        /// </summary>
        class LastValues {
            public AssistLevel ABS;
            public AssistLevel TC;
            public AssistLevel StbltyAss;
        }
    }
}
