/*
 * Translates between game data identifiers and three backend enum types (KeyShort, FIA_Flags,
 * LED_EventNew), and keeps typed handlers that turn raw GlobalSimData values into UI-ready values,
 * both globally and per driver. Awake builds every lookup table from inspector lists and must run
 * before any static member, since they all go through Instance. A typed getter picks a handler
 * (custom, per-driver or global, creating missing ones), fetches the raw value unless the handler
 * already changed this frame, and returns its UI-friendly form. Subscribed handlers are polled in
 * LateUpdate, after which every handler's per-frame state is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Utils;
using DeepCopy;
using JetBrains.Annotations;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>
    /// Scene singleton; the static API reads its instance fields, so calls made before this
    /// component's Awake find the dictionaries still null.
    /// </summary>
    public class GameDataMediator : SingletonMonoBehaviour<GameDataMediator>
    {
        /// <summary>
        /// Inspector pairs from identifier to KeyShort. Awake merges this list and the two below
        /// into one forward map and one reverse map, so an identifier resolves to exactly one boxed
        /// backend enum of any of the three types.
        /// </summary>
        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, KeyShort>> listKeyShortMap;

        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, FIA_Flags>> listFiaFlagMap;

        [SerializeField]
        private List<SerializableEnumPair<GameDataIdentifier, LED_EventNew>> listLedEventNewMap;

        /// <summary>
        /// Identifiers that have a value per driver. Only these can be resolved into the per-driver
        /// dictionaries; every other identifier always uses the global handler, whatever driver id
        /// is passed.
        /// </summary>
        [SerializeField]
        [SearchableEnum]
        private List<GameDataIdentifier> driverSpecificIdentifiers;

        /// <summary>
        /// Identifiers whose KeyShort value is read from the delta dictionary instead of the data
        /// dictionary when fetched for the non-driver path.
        /// </summary>
        [SerializeField]
        [SearchableEnum]
        private List<GameDataIdentifier> listDeltaTimeKeyShorts;

        /// <summary>
        /// Exposed through EventCompatibleIdentifiers; nothing else in this class reads it.
        /// </summary>
        [SerializeField]
        [SearchableEnum]
        private List<GameDataIdentifier> eventCompatibleIdentifiers;

        /// <summary>
        /// Searched linearly by GetGameDataIdentifierHumanFriendlyName; when an identifier appears
        /// more than once, the last entry wins.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>> listGameDataNames;

        /// <summary>
        /// Inspector-configured string handlers, keyed by their own DataIdentifier in Awake. Two
        /// handlers with the same identifier make ToDictionary throw, which stops Awake.
        /// </summary>
        [SerializeField]
        private List<GameDataHandlerString> gameDataHandlerString;

        [SerializeField]
        private List<GameDataHandlerFloat> gameDataHandlerFloat;

        [SerializeField]
        private List<GameDataHandlerBool> gameDataHandlerBool;

        [SerializeField]
        private List<GameDataHandlerTime> gameDataHandlerTime;

        /// <summary>
        /// Forward map from identifier to a boxed backend enum. Callers tell the three enum types
        /// apart by comparing GetType() against each type.
        /// </summary>
        private Dictionary<GameDataIdentifier, Enum> _dictGameIdentifierToBackendEnumMap;

        /// <summary>
        /// Reverse map keyed by boxed enums. Enum equality includes the type, so a KeyShort and an
        /// FIA_Flags with the same numeric value are separate keys.
        /// </summary>
        private Dictionary<Enum, GameDataIdentifier> _dictBackendEnumToGameIdentifierMap;

        /// <summary>
        /// Holds an entry for every GameDataIdentifier value, so the indexer in GetDriverDictAndId
        /// never misses once Awake has run.
        /// </summary>
        private Dictionary<GameDataIdentifier, bool> dictDriverIdentifierMap;

        /// <summary>
        /// Templates holding the configured handlers for driver-specific identifiers. The result of
        /// DeepCopier.Copy on these becomes a driver's dictionary the first time that driver is
        /// asked for.
        /// </summary>
        private Dictionary<GameDataIdentifier, GameDataHandlerString> driverStringHandlersBaseDict;
        private Dictionary<GameDataIdentifier, GameDataHandlerFloat> driverFloatHandlersBaseDict;
        private Dictionary<GameDataIdentifier, GameDataHandlerBool> driverBoolHandlersBaseDict;
        private Dictionary<GameDataIdentifier, GameDataHandlerTime> driverTimeHandlersBaseDict;

        /// <summary>
        /// Per-driver handler dictionaries, keyed by the resolved driver id from GetDriverId rather
        /// than the id the caller passed.
        /// </summary>
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerString>> dictDriverStringHandlers;
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerFloat>> dictDriverFloatHandlers;
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerBool>> dictDriverBoolHandlers;
        private Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerTime>> dictDriverTimeHandlers;

        public static List<GameDataIdentifier> EventCompatibleIdentifiers => Instance.eventCompatibleIdentifiers;

        public Dictionary<GameDataIdentifier, GameDataHandlerString> DictStringHandlers { get; private set; }

        public Dictionary<GameDataIdentifier, GameDataHandlerFloat> DictFloatHandlers { get; private set; }

        public Dictionary<GameDataIdentifier, GameDataHandlerBool> DictBoolHandlers { get; private set; }

        public Dictionary<GameDataIdentifier, GameDataHandlerTime> DictTimeHandlers { get; private set; }

        /// <summary>
        /// Handlers keyed by identifier and requested type. In IdentifyAndUpdateGameDataHandler
        /// they take priority over every dictionary, and the lookup ignores the driver id, so the
        /// player and all drivers share one instance. The cast there requires each handler to be an
        /// instance of the typed handler class its key type selects, e.g. the Gear/Float entry must
        /// be a GameDataHandlerFloat.
        /// </summary>
        private readonly Dictionary<ValueTuple<GameDataIdentifier, GameDataType>, GameDataHandler> _dictCustomGameDataHandlers =
            new Dictionary<ValueTuple<GameDataIdentifier, GameDataType>, GameDataHandler>
            {
                {
                    ValueTuple.Create(GameDataIdentifier.Gear, GameDataType.Float),
                    new GameDataHandlerFloatGear()
                },
                {
                    ValueTuple.Create(GameDataIdentifier.SystemTime, GameDataType.String),
                    new GameDataHandlerStringSystemTime()
                },
                {
                    ValueTuple.Create(GameDataIdentifier.TimeLeft, GameDataType.String),
                    new GameDataHandlerStringTimeLeft()
                }
            };

        /// <summary>
        /// Player handlers with at least one subscribed action; LateUpdate refetches these when
        /// nothing else updated them this frame.
        /// </summary>
        private readonly List<GameDataHandler> _gameDataHandlersWithSubscriptions = new List<GameDataHandler>();

        /// <summary>
        /// Driver handlers with subscribers, grouped by the driver id the subscriber passed. Each
        /// list is created on that driver's first subscription.
        /// </summary>
        private readonly Dictionary<int, List<GameDataHandler>> _driverGameDataHandlersWithSubscriptions =
            new Dictionary<int, List<GameDataHandler>>();

        /// <summary>
        /// Maps the exact runtime type of a sim value to GameDataType; derived types do not match.
        /// It is used both to tag a handler from the fetched object and to choose a dictionary from
        /// a subscription's type argument.
        /// </summary>
        private readonly Dictionary<Type, GameDataType> _gameDataTypeMap = new Dictionary<Type, GameDataType>
        {
            { typeof(bool), GameDataType.Bool },
            { typeof(double), GameDataType.Double },
            { typeof(CustomDouble), GameDataType.CustomDouble },
            { typeof(float), GameDataType.Float },
            { typeof(CustomInt), GameDataType.CustomInt },
            { typeof(string), GameDataType.String },
            { typeof(CustomTimes), GameDataType.Time },
            { typeof(int), GameDataType.Int }
        };

        /// <summary>
        /// Raised by OnGameDataEvent with the singleton as sender and the translated identifier in
        /// the arguments.
        /// </summary>
        public static event EventHandler<GameDataEventArgs> GameDataEvent;

        private void Awake()
        {
            _dictGameIdentifierToBackendEnumMap = new Dictionary<GameDataIdentifier, Enum>();

            // The helper fills the forward map from the three lists. The reverse map below is
            // built from the same lists, so both maps cover the same pairs.
            DictionaryUtil.AddSerializableEnumPairListToDict(listKeyShortMap, _dictGameIdentifierToBackendEnumMap);
            DictionaryUtil.AddSerializableEnumPairListToDict(listFiaFlagMap, _dictGameIdentifierToBackendEnumMap);
            DictionaryUtil.AddSerializableEnumPairListToDict(listLedEventNewMap, _dictGameIdentifierToBackendEnumMap);

            _dictBackendEnumToGameIdentifierMap = new Dictionary<Enum, GameDataIdentifier>();
            
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listKeyShortMap, _dictBackendEnumToGameIdentifierMap);
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listFiaFlagMap, _dictBackendEnumToGameIdentifierMap);
            DictionaryUtil.AddSerializableEnumPairListToDictReversePair(listLedEventNewMap, _dictBackendEnumToGameIdentifierMap);


            dictDriverStringHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerString>>();
            dictDriverFloatHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerFloat>>();
            dictDriverBoolHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerBool>>();
            dictDriverTimeHandlers = new Dictionary<int, Dictionary<GameDataIdentifier, GameDataHandlerTime>>();

            // Every enum value gets an entry, true only when it appears in
            // driverSpecificIdentifiers. This is a linear Contains per value.
            dictDriverIdentifierMap = new Dictionary<GameDataIdentifier, bool>();
            foreach (GameDataIdentifier value in Enum.GetValues(typeof(GameDataIdentifier)))
            {
                dictDriverIdentifierMap[value] = driverSpecificIdentifiers.Contains(value);
            }


            // Exposes the inspector lists as dictionaries. Handlers that are created on demand
            // later are added to these same dictionary objects.
            DictStringHandlers = gameDataHandlerString.ToDictionary(x => x.DataIdentifier);
            DictFloatHandlers = gameDataHandlerFloat.ToDictionary(x => x.DataIdentifier);
            DictBoolHandlers = gameDataHandlerBool.ToDictionary(x => x.DataIdentifier);
            DictTimeHandlers = gameDataHandlerTime.ToDictionary(x => x.DataIdentifier);

            driverStringHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerString>();
            driverFloatHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerFloat>();
            driverBoolHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerBool>();
            driverTimeHandlersBaseDict = new Dictionary<GameDataIdentifier, GameDataHandlerTime>();

            // Only driver-specific identifiers that already have a configured handler reach the
            // templates. Any others get a new handler per driver on first request.
            foreach (GameDataIdentifier identifier in driverSpecificIdentifiers)
            {
                if (DictStringHandlers.TryGetValue(identifier, out var stringHandler))
                {
                    driverStringHandlersBaseDict[identifier] = stringHandler;
                }

                if (DictBoolHandlers.TryGetValue(identifier, out var boolhandler))
                {
                    driverBoolHandlersBaseDict[identifier] = boolhandler;
                }

                if (DictFloatHandlers.TryGetValue(identifier, out var floathandler))
                {
                    driverFloatHandlersBaseDict[identifier] = floathandler;
                }

                if (DictTimeHandlers.TryGetValue(identifier, out var timehandler))
                {
                    driverTimeHandlersBaseDict[identifier] = timehandler;
                }
            }

            // Order matters: custom handlers get their identifiers first, because the backend enum
            // lookup that follows is keyed by DataIdentifier.
            SetupCustomGameDataHandlers();
            IdentifyBackendEnumsForAllGameDataHandlers();
        }

        private void Start()
        {
            // A change of the running sim or of the car name clears stored game data through the
            // handlers' static reset.
            GlobalData.SimRunningChangedEvent += OnGlobalDataOnSimRunningChangedEvent;
            GlobalSimData.CarNameChangedEvent += OnGlobalSimDataOnCarNameChangedEvent;

            // Unsubscribing is done in the quit action, not in OnDestroy.
            ApplicationQuitManager.AddApplicationQuitAction(QuitAction);
        }

        private void OnGlobalSimDataOnCarNameChangedEvent(object sender, string s)
        {
            GameDataHandler.OnResetGamedataEvent();
        }

        private void OnGlobalDataOnSimRunningChangedEvent(object sender, Sim_ID id)
        {
            GameDataHandler.OnResetGamedataEvent();
        }
        
        /// <summary>
        /// Runs after every Update, so values that getters already fetched this frame are not
        /// fetched again. The flags are cleared only after polling; clearing them first would make
        /// every polled handler look stale and refetch it.
        /// </summary>
        private void LateUpdate()
        {
            HandleNonUpdatedDataHandlersWithSubscriptions();
            ResetAllGameDataHandlerDirtyFlags();
        }

        private void QuitAction()
        {
            GameDataHandler.OnApplicationQuit();
            GlobalData.SimRunningChangedEvent -= OnGlobalDataOnSimRunningChangedEvent;
            GlobalSimData.CarNameChangedEvent -= OnGlobalSimDataOnCarNameChangedEvent;
        }

        /// <summary>
        /// Gives each custom handler the identifier and type from its key. DataType holds only
        /// until the first fetch, when IdentifyGameDataTypeForHandler overwrites it with the
        /// runtime type of the value.
        /// </summary>
        private void SetupCustomGameDataHandlers()
        {
            foreach (var gameDataHandlerPair in _dictCustomGameDataHandlers)
            {
                gameDataHandlerPair.Value.SetDataIdentifier(gameDataHandlerPair.Key.Item1);
                gameDataHandlerPair.Value.DataType = gameDataHandlerPair.Key.Item2;
            }
        }


        /// <summary>
        /// Does nothing while no sim is running. Player handlers are fetched through the non-driver
        /// path with PLAYER_ID, and driver handlers through the driver path with their list key as
        /// the driver id.
        /// </summary>
        private void HandleNonUpdatedDataHandlersWithSubscriptions()
        {
            if (GlobalData.IsASimRunning)
            {
                foreach (GameDataHandler dataHandler in _gameDataHandlersWithSubscriptions)
                {
                    if (!dataHandler.DataChangedThisFrame)
                    {
                        GetGameDataForHandler(dataHandler, DictEnums.DEFAULT, false, IDriverSpecificSimData.PLAYER_ID);
                    }

                }

                foreach (KeyValuePair<int, List<GameDataHandler>> driverPair in _driverGameDataHandlersWithSubscriptions)
                {
                    foreach (GameDataHandler dataHandler in driverPair.Value)
                    {
                        if (!dataHandler.DataChangedThisFrame)
                        {
                            GetGameDataForHandler(dataHandler, DictEnums.DEFAULT, true, driverPair.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a requested id to a concrete driver id and reports whether it is usable.
        /// PLAYER_ID becomes the sim's player id, or stays PLAYER_ID when there is none. Other ids
        /// are kept while they do not exceed the driver count and otherwise fall back to PLAYER_ID.
        /// Example: with 20 drivers, id 5 stays 5 and returns true; id 25 becomes PLAYER_ID and
        /// returns false. Only results above PLAYER_ID count as success.
        /// </summary>
        private static bool GetDriverId(int driverId, out int idActual)
        {
            if (driverId == IDriverSpecificSimData.PLAYER_ID)
            {
                idActual = GlobalSimData.GetPlayerID() ?? IDriverSpecificSimData.PLAYER_ID;
            }
            else
            {
                idActual = driverId <= GlobalSimData.GetDriversCount()
                    ? driverId
                    : IDriverSpecificSimData.PLAYER_ID;
            }

            return idActual > IDriverSpecificSimData.PLAYER_ID;
        }

        /// <summary>
        /// Returns the per-driver dictionary when the identifier is driver-specific and the id
        /// resolves. Otherwise it returns (false, null) so the caller uses the global dictionary.
        /// idActual is set on every path and is PLAYER_ID whenever the identifier is not
        /// driver-specific.
        /// </summary>
        private static (bool, Dictionary<GameDataIdentifier, T> driverDictionary) GetDriverDictAndId<T>(
            int driverId, out int idActual,
            Dictionary<GameDataIdentifier, T> baseDictionary,
            IDictionary<int, Dictionary<GameDataIdentifier, T>> driverDictionaries,
            GameDataIdentifier id)
            where T : GameDataHandler
        {
            if (Instance.dictDriverIdentifierMap == null)
            {
                ErrorInformer.AddErrorWithTrace("Driver identifier map is null");
                idActual = IDriverSpecificSimData.PLAYER_ID;
                return (false, null);
            }

            // Throws KeyNotFoundException only if the map lacks the identifier, which the
            // full-enum fill in Awake prevents.
            if (!Instance.dictDriverIdentifierMap[id])
            {
                idActual = IDriverSpecificSimData.PLAYER_ID;
                return (false, null);
            }

            if (!GetDriverId(driverId, out idActual))
            {
                return (false, null);
            }

            // The driver dictionary is created lazily on the first request for that resolved id.
            // Every later request returns the same object, so handlers created in it persist.
            if (!driverDictionaries.ContainsKey(idActual))
            {
                driverDictionaries[idActual] = DeepCopier.Copy(baseDictionary);
            }

            return (true, driverDictionaries[idActual]);
        }

        /// <summary>
        /// Finds or creates the handler for a request and refreshes it. It returns false when there
        /// is no dictionary, no sim is running (dictionary handlers only), or the handler has no
        /// backend enum. A custom handler skips both the dictionary choice and the sim-running
        /// check.
        /// </summary>
        private static bool IdentifyAndUpdateGameDataHandler<T>(int driverId, GameDataIdentifier id,
            DictEnums dictionary, GameDataType gameDataType,
            Dictionary<GameDataIdentifier, T> nonDriverDict, Dictionary<GameDataIdentifier, T> baseDriverDict,
            IDictionary<int, Dictionary<GameDataIdentifier, T>> driverDictionaries, out T dataHandler)
            where T : GameDataHandler, new()
        {
            Dictionary<GameDataIdentifier, T> mainDict;
            bool isDriver = false;
            bool hasCustomHandler = Instance._dictCustomGameDataHandlers.TryGetValue(
                ValueTuple.Create(id, gameDataType), out GameDataHandler customHandler);

            dataHandler = null;

            var driverDictTuple = GetDriverDictAndId(driverId, out int driverIdActual, baseDriverDict,
                driverDictionaries, id);

            if (!hasCustomHandler)
            {
                if (driverDictTuple.Item1)
                {
                    isDriver = true;
                    mainDict = driverDictTuple.Item2;
                }
                else
                {
                    mainDict = nonDriverDict;
                }

                if (mainDict == null)
                {
                    return false;
                }

                // A missing handler is created and stored before the sim check below, so a later
                // subscription can find it even while no sim runs. Its BackendEnum stays null when
                // the identifier has no mapping, which makes this method return false on every
                // call.
                if (!mainDict.ContainsKey(id))
                {
                    var tempDataHandler = new T();

                    tempDataHandler.SetDataIdentifier(id);
                    Instance.IdentifyBackendEnumForGameDataHandler(tempDataHandler);
                    mainDict[id] = tempDataHandler;
                    dataHandler = tempDataHandler;
                }

                // With no sim running, the stored handler is not refreshed and the getter falls
                // back to its default value.
                if (!GlobalData.IsASimRunning)
                {
                    return false;
                }

                dataHandler = mainDict[id];
            }
            else
            {
                dataHandler = (T)customHandler;
            }

            if (dataHandler.BackendEnum == null)
            {
                return false;
            }

            // Skipping the fetch when the handler already changed this frame keeps repeated getter
            // calls within a frame to one read of GlobalSimData.
            if (!dataHandler.DataChangedThisFrame)
            {
                Instance.GetGameDataForHandler(dataHandler, dictionary, isDriver, driverIdActual);
            }

            return true;
        }

        /// <summary>
        /// Look for data from our header-less format
        /// Please use KeyShort in Enums > This includes data from the LEDs or game states
        /// </summary>
        /// <param name="id">The identifier of the data</param>
        /// <param name="dictionary">The source of the data specified by the identifier</param>
        /// <param name="driverId">The driver ID, -1 is the player</param>
        /// <returns>The desired game data</returns>
        public static string GetGameDataString(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.String,
                Instance.DictStringHandlers, Instance.driverStringHandlersBaseDict, Instance.dictDriverStringHandlers,
                out var dataHandler))
            {
                return dataHandler.GetUIFriendlyGameData();
            }

            return string.Empty;
        }

        /// <summary>
        /// Look for data from our header-less format
        /// Please use KeyShort in Enums > This includes data from the LEDs or game states
        /// </summary>
        /// <param name="id">The identifier of the data</param>
        /// <param name="dictionary">The source of the data specified by the identifier</param>
        /// <param name="driverId">The driver ID, -1 is the player</param>
        /// <returns>The desired game data</returns>
        public static float GetGameDataFloat(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Float,
                Instance.DictFloatHandlers, Instance.driverFloatHandlersBaseDict, Instance.dictDriverFloatHandlers,
                out var dataHandler))
            {
                return dataHandler.GetUIFriendlyGameData();
            }

            // Also returned when no sim runs or the identifier has no backend enum, so 0 is
            // ambiguous.
            return 0f;
        }

        /// <summary>
        /// Look for data from our header-less format
        /// Please use KeyShort in Enums > This includes data from the LEDs or game states
        /// </summary>
        /// <param name="id">The identifier of the data</param>
        /// <param name="dictionary">The source of the data specified by the identifier</param>
        /// <param name="driverId">The driver ID, -1 is the player</param>
        /// <returns>The desired game data</returns>
        public static bool GetGameDataBool(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            // The short-circuit returns false without touching dataHandler when resolution fails.
            return IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Bool,
                       Instance.DictBoolHandlers, Instance.driverBoolHandlersBaseDict, Instance.dictDriverBoolHandlers,
                       out var dataHandler) &&
                   dataHandler.GetUIFriendlyGameData();
        }

        /// <summary>
        /// Look for data from our header-less format
        /// Please use KeyShort in Enums > This includes data from the LEDs or game states
        /// </summary>
        /// <param name="id">The identifier of the data</param>
        /// <param name="dictionary">The source of the data specified by the identifier</param>
        /// <param name="driverId">The driver ID, -1 is the player</param>
        /// <returns>The desired game data</returns>
        public static CustomTimes GetGameDataTime(GameDataIdentifier id, DictEnums dictionary = DictEnums.DEFAULT,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (IdentifyAndUpdateGameDataHandler(driverId, id, dictionary, GameDataType.Time,
                Instance.DictTimeHandlers, Instance.driverTimeHandlersBaseDict, Instance.dictDriverTimeHandlers,
                out var dataHandler))
            {
                return dataHandler.GetUIFriendlyGameData();
            }

            // The default CustomTimes is returned whenever resolution fails.
            return default;
        }

        /// <summary>
        /// Reads the raw object for a handler from the matching GlobalSimData dictionary, tags the
        /// handler with the object's type and hands the value to it. A null value leaves the
        /// handler's previous value untouched.
        /// </summary>
        private void GetGameDataForHandler(GameDataHandler dataHandler, DictEnums dictionary, bool isDriver = false,
            int driverId = 0)
        {
            if (dataHandler.BackendEnum == null)
            {
                return;
            }

            // The driver delta dictionary is checked before isDriver and is used for the player
            // too. It unboxes BackendEnum as KeyShort, so an identifier mapped to FIA_Flags or
            // LED_EventNew throws InvalidCastException here.
            if (dictionary == DictEnums.DRIVERDELTADICT)
            {
                var driverTime =
                    GlobalSimData.GetValue_Drivers_DeltaDictionary(driverId, (KeyShort)dataHandler.BackendEnum);
                if (!IdentifyGameDataTypeForHandler(driverTime, dataHandler))
                {
                    return;
                }

                SetObjectBasedOnGameDataHandlerDataType(driverTime, dataHandler);
                return;
            }

            if (isDriver)
            {
                GetDriverGameDataForDataHandler(dataHandler, driverId);
                return;
            }

            var keyValueType = dataHandler.BackendEnum.GetType();
            object data = null;

            if (keyValueType == typeof(KeyShort))
            {
                if (listDeltaTimeKeyShorts.Contains(dataHandler.DataIdentifier))
                {
                    data = GlobalSimData.GetValue_DeltaDictionary((KeyShort)dataHandler.BackendEnum);
                }
                else
                {
                    // A null from the data dictionary falls back to the player info dictionary
                    // with the same key.
                    data = GlobalSimData.GetValue_DataDictionary((KeyShort)dataHandler.BackendEnum)
                           ?? GlobalSimData.GetValue_Player_InfoDict((KeyShort)dataHandler.BackendEnum);
                }
            }
            else if (keyValueType == typeof(LED_EventNew))
            {
                data = GlobalSimData.GetValue_LedDictionary((LED_EventNew)dataHandler.BackendEnum);
            }
            else if (keyValueType == typeof(FIA_Flags))
            {
                data = GlobalSimData.GetValue_FlagDictionary((FIA_Flags)dataHandler.BackendEnum);
            }

            // With a backend type other than the three handled, data stays null and the handler's
            // type becomes Unknown.
            if (!IdentifyGameDataTypeForHandler(data, dataHandler))
            {
                return;
            }

            SetObjectBasedOnGameDataHandlerDataType(data, dataHandler);
        }

        /// <summary>
        /// Only KeyShort backends have per-driver values. Flag and LED handlers reach this method
        /// but are left unchanged.
        /// </summary>
        private void GetDriverGameDataForDataHandler(GameDataHandler dataHandler, int driverId)
        {
            var keyValueType = dataHandler.BackendEnum.GetType();

            if (keyValueType == typeof(KeyShort))
            {
                var data = GlobalSimData.GetValue_Drivers_InfoDict(driverId, (KeyShort)dataHandler.BackendEnum);

                if (!IdentifyGameDataTypeForHandler(data, dataHandler))
                {
                    return;
                }

                SetObjectBasedOnGameDataHandlerDataType(data, dataHandler);
            }
        }

        /// <summary>
        /// The switch uses the DataType that IdentifyGameDataTypeForHandler has just set from the
        /// same object, so each cast matches the value's runtime type. A null value is ignored.
        /// </summary>
        private void SetObjectBasedOnGameDataHandlerDataType(object data, GameDataHandler dataHandler)
        {
            if (data == null)
            {
                return;
            }

            switch (dataHandler.DataType)
            {
                case GameDataType.Float:
                    dataHandler.HandleNewFloat((float)data);
                    break;

                case GameDataType.String:
                    dataHandler.HandleNewString((string)data);
                    break;

                case GameDataType.Bool:
                    dataHandler.HandleNewBool((bool)data);
                    break;

                case GameDataType.Time:
                    dataHandler.HandleNewTime((CustomTimes)data);
                    break;

                case GameDataType.Double:
                    dataHandler.HandleNewDouble((double)data);
                    break;

                case GameDataType.CustomDouble:
                    dataHandler.HandleNewDouble((CustomDouble)data);
                    break;

                case GameDataType.CustomInt:
                    dataHandler.HandleNewCustomInt((CustomInt)data);
                    break;
                
                case GameDataType.Int:
                    dataHandler.HandleNewInt((int)data);
                    break;

                case GameDataType.Unknown:
                default:
                    // Reached when the handler's DataType is Unknown or has no case here, e.g. a
                    // handler that was tagged Unknown by an earlier null fetch and then reached
                    // this method again.
                    ErrorInformer.AddErrorWithTrace($"Game Data Type does not have a defined cast | {dataHandler}");
                    break;
            }
        }

        /// <summary>
        /// Example: a boxed float sets DataType to Float and returns true. A null sets Unknown and
        /// returns false. An untracked type such as long logs an error and leaves DataType
        /// unchanged.
        /// </summary>
        private bool IdentifyGameDataTypeForHandler(object data, GameDataHandler dataHandler)
        {
            if (data == null)
            {
                dataHandler.DataType = GameDataType.Unknown;
                return false;
            }

            var dataType = data.GetType();

            if (!_gameDataTypeMap.TryGetValue(dataType, out var gameDataType))
            {
                ErrorInformer.AddErrorMessage($"Unknown sim data object type: {dataType.Name} " +
                                              $"| Game Data Map may need an update. {dataHandler.DataIdentifier}");
                return false;
            }

            dataHandler.DataType = gameDataType;
            return true;
        }

        /// <summary>
        /// Gives every handler configured in the inspector, plus every custom handler, its backend
        /// enum. Handlers without a mapping are reported.
        /// </summary>
        private void IdentifyBackendEnumsForAllGameDataHandlers()
        {
            IdentifyBackendEnumForGameHandlerEnumerable(DictStringHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictFloatHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictBoolHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(DictTimeHandlers.Values);
            IdentifyBackendEnumForGameHandlerEnumerable(_dictCustomGameDataHandlers.Values);

            // Runs after the pass above, so an unmapped custom handler is still reported and then
            // gets KeyShort.Gear. This keeps it past the null BackendEnum checks, and it then
            // reads the Gear value.
            foreach (var customGameDataHandlerPair in _dictCustomGameDataHandlers)
            {
                if (customGameDataHandlerPair.Value.BackendEnum == null)
                {
                    customGameDataHandlerPair.Value.BackendEnum = KeyShort.Gear;
                }
            }
        }

        private void IdentifyBackendEnumForGameHandlerEnumerable(
            [JetBrains.Annotations.ItemNotNull] IEnumerable<GameDataHandler> dataHandlers)
        {
            foreach (GameDataHandler dataHandler in dataHandlers)
            {
                if (!IdentifyBackendEnumForGameDataHandler(dataHandler))
                {
                    ErrorInformer.AddErrorMessage("No backend enum found for data handler string with IDs: " +
                                                  $"{dataHandler.DataIdentifier} | {dataHandler.DataType}");
                }
            }
        }

        /// <summary>
        /// Returns false and leaves BackendEnum as it was when the identifier has no mapping.
        /// </summary>
        private bool IdentifyBackendEnumForGameDataHandler([NotNull] GameDataHandler dataHandler)
        {
            if (!_dictGameIdentifierToBackendEnumMap.TryGetValue(dataHandler.DataIdentifier, out Enum ret))
            {
                return false;
            }

            dataHandler.BackendEnum = ret;
            return true;
        }

        /// <summary>
        /// Clears per-frame state on global, custom and every per-driver handler, including
        /// handlers created on demand, because those are stored in the same dictionaries.
        /// LateUpdate calls this every frame after polling.
        /// </summary>
        public static void ResetAllGameDataHandlerDirtyFlags()
        {
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance.DictStringHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance.DictFloatHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance.DictBoolHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance.DictTimeHandlers.Values);
            ResetAllGameDataHandlerDirtyFlagsForEnumerable(Instance._dictCustomGameDataHandlers.Values);

            foreach (var dictPair in Instance.dictDriverStringHandlers)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(dictPair.Value.Values);
            }
            foreach (var dictPair in Instance.dictDriverFloatHandlers)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(dictPair.Value.Values);
            }
            foreach (var dictPair in Instance.dictDriverBoolHandlers)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(dictPair.Value.Values);
            }
            foreach (var dictPair in Instance.dictDriverTimeHandlers)
            {
                ResetAllGameDataHandlerDirtyFlagsForEnumerable(dictPair.Value.Values);
            }
        }

        private static void ResetAllGameDataHandlerDirtyFlagsForEnumerable(
            [ItemNotNull] IEnumerable<GameDataHandler> dataHandlers)
        {
            foreach (var dataHandler in dataHandlers)
            {
                dataHandler.ResetDataStates();
            }
        }

        /// <summary>
        /// Translates a backend enum to its identifier and raises GameDataEvent. An unmapped enum
        /// is logged and raises nothing.
        /// </summary>
        public static void OnGameDataEvent(Enum backendId, int driverId)
        {
            if (!Instance._dictBackendEnumToGameIdentifierMap.TryGetValue(
                backendId, out GameDataIdentifier id))
            {
                ErrorInformer.AddErrorWithTrace(
                    "Unknown backend enum used for game data event: " + backendId);
                return;
            }

            GameDataEventArgs args = new GameDataEventArgs { DriverId = driverId, Id = id };
            GameDataEvent?.Invoke(Instance, args);
        }

        /// <summary>
        /// Flip one of the bool LEDs
        /// Only works while the test sim is running
        /// </summary>
        /// <param name="id">GameDataIdentifier of the boolean you wish to flip</param>
        public static void FlipGameDataBool(GameDataIdentifier id)
        {
            // Any sim other than the test sim returns without changing data.
            if (GlobalData.SimRunning != Sim_ID.Test)
            {
                return;
            }   

            // The indexer throws KeyNotFoundException for an unmapped identifier. The current
            // value comes from a full bool fetch, so it reflects GlobalSimData as of this call.
            Enum backendId = Instance._dictGameIdentifierToBackendEnumMap[id];
            bool currentValue = GetGameDataBool(id);

            // Only LED and flag backends are written back; a KeyShort backend is read but left
            // unchanged.
            if (backendId.GetType() == typeof(LED_EventNew))
            {
                GlobalSimData.AddorUpdate_LedDictionary((LED_EventNew)backendId, !currentValue);
            }
            else if (backendId.GetType() == typeof(FIA_Flags))
            {
                GlobalSimData.AddorUpdate_FlagDictionary((FIA_Flags)backendId, !currentValue);
            }
        }

        /// <summary>
        /// Returns GameDataIdentifier.None as the sentinel for an unmapped enum; suppressErrors
        /// only skips the logged error.
        /// </summary>
        public static GameDataIdentifier GetGameDataIdentifier(Enum val, bool suppressErrors = false)
        {
            if (!Instance._dictBackendEnumToGameIdentifierMap.TryGetValue(
                val, out GameDataIdentifier id))
            {
                if (!suppressErrors)
                {
                    ErrorInformer.AddErrorWithTrace($"Game Data Mediator game identifier map has no entry for {val}");
                }
                return GameDataIdentifier.None;
            }

            return id;
        }

        /// <summary>
        /// Scans the whole list without stopping, so a duplicate key resolves to its last entry.
        /// Returns null, and logs an error, when nothing matches.
        /// </summary>
        public static LocalizedString GetGameDataIdentifierHumanFriendlyName(GameDataIdentifier identifier)
        {
            LocalizedString retVal = null;

            foreach (var item in Instance.listGameDataNames)
            {
                if (item.Key == identifier)
                {
                    retVal = item.Val;
                }
            }

            if (retVal == null)
            {
                ErrorInformer.AddErrorMessage("Attempted to get human friendly name for Game Data Identifier " +
                                             $"{identifier.ToString()}, but didn't find any. Did you add the name to the " +
                                              "listGameDataNames?");
            }

            return retVal;
        }

        /// <summary>
        /// Returns string.Empty when no localized name is configured.
        /// </summary>
        public static string GetGameDataIdentifierHumanFriendlyNameAsString(GameDataIdentifier identifier)
        {
            string retVal = string.Empty;

            LocalizedString localizedString = GetGameDataIdentifierHumanFriendlyName(identifier);
            if (localizedString != null)
            {
                retVal = localizedString.GetLocalizedString();
            }

            return retVal;
        }

        /// <summary>
        /// Returns KeyShort.None both when the identifier is unmapped and when it maps to another
        /// enum type.
        /// </summary>
        public static KeyShort GetKeyShortFromGameDataIdentifier(GameDataIdentifier identifier)
        {
            if (Instance._dictGameIdentifierToBackendEnumMap.TryGetValue(identifier, out Enum ret)
                && ret.GetType() == typeof(KeyShort))
            {
                return (KeyShort)ret;
            }

            return KeyShort.None;
        }

        /// <summary>
        /// FIA_Flags.Max is the sentinel for an unmapped identifier or one mapped to another enum
        /// type.
        /// </summary>
        public static FIA_Flags GetFiaFlagsFromGameDataIdentifier(GameDataIdentifier identifier)
        {
            if (Instance._dictGameIdentifierToBackendEnumMap.TryGetValue(identifier, out Enum ret)
                && ret.GetType() == typeof(FIA_Flags))
            {
                return (FIA_Flags)ret;
            }

            return FIA_Flags.Max;
        }

        /// <summary>
        /// Attaches the action to the handler for this identifier, type and driver, creating the
        /// handler if needed, and puts the handler on a polling list. Returns the same action on
        /// success for the caller to keep, or null when the type argument or identifier cannot be
        /// resolved.
        /// </summary>
        public static Action<T> AddSubscriptionToGameDataHandler<T>(GameDataIdentifier identifier, Action<T> action,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (!GetDictionaryForGameDataTypeAndDriverId<T>(identifier, driverId, out var tempDict))
            {
                return null;
            }

            if (!AddSubscriptionToGenericGameDataHandler(identifier, action, tempDict, driverId))
            {
                return null;
            }

            return action;
        }

        /// <summary>
        /// The dictionary argument is a flattened copy built with ToDictionary, but its values are
        /// the stored handler objects, so the action lands on the handler that getters and polling
        /// use.
        /// </summary>
        private static bool AddSubscriptionToGenericGameDataHandler<T>(GameDataIdentifier identifier,
            Action<T> action, Dictionary<GameDataIdentifier, GameDataHandler> dictionary,
            int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (!dictionary.TryGetValue(identifier, out var gameDataHandler))
            {
                return false;
            }

            gameDataHandler.AddActionToSubscriptionList(action);

            // A handler is added to a polling list only once. When it is already listed, the
            // action is still attached to the handler and this returns true.
            if (driverId == IDriverSpecificSimData.PLAYER_ID
                && !Instance._gameDataHandlersWithSubscriptions.Contains(gameDataHandler))
            {
                Instance._gameDataHandlersWithSubscriptions.Add(gameDataHandler);
                return true;
            }

            if (driverId != IDriverSpecificSimData.PLAYER_ID
                && !Instance._gameDataHandlersWithSubscriptions.Contains(gameDataHandler))
            {
                // The per-driver list is keyed by the id the caller passed, matching how
                // LateUpdate later passes that key as the driver id.
                if (!Instance._driverGameDataHandlersWithSubscriptions.ContainsKey(driverId))
                {
                    Instance._driverGameDataHandlersWithSubscriptions[driverId] = new List<GameDataHandler>();
                }
                Instance._driverGameDataHandlersWithSubscriptions[driverId].Add(gameDataHandler);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Removes the action from the handler. It returns false when the type is unsupported, the
        /// handler is missing or the action was not attached. The handler leaves its polling list
        /// only when no actions remain.
        /// </summary>
        private static bool RemoveSubscriptionFromGameDataHandler<T>(GameDataIdentifier identifier,
            Action<T> action, int driverId = IDriverSpecificSimData.PLAYER_ID)
        {
            if (!GetDictionaryForGameDataTypeAndDriverId<T>(identifier, driverId, out var tempDict))
            {
                return false;
            }

            
            if (!tempDict.TryGetValue(identifier, out var gameDataHandler))
            {
                return false;
            }

            if (!gameDataHandler.RemoveActionFromSubscriptionList(action, out int newListSize))
            {
                return false;
            }

            if (newListSize == 0)
            {
                if (driverId == IDriverSpecificSimData.PLAYER_ID)
                {
                    Instance._gameDataHandlersWithSubscriptions.Remove(gameDataHandler);
                    return true;
                }

                // The driver branch indexes by the caller's driver id, the same key the add path
                // used for the list.
                Instance._driverGameDataHandlersWithSubscriptions[driverId].Remove(gameDataHandler);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Chooses the global or per-driver dictionary for the type argument, creates a missing
        /// handler through the typed getter, and returns a flattened copy of that dictionary. Only
        /// Float, String, Bool and Time are supported; Int, Double, CustomDouble and CustomInt fail
        /// with an error.
        /// </summary>
        private static bool GetDictionaryForGameDataTypeAndDriverId<T>(GameDataIdentifier identifier, int driverId,
            out Dictionary<GameDataIdentifier, GameDataHandler> tempDict)
        {
            if (!Instance._gameDataTypeMap.TryGetValue(typeof(T), out GameDataType dataType))
            {
                tempDict = null;
                return false;
            }

            switch (dataType)
            {
                case GameDataType.Float:
                    var dictTuple = GetDriverDictAndId(driverId, out var _, Instance.driverFloatHandlersBaseDict,
                        Instance.dictDriverFloatHandlers, identifier);
                    var dict = dictTuple.Item1
                        ? dictTuple.Item2
                        : Instance.DictFloatHandlers;

                    // The getter stores the new handler in this same dictionary object, so the
                    // copy made below includes it. A handler that resolves to a custom entry is
                    // not stored there, so it stays absent from the copy.
                    if (!dict.TryGetValue(identifier, out var dataHandlerFloat))
                    {
                        GetGameDataFloat(identifier, DictEnums.DEFAULT , driverId);
                    }

                    // The copy holds the same handler references under the same keys; only the
                    // dictionary container is new.
                    tempDict = dict.ToDictionary(
                        pair => pair.Key, pair => (GameDataHandler)pair.Value);
                    break;
                case GameDataType.String:
                    var stringDictTuple = GetDriverDictAndId(driverId, out var _, Instance.driverStringHandlersBaseDict,
                        Instance.dictDriverStringHandlers, identifier);
                    var stringDict = stringDictTuple.Item1
                        ? stringDictTuple.Item2
                        : Instance.DictStringHandlers;

                    if (!stringDict.TryGetValue(identifier, out var dataHandlerString))
                    {
                        GetGameDataString(identifier, DictEnums.DEFAULT, driverId);
                    }
                    tempDict = stringDict.ToDictionary(
                        pair => pair.Key, pair => (GameDataHandler)pair.Value);
                    break;
                case GameDataType.Bool:
                    var boolDictTuple = GetDriverDictAndId(driverId, out var _, Instance.driverBoolHandlersBaseDict,
                        Instance.dictDriverBoolHandlers, identifier);
                    var boolDict = boolDictTuple.Item1
                        ? boolDictTuple.Item2
                        : Instance.DictBoolHandlers;

                    if (!boolDict.TryGetValue(identifier, out var dataHandlerBool))
                    {
                        GetGameDataBool(identifier, DictEnums.DEFAULT, driverId);
                    }
                    tempDict = boolDict.ToDictionary(
                        pair => pair.Key, pair => (GameDataHandler)pair.Value);
                    break;
                case GameDataType.Time:
                    var timeDictTuple = GetDriverDictAndId(driverId, out var _, Instance.driverTimeHandlersBaseDict,
                        Instance.dictDriverTimeHandlers, identifier);
                    var timeDict = timeDictTuple.Item1
                        ? timeDictTuple.Item2
                        : Instance.DictTimeHandlers;

                    if (!timeDict.TryGetValue(identifier, out var dataHandlerTime))
                    {
                        GetGameDataTime(identifier, DictEnums.DEFAULT, driverId);
                    }
                    tempDict = timeDict.ToDictionary(
                        pair => pair.Key, pair => (GameDataHandler)pair.Value);
                    break;
                
                // Types from the map without a dictionary here, and the Unknown value, end
                // subscription setup with an error.
                case GameDataType.Unknown:
                case GameDataType.Int:
                default:
                    ErrorInformer.AddErrorWithTrace(
                        $"Can't add game data handler subscription since no dictionary is specified for type {dataType}");
                    tempDict = null;
                    return false;
            }

            return true;
        }
    }
}
