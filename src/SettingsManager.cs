/*
 * Keeps the application's settings in a pretty-printed JSON file inside a folder under local
 * application data, with static typed getters and setters that work on the container held by the
 * singleton Instance. At startup Awake treats the inspector-serialized container as the defaults
 * and takes a JSON snapshot of it. It then imports the bool section of an older XML file once, if
 * one exists. Next it either writes a fresh file from the defaults or loads the existing file, in
 * which case it normalizes every typed list to one entry per enum member and rewrites the file
 * when anything changed. Setters act only on the main thread: they store the value, raise
 * RaceHubSettingChangedEvent and then rewrite the whole file, while SaveSettings refuses to write
 * until Awake has set the ready flag.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ErrorInformer = QuavaVex.Services.ErrorInformer;

/// <summary>
/// Singleton to handle read and write operations on settings.
/// One instance should exist in the title screen at all times
/// </summary>
[Serializable]
public class SettingsManager : SingletonMonoBehaviour<SettingsManager>, ISerializationCallbackReceiver
{

    /// <summary>
    /// Editor-only test hook: ticking this in the inspector makes Update write the settings file
    /// once and clear the flag again.
    /// </summary>
    public bool saveTest = false;

    /// <summary>
    /// Element names from the older XML settings format; the import only reads the bool elements
    /// found under RaceHubSettings/BoolSettings.
    /// </summary>
    private const string SettingsXMLRootName = "RaceHubSettings";
    private const string SettingsBoolRootName = "BoolSettings";
    private const string AppVersionRootName = "LastRaceHubVersion";

    /// <summary>
    /// Set in Awake, and again in OnBeforeSerialize, to the inspector-serialized container; it
    /// supplies values for settings missing from a loaded file and is what a fresh file is written
    /// from.
    /// </summary>
    private static SettingsContainer? _defaultSettingsContainer;
    /// <summary>
    /// Pretty-printed JSON snapshot of the defaults taken in Awake, used only for its line count
    /// when judging whether a loaded file needs rewriting.
    /// </summary>
    private static string? _defaultSettingsContainerJson;

    /// <summary>
    /// Both the old XML file and the JSON file live in this folder, and the path is built with
    /// Windows-style separators.
    /// </summary>
    private static readonly string defaultDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
        "\\Calvelin SimSports\\RaceHub\\Settings\\";
    private static readonly string fileNameRaceHubSettings = "RaceHub Settings.xml";
    private static readonly string fileNameRaceHubSettingsJson = "RaceHub Settings.json";

    [SerializeField]
    private SettingsContainer? settingsContainer;
    private bool settingsManagerReady;

    /// <summary>
    /// Filled only by the XML import, where it also drops repeated names: TryAdd keeps the first
    /// value seen for each setting.
    /// </summary>
    private static ConcurrentDictionary<RaceHubSettingsBool, bool> _settingsBoolDictionary = new ConcurrentDictionary<RaceHubSettingsBool, bool>();

    public static bool SettingsInitialized { get; private set; }

    public static event EventHandler<RaceHubSettingChangedEventArgs>? RaceHubSettingChangedEvent; 

    private void Awake()
    {
        bool shouldSave = false;

        // This stores a reference to the inspector container, not a copy, so until
        // LoadExistingSettings swaps in a parsed container the defaults and the live settings are
        // the same object.
        _defaultSettingsContainer = settingsContainer;
        _defaultSettingsContainerJson = JsonUtility.ToJson(_defaultSettingsContainer, true);
        
        // If any directories don't exist, create them
        CreateDefaultDirectoriesIfTheyDontExist();

        // SaveSettings refuses to write until this flag is set, so it is set before the import
        // and the first save below.
        settingsManagerReady = true;

        // The XML import ends by writing the JSON file, so on that path the branch below finds the
        // JSON file and reads the imported values back.
        if (File.Exists(defaultDirectoryPath + fileNameRaceHubSettings))
            LoadExistingOldSettings();

        
        //If the settings file doesn't exist at all, create new one from default values
        if (!File.Exists(defaultDirectoryPath + fileNameRaceHubSettingsJson))
            CreateSettingsFileFromDefaultValues();
        //Otherwise, load and compare with file settings from exe
        else
            shouldSave = LoadExistingSettings();

        if (shouldSave)
        {
            SaveSettings();
        }
    }

    private void Update()
    {
        if (saveTest && Application.isEditor)
        {
            saveTest = false;
            SaveSettings();
        }
    }
    
    /// <summary>
    /// Raised with a null sender and the value as the setter received it, so a Color update and a
    /// Vector4 update of the same key arrive as different boxed types.
    /// </summary>
    private static void OnRaceHubSettingChangedEvent(System.Enum setting, object value)
    {
        RaceHubSettingChangedEvent?.Invoke(null, new RaceHubSettingChangedEventArgs {Setting = setting, Value = value});
    }
    

    /// <summary>
    /// Returns true when the file should be rewritten: its line count differs from the defaults,
    /// its stored version differs from Application.version, or normalization changed any list. If
    /// parsing throws after the line count has already set the flag, true is still returned and
    /// Awake saves the container it already had.
    /// </summary>
    private static bool LoadExistingSettings()
    {
        bool returnValue = false;
        try
        {
            string jsonString = File.ReadAllText(defaultDirectoryPath + fileNameRaceHubSettingsJson);
            
            // Pretty-printed output spreads each entry over its own lines, so a file holding fewer
            // or more settings than the defaults usually differs in line count, which is enough to
            // schedule a save.
            if (jsonString.CountLines() != _defaultSettingsContainerJson!.CountLines())
            {
                returnValue = true;
            }
                
            SettingsContainer newContainer = JsonUtility.FromJson<SettingsContainer>(jsonString);

            if (newContainer.RaceHubVersion != Application.version)
            {
                HandleNewVersion(newContainer);
                returnValue = true;
            }

            Instance.settingsContainer = newContainer;

            if (Instance.CheckForAndAddMissingSettings())
            {
                returnValue = true;
            }
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Unable to parse JSON settings");
            ErrorInformer.AddException(e);
        }

        return returnValue;
    }

    /// <summary>
    /// Imports bool settings from the older XML file and then deletes that file. Only the bool
    /// section is read; every other list comes from the defaults through
    /// CheckForAndAddMissingSettings. On any failure the file stays in place, so the import is
    /// tried again at the next start, and the JSON file is written either way.
    /// </summary>
    private static void LoadExistingOldSettings()
    {
        try
        {
            using var reader = StreamReaderWrapper.GetStreamReader(x => new StreamReader(x), defaultDirectoryPath + fileNameRaceHubSettings, out Exception? exception, true);
            
            if (exception != null) 
                throw exception;

            var xDoc = XDocument.Load(reader);

            var boolElement = xDoc.Element(SettingsXMLRootName)?.Element(SettingsBoolRootName);
            
            if (boolElement != null)
            {
                // Each import starts from an empty dictionary; an element whose name is not a
                // RaceHubSettingsBool member, or whose text Convert.ToBoolean rejects, is logged
                // and skipped.
                _settingsBoolDictionary = new ConcurrentDictionary<RaceHubSettingsBool, bool>();

                foreach (var element in boolElement.Elements())
                {
                    try
                    {
                        var setting = Enum.Parse<RaceHubSettingsBool>(element.Name.LocalName);
                        _settingsBoolDictionary.TryAdd(setting, Convert.ToBoolean(element.Value));
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException)
                    {
                        ErrorInformer.AddMessage("Found unsupported enum '" + element.Name.LocalName + ":" + element.Value + "' in settings file - skipping this element");
                    }
                }

                var dictionaryArray = _settingsBoolDictionary.ToArray();
                // The bool list is rebuilt solely from the parsed entries, in dictionary order;
                // members absent from the XML are then filled in by the normalization call below.
                Instance.settingsContainer!.BoolSettings.Clear();

                foreach (var setting in dictionaryArray)
                {   
                    var serializable = new SerializableKeyValuePair<RaceHubSettingsBool, bool>(setting);
                    Instance.settingsContainer.BoolSettings.Add(serializable);
                }

            }

            Instance.CheckForAndAddMissingSettings();
            
            // The reader must be closed before File.Delete, because the open handle would keep the
            // file in use; the using declaration disposes it again when the scope ends.
            reader.Close();
            reader.Dispose();
            File.Delete(defaultDirectoryPath + fileNameRaceHubSettings);
        }
        catch (Exception e)
        {
            ErrorInformer.AddException(e);
            DialogBoxHandler.AddToNotificationQueueError("Failed to import old settings file. The file may be corrupt");
        }

        SaveSettings();
    }

    /// <summary>
    /// Uses the non-short-circuit | so that all six lists are normalized even after an earlier one
    /// reports a change.
    /// </summary>
    private bool CheckForAndAddMissingSettings()
    {
        return AddMissingAndRemoveUnknownSettings(settingsContainer!.BoolSettings, _defaultSettingsContainer!.BoolSettings) |
                   AddMissingAndRemoveUnknownSettings(settingsContainer.EnumSettings, _defaultSettingsContainer.EnumSettings) |
                   AddMissingAndRemoveUnknownSettings(settingsContainer.FloatSettings, _defaultSettingsContainer.FloatSettings) |
                   AddMissingAndRemoveUnknownSettings(settingsContainer.IntSettings, _defaultSettingsContainer.IntSettings) |
                   AddMissingAndRemoveUnknownSettings(settingsContainer.StringSettings, _defaultSettingsContainer.StringSettings) |
                   AddMissingAndRemoveUnknownSettings(settingsContainer.VectorSettings, _defaultSettingsContainer.VectorSettings);
    }

    /// <summary>
    /// Makes the list hold exactly one entry per defined member of T and returns whether it changed
    /// anything. Example with members A, B, C: [A, A, D] keeps the first A, adds B from the
    /// defaults, adds C with default(K) if the defaults lack it, then removes D. That leaves [A, B,
    /// C] and returns true.
    /// </summary>
    private static bool AddMissingAndRemoveUnknownSettings<T, K>(IList<SerializableKeyValuePair<T, K>> settingsList, IList<SerializableKeyValuePair<T, K>> defaultSettingsList)
        where T : Enum
    {
        T[] enumArray = (T[])Enum.GetValues(typeof(T));
        bool foundNewSetting = false;
        IList<SerializableKeyValuePair<T, K>> unknownSetting;
        
        //Check for missing settings
        foreach (T enumVal in enumArray)
        {
            int numberFound = settingsList.Count(e => e.Key.Equals(enumVal));
            if (numberFound != 1)
            {
                foundNewSetting = true;
                
                if (numberFound < 1)
                {
                    //Add from default settings
                    if (defaultSettingsList.Any(e => e.Key.Equals(enumVal)))
                    {
                        settingsList.Add(defaultSettingsList.First(e => e.Key.Equals(enumVal)));
                        continue;
                    }
                    
                    //Add from clean slate if new setting added after exe was set up
                    settingsList.Add(new SerializableKeyValuePair<T, K>(new KeyValuePair<T, K>(enumVal, default!)));
                }
                
                // Keeps the first matching entry in list order and removes every later one.
                if (numberFound > 1)
                {
                    var foundList = settingsList.Where(e => e.Key.Equals(enumVal)).ToList();
                    //remove one instance of setting
                    foundList.Remove(foundList.First());
                    //remove duplicates
                    foreach (var s in foundList)
                    {
                        settingsList.Remove(s);
                    }
                }  
            }
        }

        unknownSetting = new List<SerializableKeyValuePair<T, K>>();
        
        //Check for old/removed settings if settings list is too long
        if (settingsList.Count != enumArray.Length)
        {
            foundNewSetting = true;

            foreach (var setting in settingsList)
            {
                if (!enumArray.Contains(setting.Key))
                {
                    unknownSetting.Add(setting);
                }
            }
        }
        
        //Annihilate all old/removed settings!
        foreach (var setting in unknownSetting)
        {
            settingsList.Remove(setting);
        }

        return foundNewSetting;
    }

    /// <summary>
    /// Takes the version from the inspector container, which OnBeforeSerialize stamps with
    /// Application.version, so the next save records the running version.
    /// </summary>
    private static void HandleNewVersion(SettingsContainer settingsContainer)
    {
        settingsContainer.RaceHubVersion = Instance.settingsContainer!.RaceHubVersion;

        ResetSettingsOnNewVersion(settingsContainer);

        ErrorInformer.AddMessage("RaceHub version changed");
    }

    // Reset settings on new version
    private static void ResetSettingsOnNewVersion(SettingsContainer settingsContainer)
    {
        // First throws if either flag is absent; the shared catch only logs, and the later call to
        // CheckForAndAddMissingSettings restores absent entries from the defaults.
        try
        {
            settingsContainer.BoolSettings.First(x => x.Key == RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain).Val = false;
            settingsContainer.BoolSettings.First(x => x.Key == RaceHubSettingsBool.PhotosensitivityWarningAccepted).Val = false;
        } catch { ErrorInformer.AddMessage("RaceHub Settings not found - they will be restored"); }
    }

    /// <summary>
    /// Overwrites the whole JSON file with the live container, or with the defaults when
    /// useDefaults is set; file system errors are not caught here.
    /// </summary>
    private static void SaveSettings(bool useDefaults = false)
    {
        // A save before Awake has set the ready flag is skipped here.
        if (!Instance.settingsManagerReady)
        {
            ErrorInformer.AddErrorMessage("Trying to save settings before Settings Manager has been initialized. This is very wrong.");
            return;
        }

        var toSave = useDefaults ? _defaultSettingsContainer : Instance.settingsContainer;
        
        string jsonString = JsonUtility.ToJson(toSave, true);
        File.WriteAllText(defaultDirectoryPath + fileNameRaceHubSettingsJson, jsonString);
    }

    /// <summary>
    /// Unity calls this before serializing the component, so the stored container carries the
    /// running version and a normalized set of entries. Because the defaults are pointed at this
    /// same container first, a missing member gets default(K) rather than a value inherited from
    /// elsewhere.
    /// </summary>
    public void OnBeforeSerialize()
    {
        settingsContainer!.RaceHubVersion = Application.version;
        _defaultSettingsContainer = settingsContainer;
        
        CheckForAndAddMissingSettings();
    }

    public void OnAfterDeserialize()
    {
    }

    private static void CreateDefaultDirectoriesIfTheyDontExist()
    {
        if (!Directory.Exists(defaultDirectoryPath))
            Directory.CreateDirectory(defaultDirectoryPath);
    }


    /// <summary>
    /// Awake calls this only when the JSON file is absent; the check guards any other caller.
    /// </summary>
    private static void CreateSettingsFileFromDefaultValues()
    {
        if (File.Exists(defaultDirectoryPath + fileNameRaceHubSettingsJson))
        {
            ErrorInformer.AddMessageWithTrace("Settings file already exists. You shouldn't be trying to create a new one from here", Environment.StackTrace);
            return;
        }
        SaveSettings(true);
    }

    /// <summary>
    /// Unlike the other getters, a missing key yields false here instead of an exception.
    /// </summary>
    public static bool GetBoolSetting(RaceHubSettingsBool setting)
    {
        foreach (var s in Instance.settingsContainer!.BoolSettings)
        {
            if (s.Key == setting) 
                return s.Val;
        }

        return false;
    }

    /// <summary>
    /// Off the main thread the call returns without changing anything. On it, the value is stored,
    /// listeners are notified and then the full file is saved, so each set costs one file write.
    /// </summary>
    public static void SetBoolSetting(RaceHubSettingsBool setting, bool value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.BoolSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    public static float GetFloatSetting(RaceHubSettingsFloat setting)
    {
        // First throws InvalidOperationException if the key is absent; normalization at load puts
        // every member in the list.
        return Instance.settingsContainer!.FloatSettings.First(x => x.Key == setting).Val;
    }

    public static void SetFloatSetting(RaceHubSettingsFloat setting, float value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.FloatSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    public static string GetStringSetting(RaceHubSettingsString setting)
    {
        return Instance.settingsContainer!.StringSettings.First(x => x.Key == setting).Val;
    }

    public static void SetStringSetting(RaceHubSettingsString setting, string value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.StringSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    public static int GetIntSetting(RaceHubSettingsInt setting)
    {
        return Instance.settingsContainer!.IntSettings.First(x => x.Key == setting).Val;
    }

    public static void SetIntSetting(RaceHubSettingsInt setting, int value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.IntSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    /// <summary>
    /// The value is stored as an int and converted through its decimal string: a stored 2 becomes
    /// "2", which Enum.Parse maps to the member of T with value 2, or to an unnamed T holding 2 if
    /// there is none. The caller chooses T, and it is not tied to the setting.
    /// </summary>
    public static T GetEnumSetting<T>(RaceHubSettingsEnum setting) where T :struct, Enum
    {
        int val = Instance.settingsContainer!.EnumSettings.First(x => x.Key == setting).Val;
        return Enum.Parse<T>(val.ToString());
    }
    
    public static void SetEnumSetting(RaceHubSettingsEnum setting, Enum value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        // Convert.ToInt32 throws OverflowException for an enum value outside the int range; the
        // event still receives the original Enum.
        int valAsIntFinal = Convert.ToInt32(value);
        Instance.settingsContainer!.EnumSettings.First(x => x.Key == setting).Val = valAsIntFinal;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    /// <summary>
    /// Color and Vector4 share one stored value through Unity's implicit conversion, which maps x,
    /// y, z, w to r, g, b, a.
    /// </summary>
    public static Color GetColor(RaceHubSettingsVector4 setting)
    {
        return Instance.settingsContainer!.VectorSettings.First(x => x.Key == setting).Val;
    }

    public static Vector4 GetVector4(RaceHubSettingsVector4 setting)
    { 
        return Instance.settingsContainer!.VectorSettings.First(x => x.Key == setting).Val;
    }

    /// <summary>
    /// The value is stored through the implicit Color-to-Vector4 conversion, so GetVector4 reads
    /// the same four components back.
    /// </summary>
    public static void SetColorSetting(RaceHubSettingsVector4 setting, Color value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.VectorSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }

    public static void SetVectorSetting(RaceHubSettingsVector4 setting, Vector4 value)
    {
        if (!ThreadService.IsCallerMainThread(false))
        {
            return;
        }
        Instance.settingsContainer!.VectorSettings.First(x => x.Key == setting).Val = value;
        OnRaceHubSettingChangedEvent(setting, value);
        SaveSettings();
    }
}
