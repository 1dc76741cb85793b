/*
 * Copies a wheel's settings into plain fields and arrays that XmlSerializer can write, and holds
 * them when the file is read back. The constructor that takes a wheel gives the profile a new guid
 * and file name, then calls SetSettingsFromSteeringWheel. The parameterless constructor is what
 * the serializer uses, so the field defaults below stay for any element a file lacks. Each array
 * follows the order of the matching HIO_Device list, so index i points to the same encoder, button
 * or LED as the device's list. ValidateValues repairs a loaded profile that has no guid.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using QuavaVex.Services.SteeringWheel;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.Devices.Wheel;
using UnityEngine;
using AbsoluteEncoderMode = Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode;

namespace Race_Hub_Scripts.SimSportsDevices.XML.SteeringWheel
{
    /// <summary>
    /// A wheel's settings as saved to and read from XML: modes, bite points and every LED colour.
    /// SimSportsSteeringWheel.ApplyProfile sends it to the wheel.
    /// </summary>
    [Serializable]
    [XmlRoot("RaceHubSteeringWheelProfile")]
    public class SimSportsSteeringWheelProfileXML : ISimSportsDeviceProfileXMLWithClass
    {
        [XmlElement("RotaryModes")] public AbsoluteEncoderMode[] rotaryModes = new AbsoluteEncoderMode[0];
        /// <summary>
        /// The rotary LED colours are split across three arrays of at most one entry each, for
        /// encoders 0, 1 and 2. A fourth or later encoder has no LED entry.
        /// </summary>
        [XmlElement("RotaryLeds0")] public PushButtonLedXML[] rotaryLeds0 = new PushButtonLedXML[0];
        [XmlElement("RotaryLeds1")] public PushButtonLedXML[] rotaryLeds1 = new PushButtonLedXML[0];
        [XmlElement("RotaryLeds2")] public PushButtonLedXML[] rotaryLeds2 = new PushButtonLedXML[0];
        [XmlElement("ClutchModeLeft")] public PaddleMode clutchModeLeft;
        [XmlElement("ClutchModeRight")] public PaddleMode clutchModeRight;
        /// <summary>
        /// 75 stays unless the wheel has exactly two clutches. The value is the raw bite point,
        /// BitePointRaw.
        /// </summary>
        [XmlElement("ClutchBitepointLeft")] public int clutchBitepointLeft = 75;
        [XmlElement("ClutchBitepointRight")] public int clutchBitepointRight = 75;
        [XmlElement("PitLimiterEnabled")] public bool pitLimiterEnabled = true;
        [XmlElement("ActiveOSPColor")] public LedColor activeOSPColor = new LedColor();
        [XmlElement("RpmLeds")] public RpmLedXML[] rpmLeds = new RpmLedXML[0];
        [XmlElement("RpmValuesAutoOverride")] public bool rpmValuesAutoOverride;
        [XmlElement("ShiftLightDropdownSetting")] public ShiftLightDropdownSettings shiftLightDropdownSetting;
        [XmlElement("SmoothTransitionMode")] public bool smoothTransitionMode;
        [XmlElement("OSPAudioVolume")] public float ospAudioVolume;
        [XmlElement("OSPMode")] public OSPModeType OSPMode;
        [XmlElement("PushButtonLeds")] public PushButtonLedXML[] pushButtonLeds = new PushButtonLedXML[0];
        [XmlElement("PushButtonInfos")] public PushButtonInfoXML[] pushButtonInfos = new PushButtonInfoXML[0];
        [XmlElement("SwitchLedsLeft")] public PushButtonLedXML[] switchLedsLeft = new PushButtonLedXML[0];
        [XmlElement("SwitchLedsRight")] public PushButtonLedXML[] switchLedsRight = new PushButtonLedXML[0];
        [XmlElement("RockerSwitchInfos")] public RockerSwitchInfoXML[] rockerSwitchInfos = new RockerSwitchInfoXML[0];

        /// <summary>
        /// It has a getter only, so XmlSerializer does not write it, and it is null after a file is
        /// loaded.
        /// </summary>
        public string DefaultFileName { get; }

        public Type ProfileType => GetType();

        /// <summary>
        /// Written under the element name WheelClass, not DeviceClass.
        /// </summary>
        [XmlElement("WheelClass")] public SimDeviceClass DeviceClass { get; set; }
        public SimDeviceManufacturer DeviceManufacturer { get; set; }
        public Guid guid { get; set; }
        public string RaceHubVersion { get; set; }
        public string FirmwareVersion { get; set; }

        public SimSportsSteeringWheelProfileXML()
        {
        }

        public SimSportsSteeringWheelProfileXML(SimSportsSteeringWheel steeringWheel)
        {
            // For a wheel named "X" this gives "X Profile", with no file extension.
            DefaultFileName = steeringWheel.GetDeviceName() + " Profile";
            guid = Guid.NewGuid();
            SetSettingsFromSteeringWheel(steeringWheel);
        }

        /// <summary>
        /// Overwrites every saved setting from the live wheel; guid and DefaultFileName stay.
        /// </summary>
        public void SetSettingsFromSteeringWheel(SimSportsSteeringWheel steeringWheel)
        {
            DeviceClass = steeringWheel.GetDeviceIdentifier().DeviceClass;
            DeviceManufacturer = steeringWheel.GetDeviceIdentifier().DeviceManufacturer;
            RaceHubVersion = Application.version;
            // The null-conditional leaves FirmwareVersion null when the wheel has no firmware
            // version.
            FirmwareVersion = steeringWheel.FirmwareVersion?.PresentableString;

            HIO_Device device = steeringWheel.HIODevice;
            rotaryModes = device.AbsoluteEncoders.Select(x => x.Mode).ToArray();
            // An encoder has only its default colour, so that colour fills both the active and
            // inactive slots.
            PushButtonLedXML[] rotaryLeds = device.AbsoluteEncoders.Select(x => LedXml(x.ColorDefault, x.ColorDefault)).ToArray();
            // Skip(n).Take(1) gives an empty array instead of throwing when there are fewer than
            // n+1 encoders.
            rotaryLeds0 = rotaryLeds.Skip(0).Take(1).ToArray();
            rotaryLeds1 = rotaryLeds.Skip(1).Take(1).ToArray();
            rotaryLeds2 = rotaryLeds.Skip(2).Take(1).ToArray();

            // With any other clutch count, the previous values, or the defaults of 75, are kept.
            // Index 0 is the left clutch and index 1 the right.
            if (device.Clutches.Count == 2)
            {
                clutchModeLeft = device.Clutches[0].Mode;
                clutchModeRight = device.Clutches[1].Mode;
                clutchBitepointLeft = device.Clutches[0].BitePointRaw;
                clutchBitepointRight = device.Clutches[1].BitePointRaw;
            }

            SteeringWheelLedDataHolder ledData = steeringWheel.LedDataHolder;
            pitLimiterEnabled = ledData.pitLimiterEnabled;
            activeOSPColor = new LedColor(ledData.ActiveOSPColor);
            rpmValuesAutoOverride = ledData.ProfileOverridesSimControl;
            shiftLightDropdownSetting = ledData.ShiftLightDropdownSetting;
            smoothTransitionMode = ledData.SmoothTransitionMode;
            ospAudioVolume = ledData.OSPAudioVolume;
            OSPMode = ledData.OspMode;

            // One entry per RPM LED, in device order, with its light and blink thresholds and both
            // colours.
            rpmLeds = device.LEDsRPM.Select(x => new RpmLedXML
            {
                activeLimit = x.ActiveLimit,
                blinkLimit = x.BlinkLimit,
                activeColor = new LedColor(x.ColorActive),
                blinkColor = new LedColor(x.ColorBlink)
            }).ToArray();

            // pushButtonLeds and pushButtonInfos both come from device.Buttons, so entry i in each
            // refers to the same button.
            pushButtonLeds = device.Buttons.Select(x => LedXml(x.ColorPressed, x.ColorDefault)).ToArray();
            pushButtonInfos = device.Buttons.Select(x => new PushButtonInfoXML { mode = x.Mode }).ToArray();

            // The first rocker switch's colours go to the left array and the second's to the
            // right. Colours of any further switch are dropped, while rockerSwitchInfos keeps a
            // mode for every switch.
            PushButtonLedXML[] switchLeds = device.RockerSwitches.Select(x => LedXml(x.ColorPressed, x.ColorDefault)).ToArray();
            switchLedsLeft = switchLeds.Skip(0).Take(1).ToArray();
            switchLedsRight = switchLeds.Skip(1).Take(1).ToArray();
            rockerSwitchInfos = device.RockerSwitches.Select(x => new RockerSwitchInfoXML { modeMinus = x.Mode }).ToArray();
        }

        /// <summary>
        /// A profile without a guid gets one; the file is rewritten only when a path is given.
        /// </summary>
        public bool ValidateValues(string path = null)
        {
            // A profile that already has a guid is left untouched, including its manufacturer.
            if (guid != Guid.Empty) return true;

            guid = Guid.NewGuid();
            // Only a guid-less profile gets its manufacturer forced to this fixed value.
            DeviceManufacturer = SimDeviceManufacturer.Calvelin;
            if (path != null)
            {
                RaceHubVersion = Application.version;
                // The file is rewritten so the new guid persists; otherwise each load would
                // generate a different one. The method always returns true.
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }

            return true;
        }

        /// <summary>
        /// Converts both engine colours to LedColor.
        /// </summary>
        private static PushButtonLedXML LedXml(Color active, Color inactive)
        {
            return new PushButtonLedXML { activeColor = new LedColor(active), inactiveColor = new LedColor(inactive) };
        }
    }
}
