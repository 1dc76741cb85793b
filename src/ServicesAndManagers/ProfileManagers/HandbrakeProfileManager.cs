/*
 * Keeps the handbrake profiles loaded at runtime in a thread-safe map, and makes sure each
 * connected handbrake has a default profile. The map goes from profile guid to a container that
 * pairs the XML profile with the file it is saved to. Default templates are set in the inspector
 * and matched to a device by its identifier; if the matching profile is not yet in the map, the
 * template is written to disk and registered. Profiles arrive through AddProfile, which raises a
 * static event, and SaveProfileStatic writes them back. Saves requested off the main thread are
 * parked in two fields and replayed by Update on the next frame.
 */
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using System;
using System.Collections.Concurrent;
using UnityEngine;
using System.Linq;
using MyBox;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using QuavaVex.Utility.XML.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace ServicesAndManagers.ProfileManagers
{
    /// <summary>
    /// Registered as a singleton through its base class, so every static member reads and writes
    /// the fields of the single Instance and depends on that instance existing.
    /// </summary>
    public class HandbrakeProfileManager : SingletonMonoBehaviour<HandbrakeProfileManager>, IDeviceProfileManager, ISerializationCallbackReceiver
    {
        /// <summary>
        /// When set, Start imports every profile in the handbrake directory; when clear,
        /// GetDefaultProfileForHandbrake imports only the matching default file, and only when it
        /// is asked.
        /// </summary>
        [SerializeField]
        private bool _autoImport;
        public static readonly Guid DefaultProfileGuid;
        public static readonly string DefaultProfileFileName = "Default Handbrake Profile.xml";
        public static readonly Guid GuidProductionTester = Guid.Parse("cb0ac7fb-0aba-4033-a9cf-d05aa75d5ac7");

        /// <summary>
        /// Filled by the constructor from GuidProductionTester so the fixed guid shows as text in
        /// the inspector.
        /// </summary>
        [ReadOnly] public string guidProductionTester;

        /// <summary>
        /// Inspector-set default templates, looked up per device identifier with FirstOrDefault, so
        /// if identifiers repeat the first template wins.
        /// </summary>
        [SerializeField]
        private HandbrakeDefaultProfileXmlContainer[] _defaultProfiles;
        
        /// <summary>
        /// Concurrent, so lookups and AddOrUpdate calls made from different threads do not corrupt
        /// the map.
        /// </summary>
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsHandbrakeProfileXML>> _profiles;



        /// <summary>
        /// Holds a request that SetSettingsToProfileAndSave received off the main thread; only one
        /// request is held, so a second call before the next Update replaces the first.
        /// </summary>
        private Guid guidToSaveFromAsync;
        private SimSportsHandbrake handbrakeToSaveFromFromAsync;
        /// <summary>
        /// Set in Awake from the Unity version string and stamped into default profiles as
        /// RaceHubVersion when they are created.
        /// </summary>
        string appVersion;

        public bool AutoImport => _autoImport;
        /// <summary>
        /// Becomes true once Start has run the import, and stays false when _autoImport is off.
        /// </summary>
        public bool AutoImportComplete { get; private set; }

        public static event EventHandler<SimSportsHandbrakeProfileXML> profileAddedEvent;

        private void Awake()
        {
            appVersion = Application.unityVersion;
        }

        void Start()
        {
            if (_autoImport)
            {
                //import profiles from storage
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.Handbrake, XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        private void Update()
        {
            // The stored device doubles as the pending-request flag. Update runs on the main
            // thread, so the save happens there, and clearing the field afterwards stops the same
            // save from repeating every frame.
            if (handbrakeToSaveFromFromAsync != null)
            {
                SetSettingsToProfileAndSave(guidToSaveFromAsync, handbrakeToSaveFromFromAsync);
                handbrakeToSaveFromFromAsync = null;
            }
        }

        /// <summary>
        /// Resolves the handbrake's default profile in steps. It finds the template, imports its
        /// file if auto import is off, gives the template a usable guid, and creates and registers
        /// the profile if the map lacks it. It then returns the stored profile after validating it,
        /// or null when no template matches or creation fails.
        /// </summary>
        public static SimSportsHandbrakeProfileXML GetDefaultProfileForHandbrake(SimSportsHandbrake handbrake)
        {
            var defaultXmlContainer =
                SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._defaultProfiles.FirstOrDefault(x =>
                    ((SimSportsDeviceIdentifier)x.Identifier).Equals(handbrake.GetDeviceIdentifier()));

            if (defaultXmlContainer == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" +
                               handbrake.GetDeviceIdentifier());
                return null;
            }

            // Without auto import nothing has loaded the default file yet, so it is imported here
            // by path from the handbrake directory.
            if (!Instance._autoImport)
            {
                XMLImportExportService.ImportFromPath(
                    $"{XMLImportExportService.GetDefaultDirectoryForDeviceType(SimDeviceType.Handbrake)}\\{defaultXmlContainer.GetDefaultFileName(handbrake)}",
                    false, false,
                    true, XmlImportExportType.Profile);
            }
            // A missing or malformed guid string is replaced with a fresh guid so that the map
            // lookup below has a key.
            if (!Guid.TryParse(defaultXmlContainer.guidStr, out _))
            {
                defaultXmlContainer.guidStr = Guid.NewGuid().ToString();
            }

            if (string.IsNullOrEmpty(defaultXmlContainer.guidStr) ||
                !Instance._profiles.ContainsKey(defaultXmlContainer.Guid))
            {

                // Reached only when the map lacks the guid, so false here means the template was
                // missing or the export failed.
                if (!SingletonMonoBehaviour<HandbrakeProfileManager>.Instance.CreateDefaultProfileIfMissing(handbrake))
                {
                    return null;
                }
            }


            // The map entry may be the profile imported from the file, or, after creation, the
            // template's own ProfileXML object.
            var profile = Instance._profiles[defaultXmlContainer.Guid].ProfileXML;

            profile.ValidateValues(null);


            return profile;
        }

        /// <summary>
        /// Writes the matching template to the handbrake base directory and registers it under its
        /// profile guid. It returns false when no template matches, when the map already holds the
        /// profile, or when the export fails, and it reports errors through ErrorInformer.
        /// </summary>
        bool CreateDefaultProfileIfMissing(SimSportsHandbrake handbrake)
        {
            var handbrakeIdentifier = handbrake.GetDeviceIdentifier();
            var defaultXmlContainer =
                     _defaultProfiles.FirstOrDefault(x =>((SimSportsDeviceIdentifier)x.Identifier).Equals(handbrakeIdentifier));

            if (defaultXmlContainer == null)
            {
                ErrorInformer.AddErrorMessage("No default profile found for pedal with identifier:" +
                                              handbrakeIdentifier);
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


            // Validation and the version stamp come before the export so that the written file
            // carries them.
            defaultXmlContainer.ProfileXML.ValidateValues(null);
            defaultXmlContainer.ProfileXML.RaceHubVersion = appVersion;

            var path =
                $"{XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.Handbrake)}\\{defaultXmlContainer.GetDefaultFileName(handbrake)}";
            if (XMLImportExportService.ExportXmlToPath(defaultXmlContainer.ProfileXML, path, false,
                    XmlImportExportType.Profile))
            {
                var container =
                    new DeviceProfileXmlContainer<SimSportsHandbrakeProfileXML>(defaultXmlContainer.ProfileXML, path);

                // The update delegate ignores any existing entry and stores the new container.
                Instance._profiles.AddOrUpdate(container.ProfileXML.guid, container,
                    (guid, xmlContainer) => container);
            }
            else
            {
                ErrorInformer.AddErrorMessage("Unable to export default profile for pedal with identifier:" +
                                              handbrakeIdentifier);
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Interface entry point. GetType compares exact types, so a profile of any other type,
        /// subclasses included, is dropped without a message.
        /// </summary>
        public void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile.GetType() != typeof(SimSportsHandbrakeProfileXML))
            {
                return;
            }

            AddProfile((SimSportsHandbrakeProfileXML)profile, path, triggerEvent);
        }

        /// <summary>
        /// Validates against the source path, then inserts or replaces the entry for the profile's
        /// guid, so re-adding the same guid swaps in a new container instead of merging. The event
        /// receives the stored container's profile.
        /// </summary>
        public static void AddProfile(SimSportsHandbrakeProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var updatedContainer = SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._profiles.AddOrUpdate(profile.guid,
                new DeviceProfileXmlContainer<SimSportsHandbrakeProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<SimSportsHandbrakeProfileXML>(profile, path);
                    return container;
                });

            if (triggerEvent && updatedContainer != null)
            {
                OnProfileAddedEvent(updatedContainer.ProfileXML);
            }
        }

        /// <summary>
        /// Copies the handbrake's current settings into the registered profile and writes it to
        /// that profile's path; called off the main thread, it only records the request for Update.
        /// </summary>
        public static void SetSettingsToProfileAndSave(Guid profileId, SimSportsHandbrake handbrake)
        {
            
            if (!ThreadService.IsCallerMainThread(true))
            {
                SingletonMonoBehaviour<HandbrakeProfileManager>.Instance.guidToSaveFromAsync = profileId;
                SingletonMonoBehaviour<HandbrakeProfileManager>.Instance.handbrakeToSaveFromFromAsync = handbrake;
                return;
            }

            // An unknown guid is reported with the caller's stack trace, and nothing is saved.
            if (!SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._profiles.TryGetValue(profileId, out var profile))
            {
                ErrorInformer.AddMessageWithTrace(string.Format($"No profile with guid: {profileId}, was found"),
                    Environment.StackTrace);
                return;
            }
             
            profile.ProfileXML.SetSettingsFromHandbrake(handbrake);
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// Returns the template's guid, or Guid.Empty when no template matches; it neither imports
        /// nor creates the profile.
        /// </summary>
        public static Guid GetGuidForDefaultProfile(SimSportsHandbrake handbrake)
        {
            var defaultXmlContainer = GetDefaultProfile(handbrake);
            if (defaultXmlContainer == null)
            {
                Debug.LogError("No default profile found for pedal with identifier:" +
                               handbrake.GetDeviceIdentifier());
                return Guid.Empty;
            }

            return defaultXmlContainer.Guid;
        }

        private static HandbrakeDefaultProfileXmlContainer GetDefaultProfile(SimSportsHandbrake handbrake)
        {
            var defaultXmlContainer =
                SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._defaultProfiles.FirstOrDefault(x =>
                    ((SimSportsDeviceIdentifier)x.Identifier).Equals(handbrake.GetDeviceIdentifier()));
            return defaultXmlContainer;
        }

        /// <summary>
        /// Looks in the map first and then falls back to the templates by their ProfileXML guid, so
        /// a default can be returned before it is registered; returns null when neither holds the
        /// guid.
        /// </summary>
        public static SimSportsHandbrakeProfileXML GetProfile(Guid guid)
        {
            if (SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._profiles.TryGetValue(guid, out var profileXmlContainer))
            {
                return profileXmlContainer.ProfileXML;
            }


            foreach (var defaultProfileXmlContainer in SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._defaultProfiles)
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
        /// Rewrites the profile to the path stored with it when it was registered, and reports an
        /// unknown guid the same way SetSettingsToProfileAndSave does.
        /// </summary>
        public static void SaveProfileStatic(Guid profileId)
        {
            if (!SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace(string.Format($"No profile with guid: {profileId}, was found"),
                    Environment.StackTrace);
                return;
            }

            var profile = SingletonMonoBehaviour<HandbrakeProfileManager>.Instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(profile.ProfileXML, profile.ProfilePath, false, XmlImportExportType.Profile);
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        /// <summary>
        /// The event is static, so it is raised with a null sender, and the ?. skips it when nobody
        /// has subscribed.
        /// </summary>
        static void OnProfileAddedEvent(SimSportsHandbrakeProfileXML e)
        {
            HandbrakeProfileManager.profileAddedEvent?.Invoke(null, e);
        }



        /// <summary>
        /// Unity calls this before serializing the component, so every template gets a parseable
        /// guid string that is saved with it and stays stable across loads.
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
        /// Runs before Awake, so the map and the displayed tester guid exist even for early calls.
        /// </summary>
        public HandbrakeProfileManager()
        {
            guidProductionTester = GuidProductionTester.ToString();
            _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsHandbrakeProfileXML>>();
        }
    }

    /// <summary>
    /// Pairs a profile with the file path it is saved to; both are set only by the constructor, so
    /// changing either means storing a new container, as AddProfile does.
    /// </summary>
    [Serializable]
    public class DeviceProfileXmlContainer<T> where T : ISimSportsDeviceProfileXML
    {
        private T _profileXML;
        private string _profilePath;

        public T ProfileXML => _profileXML;

        public string ProfilePath => _profilePath;

        public DeviceProfileXmlContainer(T profileXML, string profilePath)
        {
            _profileXML = profileXML;
            _profilePath = profilePath;
        }

    }
}
