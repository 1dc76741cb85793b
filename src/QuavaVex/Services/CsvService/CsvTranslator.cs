/*
 * Builds a list of placed PCB components for a hardware id from two kinds of text asset: a
 * semicolon-separated bill of materials and space-separated pick-and-place files. GetBomObjects
 * picks the file set, BomDataToList maps BOM rows to an item type plus designator through the
 * configured translations, and PickDataToList joins pick rows to those designators to add position
 * and rotation. The serialized per-device lists are copied into static lists on deserialization,
 * so the static lookup has data only after Unity has deserialized an instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using TmpBoard;
using UnityEngine;

namespace QuavaVex.Services.CsvService
{
    [Serializable]
    public class PcbCsvFilesWithId<T> where T : Enum
    {
        public T HardwareId;
        public PcbCsvFiles files;
    }

    [Serializable]
    public class PcbCsvFiles
    {
        public TextAsset BomFile;
        public List<TextAsset> PickerFiles;
        /// <summary>
        /// Maps a BOM column-3 value to the item type it becomes; rows whose value has no entry are
        /// dropped, and for duplicate keys the first entry wins.
        /// </summary>
        public List<SerializableKeyValuePair<string, BomObjectItemType>> BomTranslations;
    }

    [Serializable]
    public class BomObject
    {
        public BomObjectItemType type;
        public string id;
        public float xCoord;
        public float yCoord;
        public int rotation;
    }
    
    public class PcbCsvTranslator : SingletonMonoBehaviour<PcbCsvTranslator>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<PcbCsvFilesWithId<SimSportsWheelHardwareId>> steeringWheelAssets;
        [SerializeField] private List<PcbCsvFilesWithId<SimSportsPedalHardwareId>> pedalAssets;

        private static List<PcbCsvFilesWithId<SimSportsWheelHardwareId>> staticSteeringWheelAssets;
        private static List<PcbCsvFilesWithId<SimSportsPedalHardwareId>> staticPedalAssets;

        /// <summary>
        /// Inspector button that runs the lookup for TrueForce and discards the result, then
        /// instantiates a copy of a new GameObject as a child of this object.
        /// </summary>
        [ButtonMethod(ButtonMethodDrawOrder.BeforeInspector)]
        private void GetBomObjects()
        {
            GetBomObjects(SimSportsWheelHardwareId.TrueForce);
            Instantiate(new GameObject(), Vector3.zero, Quaternion.identity, gameObject.transform);
        }

        public static List<BomObject> GetBomObjects<T>(T HardwareId) where T : Enum
        {
            PcbCsvFiles pcbCsvFiles;

            // Only wheel ids have a lookup; any other enum type gets an empty PcbCsvFiles. The
            // cast goes through object because a generic T cannot be cast straight to a concrete
            // enum. First throws InvalidOperationException when no entry has the id.
            if (typeof(T) == typeof(SimSportsWheelHardwareId))
            {
                pcbCsvFiles = staticSteeringWheelAssets.First(x =>
                    x.HardwareId.Equals((SimSportsWheelHardwareId)(object)HardwareId)).files;
            }
            else
            {
                pcbCsvFiles = new PcbCsvFiles();
            }

            var bomDataList = BomDataToList(pcbCsvFiles.BomFile, pcbCsvFiles.BomTranslations);

            var pickDataList = PickDataToList(pcbCsvFiles.PickerFiles, bomDataList);

            return pickDataList;
        }

        private static List<SerializableKeyValuePair<BomObjectItemType, string>> BomDataToList(TextAsset bomFile, List<SerializableKeyValuePair<string, BomObjectItemType>> bomTranslations)
        {
            var csvOptions = new Csv.CsvOptions
            {
                Separator = ';',
                HeaderMode = Csv.HeaderMode.HeaderAbsent
            };

            var components = new List<SerializableKeyValuePair<BomObjectItemType, string>>();

            foreach (var element in Csv.CsvReader.ReadFromText(bomFile.ToString(), csvOptions))
            {
                // Column 3 is looked up in the translations and column 2, the designator, is kept
                // with the resulting type; with no header mode every line is matched.
                var translationObject = bomTranslations.FirstOrDefault(x => x.Key == element[3]);
                if (translationObject != null)
                {
                    components.Add(new SerializableKeyValuePair<BomObjectItemType, string>(translationObject.Val, element[2]));
                }
            }

            return components;
        }
        
        private static List<BomObject> PickDataToList(List<TextAsset> pickerFiles, List<SerializableKeyValuePair<BomObjectItemType, string>> bomDataList)
        {
            var csvOptions = new Csv.CsvOptions
            {
                Separator = ' ',
                HeaderMode = Csv.HeaderMode.HeaderAbsent
            };

            var componentList = new List<BomObject>();

            var fullString = string.Empty;
            // Files are joined with nothing between them, so each must end with a line break or
            // its last row runs into the next file's first row.
            foreach (var file in pickerFiles)
            {
                fullString += file.text;
            }

            foreach (var element in Csv.CsvReader.ReadFromText(fullString, csvOptions))
            {
                // A pick row is kept only when its column 0 equals a designator from the BOM; the
                // first BOM entry with that designator decides the type.
                var translationObject = bomDataList.FirstOrDefault(x => x.Val == element[0]);
                if (translationObject != null)
                {
                    componentList.Add(new BomObject
                    {
                        type = translationObject.Key,
                        id = translationObject.Val,
                        xCoord = float.Parse(element[1], CultureInfo.InvariantCulture),
                        yCoord = float.Parse(element[2], CultureInfo.InvariantCulture),
                        rotation = float.Parse(element[3], CultureInfo.InvariantCulture) < 0
                            ? (int)float.Parse(element[3], CultureInfo.InvariantCulture) + 360 
                            : (int)float.Parse(element[3], CultureInfo.InvariantCulture)
                    });
                }
            }

            return componentList;
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // Fresh static lists are built on every deserialization, so the static lookup sees the
            // entries of the instance deserialized last.
            staticSteeringWheelAssets = new List<PcbCsvFilesWithId<SimSportsWheelHardwareId>>();
            staticSteeringWheelAssets.AddRange(steeringWheelAssets);

            staticPedalAssets = new List<PcbCsvFilesWithId<SimSportsPedalHardwareId>>();
            staticPedalAssets.AddRange(pedalAssets);
        }
    }
}
