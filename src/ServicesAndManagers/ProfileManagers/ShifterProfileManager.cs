/*
 * Keeps an in-memory registry of shifter profiles keyed by GUID, fills it from XML files, and
 * writes profiles back to their files. Default profiles are templates set in the inspector and
 * matched to a shifter by its device identifier. When a matching template is not yet registered,
 * it is exported to disk and added to the registry. Saving copies a shifter's live settings into
 * its profile and then exports the XML. Calls made off the main thread are parked in fields and
 * replayed by Update on a later frame. Most members are static and go through the singleton
 * Instance, so the component must exist in the scene first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Shifter;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// ISerializationCallbackReceiver makes Unity call OnBeforeSerialize, which gives each default
    /// template a GUID string that parses.
    /// </summary>
    public class ShifterProfileManager : SingletonMonoBehaviour<ShifterProfileManager>, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// When true, Start loads every shifter profile from the device directory. When false,
        /// GetDefaultProfileForShifter imports only the matching default file, on demand.
        /// </summary>
        [SerializeField] private bool _autoImport = false;

        public bool AutoImport => _autoImport;
        public bool AutoImportComplete { get; private set; }

        public static event EventHandler<SimSportsShifterProfileXML> profileAddedEvent;

        public static readonly string DefaultProfileFileName = "Default Shifter Profile.xml";
        /// <summary>
        /// No initializer is given, so this stays Guid.Empty.
        /// </summary>
        public static readonly Guid DefaultProfileGuid;
        public static readonly Guid GuidProductionTester = Guid.Parse("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");

        /// <summary>
        /// Text copy of GuidProductionTester, filled in the constructor, so the inspector can show
        /// it read-only.
        /// </summary>
        [MyBox.ReadOnly] public string guidProductionTester;
        [SerializeField] private ShifterDefaultProfileXmlContainer[] _defaultProfiles;

        /// <summary>
        /// Unity runs this constructor when it creates the component, so the dictionary exists
        /// before Awake, Start or any serialization callback runs.
        /// </summary>
        public ShifterProfileManager()
        {
            guidProductionTester = GuidProductionTester.ToString();
            _profiles =
                new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsShifterProfileXML>>();
        }

        /// <summary>
        /// Maps a profile GUID to the loaded XML and the file path it was registered with. Import
        /// and default creation write to it; lookups and saves read it.
        /// </summary>
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsShifterProfileXML>> _profiles;

        /// <summary>
        /// These two fields form a pending save handed over from a background thread:
        /// SetSettingsToProfileAndSave fills both and Update consumes them. A non-null shifter is
        /// what marks a save as pending.
        /// </summary>
        private Guid guidToSaveFromAsync;
        private SimSportsShifter shifterToSaveFromFromAsync;
        private string appVersion;

        private void Awake()
        {
            // Stored here and written into default profiles as RaceHubVersion when they are
            // exported.
            appVersion = Application.unityVersion;
        }

        private void Start()
        {
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.GearShifter,
                    XmlImportExportType.Profile);
                // Set after the import call returns; stays false while auto import is off.
                AutoImportComplete = true;
            }
        }

        private void Update()
        {
            // Runs on the main thread, where SetSettingsToProfileAndSave does the real work.
            // Clearing the field afterwards stops the same save from repeating every frame. If
            // several requests arrive before a frame, only the last one is kept.
            if (shifterToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, shifterToSaveFromFromAsync);
                shifterToSaveFromFromAsync = null;
            }
        }

        /// <summary>
        /// Finds the template whose Identifier equals the shifter's identifier, and imports that
        /// template's file when auto import is off. It then makes sure the template's GUID string
        /// parses and creates the file and registry entry if that GUID is not registered. Finally
        /// it validates the registered profile and returns it. Returns null when no template
        /// matches or creation fails.
        /// </summary>
        public static SimSportsShifterProfileXML GetDefaultProfileForShifter(SimSportsShifter shifter)
        {
            var matchingDefaultProfile = SingletonMonoBehaviour<ShifterProfileManager>.Instance._defaultProfiles
                .FirstOrDefault(x => x.Identifier.Equals(shifter.GetDeviceIdentifier()));
            if (matchingDefaultProfile == null)
            {
                Debug.LogError($"No default profile found for pedal with identifier:{shifter.GetDeviceIdentifier()}");
                return null;
            }

            if (!SingletonMonoBehaviour<ShifterProfileManager>.Instance._autoImport)
            {
                XMLImportExportService.ImportFromPath(
                    XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.GearShifter) + "\\" +
                    matchingDefaultProfile.GetDefaultFileName(shifter), importAsDefault: false,
                    loadSnapPointsFromDefaultSamplesPath: false, skipDirectoryCheck: true,
                    xmlImportExportType: XmlImportExportType.Profile);
            }

            // A template with a blank or malformed guidStr gets a new random GUID here, before it
            // is used as a registry key.
            if (!Guid.TryParse(matchingDefaultProfile.guidStr, out _))
            {
                matchingDefaultProfile.guidStr = Guid.NewGuid().ToString();
            }

            if (string.IsNullOrEmpty(matchingDefaultProfile.guidStr) ||
                !SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.ContainsKey(
                    matchingDefaultProfile.Guid))
            {
                if (!SingletonMonoBehaviour<ShifterProfileManager>.Instance.CreateDefaultProfileIfMissing(shifter))
                {
                    return null;
                }
            }

            var profile = SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles[matchingDefaultProfile.Guid]
                .ProfileXML;
            // Validation runs on every fetch, not only when the profile was added.
            profile.ValidateValues();
            return profile;
        }

        /// <summary>
        /// Exports the matching template to the base shifter directory and registers it. Returns
        /// false when no template matches, when the GUID is already registered, or when the export
        /// fails; all but the already-registered case are reported through ErrorInformer.
        /// </summary>
        private bool CreateDefaultProfileIfMissing(SimSportsShifter shifter)
        {
            var shifterIdentifier = shifter.GetDeviceIdentifier();
            var matchingDefaultProfile = _defaultProfiles.FirstOrDefault(
                x => x.Identifier.Equals(shifterIdentifier));
            if (matchingDefaultProfile == null)
            {
                ErrorInformer.AddErrorMessage($"No default profile found for pedal with identifier:{shifterIdentifier}");
                return false;
            }

            if (_profiles.ContainsKey(matchingDefaultProfile.Guid))
                return false;

            if (!Guid.TryParse(matchingDefaultProfile.guidStr, out _))
            {
                matchingDefaultProfile.guidStr = Guid.NewGuid().ToString();
            }

            matchingDefaultProfile.ProfileXML.ValidateValues();
            // Writes the version captured in Awake into the template's XML before saving it.
            matchingDefaultProfile.ProfileXML.RaceHubVersion = appVersion;
            var filePath = XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.GearShifter) + "\\" +
                           matchingDefaultProfile.GetDefaultFileName(shifter);
            if (XMLImportExportService.ExportXmlToPath(matchingDefaultProfile.ProfileXML, filePath,
                xmlImportExportType: XmlImportExportType.Profile))
            {
                var container = new DeviceProfileXmlContainer<SimSportsShifterProfileXML>(
                    matchingDefaultProfile.ProfileXML, filePath);
                // Registers under the XML's own guid, and any existing entry with that key is
                // replaced by the new container.
                SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.AddOrUpdate(container.ProfileXML.guid,
                    container, (guid, xmlContainer) => { return container; });
            }
            else
            {
                ErrorInformer.AddErrorMessage($"Unable to export default profile for pedal with identifier:{shifterIdentifier}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Interface entry point: profiles of any other runtime type are ignored silently, and the
        /// typed static overload does the work.
        /// </summary>
        public void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile.GetType() != typeof(SimSportsShifterProfileXML))
                return;

            AddProfile((SimSportsShifterProfileXML)profile, path, triggerEvent);
        }

        /// <summary>
        /// Validates against the file path, then inserts or replaces the entry for the profile's
        /// guid. Re-importing the same guid overwrites the earlier container and path. The event
        /// fires with the stored XML only when triggerEvent is true.
        /// </summary>
        public static void AddProfile(SimSportsShifterProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var container = SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.AddOrUpdate(profile.guid,
                new DeviceProfileXmlContainer<SimSportsShifterProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<SimSportsShifterProfileXML>(profile, path);
                    return container;
                });

            if (triggerEvent && container != null)
            {
                OnProfileAddedEvent(container.ProfileXML);
            }
        }

        public static void SetSettingsToProfileAndSave(Guid profileId, SimSportsShifter shifter)
        {
            // Off the main thread the work is deferred: the request is stored, and Update calls
            // this method again on the main thread.
            if (!ThreadService.IsCallerMainThread(true))
            {
                SingletonMonoBehaviour<ShifterProfileManager>.Instance.guidToSaveFromAsync = profileId;
                SingletonMonoBehaviour<ShifterProfileManager>.Instance.shifterToSaveFromFromAsync = shifter;
                return;
            }

            if (!SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.TryGetValue(profileId,
                out var container))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found",
                    Environment.StackTrace);
                return;
            }

            // Copies the shifter's current settings into the registered XML, then writes it to
            // that profile's path.
            container.ProfileXML.SetSettingsFromShifter(shifter);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Looks only at templates, not the registry, and returns Guid.Empty when no template
        /// matches the shifter.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(SimSportsShifter shifter)
        {
            var profile = GetDefaultProfile(shifter);
            if (profile == null)
            {
                Debug.LogError($"No default profile found for Shifter with identifier:{shifter.GetDeviceIdentifier()}");
                return Guid.Empty;
            }

            return profile.Guid;
        }

        private static ShifterDefaultProfileXmlContainer GetDefaultProfile(SimSportsShifter shifter)
        {
            return SingletonMonoBehaviour<ShifterProfileManager>.Instance._defaultProfiles.FirstOrDefault(
                x => x.Identifier.Equals(shifter.GetDeviceIdentifier()));
        }

        /// <summary>
        /// Checks registered profiles first, then falls back to the template XML objects
        /// themselves. Returns null when neither has the GUID.
        /// </summary>
        public static SimSportsShifterProfileXML GetProfile(Guid guid)
        {
            if (SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.TryGetValue(guid, out var profile))
                return profile.ProfileXML;

            foreach (var defaultProfile in SingletonMonoBehaviour<ShifterProfileManager>.Instance._defaultProfiles)
            {
                if (defaultProfile.ProfileXML.guid == guid)
                {
                    return defaultProfile.ProfileXML;
                }
            }

            return null;
        }

        public ISimSportsDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            var profile = GetProfile(guid);
            return profile;
        }

        public IEnumerable<ISimSportsDeviceProfileXML> GetAllProfilesGeneric()
        {
            // Lists only registered profiles; templates that were never registered do not appear.
            var all = _profiles.Values.Select(item => item.ProfileXML);
            return all;
        }

        /// <summary>
        /// Writes the registered XML back to the path it was added with. An unknown GUID is
        /// reported with a stack trace and nothing is written.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if (!SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found",
                    Environment.StackTrace);
                return;
            }

            var containerToSave = SingletonMonoBehaviour<ShifterProfileManager>.Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(containerToSave.ProfileXML, containerToSave.ProfilePath,
                xmlImportExportType: XmlImportExportType.Profile);
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        private static void OnProfileAddedEvent(SimSportsShifterProfileXML e)
        {
            // The event is static, so the sender is passed as null.
            profileAddedEvent?.Invoke(null, e);
        }

        /// <summary>
        /// Before Unity saves the component, any template without a GUID string that parses gets a
        /// new one, so templates created in the inspector keep a fixed key once serialized.
        /// </summary>
        public void OnBeforeSerialize()
        {
            foreach (var defaultProfile in _defaultProfiles)
            {
                if (!Guid.TryParse(defaultProfile.guidStr, out _))
                {
                    defaultProfile.guidStr = Guid.NewGuid().ToString();
                }
            }
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
