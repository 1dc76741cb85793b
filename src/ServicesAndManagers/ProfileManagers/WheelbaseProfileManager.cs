/*
 * Holds wheelbase profiles loaded from XML in a concurrent map keyed by GUID, and saves each one
 * back to the file it came from. In Awake the component makes itself the single static instance.
 * Every static method reaches the map through that instance, so they work only after Awake has
 * run. Start can import all wheelbase profiles from the device directory, and adding a profile can
 * raise a static event for listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Wheelbase;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
    public class WheelbaseProfileManager : MonoBehaviour, IDeviceProfileManager
    {
        [SerializeField] private bool _autoImport = false;

        public bool AutoImport => _autoImport;
        public bool AutoImportComplete { get; private set; }

        private static WheelbaseProfileManager _instance;

        public static WheelbaseProfileManager Instance => _instance;
        private ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>> _profiles = new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<WheelbaseProfileXML>>();

        public static event EventHandler<WheelbaseProfileXML> profileAddedEvent;

        /// <summary>
        /// The first component to wake becomes the instance; any later one destroys its whole game
        /// object, not just the component.
        /// </summary>
        private void SingletonInstanceCheck()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                _instance = this;
            }
        }

        private void Awake()
        {
            SingletonInstanceCheck();
        }

        private void Start()
        {
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(
                    QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase,
                    XmlImportExportType.Profile);
                // Set after the import call returns; stays false while auto import is off.
                AutoImportComplete = true;
            }
        }

        public void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            // Profiles of other types are ignored without any error.
            if (profile.GetType() != typeof(WheelbaseProfileXML)) return;

            AddProfile((WheelbaseProfileXML)profile, path, triggerEvent);
        }

        /// <summary>
        /// Validates against the path, then inserts or replaces the container for the profile's
        /// guid, so adding the same guid again swaps in the new path. The event fires only when
        /// triggerEvent is true.
        /// </summary>
        public static void AddProfile(WheelbaseProfileXML profile, string path, bool triggerEvent = true)
        {
            profile.ValidateValues(path);
            var container = _instance._profiles.AddOrUpdate(profile.guid,
                new DeviceProfileXmlContainer<WheelbaseProfileXML>(profile, path),
                (guid, container) =>
                {
                    container = new DeviceProfileXmlContainer<WheelbaseProfileXML>(profile, path);
                    return container;
                });

            if (triggerEvent && container != null)
            {
                OnProfileAddedEvent(container.ProfileXML);
            }
        }

        public ISimSportsDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            var profile = GetProfile(guid);
            return profile;
        }

        public static WheelbaseProfileXML GetProfile(Guid key)
        {
            // Uses the dictionary indexer, so an unregistered key throws KeyNotFoundException
            // instead of returning null.
            return _instance._profiles[key].ProfileXML;
        }

        public IEnumerable<ISimSportsDeviceProfileXML> GetAllProfilesGeneric()
        {
            var all = GetAllProfiles();
            return all;
        }

        public static IEnumerable<WheelbaseProfileXML> GetAllProfiles()
        {
            // Lists only registered profiles, in the dictionary's enumeration order, which is not
            // specified.
            return _instance._profiles.Values.Select(item => item.ProfileXML);
        }

        public void SaveProfile(Guid profileId)
        {
            SaveProfileStatic(profileId);
        }

        public static void SaveProfileStatic(Guid profileId)
        {
            // An unknown GUID is reported with a stack trace and nothing is written; otherwise the
            // XML goes back to the path it was registered with.
            if (!_instance._profiles.ContainsKey(profileId))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }

            var containerToSave = _instance._profiles[profileId];
            XMLImportExportService.ExportXmlToPath(containerToSave.ProfileXML, containerToSave.ProfilePath, true,
                XmlImportExportType.Profile);
        }

        private static void OnProfileAddedEvent(WheelbaseProfileXML e)
        {
            // The sender is null because the event is static.
            profileAddedEvent?.Invoke(null, e);
        }
    }
}
