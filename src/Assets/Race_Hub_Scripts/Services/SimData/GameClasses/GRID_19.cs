/*
 * Reads telemetry packets for one sim. It casts each packet to a fixed float layout and turns it
 * into session, lap, sector and car updates in the shared GlobalSimData store. The constructor
 * blocks in a polling loop while the sim process runs and hands every received packet to DoStuff,
 * which decodes it, runs ProcessData and fires the update event. ProcessData compares each packet
 * with the previous one to catch car or track changes, restarts, time rewinds and stage finishes.
 * It rebuilds the session after Reset_All_Data, then keeps the stored lap and sector counts in
 * step with the packet. GetTrackName names the stage layouts and sets the isStage flag that
 * changes race length and finish handling.
 */
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using QuavaVex.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class GRID_19
    {
        /// <summary>
        /// Sequential layout of 4-byte floats lets ByteCaster map packet bytes straight onto the
        /// fields, so the field order must match the packet; inserting, removing or reordering a
        /// field shifts every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CodeMasterExtended
        {
            public float timeElapsed;               // Эллапсед тайм 
            public float lapTimeCurrent;            // Текущее время круга
            public float Lap_Distance_Percent;      // Дистанция круга в процентах 0-1 (0 = начало(финиш), 0.5 = полкруга, 1 = конец(финиш))
            public float distance;                  // Пройденная дистанция за все круги
            public float x;                         // Позиция
            public float z;
            public float y;
            public float speed;                     // Скорость
            public float xv;                        // Вектора движения?
            public float yv;
            public float zv;
            public float xr;                        // Вращения?
            public float yr;
            public float zr;
            public float xd;                        // Нет инфы
            public float yd;
            public float zd;
            public float susp_pos_bl;               // - задняя левая - 
            public float susp_pos_br;               // - задняя правая -
            public float susp_pos_fl;               // - передняя левая -
            public float susp_pos_fr;               // - передняя правая -
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            public float wheel_speed_bl;            // СКОРОСТЬ КОЛЕСА - задняя левая -
            public float wheel_speed_br;            // - задняя правая -
            public float wheel_speed_fl;            // - передняя левая -
            public float wheel_speed_fr;            // - передняя правая -
            public float throttle;                  // Газ
            public float steer;                     // Руль
            public float brake;                     // Тормоз
            public float clutch;                    // Сцепление
            public float gear;                      // ПЕРЕДАЧА
            public float gforce_lat;                // Перегрузка по горизонтали
            public float gforce_lon;                // Перегрузка по вертикали
            public float laps;
            public float rpm;                       // ОБОРОТЫ ПЕРВИЧНОГО ВАЛА
            public float field_39;
            /// <summary>
            /// Arrives as a float and is converted with Convert.ToInt32 before being stored as the
            /// position.
            /// </summary>
            public float position;                  // Позиция на трассе, от 1 до общего количества писиь
            public float KERS;                      // Состояние/Количество кирса
            public float maxKers;                   // Количество кирса встроенной батарейки
            public float drs;                       // Состояние ДРС 0/1
            public float field_44;
            public float AI_Driven;                 // ИИ или человек за рулем
            public float Fuel;                      // Топливо
            public float maxFuel;                   // Размер бака
            public float Pitstop;                   // Пит, 1f - вошел в пит, 2f - вышел из пита
            /// <summary>
            /// ProcessData does not read this field; the current sector is derived from currS1 and
            /// currS2 instead.
            /// </summary>
            public float sector;
            /// <summary>
            /// A value above zero is read as sector 1 already done on this lap, and it becomes
            /// sector 1's time when sector 2 is entered.
            /// </summary>
            public float currS1;                    // Текущее время первого сектора
            public float currS2;                    // Текущее время второго сектора
            public float BrakeTemps_bl;             // ТЕМПЕРАТУРА ТОРМОЗОВ  - задняя левая -
            public float BrakeTemps_br;             //                       - задняя правая -
            public float BrakeTemps_fl;             //                       - передняя левая -
            public float BrakeTemps_fr;             //                       - передняя правая -
            public float Pressure_FL;               // ДАВЛЕНИЕ В КОЛЕСЕ     -  передняя левая -
            public float Pressure_FR;               //                       -  передняя правая -
            public float Pressure_RL;               //                       -  задняя левая -
            public float Pressure_RR;               //                       -  задняя правая -
            /// <summary>
            /// Drives lap sync (goalLap), restart detection and the rewind check against the
            /// previous packet.
            /// </summary>
            public float LapsCompleted;             // Количество пройденных кругов, стартует с 0
            public float LapsTotal;                 // Количество кругов всего
            /// <summary>
            /// Compared by exact equality with the cached TrackLength and with known values in
            /// GetTrackName, so any change in this float counts as a new track.
            /// </summary>
            public float Tracksize;                 // Длинна трассы, [11158.35262 - Спа Итальяно]
            /// <summary>
            /// Used as the time of the lap added when the stored lap count falls behind the packet.
            /// </summary>
            public float LastLapTime;               // Время последнего круга
            /// <summary>
            /// Multiplied by 10 before SetMaxRPM, the same scaling applied to rpm.
            /// </summary>
            public float maxEngineRPM;              // Максимальное количество оборотов в машине
            public float m_idle_rpm;                // ХХ
            public float maxGear;                   // Количество передач в машине [5]
        }

        #region Variables
        /// <summary>
        /// Packet being processed; DoStuff overwrites it before each ProcessData call.
        /// </summary>
        private CodeMasterExtended data;
        /// <summary>
        /// Last packet that reached the end of ProcessData; Reset_All_Data sets it back to default
        /// so the first comparisons after a reset start fresh.
        /// </summary>
        private CodeMasterExtended Old_data;

        private float oldCurrentLaptime;
        private int Oldticks;

        /// <summary>
        /// True from Reset_All_Data until the rebuild block in ProcessData finishes; it makes a
        /// second reset a no-op and holds back race start until the session is rebuilt.
        /// </summary>
        private bool isReset;
        private bool started;
        private bool Finished;

        /// <summary>
        /// Set as a side effect of GetTrackName for the named layouts. It makes the race one lap
        /// long and enables the stage-finish check.
        /// </summary>
        private bool isStage;

        /// <summary>
        /// After a rewind, reported elapsed time is flashbackTime plus the packet's own time, so it
        /// keeps rising instead of jumping back.
        /// </summary>
        private bool flashback;
        private double flashbackTime;
        private double elapsedtime;

        /// <summary>
        /// Set only at the end of ProcessData; DoStuff fires the update event only when it is set.
        /// </summary>
        private bool refreshLCD;

        string CarName;
        string CarClass;
        string TrackName;
        double TrackLength;
        int MaxRPM;
        int MaxGear;

        /// <summary>
        /// Car values cached at the last rebuild; a packet that differs from them triggers
        /// Reset_All_Data.
        /// </summary>
        double maxRPM_double;
        double idleRPM_double;

        string Session;

        /// <summary>
        /// The single driver this class tracks, also registered as the player.
        /// </summary>
        int driverIndex = 1;
        Sim_ID simID = Sim_ID.GRID19;
        #endregion Variables
        /// <summary>
        /// Runs the receive loop inside the constructor, so construction does not return until
        /// SimConnect.SimRunning reports the sim gone.
        /// </summary>
        public GRID_19(List<string> ProcessNames)
        {
            var bIsReset = true;
            var lastRx = Environment.TickCount;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                var receivedBytes = Receive.GetData();
                if (receivedBytes == null)
                {
                    // bIsReset turns true after more than 2000 ms of Environment.TickCount with no
                    // packet.
                    if (!bIsReset && lastRx + 2000 < Environment.TickCount)
                    {
                        bIsReset = true;
                    }

                    // Nothing received: wait 1 ms before polling again.
                    Thread.Sleep(1);
                    continue;

                }
                try
                {
                    // Packets in a batch are handled in arrival order. An exception escaping
                    // DoStuff is swallowed so the loop keeps running, but the rest of that batch
                    // is skipped.
                    for (int i = 0; i < receivedBytes.Count; i++)
                    {
                        DoStuff(receivedBytes[i]);
                        lastRx = Environment.TickCount;
                        bIsReset = false;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Decodes one packet into data and processes it. Decoding and processing errors go to
        /// ErrorInformer, and the update event fires only when ProcessData got through its last
        /// step.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;
            try
            {
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);

                ProcessData();

                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                    refreshLCD = false;
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddException(ex);
            }
        }

        /// <summary>
        /// Steps run in a fixed order: drop invalid packets, detect a change, handle a restart or
        /// rewind, rebuild after a reset, publish telemetry, sync laps and sectors, then save the
        /// packet as Old_data. The rebuild must come before lap and sector sync because
        /// GlobalSimData.Clear empties the store they compare against.
        /// </summary>
        public void ProcessData()
        {
            // Packets with no running clock or no track size are dropped before any state changes;
            // refreshLCD stays false, so no update fires.
            if (data.timeElapsed <= 0 || data.Tracksize <= 0)
                return;

            // Any change in idle RPM, max RPM, gear count or track size is treated as a new car or
            // track. The cached values start at zero, so the first valid packet with any of them
            // nonzero triggers a reset.
            if (idleRPM_double != Convert.ToDouble(data.m_idle_rpm) || maxRPM_double != Convert.ToDouble(data.maxEngineRPM) || MaxGear != data.maxGear || TrackLength != Convert.ToDouble(data.Tracksize))
            {
                Reset_All_Data();
            }

            if (started)
            {
                if (data.LapsCompleted <= 0 && data.lapTimeCurrent <= 0)  // Проверка на рестарт на том же треке
                    Reset_All_Data();
                else if (Old_data.LapsCompleted > data.LapsCompleted)
                {
                    flashback = true; flashbackTime = elapsedtime;
                }
                else if (Old_data.lapTimeCurrent > data.lapTimeCurrent && Old_data.LapsCompleted == data.LapsCompleted)
                {
                    // A stage finish is accepted only on the first lap, when total distance is
                    // still rising and lies between 0.90 and 1, and the lap timer has restarted
                    // below 1 s. For example, 95.8 before and 0.2 after records 96.0 as lap 1.
                    if (Old_data.distance < data.distance && Old_data.LapsCompleted == 0 && data.distance < 1 && data.distance > 0.90d &&
                       Old_data.lapTimeCurrent > data.lapTimeCurrent && data.lapTimeCurrent < 1.0f && isStage && !Finished)
                    {
                        GlobalSimData.AddLap(driverIndex, new CustomTimes(Old_data.lapTimeCurrent + data.lapTimeCurrent, false, 3), 1, Confirmed.LapAndFinalSectorConfirmed);
                        // Finished stops lap-progress updates and makes goalLap 2, so this added
                        // lap is not trimmed away.
                        Finished = true;
                    }
                    else
                    {
                        flashback = true; flashbackTime = elapsedtime;
                    }
                }
            }
            else if (data.lapTimeCurrent > 0 && !isReset)
            {
                started = true;
                GlobalSimData.RaceStart();
            }
            else if (TrackName != GetTrackName(data.Tracksize) && !isReset)
            {
                Reset_All_Data();
            }


            // Rebuilds the session from this packet after a reset and caches the values the change
            // check above compares against.
            if (isReset)
            {
                maxRPM_double = Convert.ToDouble(data.maxEngineRPM);
                idleRPM_double = Convert.ToDouble(data.m_idle_rpm);
                MaxGear = Convert.ToInt32(data.maxGear);
                string maxRPM = maxRPM_double.ToString(CultureInfo.InvariantCulture);
                string idleRPM = idleRPM_double.ToString(CultureInfo.InvariantCulture);
                // Example: MaxGear 6, max RPM 850 and idle 90 give "6_850_90".
                CarClass = MaxGear + "_" + maxRPM + "_" + idleRPM;

                TrackLength = Convert.ToDouble(data.Tracksize);
                // started is false after a reset, so GetTrackName computes a fresh name and sets
                // isStage, which the session label and race length below depend on.
                TrackName = GetTrackName(data.Tracksize);

                if (isStage)
                    Session = "Stage";
                else
                    Session = "Unknown";
                // The store is cleared again, then the driver is registered with this packet's
                // completed lap count and track size.
                GlobalSimData.Clear(); GlobalSimData.CarTrackSessionChange(simID.ToString(), CarClass, TrackName, Session); GlobalSimData.AddDriver(driverIndex, Convert.ToInt32(data.LapsCompleted), data.Tracksize);
                GlobalSimData.SetPlayerID(driverIndex);
                // A stage counts as a one-lap race. Otherwise LapsTotal is used only when nonzero,
                // and a zero leaves race length unset.
                if (isStage)
                    GlobalSimData.SetRaceLength(new RaceLength(1));
                else if (data.LapsTotal != 0)
                    GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));

                GlobalSimData.SetMaxGear(MaxGear);
                // Max RPM here and rpm in UpdateRPM are both scaled by 10 to share one unit; a raw
                // 750 becomes 7500.
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);

                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);

                isReset = false;
            }


            // Example: a rewind when elapsedtime was 300 stores 300, and a later packet with
            // timeElapsed 12 reports 312.
            if (flashback)
                elapsedtime = flashbackTime + data.timeElapsed;
            else
                elapsedtime = data.timeElapsed;

            CustomTimes currentLaptime = new CustomTimes(data.lapTimeCurrent);


            // Телеметрия

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(elapsedtime));

            #region Car Data

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

            GlobalSimData.UpdateRPM(data.rpm * 10d, true);
            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            // Convert.ToInt16 rounds the float gear to the nearest integer, with ties going to
            // even.
            GlobalSimData.UpdateGear(Convert.ToInt16(data.gear));

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);

            // Wheel speeds are passed front-left, front-right, rear-left, rear-right, which
            // differs from the rear-first order in the struct.
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

            #endregion Car Data


            #region SectorDetection

            // The sector comes from which split times are set: neither gives 1, S1 alone gives 2,
            // both give 3.
            int checkSector = 0;
            if (data.currS1 > 0 && data.currS2 > 0)
                checkSector = 3;
            else if (data.currS1 > 0)
                checkSector = 2;
            else
                checkSector = 1;

            // A completed lap means the event is lap-based rather than a single stage, so the
            // stage flag is dropped once and race length switches to LapsTotal.
            if (isStage && data.LapsCompleted > 0)
            {
                isStage = false;
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
            }

            // The stored count includes the lap in progress, so 2 completed laps means 3 stored.
            // After a stage finish, LapsCompleted is still 0 but the store holds 2, so goalLap is
            // forced to 2 to avoid RemoveLaps.
            int goalLap = (int)data.LapsCompleted + 1;
            if (isStage && Finished)
                goalLap = 2;

            int playerLapCount = GlobalSimData.GetDriversLapCount(driverIndex);
            // The store lags the packet, so the finished lap is added with LastLapTime. Example:
            // LapsTotal 3 and LapsCompleted 3 mark the race finished; a LapsTotal of 0 never does.
            if (playerLapCount < goalLap)
            {
                GlobalSimData.AddLap(driverIndex, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed);

                if (data.LapsTotal > 0 && data.LapsCompleted >= data.LapsTotal)
                    Finished = true;
            }
            else if (playerLapCount != goalLap)
            {
                GlobalSimData.RemoveLaps(driverIndex, Convert.ToInt32(data.LapsCompleted + 1), checkSector, true);
            }

            // Sector sync works the same way as lap sync: add when the store is behind, cut back
            // when it is ahead.
            int playerSectorCount = GlobalSimData.GetDriversInSector(driverIndex);
            if (playerSectorCount < checkSector)
            {

                // The global sector count grows to the highest sector seen.
                if (checkSector > GlobalSimData.GetSectorCount())
                    GlobalSimData.ChangeSectorCount(checkSector);

                // Entering sector 2 records S1 as sector 1's time; entering sector 3 records S2 as
                // sector 2's time.
                if (checkSector == 2)
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS1, false, 3), 1, true);
                else if (checkSector == 3)
                    GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(data.currS2, false, 3), 2, true);
            }
            else if (playerSectorCount != checkSector)
            {
                // The stored sector is ahead of the packet, as after a new lap or a rewind, so it
                // is cut back to checkSector.
                GlobalSimData.RemoveSector(driverIndex, checkSector);
            }

            #endregion sectorDetection

            if (!Finished)
            {
                // Lap progress stops once Finished is set, and a negative lap fraction is clamped
                // to 0 before being passed on.
                double lapDistance = data.Lap_Distance_Percent;
                if (data.Lap_Distance_Percent < 0)
                    lapDistance = 0;

                GlobalSimData.UpdateCurrentLapTime(driverIndex: driverIndex,
                                                   currentLaptime: currentLaptime,
                                                   sector: checkSector,
                                                   lapDistance: lapDistance);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position)));

            // This packet is saved last, so the next packet's restart and rewind checks compare
            // against it.
            refreshLCD = true;
            Old_data = data;
            oldCurrentLaptime = data.lapTimeCurrent;
            Oldticks = Environment.TickCount;
        }

        /// <summary>
        /// The isReset guard means that when both the change check and the restart check fire on
        /// one packet, the store is cleared only once. This method only clears state; the next
        /// valid packet is rebuilt in ProcessData's isReset block.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
                return;

            GlobalSimData.Clear();
            Old_data = new CodeMasterExtended();
            flashbackTime = 0;
            flashback = false;
            TrackLength = 0;
            Session = "Unknown";
            CarClass = "";

            started = false;
            Finished = false;
            // isStage is cleared here and recomputed by GetTrackName during the rebuild.
            isStage = false;
            isReset = true;
        }

        /// <summary>
        /// Once started, returns the cached name, so the name and isStage stay fixed for the
        /// session. Otherwise it matches the track size by exact equality with known values. One
        /// size is shared by three layouts, told apart by total distance in the current packet. A
        /// named match sets isStage; anything else clears it and uses a track length formatted as
        /// invariant text.
        /// </summary>
        private string GetTrackName(double trackLength)
        {
            if (started)
                return TrackName;

            string name = "";
            if (trackLength == 11158.3525390625d)
            {
                if (data.distance > 0.0242473371 && data.distance < 0.03824197)
                {
                    isStage = true;
                    name = "Mizu Mountain";
                }
                else if (data.distance > 0.337625444 && data.distance < 0.3518159)
                {
                    isStage = true;
                    name = "Shinto Shrine";
                }
                else if (data.distance > 0.6 && data.distance < 0.68)
                {
                    isStage = true;
                    name = "Sakura Pass";
                }
                else
                {
                    isStage = false;
                    name = TrackLength.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (trackLength == 11148.6005859375d)
            {
                isStage = true;
                name = "Torii Rush";
            }
            else if (trackLength == 6120.27685546875)
            {
                isStage = true;
                name = "Tatsu Valley";
            }
            else
            {
                isStage = false;
                name = trackLength.ToString(CultureInfo.InvariantCulture);
            }
            return name;
        }
    }
}
