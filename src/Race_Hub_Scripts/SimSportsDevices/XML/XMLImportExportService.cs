using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices;
using ServicesAndManagers.ProfileManagers;
using SFB;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.XML
{
    /// <summary>
    /// Reads and writes device profiles as XML files. Each device kind keeps its profiles in
    /// its own folder under the persistent data path (presets in a Presets folder beside them);
    /// imported files are copied there and handed to the profile managers.
    /// </summary>
    public static class XMLImportExportService
    {
        private static readonly ExtensionFilter[] XmlFilter = { new ExtensionFilter("Profile", "xml") };

        public static string GetDefaultBaseDirectoryForDeviceType(SimDeviceType deviceType)
        {
            return Path.Combine(Application.persistentDataPath, "Profiles", deviceType.ToString());
        }

        /// <summary>
        /// The profile folder of the device kind, created when missing.
        /// </summary>
        public static string GetDefaultDirectoryForDeviceType(SimDeviceType deviceType)
        {
            return Directory.CreateDirectory(GetDefaultBaseDirectoryForDeviceType(deviceType)).FullName;
        }

        private static string GetDirectory(SimDeviceType deviceType, XmlImportExportType xmlImportExportType)
        {
            var directory = GetDefaultDirectoryForDeviceType(deviceType);
            return xmlImportExportType == XmlImportExportType.Preset
                ? Directory.CreateDirectory(Path.Combine(directory, "Presets")).FullName
                : directory;
        }

        /// <summary>
        /// Writes the profile as XML to path, creating its folder; with createBackup an existing
        /// file is first copied into a Backup folder beside it. False when writing failed.
        /// </summary>
        public static bool ExportXmlToPath(ISimSportsDeviceProfileXML profile, string path, bool createBackup = false,
            XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            try
            {
                var directory = Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))).FullName;
                if (createBackup && File.Exists(path))
                {
                    var backupDirectory = Directory.CreateDirectory(Path.Combine(directory, "Backup")).FullName;
                    File.Copy(path, Path.Combine(backupDirectory, Path.GetFileName(path)), true);
                }

                using var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true });
                new XmlSerializer(profile.ProfileType).Serialize(writer, profile);
                return true;
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage($"Exporting {xmlImportExportType} to {path} failed: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Asks where to save the profile, offering the folder of its kind and its default name,
        /// and writes it there. An exported profile has no file of its own yet, so the dialog
        /// shows whether forced or not.
        /// </summary>
        public static void ExportXml(ISimSportsDeviceProfileXML profile, SimDeviceType deviceType, bool forceShowSaveDialog = false,
            XmlImportExportType xmlImportExportType = XmlImportExportType.Profile)
        {
            var defaultName = (profile.DefaultFileName ?? deviceType + " " + xmlImportExportType) + ".xml";
            FileSelectWrapper.SaveFilePanelAsync($"Export {deviceType} {xmlImportExportType}",
                GetDirectory(deviceType, xmlImportExportType), defaultName, XmlFilter,
                path => ExportXmlToPath(profile, path, false, xmlImportExportType));
        }

        /// <summary>
        /// Asks for profile files, copies them into the folder of the device kind and imports them.
        /// </summary>
        public static void ImportXML(SimDeviceType deviceType, XmlImportExportType xmlImportExportType)
        {
            StandaloneFileBrowser.OpenFilePanelAsync($"Import {deviceType} {xmlImportExportType}", "", XmlFilter, true, paths =>
            {
                foreach (var path in paths.Where(p => !string.IsNullOrEmpty(p)))
                {
                    var target = Path.Combine(GetDirectory(deviceType, xmlImportExportType), Path.GetFileName(path));
                    if (Path.GetFullPath(path) != Path.GetFullPath(target))
                        File.Copy(path, target, true);
                    Import(target, xmlImportExportType, true);
                }
            });
        }

        public static void ImportAllProfilesFromDeviceDirectory(SimDeviceType deviceType, XmlImportExportType xmlImportExportType)
        {
            foreach (var path in Directory.GetFiles(GetDirectory(deviceType, xmlImportExportType), "*.xml"))
            {
                ImportFromPath(path, false, false, true, xmlImportExportType);
            }
        }

        /// <summary>
        /// Reads the profile in the file and hands it to the profile managers without raising
        /// their profile-added events. Returns null when the file is missing (logged unless
        /// skipDirectoryCheck) or holds no known profile.
        /// </summary>
        public static ISimSportsDeviceProfileXML ImportFromPath(string path, bool importAsDefault, bool loadSnapPointsFromDefaultSamplesPath,
            bool skipDirectoryCheck, XmlImportExportType xmlImportExportType)
        {
            if (!File.Exists(path))
            {
                if (!skipDirectoryCheck)
                    ErrorInformer.AddErrorMessage($"No {xmlImportExportType} file at {path}");
                return null;
            }

            return Import(path, xmlImportExportType, false);
        }

        /// <summary>
        /// Reads the profile in the file, choosing its class by the XML root element, and offers
        /// it to every profile manager in the scene; each takes only its own profile class.
        /// </summary>
        private static ISimSportsDeviceProfileXML Import(string path, XmlImportExportType xmlImportExportType, bool triggerEvent)
        {
            ISimSportsDeviceProfileXML profile;
            try
            {
                using var reader = XmlReader.Create(path);
                reader.MoveToContent();
                var profileType = typeof(ISimSportsDeviceProfileXML).Assembly.GetTypes()
                    .FirstOrDefault(type => typeof(ISimSportsDeviceProfileXML).IsAssignableFrom(type) && !type.IsAbstract
                        && (type.GetCustomAttributes(typeof(XmlRootAttribute), false).FirstOrDefault() as XmlRootAttribute)?.ElementName == reader.Name);
                if (profileType == null)
                {
                    ErrorInformer.AddErrorMessage($"{path} holds no known {xmlImportExportType} ({reader.Name})");
                    return null;
                }

                profile = (ISimSportsDeviceProfileXML)new XmlSerializer(profileType).Deserialize(reader);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage($"Importing {path} failed: {e.Message}");
                return null;
            }

            foreach (var manager in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IDeviceProfileManager>())
            {
                manager.AddProfile(profile, path, triggerEvent);
            }

            return profile;
        }
    }
}
