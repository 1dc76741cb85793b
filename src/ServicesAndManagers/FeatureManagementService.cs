using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Utils;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

namespace ServicesAndManagers
{
    // Add Feature Management Enums to the inspector in the form of a Key Value Pair. This will allow us
    // to enable or disable certain features as needed without terminating a build or issuing a hotfix
    // As of creation of this manager, assign all features to bool True in the inspector, and then make
    // modifications as necessary as needed. Use FeatureManagementService.GetSetting to retrieve their value
    public class FeatureManagementService : SingletonMonoBehaviour<FeatureManagementService>, ISerializationCallbackReceiver 
    {
        private readonly Dictionary<RaceHubFeatureType, bool> _dictionary = new Dictionary<RaceHubFeatureType, bool>();

        [SerializeField] 
        private List<SerializableKeyValuePair<RaceHubFeatureType, bool> > raceHubFeatures = new List<SerializableKeyValuePair<RaceHubFeatureType, bool>>();

        private void Awake() {
            // Add inspector serialized values to the dictionary object
            DictionaryUtil.AddSerializableKeyValueListToDict(raceHubFeatures, _dictionary);
            
            // Assert that all values of Enum are present in dictionary, fix if needed
            DictionaryUtil.PopulateMissingEnumEntriesWithDefault(_dictionary);
        }
        
        // Add all the feature Enums to our serializable internal KVP list before being serialized
        public void OnBeforeSerialize() {
            // Runs on every serialization, so new enum values show up in the inspector list set to
            // true. Existing entries keep their values.
            foreach (RaceHubFeatureType featureType in System.Enum.GetValues(typeof(RaceHubFeatureType)))
            {
                // Check if the enum value already exists in the list
                bool valueExists = raceHubFeatures.Any(feature => feature.Key == featureType);
                if (!valueExists)
                {
                    raceHubFeatures.Add(new SerializableKeyValuePair<RaceHubFeatureType, bool>(featureType, true));
                }
            }
        }
        
        public void OnAfterDeserialize() {}

        // Retrieve setting from Dict
        public static bool GetSetting(RaceHubFeatureType setting) {
            // Throws if called before Awake has filled the dictionary or if no instance exists.
            return SingletonMonoBehaviour<FeatureManagementService>.Instance._dictionary[setting];
        }
    }
}
