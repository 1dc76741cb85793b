/*
 * XML data types for pedal profiles. PedalAxisXML holds one axis's deadzone percentages, and
 * PedalMapDataXML holds a response curve as position/value pairs. SimSportsPedalProfileXML
 * combines three axes and three curves with device identity. A profile is built from a device
 * through SetSettingsFromPedal or deserialized through the parameterless constructors;
 * ValidateValues then fills a missing guid and curves, builds DictPedalMapData and writes the file
 * back if anything was filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using AwesomeCharts;
using Mediators.Pedals;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.XML.Pedals
{
    [Serializable]
    public class PedalAxisXML
    {
        [XmlElement("DeadzoneMinimum")] public int deadzoneMinimum;
        [XmlElement("DeadzoneMaximum")] public int deadzoneMaximum;

        public PedalAxisXML() { }

        /// <summary>
        /// Stores the pin's deadzone minimum and maximum percentages as read at construction.
        /// </summary>
        public PedalAxisXML(AnalogPin pedalPin)
        {
            deadzoneMinimum = pedalPin.DeadzoneMinPercent;
            deadzoneMaximum = pedalPin.DeadzoneMaxPercent;
        }
    }

    /// <summary>
    /// Pedal map data and a enum for the type of curve editor used to create this data.
    /// </summary>
    [Serializable]
    public class PedalMapDataXML
    {
        /// <summary>
        /// Use last curve editor type to load pedal curve on startup
        /// </summary>
        [XmlElement("PedalMapGraphEditor")] public PedalMapGraphEditorType pedalMapGraphEditorType;

        /// <summary>
        /// XmlElement on a list writes each pair as its own PedalMapData element, with no wrapper.
        /// The initializer gives deserialization an empty list to append to.
        /// </summary>
        [XmlElement("PedalMapData")]
        public List<SerializableKeyValuePair<float, float>> pedalMapData =
            new List<SerializableKeyValuePair<float, float>>();

        public PedalMapDataXML()
        {
        }

        /// <summary>
        /// Maps each entry's Position to Key and its Value to Val, so the pairs share nothing with
        /// the source list. The entries must be non-null, and pedalMapGraphEditorType keeps its
        /// default enum value.
        /// </summary>
        public PedalMapDataXML(List<LineEntry> entries)
        {
            foreach (var entry in entries)
            {
                pedalMapData.Add(new SerializableKeyValuePair<float, float>
                {
                    Key = entry.Position,
                    Val = entry.Value
                });
            }
        }

        /// <summary>
        /// Reverses the mapping into a new list on every call; a pair with Key 0.5 and Val 0.25
        /// becomes LineEntry(0.5, 0.25).
        /// </summary>
        public List<LineEntry> GetLineEntries()
        {
            return pedalMapData
                .Select(entry => new LineEntry(entry.Key, entry.Val))
                .ToList();
        }
    }

    [Serializable]
    [XmlRoot("RaceHubPedalProfile")]
    public class SimSportsPedalProfileXML : ISimSportsDeviceProfileXMLWithClass
    {
        [XmlElement("Throttle")] public PedalAxisXML throttle;
        [XmlElement("Brake")] public PedalAxisXML brake;
        [XmlElement("Clutch")] public PedalAxisXML clutch;
        [XmlElement("PedalMapsUIDataThrottle")] public PedalMapDataXML throttleMapData;
        [XmlElement("PedalMapsUIDataBrake")] public PedalMapDataXML brakeMapData;
        [XmlElement("PedalMapsUIDataClutch")] public PedalMapDataXML clutchMapData;
        [XmlElement("PedalMapToggle")] public bool pedalMapToggleState;
        /// <summary>
        /// Not serialized; null until the first ValidateValues call, which rebuilds it from the
        /// three map fields.
        /// </summary>
        [XmlIgnore] public Dictionary<PedalPin, PedalMapDataXML> DictPedalMapData;

        /// <summary>
        /// Get-only, so the XML serializer skips it; only the device constructor sets it.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => GetType();

        [XmlElement("PedalClass")] public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        /// <summary>
        /// An empty value, as when the element is absent, is replaced by ValidateValues.
        /// </summary>
        public Guid guid { get; set; }
        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Stays UInt16.MaxValue when the element is absent, because the field initializer runs
        /// before deserialization fills fields.
        /// </summary>
        [XmlElement("BrakeCalibrationMax")] public UInt16 brakeCalibrationMax = UInt16.MaxValue;


        public SimSportsPedalProfileXML()
        {
        }

        public SimSportsPedalProfileXML(SimSportsPedal pedals)
        {
            DefaultFileName = pedals.GetDeviceName() + " Profile";
            guid = Guid.NewGuid();
            SetSettingsFromPedal(pedals);
        }

        /// <summary>
        /// Copies identity, the application version, the firmware version and all three pins. The
        /// brake pin supplies brakeCalibrationMax, and the single toggle state comes from the
        /// throttle pin.
        /// </summary>
        public void SetSettingsFromPedal(SimSportsPedal pedals)
        {
            DeviceClass = pedals.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = pedals.GetDeviceIdentifier().DeviceManufacturer;

            RaceHubVersion = Application.version;

            // Version is enum or date, depending on the pedal.
            if (pedals.FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                // The exact type comparison means a subclass of either firmware version type
                // leaves FirmwareVersion unchanged; the device's FirmwareVersion must be non-null.
                FirmwareVersion = ((DateBasedFirmwareVersion) pedals.FirmwareVersion).Date.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (pedals.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                FirmwareVersion = ((VersionBasedFirmwareVersion) pedals.FirmwareVersion).Version.ToString();
            }

            var analogSettings = pedals.analogSettings;

            // Pins are indexed by the PedalPin enum value, so the pin array order must follow that
            // enum.
            AnalogPin throttlePin = analogSettings.AnalogPins[(int) PedalPin.Throttle];
            AnalogPin brakePin = analogSettings.AnalogPins[(int) PedalPin.Brake];
            AnalogPin clutchPin = analogSettings.AnalogPins[(int) PedalPin.Clutch];

            throttle = new PedalAxisXML(throttlePin);
            brake = new PedalAxisXML(brakePin);
            clutch = new PedalAxisXML(clutchPin);
            brakeCalibrationMax = (ushort) brakePin.CalibrationMax;
            pedalMapToggleState = throttlePin.ResponseCurveActive;
            // Each map copies its pin's current response curve entries into new pairs.
            throttleMapData = new PedalMapDataXML(throttlePin.responseCurveUiData);
            brakeMapData = new PedalMapDataXML(brakePin.responseCurveUiData);
            clutchMapData = new PedalMapDataXML(clutchPin.responseCurveUiData);
        }


        /// <summary>
        /// Needed in older profiles where the UUID was introduced. Generate a new UUID if it doesn't exist.
        /// </summary>
        /// <param name="path">(Optional) Path with filename to export</param>
        /// <returns></returns>
        public bool ValidateValues(string path = null)
        {
            // An empty guid is replaced, which marks the profile as changed and sets the
            // manufacturer to a fixed enum value.
            var updated = false;
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
                updated = true;
                DeviceManufacturer = SimDeviceManufacturer.Calvelin;
            }

            if (SetMapDataIfNull())
            {
                updated = true;
            }

            // Holds the current field references, so replacing a map field later is not seen until
            // the next call.
            DictPedalMapData = new Dictionary<PedalPin, PedalMapDataXML>
            {
                {PedalPin.Throttle, throttleMapData},
                {PedalPin.Brake, brakeMapData},
                {PedalPin.Clutch, clutchMapData}
            };

            // Until 4.14, we did not validate the map data.
            //    this function is run on start, so we just can persist the not set data.

            if (updated && path != null)
            {
                // Writes only when something was filled and a path is given, stamping the version
                // first. The method returns true in every case.
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }

            return true;
        }

        /// <summary>
        /// Set default pedal map data if none is present
        /// </summary>
        private bool SetMapDataIfNull()
        {
            // Each null map gets its own list built from the default response curve. If only
            // throttle data was present, brake and clutch are filled and the result is true.
            bool updated = false;

            if (throttleMapData == null)
            {
                var defaultXml = AnalogPin.DefaultResponseCurveEntries;
                throttleMapData = new PedalMapDataXML(defaultXml);
                updated = true;
            }

            if (brakeMapData == null)
            {
                var defaultXml = AnalogPin.DefaultResponseCurveEntries;
                brakeMapData = new PedalMapDataXML(defaultXml);
                updated = true;
            }

            if (clutchMapData == null)
            {
                var defaultXml = AnalogPin.DefaultResponseCurveEntries;
                clutchMapData = new PedalMapDataXML(defaultXml);
                updated = true;
            }

            return updated;
        }
    }
}
