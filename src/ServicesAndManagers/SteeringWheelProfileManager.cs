/*
 * Keeps the steering wheel profiles in memory, keyed by guid, together with the file path each
 * came from, and saves them back to that path. Profiles arrive through AddProfile, which
 * XMLImportExportService calls for each file it imports. AddProfile ignores profiles of any other
 * class. GetDefaultProfileForSteeringWheel finds a wheel model's default by path rather than by
 * guid, reading its file or writing a new one from the wheel. The static helpers go through
 * Instance, so they need the manager in the loaded scene.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;

namespace ServicesAndManagers
{
    /// <summary>
    /// Keeps the steering wheel profiles by guid. Each wheel model has a default profile file,
    /// "&lt;wheel name&gt; Profile.xml" in the wheel profile directory, written from the wheel the
    /// first time that model connects.
    /// </summary>
    public class SteeringWheelProfileManager : SingletonMonoBehaviour<SteeringWheelProfileManager>, IDeviceProfileManager
    {
        [SerializeField] private bool _autoImport = false;

        public bool AutoImport => _autoImport;
        public bool AutoImportComplete { get; private set; }

        public static event EventHandler<SimSportsSteeringWheelProfileXML> profileAddedEvent;

        /// <summary>
        /// A profile with a guid that is already present replaces the earlier entry and its path.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsSteeringWheelProfileXML>> _profiles =
            new ConcurrentDictionary<Guid, DeviceProfileXmlContainer<SimSportsSteeringWheelProfileXML>>();

        private void Start()
        {
            // Reads every XML file in the wheel profile folder once. This goes through
            // ImportFromPath, so profileAddedEvent is not raised for these. AutoImportComplete
            // tells other code the list is filled.
            if (_autoImport)
            {
                XMLImportExportService.ImportAllProfilesFromDeviceDirectory(SimDeviceType.SteeringWheel,
                    XmlImportExportType.Profile);
                AutoImportComplete = true;
            }
        }

        /// <summary>
        /// The wheel model's default profile: the one loaded from its default file, read from
        /// disk if not loaded yet, or else created from the wheel's current settings.
        /// </summary>
        public SimSportsSteeringWheelProfileXML GetDefaultProfileForSteeringWheel(SimSportsSteeringWheel steeringWheel)
        {
            string path = GetDefaultProfilePath(steeringWheel);
            // Looked up by path, ignoring case, because the default profile's guid is not known
            // before its file is read.
            var container = FindContainer(path);
            if (container == null && File.Exists(path))
            {
                // The import passes the profile through AddProfile with this same path, so the
                // second lookup finds it. If the file fails to read or holds no wheel profile, a
                // new one is built below and written over it.
                XMLImportExportService.ImportFromPath(path, importAsDefault: false,
                    loadSnapPointsFromDefaultSamplesPath: false, skipDirectoryCheck: true,
                    xmlImportExportType: XmlImportExportType.Profile);
                container = FindContainer(path);
            }

            if (container != null)
            {
                container.ProfileXML.ValidateValues();
                return container.ProfileXML;
            }

            var profile = new SimSportsSteeringWheelProfileXML(steeringWheel);
            if (!XMLImportExportService.ExportXmlToPath(profile, path, xmlImportExportType: XmlImportExportType.Profile))
            {
                ErrorInformer.AddErrorMessage($"Unable to export default profile for steering wheel {steeringWheel.GetDeviceName()}");
            }

            // Stored even when writing failed, so later calls find it in memory by path instead of
            // building another.
            _profiles[profile.guid] = new DeviceProfileXmlContainer<SimSportsSteeringWheelProfileXML>(profile, path);
            return profile;
        }

        public static Guid GetGuidForDefaultProfile(SimSportsSteeringWheel steeringWheel)
        {
            return Instance.GetDefaultProfileForSteeringWheel(steeringWheel)?.guid ?? Guid.Empty;
        }

        public static void SetSettingsToProfileAndSave(Guid profileId, SimSportsSteeringWheel steeringWheel)
        {
            if (!Instance._profiles.TryGetValue(profileId, out var container))
            {
                // An unknown guid is logged with the stack trace, and neither the profile nor the
                // file is changed.
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }

            // The wheel's current settings are copied into the stored profile object before it is
            // written to its own path.
            container.ProfileXML.SetSettingsFromSteeringWheel(steeringWheel);
            Instance.SaveProfile(profileId);
        }

        public void AddProfile(ISimSportsDeviceProfileXML profile, string path, bool triggerEvent = true)
        {
            if (profile is not SimSportsSteeringWheelProfileXML steeringWheelProfile)
                return;

            steeringWheelProfile.ValidateValues(path);
            // Stored before the event is raised, so listeners can already fetch it by guid.
            _profiles[steeringWheelProfile.guid] = new DeviceProfileXmlContainer<SimSportsSteeringWheelProfileXML>(steeringWheelProfile, path);

            if (triggerEvent)
            {
                // The sender is null because the event is static.
                profileAddedEvent?.Invoke(null, steeringWheelProfile);
            }
        }

        public ISimSportsDeviceProfileXML GetProfileGeneric(Guid guid)
        {
            return _profiles.TryGetValue(guid, out var container) ? container.ProfileXML : null;
        }

        public IEnumerable<ISimSportsDeviceProfileXML> GetAllProfilesGeneric()
        {
            return _profiles.Values.Select(item => item.ProfileXML);
        }

        public void SaveProfile(Guid profileId)
        {
            if (!_profiles.TryGetValue(profileId, out var container))
            {
                ErrorInformer.AddMessageWithTrace($"No profile with guid: {profileId}, was found", Environment.StackTrace);
                return;
            }

            // Writes without a backup to the path the profile was loaded from. A failure is
            // reported by ExportXmlToPath and not acted on here.
            XMLImportExportService.ExportXmlToPath(container.ProfileXML, container.ProfilePath,
                xmlImportExportType: XmlImportExportType.Profile);
        }

        private DeviceProfileXmlContainer<SimSportsSteeringWheelProfileXML> FindContainer(string path)
        {
            return _profiles.Values.FirstOrDefault(x => string.Equals(x.ProfilePath, path, StringComparison.OrdinalIgnoreCase));
        }

        private static string GetDefaultProfilePath(SimSportsSteeringWheel steeringWheel)
        {
            // The folder is not created here; ExportXmlToPath creates it when the default file is
            // first written.
            return XMLImportExportService.GetDefaultBaseDirectoryForDeviceType(SimDeviceType.SteeringWheel) + "\\" +
                   steeringWheel.GetDeviceName() + " Profile.xml";
        }
    }
}
