using System;
using System.Collections.Generic;
using System.Threading;
using QuavaVex.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_ServerUpdatePlugin;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The shared telemetry store. The game readers write into it from their own threads and the
    /// UI reads it on the main thread, so every table is guarded by one lock. Values are kept as
    /// the readers give them (CustomDouble, CustomInt, CustomTimes, strings, plain numbers); a
    /// missing value reads as null.
    /// </summary>
    public static partial class GlobalSimData
    {
        private static readonly object Sync = new object();

        private static readonly Dictionary<KeyShort, object> DataDictionary = new Dictionary<KeyShort, object>();
        private static readonly Dictionary<FIA_Flags, bool> FlagDictionary = new Dictionary<FIA_Flags, bool>();
        private static readonly Dictionary<LED_EventNew, bool> LedDictionary = new Dictionary<LED_EventNew, bool>();
        private static readonly Dictionary<KeyShort, DynamicColors> ColorDictionary = new Dictionary<KeyShort, DynamicColors>();
        private static readonly Dictionary<KeyShort, CustomTimes> DeltaDictionary = new Dictionary<KeyShort, CustomTimes>();

        /// <summary>
        /// Per-car files (top gears, energy tables) live in a CarData folder beside the logs.
        /// </summary>
        private static readonly string CarDataPath = LogFileManager.PathToLogsDirectory.Replace("\\Logs\\", "\\CarData\\");

        private static SynchronizationContext mainThreadContext;
        private static double maxRpm;
        private static int maxGear;
        private static string carKey;

        /// <summary>
        /// Raised with the new car when CarTrackSessionChange names another car than before.
        /// </summary>
        public static event EventHandler<string> CarNameChangedEvent;

        /// <summary>
        /// Raised when a game reader has written a complete frame.
        /// </summary>
        public static event EventHandler SimDataUpdated;

        /// <summary>
        /// Empties every table and the driver list for a new session. The display units stay as
        /// the user chose them; the game's own fuel unit goes back to litres and must be set again.
        /// Called on the main thread first (by GameDataManager), which is where the change events
        /// are later posted to when that thread has a synchronization context.
        /// </summary>
        /// <param name="sectorCount">Sectors of a lap, as the game knows them (0 for unknown).</param>
        /// <param name="resetFuel">False keeps the fuel use per lap measured so far.</param>
        /// <param name="sectorSplits">Sector start points in trace steps; the games pass the sector
        /// a car is in themselves, so they are not needed here.</param>
        public static void Clear(int sectorCount = 1, bool resetFuel = true, int[] sectorSplits = null)
        {
            if (SynchronizationContext.Current != null)
            {
                mainThreadContext = SynchronizationContext.Current;
            }

            lock (Sync)
            {
                DataDictionary.Clear();
                FlagDictionary.Clear();
                LedDictionary.Clear();
                ColorDictionary.Clear();
                DeltaDictionary.Clear();
                ClearLaps(sectorCount);
                ClearUnits(resetFuel);
                maxRpm = 0;
                maxGear = 0;
            }
        }

        /// <summary>
        /// Always true: the value is stored whatever it is.
        /// </summary>
        public static bool AddorUpdate_DataDictionary(KeyShort key, object value) => Locked(() =>
        {
            DataDictionary[key] = value;
            return true;
        });

        public static void AddorUpdate_FlagDictionary(FIA_Flags flag, bool state) => Locked(() => FlagDictionary[flag] = state);

        public static void AddorUpdate_LedDictionary(LED_EventNew ledEvent, bool state) => Locked(() => LedDictionary[ledEvent] = state);

        public static void AddorUpdate_ColorDictionary(KeyShort key, DynamicColors color) => Locked(() => ColorDictionary[key] = color);

        /// <summary>
        /// Deltas are keyed by the reference they are measured against, e.g. LastLpt holds the
        /// difference of the player's latest lap to the lap before.
        /// </summary>
        public static void AddorUpdate_DeltaDictionary(KeyShort reference, CustomTimes delta) => Locked(() => DeltaDictionary[reference] = delta);

        public static object GetValue_DataDictionary(KeyShort key) => Locked(() => DataDictionary.TryGetValue(key, out object value) ? value : null);

        /// <summary>
        /// An LED event that was never set reads as off.
        /// </summary>
        public static bool GetValue_LedDictionary(LED_EventNew ledEvent) => Locked(() => LedDictionary.TryGetValue(ledEvent, out bool state) && state);

        public static bool GetValue_FlagDictionary(FIA_Flags flag) => Locked(() => FlagDictionary.TryGetValue(flag, out bool state) && state);

        public static object GetValue_DeltaDictionary(KeyShort reference) => Locked(() => DeltaDictionary.TryGetValue(reference, out CustomTimes delta) ? (object)delta : null);

        public static void SetMaxRPM(double rpm) => Locked(() => maxRpm = rpm);

        /// <summary>
        /// Whole revolutions, so readers can compare it with the game's value without jitter.
        /// </summary>
        public static int GetMaxRPM() => Locked(() => Convert.ToInt32(maxRpm));

        public static void SetMaxGear(int gear) => Locked(() => maxGear = gear);

        public static int GetMaxGear() => Locked(() => maxGear);

        public static void SetCarName(string name) => AddorUpdate_DataDictionary(KeyShort.Car, name);

        public static void SetCarClassName(string name) => AddorUpdate_DataDictionary(KeyShort.CarClass, name);

        public static void SetTrackName(string name) => AddorUpdate_DataDictionary(KeyShort.Track, name);

        public static void SetSessionName(string name) => AddorUpdate_DataDictionary(KeyShort.Session, name);

        /// <summary>
        /// Names the session a game has just set up. Another car raises CarNameChangedEvent; the
        /// combination picks the personal best the player's laps are compared with.
        /// </summary>
        /// <param name="subFolder">Separates records of the same combination, e.g. offline and online.</param>
        /// <param name="usePersonalBest">False when the game gives no usable car or track, so no
        /// personal best is kept for this session.</param>
        public static void CarTrackSessionChange(string sim, string car, string track, string session, string subFolder = "", bool usePersonalBest = true)
        {
            bool carChanged;
            lock (Sync)
            {
                carChanged = carKey != sim + "|" + car;
                carKey = sim + "|" + car;
                SelectPersonalBest(usePersonalBest ? string.Join("|", sim, subFolder, car, track, session) : null);
            }

            if (carChanged)
            {
                Raise(() => CarNameChangedEvent?.Invoke(null, car));
            }
        }

        /// <summary>
        /// Folder of the per-car data files, ending with a separator.
        /// </summary>
        public static string GetCarDataPath() => CarDataPath;

        public static void OnSimDataUpdated()
        {
            if (SimDataUpdated != null)
            {
                Raise(() => SimDataUpdated?.Invoke(null, EventArgs.Empty));
            }
        }

        public static void TCChange() => RaiseGameDataEvent(KeyShort.TC);

        public static void ABSChange() => RaiseGameDataEvent(KeyShort.ABS);

        public static void BrakeBiasChange() => RaiseGameDataEvent(KeyShort.BBias);

        public static void EngineModeChange() => RaiseGameDataEvent(KeyShort.EngineMode);

        public static void FuelModeChange() => RaiseGameDataEvent(KeyShort.FuelMap);

        public static void ERSDeployModeChange() => RaiseGameDataEvent(KeyShort.E_DeployMode);

        public static void ERSHarvestModeChange() => RaiseGameDataEvent(KeyShort.E_HarvestMode);

        public static void FrontWingChange() => RaiseGameDataEvent(KeyShort.Adj_F_Wing);

        public static void FuelAddChange() => RaiseGameDataEvent(KeyShort.FuelAdd);

        public static void StabilityAssistChange() => RaiseGameDataEvent(KeyShort.StbltyAss);

        /// <summary>
        /// The key names the wheel, Change_FL to Change_RR.
        /// </summary>
        public static void TireChange(KeyShort wheel) => RaiseGameDataEvent(wheel);

        public static void AddKeyNotFount(string dictionary, string key)
        {
            ErrorInformer.AddErrorMessage("Key not found: " + dictionary + "[" + key);
        }

        public static void AddIndexOutofRange(string name, int index, int count, string location)
        {
            ErrorInformer.AddErrorMessage($"Index out of range: {name} ({index} of {count}){location}");
        }

        public static void AddException(Exception ex)
        {
            ErrorInformer.AddException(ex);
        }

        /// <summary>
        /// A setting the player changed in the car: the game-data layer tells its listeners
        /// (display notifications) for the player's own car.
        /// </summary>
        private static void RaiseGameDataEvent(KeyShort key)
        {
            Raise(() => GameDataMediator.OnGameDataEvent(key, IDriverSpecificSimData.PLAYER_ID));
        }

        private static T Locked<T>(Func<T> read)
        {
            lock (Sync)
            {
                return read();
            }
        }

        private static void Locked(Action write)
        {
            lock (Sync)
            {
                write();
            }
        }

        /// <summary>
        /// Listeners build UI, so they run on the main thread when it has a synchronization context
        /// (the engine's); otherwise on the calling thread.
        /// </summary>
        private static void Raise(Action raise)
        {
            SynchronizationContext context = mainThreadContext;
            if (context != null && SynchronizationContext.Current != context)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                raise();
            }
        }
    }
}
