/*
 * Keeps the pedal profiles loaded at runtime in a concurrent map from profile guid to a container
 * holding the XML profile and its save path. Each pedal gets a default profile built from
 * inspector-set templates matched by pedal identifier. A missing default is exported to the pedal
 * base directory and registered before it is returned. Imports feed the map through AddProfile,
 * which raises a static event, and SaveProfileStatic writes an entry back to its path. Saves
 * requested from a non-main thread are parked in fields and carried out by Update on the main
 * thread.
 */
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using System;
using System.Collections.Concurrent;
using UnityEngine;
using System.Linq;
using MyBox;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.Utility.XML.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// Static members act on the singleton Instance's fields, so they need that instance to exist.
    /// </summary>
    public class PedalProfileManager : SingletonMonoBehaviour<PedalProfileManager>, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// When on, Start imports the whole pedal directory; when off, GetDefaultProfileForPedal
        /// imports only the matching default file, and only when asked.
        /// </summary>
        [SerializeField]
        private bool _autoImport;
        public static readonly Guid DefaultProfileGuid;
        public static readonly string DefaultProfileFileName = "Default Pedal Profile.xml";
        public static readonly Guid GuidProductionTester = Guid.Parse("af5ea08f-077f-494f-9d4d-84af06df826b");

        [ReadOnly]
        public string guidProductionTester;

        /// <summary>
        /// Templates are matched with Identifier.Equals against the pedal identifier, and the first
        /// match wins.
        /// </summary>
        [SerializeField]
        private PedalDefaultProfileXmlContainer[] _defaultProfiles;

        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsPedalProfileXML>> _profiles;



        /// <summary>
        /// Pending main-thread save. A non-null pedal marks the request, and a later request before
        /// the next frame overwrites it.
        /// </summary>
        private Guid guidToSaveFromAsync;
        private SimSportsPedal pedalToSaveFromFromAsync;
        private string appVersion;

        public bool AutoImport => _autoImport;
        /// <summary>
        /// True only after Start has imported with _autoImport on.
        /// </summary>
        public bool AutoImportComplete { get; private set; }

        public static event EventHandler<SimSportsPedalProfileXML> profileAddedEvent;


        private void Awake()
        {
            appVersion = Application.unityVersion;
        }

        void Start()
        {
            if (_autoImport)
            {
                //import profiles from storage
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Pedal, XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        private void Update()
        {
            // Update runs on the main thread, so the parked save is done here, and the field is
            // then cleared so the save does not repeat.
            if (pedalToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, pedalToSaveFromFromAsync);
                pedalToSaveFromFromAsync = null;
            }
        }

        /// <summary>
        /// Returns null when no template matches or the default cannot be created; otherwise
        /// returns the validated profile stored in the map under the template's guid.
        /// </summary>
        public static SimSportsPedalProfileXML GetDefaultProfileForPedal(SimSportsPedal pedal)
        {
            var defaultXmlContainer =
                SingletonMonoBehaviour<PedalProfileManager>.Instance._defaultProfiles.FirstOrDefault(x =>
                    x.Identifier.Equals(pedal.GetPedalIdentifier()));

            if (defaultXmlContainer == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetPedalIdentifier());
                return null;
            }

            // With auto import off, the default file for this pedal is imported from the pedal
            // directory before the map is checked.
            if (!Instance._autoImport)
            {
                XMLImportExportService.ImportFromPath(
                    $"{XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Pedal)}\\{defaultXmlContainer.GetDefaultFileName(pedal)}",
                    false, false,
                    true, XmlImportExportType.Profile);
            }

            // The template's guid string must parse before its Guid can serve as the map key; if
            // the map still lacks that key, the default is created below.
            if (!Guid.TryParse(defaultXmlContainer.guidStr, out _))
            {
                defaultXmlContainer.guidStr = Guid.NewGuid().ToString();
            }

            if (string.IsNullOrEmpty(defaultXmlContainer.guidStr) ||
                !Instance._profiles.ContainsKey(defaultXmlContainer.Guid))
            {

                if (!SingletonMonoBehaviour<PedalProfileManager>.Instance.CreateDefaultProfileIfMissing(pedal))
                {
                    return null;
                }
            }


            var profile = Instance._profiles[defaultXmlContainer.Guid].ProfileXML;

            profile.ValidateValues(null);

            return profile;
        }

        /// <summary>
        /// Exports the template under the pedal base directory and registers it; false covers three
        /// cases: no template, already registered, and a failed export.
        /// </summary>
        bool CreateDefaultProfileIfMissing(SimSportsPedal pedal)
        {
            var pedalIdentifier = pedal.GetPedalIdentifier();
            var defaultXmlContainer =
                _defaultProfiles.FirstOrDefault(x => x.Identifier.Equals(pedalIdentifier));

            if (defaultXmlContainer == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" +
                                              pedalIdentifier);
                return false;
            }

            if (Instance._profiles.ContainsKey(defaultXmlContainer.Guid))
            {
                return false;
            }


            if (!Guid.TryParse(defaultXmlContainer.guidStr, out _))
            {
                defaultXmlContainer.guidStr = Guid.NewGuid().ToString();
            }


            // The profile is validated and stamped with appVersion from Awake before the export,
            // so the file on disk matches the registered object.
            defaultXmlContainer.ProfileXML.ValidateValues(null);
            defaultXmlContainer.ProfileXML.RaceHubVersion = appVersion;

            var path =
                $"{XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Pedal)}\\{defaultXmlContainer.GetDefaultFileName(pedal)}";
            if (XMLImportExportService.ExportXmlToPath(defaultXmlContainer.ProfileXML, path, false,
                    XmlImportExportType.Profile))
            {
                var container =
                    new DeviceProfileXmlContainer<SimSportsPedalProfileXML>(defaultXmlContainer.ProfileXML, path);

                // Keyed by the profile's guid, and any existing entry is replaced.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container,
                    (guid, xmlContainer) => container);
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" +
                                              pedalIdentifier);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exact-type check: a profile of any other type is ignored.
        /// </summary>
        public void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile.GetType() != typeof(SimSportsPedalProfileXML))
            {
                return;
            }

            AddProfile((SimSportsPedalProfileXML)profile, path, triggerEvent);
        }


        /// <summary>
        /// Validates using the path, then stores a new container and replaces any entry with the
        /// same guid; profileAddedEvent is raised with that profile when triggerEvent is true.
        /// </summary>
        public static void AddProfile(SimSportsPedalProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var updatedContainer = SingletonMonoBehaviour<PedalProfileManager>.Instance._profiles.AddOrUpdate(profile.guid,
                new DeviceProfileXmlContainer<SimSportsPedalProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<SimSportsPedalProfileXML>(profile, path);
                    return container;
                });

            if (triggerEvent && updatedContainer != null)
            {
                OnProfileAddedEvent(updatedContainer.ProfileXML);
            }
        }

        /// <summary>
        /// On a worker thread only the request is recorded; on the main thread the pedal's settings
        /// are copied into the registered profile and saved to its path.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, SimSportsPedal pedal)
        {

            if (!ThreadService.IsCallerMainThread(true))
            {
                SingletonMonoBehaviour<PedalProfileManager>.Instance.guidToSaveFromAsync = profileId;
                SingletonMonoBehaviour<PedalProfileManager>.Instance.pedalToSaveFromFromAsync = pedal;
                return;
            }

            if (!SingletonMonoBehaviour<PedalProfileManager>.Instance._profiles.TryGetValue(profileId, out var profile))
            {
                ErrorInformer.AddMessageWithTrace(string.Format($"No profile with guid: {profileId}, was found"),
                    Environment.StackTrace);
                return;
            }

            profile.ProfileXML.SetSettingsFromPedal(pedal);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Guid.Empty means no template matched; a guid that is found may not be registered in the
        /// map yet.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(SimSportsPedal pedal)
        {
            var defaultPedal = GetDefaultProfile(pedal);
            if (defaultPedal == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" + pedal.GetPedalIdentifier());
                return Guid.Empty;
            }

            return defaultPedal.Guid;
        }

        private static PedalDefaultProfileXmlContainer GetDefaultProfile(SimSportsPedal pedal)
        {
            var defaultXmlContainer =
                SingletonMonoBehaviour<PedalProfileManager>.Instance._defaultProfiles.FirstOrDefault(x =>
                    x.Identifier.Equals(pedal.GetPedalIdentifier()));
            return defaultXmlContainer;
        }

        /// <summary>
        /// Checks the map and then the templates' ProfileXML guids, so an unregistered default can
        /// still be found; returns null otherwise.
        /// </summary>
        public static SimSportsPedalProfileXML GetProfile(Guid guid)
        {
            if (SingletonMonoBehaviour<PedalProfileManager>.Instance._profiles.TryGetValue(guid, out var profileXmlContainer))
            {
                return profileXmlContainer.ProfileXML;
            }


            foreach (var defaultProfileXmlContainer in SingletonMonoBehaviour<PedalProfileManager>.Instance._defaultProfiles)
            {
                if (defaultProfileXmlContainer.ProfileXML.guid == guid)
                {
                    return defaultProfileXmlContainer.ProfileXML;
                }
            }

            return null;
        }

        public ISimSportsDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.IEnumerable<ISimSportsDeviceProfileXML> GetAllProfilesGeneric()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Writes the entry back to its registered path; an unknown guid is reported with a stack
        /// trace.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if (!SingletonMonoBehaviour<PedalProfileManager>.Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace(string.Format($"No profile with guid: {profileId}, was found"),
                    Environment.StackTrace);
                return;
            }

            var profile = SingletonMonoBehaviour<PedalProfileManager>.Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(profile.ProfileXML, profile.ProfilePath, false, XmlImportExportType.Profile);
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Raised with a null sender because the event is static.
        /// </summary>
        static void OnProfileAddedEvent(SimSportsPedalProfileXML e)
        {
            PedalProfileManager.profileAddedEvent?.Invoke(null, e);
        }


        /// <summary>
        /// Unity calls this before serializing, which gives every template a parseable guid string
        /// that persists.
        /// </summary>
        public void OnBeforeSerialize()
        {
            foreach (var profile in _defaultProfiles)
            {
                if (!Guid.TryParse(profile.guidStr, out _))
                {
                    profile.guidStr = Guid.NewGuid().ToString();
                }
            }
        }

        public void OnAfterDeserialize()
        {

        }

        /// <summary>
        /// Initializes the map and the read-only tester guid string before Awake runs.
        /// </summary>
        public PedalProfileManager()
        {
            guidProductionTester = GuidProductionTester.ToString();
            _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsPedalProfileXML>>();
        }
    }
}
