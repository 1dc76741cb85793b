/*
 * Runs a blocking receive loop for F1 2020 UDP telemetry and republishes the player car's state
 * through GlobalSimData. The constructor keeps pulling datagram batches from Receive.GetData while
 * SimConnect.SimRunning reports the game alive, and hands each datagram to DoStuff. DoStuff reads
 * the header, drops anything whose packet format is not 2020, resets on a new session UID, and
 * decodes motion, session, lap, telemetry and status packets into the matching "New" fields. After
 * each of the motion, lap, telemetry and status packets, ProcessPackageEveryFrame publishes flags,
 * LEDs, gear, RPM, pedals and wheel data, but only once those four packets share one frame
 * identifier. It also sets refreshLCD so DoStuff raises OnSimDataUpdated after its session and
 * player index checks pass.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    using CarCoordinates = CoordinateSystem.CarCoordinates;

    /// <summary>
    /// Holds the most recent packet of each used kind, so one frame's data can be combined across
    /// several datagrams.
    /// </summary>
    public class F1_2020
    {

        /// <summary>
        /// Latest decoded packets of each kind; each stays null until its first packet arrives, and
        /// ProcessPackageEveryFrame does nothing while any of the four per-frame ones is null.
        /// </summary>
        private F12020UDPFormat.PacketMotionDataNew packetMotionDataNew = null;
        private F12020UDPFormat.PacketSessionDataNew packetSessionDataNew = null;
        private F12020UDPFormat.PacketLapDataNew packetLapDataNew = null;
        private F12020UDPFormat.PacketCarTelemetryDataNew packetCarTelemetryDataNew = null;
        private F12020UDPFormat.PacketCarStatusDataNew packetCarStatusDataNew = null;
        /// <summary>
        /// Set by ProcessPacketSessionDataNew to the same object as packetSessionDataNew, and
        /// compared against it for session type, track and formula in DoStuff.
        /// </summary>
        private F12020UDPFormat.PacketSessionDataNew lastPacketSessionDataNew = null;
        private F12020UDPFormat.PacketHeader header = new F12020UDPFormat.PacketHeader();

        /// <summary>
        /// Header of the previously accepted packet; its session UID is compared with each new
        /// header to decide on a full reset.
        /// </summary>
        private F12020UDPFormat.PacketHeader headerOld;
        private Sim_ID simID = Sim_ID.F1_2020;
        /// <summary>
        /// OSP is latched on while the rev lights read above 94 percent, and OSPCount counts the
        /// zero-percent frames seen before the latch is dropped.
        /// </summary>
        private bool OSP = false;
        private int OSPCount = 0;
        /// <summary>
        /// Set by a successful ProcessPackageEveryFrame and consumed and cleared in DoStuff, so at
        /// most one update event is raised per datagram.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// Does not return until SimRunning reports false, so the thread that constructs this
        /// object is occupied for the whole time the game runs.
        /// </summary>
        public F1_2020(List<string> ProcessNames)
        {
            // Starts true, goes false as soon as any datagram is handled, and goes back to true
            // after 2000 ms of silence.
            bool noDataReceivedOnStart = true;
            int lastTickTime = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                List<byte[]> data = Receive.GetData();
                if (data == null)
                {
                    if (!noDataReceivedOnStart)
                    {
                        // Example: with the last datagram at tick 10000, the flag goes back to
                        // true on the first empty poll after tick 12000.
                        if (lastTickTime + 2000 < Environment.TickCount)
                        {
                            noDataReceivedOnStart = true;
                        }
                    }
                    // Yields for about a millisecond between empty polls so the loop does not spin
                    // at full CPU.
                    Thread.Sleep(1);
                }
                else
                {
                    // The try wraps the whole foreach, so an exception escaping DoStuff skips the
                    // rest of that batch, and the exception is swallowed.
                    try
                    {
                        foreach (var receiveBytes in data)
                        {
                            DoStuff(receiveBytes);
                            // Refreshed per datagram, which makes the 2000 ms silence timer count
                            // from the last datagram handled.
                            lastTickTime = Environment.TickCount;
                            noDataReceivedOnStart = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Processes one datagram end to end: header validation, session-change detection, decoding
        /// by packet id, then the guards that decide whether listeners are notified.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }
            try
            {
                // The header is read first because every packet type starts with it, and its id
                // selects which full structure the same bytes are read as.
                header = receiveBytes.GetStructure<F12020UDPFormat.PacketHeader>();

                // Packets from any other format setting are ignored completely, including for
                // session tracking.
                if (header.m_packetFormat != 2020)
                {
                    return;
                }

                // A changed session UID triggers a full reset, which also clears GlobalSimData
                // before the new session's packets are stored.
                if (header.m_sessionUID != headerOld.m_sessionUID)
                {
                    Reset_All_Data();
                }

                // Updated before the switch, so the next datagram is compared against this
                // packet's session UID even if decoding below throws.
                headerOld = header;

                // Motion, lap, telemetry and status packets each try to publish a frame; session
                // packets only record history; the remaining ids are accepted without decoding.
                switch (header.m_packetId)
                {
                    case F12020UDPFormat.PacketType.Motion:
                        F12020UDPFormat.PacketMotionData packetMotionData = receiveBytes.GetStructure<F12020UDPFormat.PacketMotionData>();
                        packetMotionDataNew = F12020UDPFormat.ToPacketMotionDataNew(packetMotionData);
                        ProcessPackageEveryFrame();
                        break;

                    case F12020UDPFormat.PacketType.Session:
                        F12020UDPFormat.SessionData packetSessionData = receiveBytes.GetStructure<F12020UDPFormat.SessionData>();
                        packetSessionDataNew = F12020UDPFormat.ToSessionDataNew(packetSessionData);
                        ProcessPacketSessionDataNew();
                        break;

                    case F12020UDPFormat.PacketType.Lap_Data:
                        F12020UDPFormat.PacketLapData packetLapData = receiveBytes.GetStructure<F12020UDPFormat.PacketLapData>();
                        packetLapDataNew = F12020UDPFormat.ToPacketLapDataNew(packetLapData);
                        ProcessPackageEveryFrame();
                        break;

                    // Returns rather than breaks, so an event packet never reaches the checks
                    // below and never raises the update event.
                    case F12020UDPFormat.PacketType.Event:
                        // no extra data interest atm
                        return;

                    case F12020UDPFormat.PacketType.Participants:
                        // no extra data interest atm
                        break;

                    case F12020UDPFormat.PacketType.Car_Setups:
                        // no extra data interest atm
                        break;

                    case F12020UDPFormat.PacketType.Car_Telemetry:
                        F12020UDPFormat.PacketCarTelemetryData packetCarTelemetryData = receiveBytes.GetStructure<F12020UDPFormat.PacketCarTelemetryData>();
                        packetCarTelemetryDataNew = F12020UDPFormat.ToPacketCarTelemetryDataNew(packetCarTelemetryData);
                        ProcessPackageEveryFrame();
                        break;

                    case F12020UDPFormat.PacketType.Car_Status:
                        F12020UDPFormat.PacketCarStatusData packetCarStatusData = receiveBytes.GetStructure<F12020UDPFormat.PacketCarStatusData>();
                        packetCarStatusDataNew = F12020UDPFormat.ToPacketCarStatusDataNew(packetCarStatusData);
                        ProcessPackageEveryFrame();
                        break;

                    case F12020UDPFormat.PacketType.Final_Classification:
                        // no extra data interest atm
                        break;

                    case F12020UDPFormat.PacketType.Lobby_Info:
                        // no extra data interest atm
                        break;
                }
                // Until a session packet with a known session type and a status packet have been
                // stored, refreshLCD may be set but no update event is raised; it stays set until
                // a later datagram passes these checks.
                if (packetSessionDataNew == null)
                {
                    return;
                }
                if (packetSessionDataNew.m_sessionType == F12020UDPFormat.SessionType.Unknown)
                {
                    return;
                }

                if (packetCarStatusDataNew == null)
                {
                    return;
                }
                // Keeps the player car index within the status array before anything is published
                // for that car.
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                {
                    return;
                }

                // If session type, track or formula differ from lastPacketSessionDataNew, a
                // partial reset clears OSP and sets car dimensions but keeps the stored packets.
                if (lastPacketSessionDataNew != null)
                {
                    if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType ||
                        packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId ||
                        packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                    {
                        Reset_All_Data(false);
                    }
                }

                // Fires only when this or an earlier datagram completed a frame, then clears the
                // flag so the next event waits for another completed frame.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;

            }
            catch (Exception ex)
            {
                // Exceptions are handed to ErrorInformer instead of propagating, so a malformed
                // datagram never stops the receive loop.
                QuavaVex.Services.ErrorInformer.AddException(ex);
            }
        }

        /// <summary>
        /// Publishes one frame of player data; each packet's own header supplies the player index
        /// used to read that packet's arrays.
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            if (packetSessionDataNew == null)
            {
                return;
            }
            if (packetCarTelemetryDataNew == null || packetCarStatusDataNew == null || packetMotionDataNew == null || packetLapDataNew == null)
            {
                return;
            }

            // Example: telemetry, status and motion at frame 500 with lap data still at 499
            // publish nothing; the lap packet for 500 completes the set and publishes.
            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier &&
                packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetMotionDataNew.m_header.m_frameIdentifier &&
                packetCarTelemetryDataNew.m_header.m_frameIdentifier == packetLapDataNew.m_header.m_frameIdentifier)
            {
                // In time trial, OSQ sessions, or while in a pit state with speed at or below
                // zero, both side indicators are forced off instead of running the proximity
                // check.
                if (packetSessionDataNew.m_sessionType == F12020UDPFormat.SessionType.TT || packetSessionDataNew.m_sessionType == F12020UDPFormat.SessionType.OSQ || (packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0))
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRight();
                }

                // Each FIA flag entry is written every frame, true only for the one colour
                // matching the car's flag value, so a stale flag is always cleared.
                var vehicleFiaFlags = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;
                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags == (int)FlagColours.GREEN)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.BLACK)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.BLUE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.Double_YELLOW)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.WHITE)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                }

                if (vehicleFiaFlags == (int)FlagColours.CHEQUERED)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                }

                // Status 1 lights only SafetyCar, 2 lights only VSC, and any other value turns
                // both off.
                if (packetSessionDataNew.m_safetyCarStatus == 1)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }
                else if (packetSessionDataNew.m_safetyCarStatus == 2)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }

                // Maximum RPM is written only when it differs from the stored value.
                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Like max RPM, the gear count is only written on change; example: m_maxGears 9
                // stores 8.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {   // one less to count reverse
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }

                // Convert.ToBoolean maps any nonzero limiter status to true and zero to false.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));

                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed == 1)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
                }

                // Speed, RPM and gear come from the telemetry packet, while DRS allowed comes from
                // the status packet, so both must be from the same frame.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);
                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);

                //OSP
                if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 94)
                {
                    // Above 94 percent the latch turns on and publishes once on the transition,
                    // with a full rev value of 1; the counter resets on every frame above 94.
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false, 0));
                    }
                    OSPCount = 0;
                }
                else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                {
                    // At exactly 0 percent the latch is held for a while: the counter goes 1 to 5
                    // over five frames and the sixth consecutive zero frame turns OSP off.
                    if (OSP)
                    {
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            OSPCount = 0;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        }
                        else
                        {
                            OSPCount++;
                        }
                    }
                }
                else if (OSP)
                {
                    // Any reading from 1 to 94 percent drops the latch immediately, without the
                    // zero-frame delay.
                    OSP = false;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                }
                // Also runs in the same frame that OSP was just dropped, so the bar resumes at
                // once; example: 60 becomes 66 and is stored as 0.66, 94 becomes 1.00, 50 stays
                // 0.50.
                if (!OSP)
                {
                    double revPercentNew = packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent;
                    if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 50)
                    {
                        revPercentNew = revPercentNew + 6;
                    }

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(revPercentNew / 100, false, 0));
                }

                // Throttle, brake and steering are stored as received, while clutch is divided by
                // 100; for example 50 becomes 0.5.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

                // Car speed is converted from km/h to m/s (180 becomes 50) for comparison with the
                // four wheel speeds from the motion packet.
                GlobalSimData.WheelLockups(
                    packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6,
                    packetMotionDataNew.m_wheelSpeedFL,
                    packetMotionDataNew.m_wheelSpeedFR,
                    packetMotionDataNew.m_wheelSpeedRL,
                    packetMotionDataNew.m_wheelSpeedRR);
                // Tells DoStuff that a complete frame was published and listeners should be
                // notified.
                refreshLCD = true;
            }
        }

        /// <summary>
        /// Stores a reference to the current session packet rather than a separate copy.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {
            lastPacketSessionDataNew = packetSessionDataNew;
        }

        private void ProcessPackageParticipantsEveryFiveSeconds()
        {
        }

        private void ProcessPacketCarSetupDataNew()
        {
        }

        private void ProcessPackageFinalClassification()
        {
        }

        private void ProcessPackageInLobbyTwicePerSecond()
        {
        }

        /// <summary>
        /// Builds the player car's position and heading plus those of all other populated cars,
        /// then lets CoordinateSystem decide which side indicators to set.
        /// </summary>
        private void CarLeftRight()
        {
            // Current Car
            CarCoordinates carCoordinates = new CarCoordinates(
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX,
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ,
                packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);

            // World X and Z are passed as the plane coordinates and Y last; the heading is the
            // angle of the line from the car to a point offset by the forward vector divided by
            // 32767, then turned by 90 degrees.
            carCoordinates.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(
                carCoordinates.X,
                carCoordinates.Y,
                carCoordinates.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767f),
                carCoordinates.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767f)) + 90f;

            // surrounding Cars
            List<CarCoordinates> surroundingCarCoordinates = new List<CarCoordinates>();
            // Every slot except the player's is checked; the player index comes from the motion
            // packet's own header.
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                {
                    // A slot whose position and forward direction are all exactly zero is skipped,
                    // and any one nonzero component includes the car.
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0 ||
                        packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0)
                    {
                        CarCoordinates carCoord = new CarCoordinates(
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionX,
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionZ,
                        packetMotionDataNew.m_carMotionData[i].m_worldPositionY);

                        // Uses the same heading formula as the player car so that all angles are
                        // comparable.
                        carCoord.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(
                        carCoord.X,
                        carCoord.Y,
                        carCoord.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767f),
                        carCoord.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767f)) + 90f;

                        surroundingCarCoordinates.Add(carCoord);
                    }
                }
            }

            // Side detection uses the player's coordinates and the collected list, which is empty
            // when no other car has data.
            CoordinateSystem.CheckCarLeftAndRight(carCoordinates, surroundingCarCoordinates);
        }

        /// <summary>
        /// Both reset modes set car dimensions of 2 by 4.4 and clear OSP; only with clearPacketdata
        /// true are the stored packets, session history, previous header and GlobalSimData cleared.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            CoordinateSystem.SetCarDimensions(2f, 4.4f);
            OSP = false;
            if (clearPacketdata)
            {
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;
                lastPacketSessionDataNew = null;
                // Gives headerOld a fresh default header, so the next session UID comparison
                // starts from default values.
                headerOld = new F12020UDPFormat.PacketHeader();
                GlobalSimData.Clear();
            }

        }

        /// <summary>
        /// Integer codes compared against the car's m_vehicleFiaFlags value when setting the FIA
        /// flag entries.
        /// </summary>
        internal enum FlagColours
        {
            NONE = 0,
            GREEN = 1,
            BLUE = 2,
            YELLOW = 3,
            SafetyCar = 4,
            WHITE = 5,
            CHEQUERED = 6,
            Double_YELLOW = 7,
            BLACK = 8
        }
    }
}
