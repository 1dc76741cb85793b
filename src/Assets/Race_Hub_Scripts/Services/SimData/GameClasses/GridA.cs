/*
 * Turns packets for the sim tagged Sim_ID.GridA into session, lap, sector and live telemetry
 * entries for driver 1 in the shared GlobalSimData store. The constructor loads the track table,
 * clears state, then loops while SimConnect reports the sim running. It passes each received byte
 * array through DoStuff, which maps it onto CodeMasterExtended and calls ProcessData. ProcessData
 * keeps the previous packet's elapsed time, lap time and lap count in fields to spot rewinds,
 * restarts and car or track changes. A reset clears the store, and the isReset flag makes the same
 * call republish car, track and session details.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class GridA
    {
        /// <summary>
        /// The constructor blocks until SimRunning reports false. loadTrackDict runs outside any
        /// try, so a duplicate key in the table (Dictionary.Add throws ArgumentException) stops
        /// construction.
        /// </summary>
        public GridA(List<string> ProcessNames)
        {
            refreshLCD = false;
            loadTrackDict();
            Reset_All_Data();
            // Reset_All_Data has just set Session to "Unknown", and this overwrites it with an
            // empty string until the first valid packet picks a session type.
            Session = "";
            var statusZero = true;
            var time = Environment.TickCount;

            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                var dataList = Receive.GetData();

                if (dataList == null)
                {
                    // After packets have flowed, statusZero returns to true once more than 2000
                    // ticks pass with no data, because time is refreshed for every handled packet.
                    if (statusZero == false && (time + 2000) < Environment.TickCount)
                    {
                        statusZero = true;
                    }

                    // The 1 ms sleep keeps the empty-poll path from spinning continuously.
                    Thread.Sleep(1);
                }
                else
                {
                    try
                    {
                        foreach (var receiveBytes in dataList)
                        {
                            DoStuff(receiveBytes);
                            time = Environment.TickCount;
                            statusZero = false;
                        }
                    }
                    catch
                    {
                        //Exception
                    }
                }
            }

            // Clears the shared store once the sim stops running.
            GlobalSimData.Clear();
        }
        /// <summary>
        /// Null entries are skipped, and a packet whose mapping or processing throws is dropped.
        /// refreshLCD is set only at the end of a full ProcessData pass, so packets rejected by its
        /// early return raise no OnSimDataUpdated.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
            {
                return;
            }

            try
            {
                data = ByteCaster.GetStructure<CodeMasterExtended>(receiveBytes);
                ProcessData();

                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }

                refreshLCD = false;
            }
            catch
            {
                //Exception
            }
        }

        public void ProcessData()
        {
            // Packets with no running clock, no total laps or no track size are ignored. None of
            // the old* fields change for them, so the next valid packet is compared with the last
            // valid one.
            if (data.timeElapsed <= 0 || data.LapsTotal <= 0 || data.Tracksize <= 0)
            {
                return;
            }

            // Elapsed time falling means either a restart or a rewind. A negative distance or
            // Meter, or a drag session, counts as a restart and clears everything. Otherwise the
            // time reached before the drop is added to flashbackTime, so the published elapsed
            // time keeps rising: 95 followed by 2 gives flashbackTime 95 and a published 97.
            if (oldElapsedTime > data.timeElapsed)
            {
                if (data.distance < 0 || data.Meter < 0 || isDrag)
                {
                    Reset_All_Data();
                }
                else
                {
                    flashback = true;
                    flashbackTime += oldElapsedTime;
                }
            }
            else
            {
                // flashback lasts only for the packet in which time dropped, and the next rising
                // packet clears it. The lap and sector removals below therefore run once per
                // rewind.
                flashback = false;
            }

            if (flashback == false)
            {
                // Without a rewind, two cases count as a restart: a lower completed-lap count, or
                // a lap timer that fell while the lap count stayed the same.
                if (data.LapsCompleted < oldLaps)
                {
                    Reset_All_Data();
                }
                if (data.lapTimeCurrent < oldCurrentLaptime && data.LapsCompleted == oldLaps)
                {
                    Reset_All_Data();
                }
            }

            // A change in idle RPM, max RPM, max gear or track size means a different car or
            // track. Each reset zeroes trackLength, and Tracksize is positive past the early
            // return, so the first valid packet after a reset always differs. The isReset guard
            // keeps that from clearing a second time.
            if (idleRPM != data.m_idle_rpm || maxRPM != data.maxEngineRPM || MaxGear != data.maxGear ||
                trackLength != data.Tracksize)
            {
                Reset_All_Data();
            }

            // After a reset, the limits are stored for later change checks and the session is
            // rebuilt. maxRPM keeps the raw value, while the store receives it scaled by 10.
            if (isReset)
            {
                idleRPM = data.m_idle_rpm;
                maxRPM = data.maxEngineRPM;
                MaxGear = Convert.ToInt32(data.maxGear);
                trackLength = data.Tracksize;
                var carHexName = GetCarHexName(data.maxGear, data.maxEngineRPM, data.m_idle_rpm);
                var trackObj = GetTrackObject(data.Tracksize, data.x, data.y, data.lapTimeCurrent);

                // Session type is chosen in order. A track name containing "Drag" wins, then a
                // negative distance gives Race, then a negative Meter gives Stage. With distance
                // -1 and Meter -1 on a non-drag track, the result is Race.
                if (trackObj.name.Contains("Drag"))
                {
                    Session = "Drag";
                    isDrag = true;
                }
                else if (data.distance < 0)
                {
                    Session = "Race";
                }
                else if (data.Meter < 0)
                {
                    Session = "Stage";
                }
                else
                {
                    Session = "Unknown";
                }

                GlobalSimData.CarTrackSessionChange(simID.ToString(), carHexName, trackObj.hexName, Session, "");
                // The player is registered as driver 1 with the completed-lap count and track
                // size, and the race length is LapsTotal rounded to an int.
                GlobalSimData.AddDriver(1, Convert.ToInt32(data.LapsCompleted), data.Tracksize);
                GlobalSimData.SetPlayerID(1);
                GlobalSimData.SetRaceLength(new RaceLength(Convert.ToInt32(data.LapsTotal)));
                GlobalSimData.SetMaxGear(MaxGear);
                GlobalSimData.SetMaxRPM(data.maxEngineRPM * 10d);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(trackObj.name);
                isReset = false;
            }

            CustomTimes currentLapTime = new CustomTimes(data.lapTimeCurrent, false, 1);
            // The published elapsed time adds flashbackTime, so rewinds do not make it go down.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(data.timeElapsed + flashbackTime, false, 1));
            var driverLapCount = GlobalSimData.GetDriversLapCount(1);

            // Laps are matched against LapsCompleted + 1. When driver 1's stored lap count is
            // below that target, the game's LastLapTime is added as a lap. When LapsCompleted goes
            // from 2 to 3, the target becomes 4 and a stored count of 3 adds one lap. Reaching
            // LapsTotal sets Finished.
            if (driverLapCount < data.LapsCompleted + 1)
            {
                GlobalSimData.AddLap(1, new CustomTimes(data.LastLapTime, false, 3), Convert.ToInt32(data.LapsCompleted), Confirmed.LapAndFinalSectorConfirmed);

                if (data.LapsCompleted >= data.LapsTotal) //Race Finished
                {
                    Finished = true;
                }
            }
            else if (driverLapCount != data.LapsCompleted + 1 && flashback)
            {
                // This is reached only on a rewind packet whose stored count exceeds the target.
                // RemoveLaps gets the target lap and the current sector number.
                GlobalSimData.RemoveLaps(1, Convert.ToInt32(data.LapsCompleted + 1), Convert.ToInt32(data.sector + 1), true);
            }

            // The packet's sector counts from 0, so sector 0 becomes sectorCount 1 and sector 2
            // becomes 3.
            var sectorCount = Convert.ToInt32(data.sector + 1);
            var driverSectorCount = GlobalSimData.GetDriversInSector(1);

            // A packet sector ahead of the stored one means a sector was just finished. The
            // store's sector count is raised first if this track shows more sectors than seen so
            // far.
            if (driverSectorCount < sectorCount)
            {
                if (sectorCount > GlobalSimData.GetSectorCount())
                {
                    GlobalSimData.ChangeSectorCount(sectorCount);
                }

                if (sectorCount == 2) //first sector completed
                {
                    GlobalSimData.AddCurrentSector(1, new CustomTimes(data.currS1, false, 3), 1);
                }
                else if (sectorCount == 3) //second sector completed
                {
                    GlobalSimData.AddCurrentSector(1, new CustomTimes(data.currS2, false, 3), 2);
                }
                else //third sector completed etc.
                {
                    // Later sectors have no field of their own, so their time is the running lap
                    // time minus GetCombinedSectorTime for sectorCount - 2. A lap time of 95000
                    // against a combined 60000 stores 35000 as sector sectorCount - 1. If the lap
                    // time is not larger, the whole lap time is stored instead.
                    CustomTimes combinedTime = GlobalSimData.GetCombinedSectorTime(1, sectorCount - 2);
                    if (currentLapTime.totalTimeInMS > combinedTime.totalTimeInMS)
                    {
                        GlobalSimData.AddCurrentSector(1, new CustomTimes(currentLapTime.totalTimeInMS - combinedTime.totalTimeInMS, false, 3), sectorCount - 1);
                    }
                    else //Safety for weird times
                    {
                        GlobalSimData.AddCurrentSector(1, currentLapTime, sectorCount - 1);
                    }
                }
            }
            else if (driverSectorCount > sectorCount && flashback)
            {
                // This runs only on a rewind packet whose sector is behind the store, and
                // RemoveSector receives the new sectorCount.
                GlobalSimData.RemoveSector(1, sectorCount);
            }

            // Progress within the lap is distance minus completed laps, clamped at zero. Distance
            // 3.4 with 3 laps completed gives 0.4, and any result below zero becomes 0.
            var playerDistTraveled = data.distance - data.LapsCompleted;
            if (playerDistTraveled < 0)
            {
                playerDistTraveled = 0;
            }

            // Once Finished is set, the current-lap entry is no longer updated, so its last values
            // remain.
            if (!Finished)
            {
                GlobalSimData.UpdateCurrentLapTime(1, currentLapTime, Convert.ToInt32(data.sector + 1), playerDistTraveled);
            }

            // The race position is rounded to an int before it is stored.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Convert.ToInt32(data.position)));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, data.throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, data.brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, data.clutch);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, data.steer);

            // A raw gear value of 10 is passed on as -1, and every other value is rounded to an
            // int.
            if (data.gear == 10)
            {
                GlobalSimData.UpdateGear(-1);
            }
            else
            {
                GlobalSimData.UpdateGear(Convert.ToInt32(data.gear));
            }

            // RPM uses the same factor of 10 as SetMaxRPM.
            GlobalSimData.UpdateRPM(data.rpm * 10d, true);

            GlobalSimData.UpdateSpeedMeterPerSecond(data.speed);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, data.BrakeTemps_fl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, data.BrakeTemps_fr);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, data.BrakeTemps_bl);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, data.BrakeTemps_br);
            GlobalSimData.WheelLockups(data.speed, data.wheel_speed_fl, data.wheel_speed_fr, data.wheel_speed_bl, data.wheel_speed_br);

            // Marks the packet as fully processed so DoStuff raises OnSimDataUpdated, then stores
            // this packet's values for the next packet's checks. These assignments must stay last
            // so the checks above compare against the previous packet.
            refreshLCD = true;
            oldCurrentLaptime = data.lapTimeCurrent;
            oldLaps = data.laps;
            oldElapsedTime = data.timeElapsed;
        }
        /// <summary>
        /// Clears the store and all per-session tracking once. Further calls are ignored until
        /// ProcessData has republished the session and cleared isReset. oldLaps and
        /// oldCurrentLaptime take the current packet's values. The car limit fields are left as
        /// they are, and the next republish overwrites them.
        /// </summary>
        private void Reset_All_Data()
        {
            if (isReset)
            {
                return;
            }

            GlobalSimData.Clear();
            trackLength = 0;
            flashback = false;
            flashbackTime = 0;
            oldLaps = data.laps;
            oldCurrentLaptime = data.lapTimeCurrent;
            Session = "Unknown";
            isDrag = false;
            Finished = false;
            isReset = true;
        }

        /// <summary>
        /// Builds a car key from the rounded gear count and the hex forms of max and idle RPM,
        /// joined by underscores. A maxGear of 6.0 gives "6_" followed by the two hex strings, and
        /// cars that match on all three values share one key.
        /// </summary>
        private string GetCarHexName(float maxGear, float maxRPM, float idleRPM)
        {
            string gear = Convert.ToInt32(maxGear).ToString();
            string carMaxRpm = Misc.ToHexString(maxRPM);
            string CarIdleRpm = Misc.ToHexString(idleRPM);

            return gear + "_" + carMaxRpm + "_" + CarIdleRpm;
        }
        /// <summary>
        /// Keys the track by the hex form of trackSize, and an unknown size keeps the hex string as
        /// its display name. The table is reloaded if it is missing or empty.
        /// </summary>
        private hexObject GetTrackObject(float trackSize, float x_Pos, float y_Pos, float laptime)
        {
            hexObject trackObj = new hexObject();

            if (trackDict == null)
            {
                loadTrackDict();
            }

            if (trackDict.Count == 0)
            {
                loadTrackDict();
            }

            string trackHex = Misc.ToHexString(trackSize);

            trackObj.hexName = trackHex;

            if (trackDict.ContainsKey(trackHex))
            {
                trackObj.name = trackDict[trackHex];
            }
            else
            {
                trackObj.name = trackHex;
            }

            bool reversable = false;

            // For five keys, the x and y position decides whether an alternative layout name and a
            // fixed id replace the table entry.
            switch (trackHex) //Show reversed
            {
                case "0x44F83BBE":
                    reversable = true;
                    if (x_Pos < 666.3 && y_Pos > 59.1)
                    {
                        trackObj.name = "Circuit of the Americas [Club Reverse]";
                        trackObj.hexName = "0x00000001";
                    }
                    break;
                case "0x44906019":
                    reversable = true;
                    if (x_Pos > -329.5 && y_Pos < -111.7)
                    {
                        trackObj.name = "Autosport Raceway [Drift Reverse]";
                        trackObj.hexName = "0x00000002";
                    }
                    break;
                case "0x43E215D0":
                    reversable = true;
                    if (x_Pos > 191.4 && y_Pos > -40.1)
                    {
                        trackObj.name = "Hockenheimring [Drift Reverse]";
                        trackObj.hexName = "0x00000003";
                    }
                    break;
                case "0x4519E052":
                    reversable = true;
                    if (x_Pos > -67.3 && y_Pos < -602.4)
                    {
                        trackObj.name = "Circuit Mont-Tremblant [North Loop Reverse]";
                        trackObj.hexName = "0x00000004";
                    }
                    break;
                case "0x4510D4F6":
                    reversable = true;
                    if (x_Pos < 248.1 && y_Pos < -1103.55)
                    {
                        trackObj.name = "Okutama [Sprint B]";
                        trackObj.hexName = "0x00000005";
                    }
                    break;
                default:
                    break;
            }

            // For these five keys, the position test counts only while the lap timer reads 0. Any
            // other timer value yields the name "Unknown" and id 0x00000000, whichever branch ran
            // above.
            if (laptime != 0 && reversable)
            {
                trackObj.name = "Unknown";
                trackObj.hexName = "0x00000000";
            }

            return trackObj;
        }

        /// <summary>
        /// Maps the hex form of each track size to a display name, building a new dictionary on
        /// every call. Dictionary.Add throws on a duplicate key, so every added key must be new. A
        /// name containing "Drag" puts ProcessData into a drag session.
        /// </summary>
        private void loadTrackDict()
        {
            trackDict = new Dictionary<string, string>();
            trackDict.Add("0x457729AA", "Brands Hatch GP");
            trackDict.Add("0x45772A21", "Brands Hatch GP [Reverse]");
            trackDict.Add("0x44F6487B", "Brands Hatch Indy");
            trackDict.Add("0x44F646E9", "Brands Hatch Indy [Reverse]");
            trackDict.Add("0x459152EC", "Algarve [Sport]");
            trackDict.Add("0x45754927", "Algarve [GP]");
            trackDict.Add("0x458348D5", "Algarve [National]");
            trackDict.Add("0x458833E5", "Algarve [Club]");
            trackDict.Add("0x45AC5D12", "Circuit of the Americas [GP]");
            trackDict.Add("0x45AC5D10", "Circuit of the Americas [GP Reverse]");
            trackDict.Add("0x4569E723", "Circuit of the Americas [National]");
            trackDict.Add("0x4569E72B", "Circuit of the Americas [National Reverse]");
            trackDict.Add("0x44F83BBE", "Circuit of the Americas [Club]");
            trackDict.Add("0x45C1F36A", "Mount Panorama [Motor Racing]");
            trackDict.Add("0x45C1F368", "Mount Panorama [Motor Racing Reverse]");
            trackDict.Add("0x45B6CA4A", "Autosport Raceway [GP]");
            trackDict.Add("0x45724200", "Autosport Raceway [Infield]");
            trackDict.Add("0x457DCB79", "Autosport Raceway [Oval]");
            trackDict.Add("0x451420B0", "Autosport Raceway [Club]");
            trackDict.Add("0x45347462", "Autosport Raceway [National]");
            trackDict.Add("0x44906019", "Autosport Raceway [Drift]");
            trackDict.Add("0x458ED246", "Hockenheimring [GP]");
            trackDict.Add("0x4521E317", "Hockenheimring [Motodrom]");
            trackDict.Add("0x4566DC98", "Hockenheimring [Short]");
            trackDict.Add("0x454B0712", "Hockenheimring [Short B]");
            trackDict.Add("0x43E215D0", "Hockenheimring [Drift]");
            trackDict.Add("0x457D1AB8", "Indianapolis [Sport]");
            trackDict.Add("0x457766F2", "Indianapolis [GP]");
            trackDict.Add("0x457F084A", "Indianapolis [Oval]");
            trackDict.Add("0x4579A0E1", "Indianapolis [Infield]");
            trackDict.Add("0x45799E0C", "Indianapolis [North]");
            trackDict.Add("0x45A6C656", "Istanbul [GP]");
            trackDict.Add("0x4575624E", "Istanbul [Intermediate]");
            trackDict.Add("0x45A6C693", "Istanbul [GP B]");
            trackDict.Add("0x457566DD", "Istanbul [Intermediate B]");
            trackDict.Add("0x4574125E", "Circuito del Jarama [GP]");
            trackDict.Add("0x4574125A", "Circuito del Jarama [GP Reverse]");
            trackDict.Add("0x458464D7", "Circuit Mont-Tremblant [GP]");
            trackDict.Add("0x458464D5", "Circuit Mont-Tremblant [GP Reverse]");
            trackDict.Add("0x4519E052", "Circuit Mont-Tremblant [North Loop]");
            trackDict.Add("0x44EE3DC3", "Circuit Mont-Tremblant [South Loop]");
            trackDict.Add("0x44EE3EFA", "Circuit Mont-Tremblant [South Loop Reverse]");
            trackDict.Add("0x45C53F35", "Okutama [Grand]");
            trackDict.Add("0x4510D4F6", "Okutama [Sprint]");
            trackDict.Add("0x45C53F39", "Okutama [Grand B]");
            trackDict.Add("0x45273FCF", "Okutama [Drift]");
            trackDict.Add("0x4587035C", "Red Bull Ring [GP]");
            trackDict.Add("0x4587035E", "Red Bull Ring [GP Reverse]");
            trackDict.Add("0x4512221D", "Red Bull Ring [South]");
            trackDict.Add("0x45122221", "Red Bull Ring [South Reverse]");
            trackDict.Add("0x44E6EA14", "Red Bull Ring [North]");
            trackDict.Add("0x44E6E8AC", "Red Bull Ring [North Reverse]");
            trackDict.Add("0x45AD8010", "Sepang [GP]");
            trackDict.Add("0x45AD8006", "Sepang [GP Reverse]");
            trackDict.Add("0x452DFDF8", "Sepang [North]");
            trackDict.Add("0x452DFDF4", "Sepang [North Reverse]");
            trackDict.Add("0x4523167B", "Sepang [South]");
            trackDict.Add("0x4523166A", "Sepang [South Reverse]");
            trackDict.Add("0x45DA9F1D", "Spa [GP]");
            trackDict.Add("0x45DAA6D3", "Spa [Sportscar]");
            trackDict.Add("0x45DAA64C", "Spa [GP Reverse]");
            trackDict.Add("0x45DAA708", "Spa [Sportscar Reverse]");
            trackDict.Add("0x45AD4366", "Yas Marina [GP]");
            trackDict.Add("0x4593970E", "Yas Marina [Championship]");
            trackDict.Add("0x4542A92B", "Yas Marina [International]");
            trackDict.Add("0x45123F3F", "Yas Marina [South]");
            trackDict.Add("0x4510E2B4", "Yas Marina [Paddock]");
            trackDict.Add("0x44759317", "Yas Marina [Drift]");
            trackDict.Add("0x44759316", "Yas Marina [Drift B]");
            trackDict.Add("0x45B836BA", "Silverstone [GP]");
            trackDict.Add("0x45B837D3", "Silverstone [GP Reverse]");
            trackDict.Add("0x45A05A66", "Silverstone [GP 2009]");
            trackDict.Add("0x453AD99E", "Silverstone [International]");
            trackDict.Add("0x453AD99A", "Silverstone [International Reverse]");
            trackDict.Add("0x4524F712", "Silverstone [National]");
            trackDict.Add("0x4579ABB6", "Donington [GP]");
            trackDict.Add("0x4579A49C", "Donington [GP Reverse]");
            trackDict.Add("0x4546E63D", "Donington [National]");
            trackDict.Add("0x4546E927", "Donington [National Reverse]");
            trackDict.Add("0x45A06D8B", "Barcelona [Memorial Run]");
            trackDict.Add("0x45802542", "Barcelona [Marine Gate]");
            trackDict.Add("0x452D54D9", "Barcelona [Columbus Bay]");
            trackDict.Add("0x4539BD12", "Barcelona [Cathedral Pass]");
            trackDict.Add("0x44E4A0FE", "Barcelona [Fountain Loop]");
            trackDict.Add("0x4517B86A", "Barcelona [High Street]");
            trackDict.Add("0x459A1A25", "Chicago [The Loop]");
            trackDict.Add("0x45805C79", "Chicago [Underpass Ring]");
            trackDict.Add("0x45214D02", "Chicago [Wabash Run]");
            trackDict.Add("0x44CCB287", "Chicago [Riverside]");
            trackDict.Add("0x44F81168", "Chicago [Marina City]");
            trackDict.Add("0x4502F5F8", "Chicago [Lake Shore Point]");
            trackDict.Add("0x45A7F010", "Dubai [Al Sufouh Strip]");
            trackDict.Add("0x45A8283B", "Dubai [Jumeirah Beach]");
            trackDict.Add("0x45456E87", "Dubai [Nakheel Vista]");
            trackDict.Add("0x4544445A", "Dubai [Hattan Way]");
            trackDict.Add("0x452AF150", "Dubai [Orra Quay Loop]");
            trackDict.Add("0x44F748EE", "Dubai [Gulf Approach]");
            trackDict.Add("0x45A644A0", "Paris [Arc de Triomphe]");
            trackDict.Add("0x45A530CB", "Paris [Avenue de New-York]");
            trackDict.Add("0x456C4866", "Paris [Circuit de la Seine]");
            trackDict.Add("0x456C9C98", "Paris [Champs Elysees]");
            trackDict.Add("0x451C0F6D", "Paris [Pont de L’alma]");
            trackDict.Add("0x451DE3C7", "Paris [Le Trocadero]");
            trackDict.Add("0x45A4B9E9", "San Francisco [GP]");
            trackDict.Add("0x45A4B9E7", "San Francisco [GP B]");
            trackDict.Add("0x456C4CCD", "San Francisco [Sprint]");
            trackDict.Add("0x450EA2FA", "San Francisco [Short]");
            trackDict.Add("0x453505E7", "San Francisco [Sprint B]");
            trackDict.Add("0x44BFB7BE", "San Francisco [Short B]");
            trackDict.Add("0x45A48C12", "Washington [GP]");
            trackDict.Add("0x453AD17D", "Washington [Park]");
            trackDict.Add("0x45AB14BE", "Washington [Street]");
            trackDict.Add("0x45536A8F", "Washington [Sprint B]");
            trackDict.Add("0x44EA3614", "Washington [Sprint]");
            trackDict.Add("0x44CDBBDF", "Washington [Hill]");
            trackDict.Add("0x4615540B", "California [Big Sur]");
            trackDict.Add("0x461554E1", "California [Pebble Beach]");
            trackDict.Add("0x458ABAA4", "California [Redwood Approach]");
            trackDict.Add("0x458ABE7B", "California [Pacific Way]");
            trackDict.Add("0x459FEC7B", "California [Bixby Pass]");
            trackDict.Add("0x459FEB1F", "California [Cabrillo Highway]");
            trackDict.Add("0x461CB986", "Cote d’Azur [Route d’Azur]");
            trackDict.Add("0x461CB7A4", "Cote d’Azur [Saint-Laurent]");
            trackDict.Add("0x45975548", "Cote d’Azur [La Turbie]");
            trackDict.Add("0x459747C3", "Cote d’Azur [Route de Corniche]");
            trackDict.Add("0x45A4E67B", "Cote d’Azur [Leopolda]");
            trackDict.Add("0x45A22A00", "Cote d’Azur [Villefranche-Sur-Mer]");
            trackDict.Add("0x4613FF29", "Hong Kong [Peak Road Descent]");
            trackDict.Add("0x46152FC3", "Hong Kong [Kowloon Climb]");
            trackDict.Add("0x458BA4F6", "Hong Kong [Magazine Gap]");
            trackDict.Add("0x45AD087B", "Hong Kong [Pok Fu Lam]");
            trackDict.Add("0x459C6667", "Hong Kong [Wan Chai Gap]");
            trackDict.Add("0x459C6066", "Hong Kong [Ap Lei Chau]");
            trackDict.Add("0x4622AC52", "Okutama Sprint [Mizu Mountain]");
            trackDict.Add("0x45D8067A", "Okutama Sprint [Shinto Shrine]");
            trackDict.Add("0x4561DBD8", "Okutama Sprint [Sakura Pass]");
            trackDict.Add("0x4622AFAE", "Okutama Sprint [Tenshi Way]");
            trackDict.Add("0x45D4B10A", "Okutama Sprint [Torii Rush]");
            trackDict.Add("0x45AC6D1F", "Okutama Sprint [Tatsu Valley]");

            //Drags

            trackDict.Add("0x43D7E404", "Autosport Raceway Drag [Drag-Strip] (1/4 Mile)");
            trackDict.Add("0x44508581", "Autosport Raceway Drag [Drag-Strip] (1/2 Mile)");
            trackDict.Add("0x449A8C2E", "Autosport Raceway Drag [Drag-Strip] (3/4 Mile)");
            trackDict.Add("0x44CCD871", "Autosport Raceway Drag [Drag-Strip] (1 Mile)");
            trackDict.Add("0x43E428FD", "Detroit Drag [Drag-Strip] (1/4 Mile)");
            trackDict.Add("0x4456A8CE", "Detroit Drag [Drag-Strip] (1/2 Mile)");
            trackDict.Add("0x449D9E1E", "Detroit Drag [Drag-Strip] (3/4 Mile)");
            trackDict.Add("0x44CFEB2D", "Detroit Drag [Drag-Strip] (1 Mile)");
            trackDict.Add("0x43D7FE6C", "Nitrolympx Drag Strip [Hockenheimring] (1/4 Mile)");
            trackDict.Add("0x44507FB4", "Nitrolympx Drag Strip [Hockenheimring] (1/2 Mile)");
            // These two entries lack "Drag" in their names, so ProcessData does not treat them as
            // drag sessions.
            trackDict.Add("0x445C5C52", "Detroit [Stadium Short]");
            trackDict.Add("0x4476D955", "Detroit [Stadium Long]");
        }

        #region structs

        /// <summary>
        /// Every field is a 4-byte float taken in declared order from the received bytes, so
        /// inserting, removing or reordering a field shifts every later value.
        /// </summary>
        private struct CodeMasterExtended
        {
            public float timeElapsed;
            public float lapTimeCurrent;
            public float Meter;
            public float distance;
            
            //physics
            //position
            public float x;
            /// <summary>
            /// z is declared between x and y, and that order must be kept for the later fields to
            /// line up.
            /// </summary>
            public float z;
            public float y;
            
            //velocity
            public float speed;
            public float xv;
            public float yv;
            public float zv;
            
            //rotation
            public float xr;
            public float yr;
            public float zr;
            
            //angular velocity
            public float xd;
            public float yd;
            public float zd;
            
            //suspension
            public float susp_pos_bl;
            public float susp_pos_br;
            public float susp_pos_fl;
            public float susp_pos_fr;
            public float susp_vel_bl;
            public float susp_vel_br;
            public float susp_vel_fl;
            public float susp_vel_fr;
            /// <summary>
            /// Wheel speeds are declared bl, br, fl, fr, but ProcessData passes them to
            /// WheelLockups as fl, fr, bl, br.
            /// </summary>
            public float wheel_speed_bl;
            public float wheel_speed_br;
            public float wheel_speed_fl;
            public float wheel_speed_fr;
            
            //input
            public float throttle;
            public float steer;
            
            //brake
            public float brake;
            
            //clutch
            public float clutch;
            
            //gears
            public float gear;

            //gforce
            public float gforce_lat;
            public float gforce_lon;

            //gameplay
            public float laps;

            //engine
            public float rpm;

            //extras
            public float m_sli_pro_native_support;
            public float position;
            public float KERS;
            public float maxKers;
            public float drs;
            public float m_traction_control;
            public float m_anti_lock_brakes;
            public float Fuel;
            public float maxFuel;
            public float Pitstop;
            public float sector;
            /// <summary>
            /// Only the first two sector times arrive as fields, and ProcessData derives any later
            /// sector from the lap time.
            /// </summary>
            public float currS1;
            public float currS2;
            
            //temp
            public float BrakeTemps_bl;
            public float BrakeTemps_br;
            public float BrakeTemps_fl;
            public float BrakeTemps_fr;
            
            //tyres
            public float Pressure_FL;
            public float Pressure_FR;
            public float Pressure_RL;
            public float Pressure_RR;
            
            //race state
            public float LapsCompleted;
            public float LapsTotal;
            /// <summary>
            /// Tracksize serves both as a session gate (it must be positive) and, through its hex
            /// form, as the track key.
            /// </summary>
            public float Tracksize;
            public float LastLapTime;
            
            //car stats
            public float maxEngineRPM;
            public float m_idle_rpm;
            public float maxGear;
        };

        /// <summary>
        /// Pairs a track id string with its display name, and GetTrackObject fills both fields.
        /// </summary>
        private struct hexObject
        {
            public string hexName;
            public string name;
        }
        #endregion

        private CodeMasterExtended data;
        private Dictionary<string, string> trackDict;
        /// <summary>
        /// Elapsed time of the last valid packet, and a lower value in the next packet signals a
        /// rewind or restart.
        /// </summary>
        private float oldElapsedTime;
        private bool flashback;
        /// <summary>
        /// Running sum of the elapsed times reached before each rewind, added to the published
        /// elapsed time and zeroed by each reset.
        /// </summary>
        private float flashbackTime;
        /// <summary>
        /// True from a reset until ProcessData republishes the session, and while it is true
        /// Reset_All_Data does nothing.
        /// </summary>
        private bool isReset;
        private bool refreshLCD;
        /// <summary>
        /// Car and track limits from the last republish, compared with every valid packet to detect
        /// a change.
        /// </summary>
        private double trackLength;
        private bool isDrag;
        private int MaxGear;
        private float maxRPM;
        private float idleRPM;
        /// <summary>
        /// Set when completed laps reach the total, and it stops current-lap updates until the next
        /// reset.
        /// </summary>
        private bool Finished;
        private const int driverIndex = 1;
        /// <summary>
        /// Values from the previous valid packet, used by the restart checks in ProcessData.
        /// </summary>
        private float oldLaps;
        private float oldCurrentLaptime;
        private string Session;
        private Sim_ID simID = Sim_ID.GridA;
    }
}
