using System;
using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using QuavaVex.Utility.XML.Handbrake;
using QuavaVex.Utility.XML.Pedals;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.XML;
using Race_Hub_Scripts.SimSportsDevices.XML.Handbrake;
using Race_Hub_Scripts.SimSportsDevices.XML.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML.Shifter;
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
        /// as the scene holds them) and the pedal, handbrake and shifter profile managers, which
        /// import the stored profiles and hold the shipped default profile of the Forte pedals, the
        /// Forte handbrake and the stand-in shifter.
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

            // The scene keeps the default profiles' guids, so they stay the same across starts.
            var guid = Guid.Parse("5f0c7b3e-8c1d-4f57-9b7e-2a6f1d4c9e01");
            AddProfileManager<PedalProfileManager>(new[]
            {
                new PedalDefaultProfileXmlContainer
                {
                    Identifier = new SimSportsPedalIdentifier(SimDeviceType.Pedal, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, SimSportsPedalHardwareId.Forte),
                    ProfileXML = new SimSportsPedalProfileXML { guid = guid, DeviceClass = SimDeviceClass.Forte, throttle = new PedalAxisXML(), brake = new PedalAxisXML(), clutch = new PedalAxisXML() },
                    guidStr = guid.ToString()
                }
            });
            var handbrakeGuid = Guid.Parse("0b6f2d8e-3c5a-4e1f-a7d9-6e2c8b4f1a02");
            AddProfileManager<HandbrakeProfileManager>(new[]
            {
                new HandbrakeDefaultProfileXmlContainer
                {
                    Identifier = new SimSportsDeviceIdentifier(SimDeviceType.Handbrake, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin),
                    ProfileXML = new SimSportsHandbrakeProfileXML { guid = handbrakeGuid, DeviceClass = SimDeviceClass.Forte, throttle = new PedalAxisXML() },
                    guidStr = handbrakeGuid.ToString()
                }
            });
            var shifterGuid = Guid.Parse("8d3e1f6a-2b7c-4d90-b5e8-1c4a7f2e9d03");
            AddProfileManager<ShifterProfileManager>(new[]
            {
                new ShifterDefaultProfileXmlContainer
                {
                    Identifier = new SimSportsDeviceIdentifier(SimDeviceType.GearShifter, SimDeviceClass.None, SimDeviceManufacturer.Calvelin),
                    ProfileXML = new SimSportsShifterProfileXML { guid = shifterGuid },
                    guidStr = shifterGuid.ToString()
                }
            });
        }

        /// <summary>A profile manager that imports the stored profiles at start and holds the given shipped defaults.</summary>
        private static void AddProfileManager<T>(object defaultProfiles) where T : Component
        {
            var manager = AddObject<T>(typeof(T).Name);
            Set(manager, "_autoImport", true);
            Set(manager, "_defaultProfiles", defaultProfiles);
        }
    }
}
