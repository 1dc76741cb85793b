using System;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.Utility.XML.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UnityEngine;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// What a connecting device needs from the scene: the feature settings (every feature on,
        /// as the scene holds them) and the pedal profile manager, which imports the stored
        /// profiles and holds the shipped default profile of the Forte pedals.
        /// </summary>
        private static void BuildDevices(GameObject services, GameObject canvas)
        {
            var features = new GameObject("FeatureManagementService");
            features.SetActive(false);
            Set(Add<FeatureManagementService>(features), "raceHubFeatures", new List<SerializableKeyValuePair<RaceHubFeatureType, bool>>
            {
                new SerializableKeyValuePair<RaceHubFeatureType, bool>(RaceHubFeatureType.PedalAutocalibrationMode, true)
            });
            features.SetActive(true);

            var pedalProfiles = AddObject<PedalProfileManager>("PedalProfileManager");
            // The scene keeps the default profile's guid, so it stays the same across starts.
            var guid = Guid.Parse("5f0c7b3e-8c1d-4f57-9b7e-2a6f1d4c9e01");
            Set(pedalProfiles, "_autoImport", true);
            Set(pedalProfiles, "_defaultProfiles", new[]
            {
                new PedalDefaultProfileXmlContainer
                {
                    Identifier = new SimSportsPedalIdentifier(SimDeviceType.Pedal, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, SimSportsPedalHardwareId.Forte),
                    ProfileXML = new SimSportsPedalProfileXML { guid = guid, DeviceClass = SimDeviceClass.Forte, throttle = new PedalAxisXML(), brake = new PedalAxisXML(), clutch = new PedalAxisXML() },
                    guidStr = guid.ToString()
                }
            });
        }
    }
}
