/*
 * XML profile for a handbrake, laid out like the pedal profile. The device constructor names the
 * profile, creates a guid and copies settings from the handbrake; the parameterless constructor
 * serves the XML serializer. DictPedalMapData stays null until ValidateValues runs. That method
 * also fills a missing guid and missing map data, and writes the file back to the given path when
 * it filled anything. Only the throttle channel is read from the device.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.SimSportsDevices.Devices.Handbrake;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using Mediators.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.XML.Handbrake
{
    [Serializable]
    [XmlRoot("RaceHubHandbrakeProfile")]
    public class SimSportsHandbrakeProfileXML : ISimSportsDeviceProfileXMLWithClass
    {
        [XmlElement("Throttle")] public PedalAxisXML throttle;
        /// <summary>
        /// SetSettingsFromHandbrake never sets the brake and clutch axes; they hold only what was
        /// deserialized.
        /// </summary>
        [XmlElement("Brake")] public PedalAxisXML brake;
        [XmlElement("Clutch")] public PedalAxisXML clutch;
        [XmlElement("PedalMapsUIDataThrottle")] public PedalMapDataXML throttleMapData;
        [XmlElement("PedalMapsUIDataBrake")] public PedalMapDataXML brakeMapData;
        [XmlElement("PedalMapsUIDataClutch")] public PedalMapDataXML clutchMapData;
        [XmlElement("PedalMapToggle")] public bool pedalMapToggleState;
        [XmlElement("inputMode")] public HandbrakeInputModes inputMode;

        /// <summary>
        /// Get-only, so the XML serializer skips it; only the device constructor sets it, and it
        /// stays null on loaded profiles.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => GetType();

        [XmlElement("HandbrakeClass")] public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public Guid guid { get; set; }
        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Deprecated, here only for backwards compatibility
        /// </summary>
        [XmlElement("BrakeCalibrationMax")] public UInt16 brakeCalibrationMax = UInt16.MaxValue;
        /// <summary>
        /// Not serialized; rebuilt from the three map fields on each ValidateValues call.
        /// </summary>
        [XmlIgnore] public Dictionary<PedalPin, PedalMapDataXML> DictPedalMapData;


        public SimSportsHandbrakeProfileXML()
        {
        }

        public SimSportsHandbrakeProfileXML(SimSportsHandbrake handbrake)
        {
            DefaultFileName = handbrake.GetDeviceName() + " Profile";
            guid = Guid.NewGuid();
            SetSettingsFromHandbrake(handbrake);
        }

        /// <summary>
        /// Copies identity, the application version, the firmware version and the throttle channel
        /// from the device. Calling it on an existing profile refreshes those fields in place.
        /// </summary>
        public void SetSettingsFromHandbrake(SimSportsHandbrake handbrake)
        {
            DeviceClass = handbrake.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = handbrake.GetDeviceIdentifier().DeviceManufacturer;

            RaceHubVersion = Application.version;

            // Version is enum or date, depending on the pedal.
            if (handbrake.FirmwareVersion.GetType() == typeof(DateBasedFirmwareVersion))
            {
                // The type checks are exact: a subclass of either firmware version type matches
                // neither branch, and FirmwareVersion keeps its prior value. The device's
                // FirmwareVersion must be non-null.
                FirmwareVersion = ((DateBasedFirmwareVersion) handbrake.FirmwareVersion).Date.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (handbrake.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
            {
                FirmwareVersion = ((VersionBasedFirmwareVersion) handbrake.FirmwareVersion).Version.ToString();
            }

            var analogSettings = handbrake.analogSettings;
            // Pins are indexed by the PedalPin enum value; only the throttle pin is read, and its
            // calibration maximum goes into brakeCalibrationMax.
            AnalogPin throttlePin = analogSettings.AnalogPins[(int) PedalPin.Throttle];

            throttle = new PedalAxisXML(throttlePin);
            brakeCalibrationMax = (ushort) throttlePin.CalibrationMax;
            pedalMapToggleState = throttlePin.ResponseCurveActive;
            inputMode = handbrake.InputMode;
            throttleMapData = new PedalMapDataXML(throttlePin.responseCurveUiData);
        }


        /// <summary>
        /// Needed in older profiles where the UUID was introduced. Generate a new UUID if it doesn't exist.
        /// </summary>
        /// <param name="path">(Optional) Path with filename to export</param>
        /// <returns></returns>
        public bool ValidateValues(string path = null)
        {
            // An empty guid is replaced, which also counts as a change and sets the manufacturer
            // to a fixed enum value.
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

            // Built from the current field references, so replacing a field later is not reflected
            // until the next call.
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
                // just before export. The method returns true in every case.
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
            // Fills each null map with the default response curve and reports whether any was
            // filled. For a file holding only throttle data, brake and clutch are filled and the
            // result is true.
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
