using System;
using System.Xml.Serialization;
using QuavaVex.Services;
using QuavaVex.SimSportsDevices.Devices.Shifter;
using UnityEngine;

namespace Race_Hub_Scripts.SimSportsDevices.XML.Shifter
{
    /// <summary>
    /// A shifter profile as saved to XML: its input mode. The shifter twin of
    /// SimSportsHandbrakeProfileXML.
    /// </summary>
    [Serializable]
    [XmlRoot("RaceHubShifterProfile")]
    public class SimSportsShifterProfileXML : ISimSportsDeviceProfileXML
    {
        [XmlElement("inputMode")] public ShifterInputModes inputMode;

        public string DefaultFileName { get; }

        public Type ProfileType => GetType();

        public Guid guid { get; set; }
        public string RaceHubVersion { get; set; }

        public void SetSettingsFromShifter(SimSportsShifter shifter)
        {
            RaceHubVersion = Application.version;
            inputMode = shifter.InputMode;
        }

        /// <summary>
        /// Gives a profile without a GUID a new one and then saves it to path, when given.
        /// </summary>
        public bool ValidateValues(string path = null)
        {
            if (guid != Guid.Empty)
                return true;

            guid = Guid.NewGuid();
            if (path != null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }

            return true;
        }
    }
}
