/*
 * Reads F1 2019 UDP telemetry and publishes the player car's flags, revs, gear, pedals, DRS, pit
 * limiter, nearby-car sides and wheel lockups to GlobalSimData. The constructor blocks in a
 * receive loop while the sim process runs, passing each datagram to DoStuff. DoStuff reads the
 * header, stores the decoded packet in the matching field and, for motion, lap, telemetry and
 * status packets, calls ProcessPackageEveryFrame. That method publishes only once all four stored
 * packets share one frame identifier, then sets refreshLCD. DoStuff clears refreshLCD after
 * raising OnSimDataUpdated, so at most one update fires per received packet.
 */
using System;
using Assets.Race_Hub_Scripts.Services.Helpers;
using System.Collections.Generic;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using QuavaVex.Services;
using static Assets.Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{



    public class F1_2019
    {

        /// <summary>
        /// Passed to SimConnect.SimRunning with the process names, so the receive loop keeps
        /// running only while this sim counts as running.
        /// </summary>
        private Sim_ID simID = Sim_ID.F1_2019;

        /// <summary>
        /// Members have the implicit values 0 to 8 in declaration order and are compared against
        /// the raw m_vehicleFiaFlags byte. Reordering or inserting members changes which flag each
        /// byte value lights.
        /// </summary>
        internal enum FlagColours
        {
            NONE,
            GREEN,
            BLUE,
            YELLOW,
            SafetyCar,
            WHITE,
            CHEQUERED,
            Double_YELLOW,
            BLACK
        }

        private F12019UDPFormat.PacketMotionDataNew packetMotionDataNew;
        private F12019UDPFormat.PacketSessionDataNew packetSessionDataNew;
        private F12019UDPFormat.PacketLapDataNew packetLapDataNew;
        private F12019UDPFormat.PacketCarTelemetryDataNew packetCarTelemetryDataNew;
        private F12019UDPFormat.PacketCarStatusDataNew packetCarStatusDataNew;

        /// <summary>
        /// Holds the session packet last passed to ProcessPacketSessionDataNew. DoStuff compares
        /// the current session packet against it to detect a change of session type, track or
        /// formula.
        /// </summary>
        private F12019UDPFormat.PacketSessionDataNew lastPacketSessionDataNew;

        private F12019UDPFormat.PacketHeader header;
        /// <summary>
        /// Header of the previous accepted packet, compared by session UID so that a new session
        /// clears all stored packets before the new ones are used.
        /// </summary>
        private F12019UDPFormat.PacketHeader headerOld;

        /// <summary>
        /// OSP is raised when rev lights exceed 94 percent. OSPCount counts consecutive
        /// zero-percent frames so that OSP clears only after several of them.
        /// </summary>
        private bool OSP = false;
        private int OSPCount = 0;        

        /// <summary>
        /// Set at the end of a full per-frame publish and consumed by DoStuff. It stays true across
        /// early returns until a packet reaches the refresh step.
        /// </summary>
        private bool refreshLCD = false;

        /// <summary>
        /// Never returns while the sim is running, so it must be called on a dedicated thread.
        /// </summary>
        public F1_2019(List<string> ProcessNames)
        {
            bool doReset = true;
            // TickCount in milliseconds at the last processed packet, used to notice a gap in
            // incoming data.
            int lastDataTimeAt = System.Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                List<byte[]> dataList = Receive.GetData();

                if (dataList == null)
                {
                    // Marks doReset after more than 2000 ms without data, e.g. last data at tick
                    // 10000 and now 12001. It is cleared again as soon as a packet is processed.
                    if (!doReset && (lastDataTimeAt + 2000) < System.Environment.TickCount)
                    {
                        doReset = true;

                    }
                    // Sleeps briefly when nothing was received so the loop does not spin at full
                    // CPU.
                    Thread.Sleep(1);
                    continue;
                }

                // An exception here abandons the remaining datagrams of this batch. DoStuff
                // catches its own errors, so this mainly guards the loop itself.
                try
                {

                    foreach (byte[] receiveBytes in dataList)
                    {
                        DoStuff(receiveBytes);
                        lastDataTimeAt = System.Environment.TickCount;
                        doReset = false;
                    }
                }
                catch (Exception)
                {
                    // Ignore corrupt bytes
                }
            }
        }

        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;

            try
            {
                // Every packet starts with the same header, so it is read before the packet type
                // is known.
                header = ByteCaster.GetStructure<F12019UDPFormat.PacketHeader>(receiveBytes);

                // Datagrams of any other packet format are dropped before any state changes.
                if (header.m_packetFormat != 2019)
                {
                    return;
                }

                // A different session UID clears the stored packets and the shared data. headerOld
                // is then overwritten, so the reset runs once per session change.
                if (header.m_sessionUID != headerOld.m_sessionUID)
                {
                    Reset_All_Data();
                }

                headerOld = header;

                switch (header.m_packetId)
                {
                    case F12019UDPFormat.PacketType.Motion:
                        F12019UDPFormat.PacketMotionData packetMotionData = ByteCaster.GetStructure<F12019UDPFormat.PacketMotionData>(receiveBytes);
                        packetMotionDataNew = F12019UDPFormat.ToPacketMotionDataNew(packetMotionData);
                        ProcessPackageEveryFrame();
                        break;
                    case F12019UDPFormat.PacketType.Session:
                        F12019UDPFormat.SessionData packetSessionData = ByteCaster.GetStructure<F12019UDPFormat.SessionData>(receiveBytes);
                        packetSessionDataNew = F12019UDPFormat.ToSessionDataNew(packetSessionData);
                        ProcessPacketSessionDataNew();
                        break;
                    case F12019UDPFormat.PacketType.Lap_Data:
                        F12019UDPFormat.PacketLapData packetLapData = ByteCaster.GetStructure<F12019UDPFormat.PacketLapData>(receiveBytes);
                        packetLapDataNew = F12019UDPFormat.ToPacketLapDataNew(packetLapData);
                        ProcessPackageEveryFrame();
                        break;
                    // Event packets return before the checks below, so they never trigger a data
                    // refresh.
                    case F12019UDPFormat.PacketType.Event:
                        return;
                    case F12019UDPFormat.PacketType.Car_Telemetry:

                        F12019UDPFormat.PacketCarTelemetryData packetCarTelemetryData = ByteCaster.GetStructure<F12019UDPFormat.PacketCarTelemetryData>(receiveBytes);
                        packetCarTelemetryDataNew = F12019UDPFormat.ToPacketCarTelemetryDataNew(packetCarTelemetryData);
                        ProcessPackageEveryFrame();
                        break;
                    case F12019UDPFormat.PacketType.Car_Status:
                        F12019UDPFormat.PacketCarStatusData packetCarStatusData = ByteCaster.GetStructure<F12019UDPFormat.PacketCarStatusData>(receiveBytes);
                        packetCarStatusDataNew = F12019UDPFormat.ToPacketCarStatusDataNew(packetCarStatusData);
                        ProcessPackageEveryFrame();
                        break;
                }

                // Unhandled packet types and every handled type fall through to these checks. The
                // refresh happens only once session and status data exist and the player index
                // fits the status array.
                if (packetSessionDataNew == null)
                    return;

                if (packetSessionDataNew.m_sessionType == F12019UDPFormat.SessionType.NONE)
                    return; // Not in session

                if (packetCarStatusDataNew == null)
                    return; // No data

                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                    return; // No data

                if (lastPacketSessionDataNew != null)
                {
                    // A session type, track or formula change calls Reset_All_Data with false,
                    // which resets only the OSP state and keeps the stored packets.
                    if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType || packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId || packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                    {
                        Reset_All_Data(false);
                    }
                }

                // Sends one update notification for the values published by
                // ProcessPackageEveryFrame, then clears the flag so the next packet does not
                // repeat it.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;
            }
            catch (Exception e)
            {
                // Errors are recorded rather than rethrown, so one bad packet does not stop the
                // receive loop.
                ErrorInformer.AddException(e);
            }
        }

        private void ProcessPackageEveryFrame()
        {

            // Publishing needs session data for flags and safety car, plus all four per-frame
            // packets.
            if (packetSessionDataNew == null)
                return;

            if (packetCarTelemetryDataNew == null || packetCarStatusDataNew == null || packetMotionDataNew == null || packetLapDataNew == null)
                return;

            // All four packets must come from the same frame before anything is published. For
            // example, telemetry and status at frame 1200 with motion still at 1199 returns, and
            // publishing resumes once the frame-1200 motion packet arrives.
            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetCarStatusDataNew.m_header.m_frameIdentifier)
                return;

            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetMotionDataNew.m_header.m_frameIdentifier)
                return;

            if (packetCarTelemetryDataNew.m_header.m_frameIdentifier != packetLapDataNew.m_header.m_frameIdentifier)
                return; // Wrong packets

            // Car left/right indicators are switched off in TT and OSQ sessions, and while the
            // player has a non-zero pit status with speed at or below zero. Otherwise nearby cars
            // are checked.
            if (packetSessionDataNew.m_sessionType == F12019UDPFormat.SessionType.TT || packetSessionDataNew.m_sessionType == F12019UDPFormat.SessionType.OSQ || (packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0))
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false); // Disable car left/right in those sessions/or on formation lap on pit road
            }
            else
            {
                CarLeftRight();
            }

            // Each flag below is set true only when this byte equals its enum value, so at most
            // one of these flags is on at a time.
            sbyte flag = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;

            if (flag == (sbyte)FlagColours.GREEN)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
            }
            if (flag == (sbyte)FlagColours.BLACK)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
            }
            if (flag == (sbyte)FlagColours.BLUE)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }

            if (flag == (sbyte)FlagColours.YELLOW)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            }

            if (flag == (sbyte)FlagColours.Double_YELLOW)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
            }

            if (flag == (sbyte)FlagColours.WHITE)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }

            if (flag == (sbyte)FlagColours.CHEQUERED)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }

            // The safety car status is read from the session packet, not from the flag byte. Any
            // value other than 1 or 2 clears both entries.
            if (packetSessionDataNew.m_safetyCarStatus == 1) // 1 = Full safety car
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
            }
            else if (packetSessionDataNew.m_safetyCarStatus == 2) // 2 = Virtual safety car
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
            }

            // Max RPM and max gear are written only when they differ from the stored values, which
            // avoids a set on every frame.
            if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
            {
                GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
            }


            // The stored maximum gear is one less than m_maxGears, e.g. 9 gears stores 8.
            if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
            {
                GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
            }

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));
            if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed == 1)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

            GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
            GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);
            GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
            // Above 94 percent OSP is switched on, the rev fraction is pinned at 1.0 and the
            // zero-frame counter restarts.
            if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 94)
            {

                if (!OSP)
                {
                    OSP = true;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false));
                }


                OSPCount = 0;
            }
            else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
            {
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
            else
            {
                // Any value from 1 to 94 clears OSP at once, with no delay.
                if (OSP)
                {
                    OSP = false;
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                }
            }

            // This runs after the OSP state is updated, so the frame that clears OSP already
            // publishes the raw percentage.
            if (!OSP)
            {
                double percentage = packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent;
                // Values above 50 are raised by 6 before scaling: 60 publishes 0.66, 50 publishes
                // 0.50 and 94 publishes 1.00.
                if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent > 50)
                {
                    percentage += 6;
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble((double)percentage / 100, false));
            }


            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
            // Clutch is divided by 100 to give a fraction. Throttle, brake and steer are passed
            // through unscaled.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100d);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

            //Wheel lockup
            GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6,
                packetMotionDataNew.m_wheelSpeedFL, packetMotionDataNew.m_wheelSpeedFR, packetMotionDataNew.m_wheelSpeedRL, packetMotionDataNew.m_wheelSpeedRR);


            // Tells DoStuff that a full per-frame publish happened, so it can raise
            // OnSimDataUpdated.
            refreshLCD = true;

        }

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

        private void CarLeftRight()
        {

            // World Z is passed as the second coordinate, so the side check works in the X/Z plane
            // and Y is carried as the third value.
            CarCoordinates playerCarCoordinates = new CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            // The heading comes from the angle of the line from the car's position to a point
            // offset by its forward direction divided by 32767, plus 90 degrees. Other cars get
            // the same treatment, so all angles are comparable.
            playerCarCoordinates.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(playerCarCoordinates.X, playerCarCoordinates.Y, playerCarCoordinates.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767f), playerCarCoordinates.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767f)) + 90f;

            List<CarCoordinates> otherCars = new List<CarCoordinates>();
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i == packetMotionDataNew.m_header.m_playerCarIndex)
                    continue;



                // A car whose position and forward direction are all zero is skipped.
                if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX == 0 && packetMotionDataNew.m_carMotionData[i].m_worldPositionZ == 0 && packetMotionDataNew.m_carMotionData[i].m_worldPositionY == 0 && packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX == 0 && packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ == 0 && packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY == 0)
                    continue; // not valid data


                CarCoordinates currentParticipants = new CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                currentParticipants.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(currentParticipants.X, currentParticipants.Y, currentParticipants.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767f), currentParticipants.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767f)) + 90f;
                otherCars.Add(currentParticipants);
            }

            // The player car and the remaining cars are passed to CoordinateSystem, which sets the
            // left/right results.
            CoordinateSystem.CheckCarLeftAndRight(playerCarCoordinates, otherCars);


        }

        /// <summary>
        /// Always clears OSP. With clearPacketdata true it also drops the session, lap, telemetry
        /// and status packets and the stored session, resets headerOld and calls
        /// GlobalSimData.Clear with 3. Until fresh packets arrive, ProcessPackageEveryFrame then
        /// returns early.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            OSP = false;
            if (clearPacketdata)
            {
                packetSessionDataNew = null;
                packetLapDataNew = null;
                packetCarTelemetryDataNew = null;
                packetCarStatusDataNew = null;

                lastPacketSessionDataNew = null;

                // Replaced with a default header, so the next session UID comparison is made
                // against default values.
                headerOld = new F12019UDPFormat.PacketHeader();

                GlobalSimData.Clear(3);
            }

        }
    }


}
