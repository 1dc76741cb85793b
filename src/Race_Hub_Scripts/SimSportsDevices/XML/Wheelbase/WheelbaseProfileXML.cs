/*
 * Converts a wheelbase profile to an XML file and back. The constructors copy the profile's name,
 * mode, every setting pair and one value per simple-mode slider into serializable lists.
 * ToWheelbaseProfile rebuilds a fresh WheelbaseProfile from those lists. ValidateValues gives a
 * loaded file a guid when it has none.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;

namespace Race_Hub_Scripts.SimSportsDevices.XML.Wheelbase
{
    /// <summary>
    /// A wheelbase profile as an XML file: its name, mode, settings and simple-mode sliders.
    /// </summary>
    [Serializable]
    [XmlRoot("RaceHubWheelbaseProfile")]
    public class WheelbaseProfileXML : ISimSportsDeviceProfileXML
    {
        [XmlElement("Name")] public string name;
        [XmlElement("IsSimple")] public bool isSimple;
        /// <summary>
        /// Each pair becomes a repeated Setting element holding a Key and a Val.
        /// </summary>
        [XmlElement("Setting")] public List<SerializableKeyValuePair<WheelbaseProfileSettings, int>> settings = new List<SerializableKeyValuePair<WheelbaseProfileSettings, int>>();
        [XmlElement("SimpleUISetting")] public List<SerializableKeyValuePair<WheelbaseProfile.SimpleUISetting, int>> simpleUISettings = new List<SerializableKeyValuePair<WheelbaseProfile.SimpleUISetting, int>>();

        /// <summary>
        /// Not serialized; it is null after loading.
        /// </summary>
        [XmlIgnore] public string DefaultFileName { get; set; }

        public Type ProfileType => GetType();

        public Guid guid { get; set; }

        public WheelbaseProfileXML()
        {
        }

        /// <summary>
        /// Looks up the profile at profileIndex in wheelbase.Profiles, then uses the constructor
        /// below.
        /// </summary>
        public WheelbaseProfileXML(int profileIndex, SimSportsWheelbase wheelbase) : this(wheelbase.Profiles[profileIndex], wheelbase)
        {
        }

        public WheelbaseProfileXML(WheelbaseProfile profile, SimSportsWheelbase wheelbase)
        {
            // For example, UI name "Base" and profile "Drift" give "Base - Drift".
            DefaultFileName = wheelbase.GetDeviceUiName() + " - " + profile.Name;
            // Every export gets a new guid, so two exports of the same profile carry different
            // guids.
            guid = Guid.NewGuid();
            name = profile.Name;
            isSimple = profile.IsSimple;
            foreach (var setting in profile.Settings)
            {
                settings.Add(new SerializableKeyValuePair<WheelbaseProfileSettings, int>(setting));
            }
            // Walks every member of SimpleUISetting, so the file holds a value for each slider,
            // whether changed or not.
            foreach (WheelbaseProfile.SimpleUISetting setting in Enum.GetValues(typeof(WheelbaseProfile.SimpleUISetting)))
            {
                simpleUISettings.Add(new SerializableKeyValuePair<WheelbaseProfile.SimpleUISetting, int>(setting, profile.GetSimpleUISetting(setting)));
            }
        }

        /// <summary>
        /// A new profile with this file's values; settings the file lacks stay 0.
        /// </summary>
        public WheelbaseProfile ToWheelbaseProfile()
        {
            // A file with no Name element yields null here, which becomes an empty string.
            var profile = new WheelbaseProfile { Name = name ?? string.Empty, IsSimple = isSimple };
            // Pairs are applied in file order.
            foreach (var setting in settings)
            {
                profile.SetSetting(setting.Key, setting.Val);
            }
            foreach (var setting in simpleUISettings)
            {
                profile.SetSimpleUISetting(setting.Key, setting.Val);
            }
            // Cleared after all the setters have run, so the new profile starts out unmodified
            // whatever those setters do to Dirty.
            profile.Dirty = false;
            return profile;
        }

        /// <summary>
        /// Gives a profile without a guid a new one, and then writes it back to path if one is given.
        /// </summary>
        public bool ValidateValues(string path = null)
        {
            if (guid != Guid.Empty) return true;

            guid = Guid.NewGuid();
            if (path != null)
            {
                // The file is rewritten so the new guid survives; without a path the guid exists
                // only in memory. The method always returns true.
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }
            return true;
        }
    }
}
