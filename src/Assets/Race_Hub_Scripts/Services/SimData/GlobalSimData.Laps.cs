using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Drivers, their laps and sectors, the best times and the deltas to them. Lap numbers start
    /// at 1, and a driver holds its completed laps plus the lap being driven, so a driver with two
    /// completed laps holds three. Lap 0 in the getters means the lap being driven. Sector numbers
    /// start at 1 too; KeyShort keeps 15 sectors per block.
    /// </summary>
    public static partial class GlobalSimData
    {
        private const int MaxSectors = 15;
        private const int DefaultTraceStep = 5;
        private const double DeltaBarSeconds = 2;

        private static readonly Dictionary<int, Driver> Drivers = new Dictionary<int, Driver>();
        private static readonly Dictionary<string, Best> PersonalBests = new Dictionary<string, Best>();
        private static Best sessionBest = new Best();
        private static Dictionary<string, Best> classBests = new Dictionary<string, Best>();
        private static Best personalBest;
        private static int? playerId;
        private static int sectorCount;

        private sealed class Driver
        {
            public readonly List<Lap> Laps = new List<Lap>();
            public readonly Dictionary<KeyShort, object> Info = new Dictionary<KeyShort, object>();
            public readonly Dictionary<KeyShort, CustomTimes> Deltas = new Dictionary<KeyShort, CustomTimes>();
            public readonly Dictionary<KeyShort, ColorStyleNamesDisplay> Colors = new Dictionary<KeyShort, ColorStyleNamesDisplay>();

            /// <summary>
            /// Lap time at each step of the lap being driven; completed laps keep theirs only while
            /// they are the last or the best lap.
            /// </summary>
            public readonly Dictionary<Lap, int[]> Traces = new Dictionary<Lap, int[]>();

            public int[] Trace;
            public int TraceIndex = -1;
            public string CarClass = string.Empty;
            public int Sector;
            public double LapDistance;
            public PitState Pit;
            public int StintStartLap;
            public string FinishedState;
            public CustomTimes Penalty;
            public int? Position;
            public Best Best = new Best();

            public Lap Running => Laps[Laps.Count - 1];

            public Lap LastCompleted => Laps.Count > 1 ? Laps[Laps.Count - 2] : null;
        }

        /// <summary>
        /// A best lap and the best time of each sector, which may come from different laps.
        /// </summary>
        private sealed class Best
        {
            public CustomTimes Lap;
            public Lap LapRef;
            public Driver Holder;
            public int[] Trace;
            public readonly CustomTimes[] Sectors = new CustomTimes[MaxSectors];
        }

        /// <summary>
        /// Adds a driver, replacing one with the same id, with its completed laps left empty.
        /// </summary>
        /// <param name="lapLength">Length of a lap in the given unit.</param>
        /// <param name="step">Resolution, in the same unit, at which the lap time is recorded
        /// along the lap for the live deltas.</param>
        public static void AddDriver(int driverId, int lapsCompleted, double lapLength,
            PersonalBestData.Unit unit = PersonalBestData.Unit.Meter, int step = DefaultTraceStep)
        {
            RegisterDriver(driverId, lapsCompleted, lapLength, step, string.Empty);
        }

        public static void AddDriver(int driverId, int lapsCompleted, double lapLength, string carClass)
        {
            RegisterDriver(driverId, lapsCompleted, lapLength, DefaultTraceStep, carClass ?? string.Empty);
        }

        public static void RemoveDriver(int driverId) => Locked(() =>
        {
            Drivers.Remove(driverId);
            Recalculate();
        });

        public static ICollection<int> GetDriverIDs() => Locked(() => Drivers.Keys.OrderBy(id => id).ToList());

        public static int GetDriversCount() => Locked(() => Drivers.Count);

        public static void SetPlayerID(int driverId) => Locked(() => playerId = driverId);

        public static int? GetPlayerID() => Locked(() => playerId);

        /// <summary>
        /// Values of a driver the store does not hold are dropped.
        /// </summary>
        public static void AddorUpdate_Drivers_InfoDict(int driverId, KeyShort key, object value) => WithDriver(driverId, d => d.Info[key] = value);

        public static void AddorUpdate_Drivers_DeltaDictionary(int driverId, KeyShort reference, CustomTimes delta) => WithDriver(driverId, d => d.Deltas[reference] = delta);

        public static void AddorUpdate_Drivers_ColorDictionary(int driverId, KeyShort key, ColorStyleNamesDisplay color) => WithDriver(driverId, d => d.Colors[key] = color);

        public static object GetValue_Drivers_InfoDict(int driverId, KeyShort key) => ReadDriver(driverId, d => d.Info.TryGetValue(key, out object value) ? value : null);

        public static object GetValue_Drivers_DeltaDictionary(int driverId, KeyShort reference) =>
            ReadDriver(driverId, d => d.Deltas.TryGetValue(reference, out CustomTimes delta) ? (object)delta : null);

        public static object GetValue_Player_InfoDict(KeyShort key) => Locked(() => playerId.HasValue ? GetValue_Drivers_InfoDict(playerId.Value, key) : null);

        public static void SetDriversFinishedState(int driverId, string state) => WithDriver(driverId, d => d.Info[KeyShort.DriverState] = d.FinishedState = state);

        /// <summary>
        /// True once the driver's session is over (finished, disqualified, retired).
        /// </summary>
        public static bool GetDriversFinishedState(int driverId) => ReadDriver(driverId, d => d.FinishedState != null);

        /// <summary>
        /// Sets the driver's total time penalty.
        /// </summary>
        public static void SetDriverTimePenalty(int driverId, CustomTimes penalty) => WithDriver(driverId, d => d.Info[KeyShort.PenaltyTime] = d.Penalty = penalty);

        public static CustomTimes GetDriverTimePenaltiesList(int driverId) => ReadDriver(driverId, d => d.Penalty);

        public static int GetDriversLapCount(int driverId) => ReadDriver(driverId, d => d.Laps.Count);

        /// <summary>
        /// The sector the driver is in, 0 until a sector was reported.
        /// </summary>
        public static int GetDriversInSector(int driverId) => ReadDriver(driverId, d => d.Sector);

        public static int GetDriversSectorCompleted(int driverId) => ReadDriver(driverId, d => d.Running.sectors.Count(s => s.isSet));

        /// <summary>
        /// The time of the given lap; lap 0 is the lap being driven, with its time so far.
        /// </summary>
        public static CustomTimes GetDriversLapTime(int driverId, int lapNumber) => ReadDriver(driverId, d => FindLap(d, lapNumber)?.lapTime ?? default);

        public static CustomTimes GetSectortime(int driverId, int lapNumber, int sector) =>
            sector < 1 || sector > MaxSectors ? default : ReadDriver(driverId, d => FindLap(d, lapNumber)?.sectors[sector - 1] ?? default);

        /// <summary>
        /// Sum of the first sectors of the lap being driven, invalid when one of them is.
        /// </summary>
        public static CustomTimes GetCombinedSectorTime(int driverId, int lastSector) => ReadDriver(driverId, d =>
        {
            CustomTimes[] sectors = d.Running.sectors.Take(Math.Max(0, lastSector)).ToArray();
            return new CustomTimes((long)sectors.Sum(s => s.totalTimeInMS), sectors.Any(s => s.inValid));
        });

        /// <summary>
        /// The driver's best valid lap of this session, unset when there is none.
        /// </summary>
        public static CustomTimes GetBestLaptime(int driverId) => ReadDriver(driverId, d => d.Best.Lap);

        public static int GetSectorCount() => Locked(() => sectorCount);

        public static void ChangeSectorCount(int count) => Locked(() => sectorCount = Math.Max(0, Math.Min(MaxSectors, count)));

        /// <summary>
        /// Completes lap number lapNumber with the given time and starts the next lap. Missed laps
        /// before it are added empty. With LapTimeConfirmed the last sector stays open for
        /// ReplaceUnconfirmedSector; otherwise, when not yet set, it is the lap time less the
        /// other sectors.
        /// </summary>
        /// <param name="overwrite">Whether a lap that already has a completed time takes the new one.</param>
        public static void AddLap(int driverId, CustomTimes lapTime, int lapNumber,
            Confirmed confirmed = Confirmed.LapAndFinalSectorConfirmed, bool overwrite = true)
        {
            CompleteLap(driverId, lapNumber, overwrite, lap => lap.lapTime = Confirm(lapTime, confirmed));
        }

        /// <summary>
        /// As AddLap, with the time of the last sector given by the game.
        /// </summary>
        public static void AddLap(int driverId, CustomTimes lapTime, CustomTimes lastSectorTime, int lapNumber,
            Confirmed confirmed = Confirmed.LapAndFinalSectorConfirmed)
        {
            CompleteLap(driverId, lapNumber, true, lap =>
            {
                lap.lapTime = Confirm(lapTime, confirmed);
                lap.sectors[LastSectorIndex] = lastSectorTime;
            });
        }

        /// <summary>
        /// As AddLap, with the lap's time and sectors from a lap history.
        /// </summary>
        public static void AddLap(int driverId, Lap lap, int lapNumber, Confirmed confirmed)
        {
            CompleteLap(driverId, lapNumber, true, stored => CopyLap(lap, stored, confirmed));
        }

        /// <summary>
        /// Puts a completed lap's time and sectors in place of what was stored for it.
        /// </summary>
        public static void ReplaceLap(int driverId, Lap lap, int lapNumber)
        {
            ChangeCompletedLap(driverId, lapNumber, stored => CopyLap(lap, stored, Confirmed.Confirmed));
        }

        /// <summary>
        /// Puts a confirmed time in place of a completed lap's time; its sectors stay.
        /// </summary>
        public static void iRacingReplaceLap(int driverId, CustomTimes lapTime, int lapNumber)
        {
            ChangeCompletedLap(driverId, lapNumber, stored => stored.lapTime = Confirm(lapTime, Confirmed.Confirmed));
        }

        /// <summary>
        /// Sets the last sector of a lap stored with only its lap time confirmed.
        /// </summary>
        public static void ReplaceUnconfirmedSector(int driverId, CustomTimes sectorTime, int lapNumber)
        {
            ChangeCompletedLap(driverId, lapNumber, stored =>
            {
                stored.sectors[LastSectorIndex] = sectorTime;
                stored.lapTime.confirmed = Confirmed.LapAndFinalSectorConfirmed;
            });
        }

        /// <summary>
        /// Adds empty laps so that the driver holds the given completed laps plus the lap being driven.
        /// </summary>
        public static void AddEmptyLapsCompleted(int driverId, int lapsCompleted)
        {
            WithDriver(driverId, driver =>
            {
                FillLaps(driver, lapsCompleted + 1);
                PublishLapCount(driver);
            });
        }

        /// <summary>
        /// Keeps the first lapCount laps, for a rewind or restart; the last of them is driven again.
        /// Its sectors from the given one on are dropped, and the car is placed in that sector.
        /// </summary>
        /// <param name="clearLapTime">Also clears the time the kept lap was completed with.</param>
        public static void RemoveLaps(int driverId, int lapCount, int sector = 0, bool clearLapTime = false)
        {
            WithDriver(driverId, driver =>
            {
                lapCount = Math.Max(1, lapCount);
                if (driver.Laps.Count > lapCount)
                {
                    driver.Laps.RemoveRange(lapCount, driver.Laps.Count - lapCount);
                    ResetTrace(driver);
                }

                if (clearLapTime)
                {
                    driver.Running.lapTime = default;
                }

                DropSectors(driver, driver.Running, sector);
                FinishLapChange(driver);
            });
        }

        /// <summary>
        /// Drops the sectors of a lap from the given one on; for the lap being driven (lap 0) the
        /// car is placed back in that sector.
        /// </summary>
        public static void RemoveSector(int driverId, int sector, int lapNumber = 0)
        {
            WithDriver(driverId, driver =>
            {
                Lap lap = FindLap(driver, lapNumber);
                if (lap != null)
                {
                    DropSectors(driver, lap, sector);
                    Recalculate();
                }
            });
        }

        public static void UpdateSector(int driverId, int sector)
        {
            WithDriver(driverId, driver => SetSector(driver, sector));
        }

        /// <summary>
        /// Records a completed sector of the lap being driven, with its deltas to the last lap and
        /// the best times.
        /// </summary>
        /// <param name="moveToNextSector">Places the car in the following sector; false adds a
        /// sector that was missed without moving the car.</param>
        public static void AddCurrentSector(int driverId, CustomTimes sectorTime, int sector, bool moveToNextSector = false)
        {
            if (sector < 1 || sector > MaxSectors)
            {
                return;
            }

            WithDriver(driverId, driver =>
            {
                driver.Running.sectors[sector - 1] = sectorTime;
                driver.Info[KeyShort.CurS1 + (sector - 1)] = sectorTime;
                driver.Info[KeyShort.InvalidCurrentS1 + (sector - 1)] = sectorTime.inValid;
                SetSectorDeltas(driver, driver.Running, sector);
                if (moveToNextSector)
                {
                    SetSector(driver, sector + 1);
                }

                Recalculate();
            });
        }

        /// <summary>
        /// Compares one sector of a completed lap with the best times.
        /// </summary>
        public static void CheckBestSector(int driverId, int lapNumber, int sector)
        {
            WithDriver(driverId, driver =>
            {
                if (lapNumber >= 1 && lapNumber <= driver.Laps.Count && sector >= 1 && sector <= MaxSectors)
                {
                    SetSectorDeltas(driver, driver.Laps[lapNumber - 1], sector);
                    Recalculate();
                }
            });
        }

        /// <summary>
        /// Updates the lap being driven: its time so far, the sector and where on the lap the car
        /// is (0 to 1), from which the live deltas to the last, best and personal best laps come.
        /// </summary>
        /// <param name="clearSectorsAhead">Drops sector times of this lap from the car's sector on,
        /// which a game whose sector times were not taken may have left behind.</param>
        /// <returns>True when the sector or pit state changed, so the order may have changed.</returns>
        public static bool UpdateCurrentLapTime(int driverIndex, CustomTimes currentLaptime, int sector, double lapDistance = -1,
            PitState pitState = PitState.None, bool clearSectorsAhead = false) => ReadDriver(driverIndex, driver =>
        {
            bool changed = driver.Sector != sector || driver.Pit != pitState;
            driver.Running.lapTime = currentLaptime;
            driver.Pit = pitState;
            if (pitState != PitState.None)
            {
                driver.StintStartLap = driver.Laps.Count;
            }

            if (clearSectorsAhead)
            {
                DropSectors(driver, driver.Running, sector);
            }

            SetSector(driver, sector);
            driver.Info[KeyShort.CurLpt] = currentLaptime;
            driver.Info[KeyShort.InvalidCurrentLap] = currentLaptime.inValid;
            if (currentLaptime.isSet && sector >= 1 && sector <= MaxSectors)
            {
                long done = driver.Running.sectors.Take(sector - 1).Sum(s => (long)s.totalTimeInMS);
                driver.Info[KeyShort.CurS1 + (sector - 1)] = new CustomTimes(currentLaptime.totalTimeInMS - done, currentLaptime.inValid, currentLaptime.dec);
            }

            if (lapDistance >= 0 && lapDistance <= 1)
            {
                driver.LapDistance = lapDistance;
                UpdateLiveDeltas(driver, currentLaptime, lapDistance);
            }

            PublishLapCount(driver);
            if (driver == Player)
            {
                long raceTime = driver.Laps.Sum(l => (long)l.lapTime.totalTimeInMS);
                DataDictionary[KeyShort.RaceTime] = new CustomTimes(raceTime, false, currentLaptime.dec);
            }

            return changed;
        });

        /// <summary>
        /// Writes the lap count entries of a driver: the lap being driven and the laps since the
        /// car last left the pits.
        /// </summary>
        public static void SetLapDurationString(int driverId)
        {
            WithDriver(driverId, PublishLapCount);
        }

        /// <summary>
        /// The race has started: every car starts its first lap from here.
        /// </summary>
        public static void RaceStart() => Locked(() =>
        {
            foreach (Driver driver in Drivers.Values)
            {
                driver.Running.lapTime = default;
                DropSectors(driver, driver.Running, 1);
                ResetTrace(driver);
                driver.LapDistance = 0;
            }

            RestartFuelLap();
        });

        private static Driver Player => playerId.HasValue && Drivers.TryGetValue(playerId.Value, out Driver player) ? player : null;

        private static int LastSectorIndex => Math.Max(1, Math.Min(MaxSectors, sectorCount)) - 1;

        private static void ClearLaps(int sectors)
        {
            Drivers.Clear();
            playerId = null;
            sectorCount = Math.Max(0, Math.Min(MaxSectors, sectors));
            sessionBest = new Best();
            classBests = new Dictionary<string, Best>();
            personalBest = null;
        }

        private static void RegisterDriver(int driverId, int lapsCompleted, double lapLength, int step, string carClass) => Locked(() =>
        {
            var driver = new Driver { CarClass = carClass };
            int traceLength = lapLength > 0 && step > 0 ? (int)(lapLength / step) + 1 : 0;
            driver.Trace = traceLength > 1 ? new int[traceLength] : null;
            FillLaps(driver, Math.Max(0, lapsCompleted) + 1);
            driver.StintStartLap = driver.Laps.Count;
            Drivers[driverId] = driver;
            PublishLapCount(driver);
            Recalculate();
        });

        private static void WithDriver(int driverId, Action<Driver> action) => Locked(() =>
        {
            if (Drivers.TryGetValue(driverId, out Driver driver))
            {
                action(driver);
            }
        });

        private static T ReadDriver<T>(int driverId, Func<Driver, T> read) => Locked(() => Drivers.TryGetValue(driverId, out Driver driver) ? read(driver) : default);

        /// <summary>
        /// Lap 0 is the lap being driven.
        /// </summary>
        private static Lap FindLap(Driver driver, int lapNumber) =>
            lapNumber <= 0 ? driver.Running : lapNumber <= driver.Laps.Count ? driver.Laps[lapNumber - 1] : null;

        private static Lap NewLap() => new Lap(default, new CustomTimes[MaxSectors]);

        private static void ResetTrace(Driver driver)
        {
            driver.Trace = driver.Trace == null ? null : new int[driver.Trace.Length];
            driver.TraceIndex = -1;
        }

        /// <summary>
        /// Missed laps are added empty; the lap that was being driven then loses its partial time.
        /// </summary>
        private static void FillLaps(Driver driver, int count)
        {
            if (driver.Laps.Count > 0 && driver.Laps.Count < count)
            {
                driver.Running.lapTime = default;
            }

            while (driver.Laps.Count < count)
            {
                driver.Laps.Add(NewLap());
            }
        }

        private static CustomTimes Confirm(CustomTimes time, Confirmed confirmed)
        {
            time.confirmed = confirmed;
            return time;
        }

        private static void CopyLap(Lap source, Lap target, Confirmed confirmed)
        {
            target.lapTime = Confirm(source.lapTime, confirmed);
            Array.Clear(target.sectors, 0, MaxSectors);
            Array.Copy(source.sectors, target.sectors, Math.Min(MaxSectors, source.sectors.Length));
        }

        private static void CompleteLap(int driverId, int lapNumber, bool overwrite, Action<Lap> fill)
        {
            WithDriver(driverId, driver =>
            {
                if (lapNumber < 1)
                {
                    return;
                }

                FillLaps(driver, lapNumber);
                Lap lap = driver.Laps[lapNumber - 1];
                bool running = lapNumber == driver.Laps.Count;
                if (!running && lap.lapTime.isSet && !overwrite)
                {
                    return;
                }

                fill(lap);
                int last = LastSectorIndex;
                if (lap.lapTime.confirmed != Confirmed.LapTimeConfirmed && !lap.sectors[last].isSet && lap.lapTime.isSet)
                {
                    long others = lap.sectors.Take(last).Sum(s => (long)s.totalTimeInMS);
                    lap.sectors[last] = new CustomTimes(lap.lapTime.totalTimeInMS - others, lap.lapTime.inValid, lap.lapTime.dec);
                }

                if (running)
                {
                    if (driver.Trace != null)
                    {
                        driver.Traces[lap] = driver.Trace;
                    }

                    driver.Laps.Add(NewLap());
                    ResetTrace(driver);
                    driver.LapDistance = 0;
                    SetSector(driver, 1);
                    for (int s = 0; s < MaxSectors; s++)
                    {
                        driver.Info.Remove(KeyShort.CurS1 + s);
                        driver.Info.Remove(KeyShort.InvalidCurrentS1 + s);
                    }
                }

                SetLapDeltas(driver, lapNumber);
                FinishLapChange(driver);
            });
        }

        private static void ChangeCompletedLap(int driverId, int lapNumber, Action<Lap> change)
        {
            WithDriver(driverId, driver =>
            {
                if (lapNumber >= 1 && lapNumber < driver.Laps.Count)
                {
                    change(driver.Laps[lapNumber - 1]);
                    FinishLapChange(driver);
                }
            });
        }

        private static void FinishLapChange(Driver driver)
        {
            Lap last = driver.LastCompleted ?? NewLap();
            SetOrRemove(driver.Info, KeyShort.LastLpt, last.lapTime);
            driver.Info[KeyShort.InvalidLastLap] = last.lapTime.inValid;
            for (int s = 0; s < MaxSectors; s++)
            {
                SetOrRemove(driver.Info, KeyShort.LastS1 + s, last.sectors[s]);
                driver.Info[KeyShort.InvalidLastS1 + s] = last.sectors[s].inValid;
            }

            PublishLapCount(driver);
            Recalculate();
        }

        private static void DropSectors(Driver driver, Lap lap, int fromSector)
        {
            if (fromSector < 1)
            {
                return;
            }

            for (int s = fromSector - 1; s < MaxSectors; s++)
            {
                lap.sectors[s] = default;
                if (lap == driver.Running)
                {
                    driver.Info.Remove(KeyShort.CurS1 + s);
                    driver.Info.Remove(KeyShort.InvalidCurrentS1 + s);
                }
            }

            if (lap == driver.Running)
            {
                SetSector(driver, fromSector);
            }
        }

        private static void SetSector(Driver driver, int sector)
        {
            driver.Sector = sector;
            driver.Info[KeyShort.Sect] = new CustomInt(sector);
        }

        private static void PublishLapCount(Driver driver)
        {
            driver.Info[KeyShort.Laps] = new CustomInt(driver.Laps.Count);
            driver.Info[KeyShort.LpsOnTrk] = new CustomInt(Math.Max(0, driver.Laps.Count - driver.StintStartLap));
        }

        private static bool IsValid(CustomTimes time) => time.isSet && !time.inValid && time.totalTimeInMS > 0;

        private static bool IsBetter(CustomTimes time, CustomTimes best) => IsValid(time) && (!best.isSet || time.totalTimeInMS < best.totalTimeInMS);

        private static Best ClassBest(Driver driver) => classBests.TryGetValue(driver.CarClass, out Best best) ? best : new Best();

        /// <summary>
        /// Deltas of a completed lap to the lap before and to the best laps as they stood before it.
        /// </summary>
        private static void SetLapDeltas(Driver driver, int lapNumber)
        {
            CustomTimes time = driver.Laps[lapNumber - 1].lapTime;
            SetDelta(driver, KeyShort.LastLpt, time, lapNumber > 1 ? driver.Laps[lapNumber - 2].lapTime : default);
            SetDelta(driver, KeyShort.BestLpt, time, driver.Best.Lap);
            SetDelta(driver, KeyShort.SBlpt, time, sessionBest.Lap);
            SetDelta(driver, KeyShort.ClassBestLaptime, time, ClassBest(driver).Lap);
            if (driver == Player && personalBest != null)
            {
                SetDelta(driver, KeyShort.PBlpt, time, personalBest.Lap);
            }
        }

        private static void SetSectorDeltas(Driver driver, Lap lap, int sector)
        {
            int s = sector - 1;
            CustomTimes time = lap.sectors[s];
            int index = driver.Laps.IndexOf(lap);
            SetDelta(driver, KeyShort.LastS1 + s, time, index > 0 ? driver.Laps[index - 1].sectors[s] : default);
            SetDelta(driver, KeyShort.BestS1 + s, time, driver.Best.Sectors[s]);
            SetDelta(driver, KeyShort.SBS1 + s, time, sessionBest.Sectors[s]);
            SetDelta(driver, KeyShort.ClassBestS1 + s, time, ClassBest(driver).Sectors[s]);
            if (driver == Player && personalBest != null)
            {
                SetDelta(driver, KeyShort.PBS1 + s, time, personalBest.Sectors[s]);
            }
        }

        /// <summary>
        /// The player's deltas are also the store's own deltas.
        /// </summary>
        private static void SetDelta(Driver driver, KeyShort reference, CustomTimes time, CustomTimes referenceTime)
        {
            if (!time.isSet || time.totalTimeInMS <= 0 || !referenceTime.isSet || referenceTime.totalTimeInMS <= 0)
            {
                return;
            }

            var delta = new CustomTimes((long)time.totalTimeInMS - referenceTime.totalTimeInMS, time.inValid, 3, true);
            driver.Deltas[reference] = delta;
            if (driver == Player)
            {
                DeltaDictionary[reference] = delta;
            }
        }

        /// <summary>
        /// Records the lap time at this point of the lap and compares it with the time the
        /// reference laps had at the same point.
        /// </summary>
        private static void UpdateLiveDeltas(Driver driver, CustomTimes time, double lapDistance)
        {
            if (driver.Trace == null || !time.isSet)
            {
                return;
            }

            // Steps the samples jumped over are filled in between the two samples.
            int index = (int)(lapDistance * (driver.Trace.Length - 1));
            int from = driver.TraceIndex >= 0 && driver.TraceIndex < index ? driver.TraceIndex : index;
            for (int i = from + 1; i <= index; i++)
            {
                driver.Trace[i] = driver.Trace[from] + (time.totalTimeInMS - driver.Trace[from]) * (i - from) / (index - from);
            }

            driver.Trace[index] = time.totalTimeInMS;
            driver.TraceIndex = index;
            Lap last = driver.LastCompleted;
            int[] lastTrace = last != null && driver.Traces.TryGetValue(last, out int[] trace) ? trace : null;
            SetLiveDelta(driver, KeyShort.DffBest, KeyShort.DffBest_D_Bar, TraceOf(driver.Best), time, lapDistance);
            SetLiveDelta(driver, KeyShort.DffSB, KeyShort.DffSB_D_Bar, TraceOf(sessionBest), time, lapDistance);
            SetLiveDelta(driver, KeyShort.DeltaClassBest, KeyShort.None, TraceOf(ClassBest(driver)), time, lapDistance);
            SetLiveDelta(driver, KeyShort.DffLast, KeyShort.None, lastTrace, time, lapDistance);
            if (driver == Player)
            {
                SetLiveDelta(driver, KeyShort.DffPB, KeyShort.DffPB_D_Bar, personalBest?.Trace, time, lapDistance);
            }
        }

        /// <summary>
        /// The player's live deltas to its last lap and personal best are store values, the others
        /// driver values; the bars run from -1 to 1 over ±2 s.
        /// </summary>
        private static void SetLiveDelta(Driver driver, KeyShort key, KeyShort bar, int[] reference, CustomTimes time, double lapDistance)
        {
            int referenceTime = reference == null ? 0 : reference[(int)(lapDistance * (reference.Length - 1))];
            if (referenceTime <= 0)
            {
                return;
            }

            var delta = new CustomTimes((long)time.totalTimeInMS - referenceTime, time.inValid, 2, true);
            bool toStore = driver == Player && (key == KeyShort.DffLast || key == KeyShort.DffPB);
            (toStore ? DataDictionary : driver.Info)[key] = delta;
            if (driver == Player && bar != KeyShort.None)
            {
                DataDictionary[bar] = Math.Max(-1, Math.Min(1, delta.totalTimeInMS / 1000d / DeltaBarSeconds));
            }
        }

        private static int[] TraceOf(Best best)
        {
            return best.Trace ?? (best.Holder != null && best.LapRef != null && best.Holder.Traces.TryGetValue(best.LapRef, out int[] trace) ? trace : null);
        }

        /// <summary>
        /// Works out every driver's, class and session best again from the stored laps, keeps the
        /// player's personal best when beaten, and writes them all out.
        /// </summary>
        private static void Recalculate()
        {
            sessionBest = new Best();
            classBests = new Dictionary<string, Best>();
            foreach (Driver driver in Drivers.Values)
            {
                var best = new Best { Holder = driver };
                for (int i = 0; i < driver.Laps.Count; i++)
                {
                    Lap lap = driver.Laps[i];
                    if (i < driver.Laps.Count - 1 && IsBetter(lap.lapTime, best.Lap))
                    {
                        best.Lap = lap.lapTime;
                        best.LapRef = lap;
                    }

                    for (int s = 0; s < MaxSectors; s++)
                    {
                        if (IsBetter(lap.sectors[s], best.Sectors[s]))
                        {
                            best.Sectors[s] = lap.sectors[s];
                        }
                    }
                }

                driver.Best = best;
                foreach (Lap lap in driver.Traces.Keys.Where(l => l != best.LapRef && l != driver.LastCompleted).ToList())
                {
                    driver.Traces.Remove(lap);
                }

                if (!classBests.ContainsKey(driver.CarClass))
                {
                    classBests[driver.CarClass] = new Best();
                }

                Merge(classBests[driver.CarClass], best);
                Merge(sessionBest, best);
            }

            Driver player = Player;
            if (personalBest != null && player != null)
            {
                int[] trace = TraceOf(player.Best);
                if (IsBetter(player.Best.Lap, personalBest.Lap))
                {
                    personalBest.Trace = (int[])trace?.Clone();
                }

                Merge(personalBest, player.Best);
                personalBest.Holder = null;
                personalBest.LapRef = null;
            }

            foreach (Driver driver in Drivers.Values)
            {
                PublishBest(driver.Info, KeyShort.BestS1, driver.Best);
                PublishBest(driver.Info, KeyShort.ClassBestS1, ClassBest(driver));
            }

            PublishBest(DataDictionary, KeyShort.SBS1, sessionBest);
            if (personalBest != null)
            {
                PublishBest(DataDictionary, KeyShort.PBS1, personalBest);
            }
        }

        private static void Merge(Best into, Best from)
        {
            if (IsBetter(from.Lap, into.Lap))
            {
                into.Lap = from.Lap;
                into.LapRef = from.LapRef;
                into.Holder = from.Holder;
            }

            for (int s = 0; s < MaxSectors; s++)
            {
                if (IsBetter(from.Sectors[s], into.Sectors[s]))
                {
                    into.Sectors[s] = from.Sectors[s];
                }
            }
        }

        /// <summary>
        /// A block is its 15 sectors followed by the lap time, starting at its S1 key.
        /// </summary>
        private static void PublishBest(Dictionary<KeyShort, object> table, KeyShort firstSector, Best best)
        {
            for (int s = 0; s < MaxSectors; s++)
            {
                SetOrRemove(table, firstSector + s, best.Sectors[s]);
            }

            SetOrRemove(table, firstSector + MaxSectors, best.Lap);
        }

        private static void SetOrRemove(Dictionary<KeyShort, object> table, KeyShort key, CustomTimes time)
        {
            if (time.isSet)
            {
                table[key] = time;
            }
            else
            {
                table.Remove(key);
            }
        }

        /// <summary>
        /// Personal bests are kept per sim, record folder, car, track and session for as long as
        /// the program runs; null turns them off for the session.
        /// </summary>
        private static void SelectPersonalBest(string key)
        {
            if (key != null && !PersonalBests.ContainsKey(key))
            {
                PersonalBests[key] = new Best();
            }

            personalBest = key == null ? null : PersonalBests[key];
            DataDictionary.Remove(KeyShort.DffPB);
            Recalculate();
            if (personalBest == null)
            {
                PublishBest(DataDictionary, KeyShort.PBS1, new Best());
            }
        }
    }
}
