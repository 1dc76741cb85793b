using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Assets.Race_Hub_Scripts.Services.SimData;
using IniParser;
using IniParser.Model;
using QuavaVex.Services;

namespace UGTManager.RaceHub.SimData.SimClasses.AcdFile
{
    /// <summary>
    /// Reads a car's data from the running game's install folder, in the unpacked form the game
    /// also loads: the ini and lut files of content\cars\&lt;model&gt;\data\. A car whose data is
    /// only in its packed data.acd archive gives empty data, and the callers fall back to the
    /// shared memory's values.
    /// </summary>
    public static class AcdMain
    {
        public enum Axle
        {
            Front,
            Rear
        }

        /// <summary>
        /// A tyre's temperatures in °C, rising from min to max: grip peaks between lowOptimal and
        /// highOptimal, with optimal in the middle.
        /// </summary>
        public class OptimalWindow
        {
            public float min;
            public float lowOptimal;
            public float optimal;
            public float highOptimal;
            public float max;
        }

        public class TireData
        {
            public OptimalWindow optimalTemperature;
        }

        public class CarData
        {
            public string carScreenName = "";
            public string carShortName = "";
            public float MaxFuel;
        }

        public class AcdCarData
        {
            public CarData carData = new CarData();
            public int gearMax;

            /// <summary>
            /// For KeyShort.TC and KeyShort.ABS: the slip ratio of each level, as the shared
            /// memory reports it, to the level number the game shows.
            /// </summary>
            public Dictionary<KeyShort, Dictionary<decimal, int>> TcAbsDict = new Dictionary<KeyShort, Dictionary<decimal, int>>();

            /// <summary>
            /// Per axle, the tyre compounds by their short name, as the shared memory names the
            /// compound in use.
            /// </summary>
            public Dictionary<Axle, Dictionary<string, TireData>> TireDataDict = new Dictionary<Axle, Dictionary<string, TireData>>
            {
                { Axle.Front, new Dictionary<string, TireData>() },
                { Axle.Rear, new Dictionary<string, TireData>() }
            };
        }

        private static readonly Regex tyreSection = new Regex(@"^(FRONT|REAR)(_\d+)?$");

        /// <summary>
        /// The data of the car model (its folder name) from the running game's install folder;
        /// what cannot be found or read stays empty.
        /// </summary>
        public static AcdCarData GetAcdCarData(string carModel)
        {
            AcdCarData carData = new AcdCarData();
            string gameFolder = SimConnect.GameFolder;
            if (gameFolder == null)
            {
                return carData;
            }
            string dataFolder = Path.Combine(gameFolder, "content", "cars", carModel, "data");
            if (!Directory.Exists(dataFolder))
            {
                return carData;
            }

            try
            {
                IniData car = ReadIni(dataFolder, "car.ini");
                carData.carData.carScreenName = Value(car, "INFO", "SCREEN_NAME") ?? "";
                carData.carData.carShortName = Value(car, "INFO", "SHORT_NAME") ?? "";
                carData.carData.MaxFuel = ToFloat(Value(car, "FUEL", "MAX_FUEL"));
                carData.gearMax = (int)ToFloat(Value(ReadIni(dataFolder, "drivetrain.ini"), "GEARS", "COUNT"));

                IniData electronics = ReadIni(dataFolder, "electronics.ini");
                carData.TcAbsDict[KeyShort.TC] = ReadLevels(dataFolder, electronics, "TRACTION_CONTROL");
                carData.TcAbsDict[KeyShort.ABS] = ReadLevels(dataFolder, electronics, "ABS");

                IniData tyres = ReadIni(dataFolder, "tyres.ini");
                foreach (SectionData section in tyres.Sections)
                {
                    Match match = tyreSection.Match(section.SectionName);
                    string shortName = Value(tyres, section.SectionName, "SHORT_NAME");
                    if (!match.Success || shortName == null)
                    {
                        continue;
                    }
                    Axle axle = match.Groups[1].Value == "FRONT" ? Axle.Front : Axle.Rear;
                    string curve = Value(tyres, "THERMAL_" + section.SectionName, "PERFORMANCE_CURVE");
                    carData.TireDataDict[axle][shortName] = new TireData
                    {
                        optimalTemperature = curve == null ? null : GetOptimalWindow(ReadLut(dataFolder, curve))
                    };
                }
            }
            catch (Exception ex)
            {
                ErrorInformer.AddException(ex);
            }
            return carData;
        }

        /// <summary>
        /// An empty IniData when the file is missing. The game's files repeat keys and hold lines
        /// that are no key, which the parser skips.
        /// </summary>
        private static IniData ReadIni(string folder, string file)
        {
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
            {
                return new IniData();
            }
            FileIniDataParser parser = new FileIniDataParser();
            parser.Parser.Configuration.AllowDuplicateKeys = true;
            parser.Parser.Configuration.AllowDuplicateSections = true;
            parser.Parser.Configuration.SkipInvalidLines = true;
            return parser.ReadFile(path);
        }

        /// <summary>
        /// The key's value without the comment the game's files put after it; null when missing.
        /// </summary>
        private static string Value(IniData ini, string section, string key)
        {
            return ini.Sections[section]?[key]?.Split(';')[0].Trim();
        }

        /// <summary>
        /// A lut file: one "key|value" pair a line.
        /// </summary>
        private static List<KeyValuePair<float, float>> ReadLut(string folder, string file)
        {
            var pairs = new List<KeyValuePair<float, float>>();
            string path = Path.Combine(folder, file);
            if (!File.Exists(path))
            {
                return pairs;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(';')[0].Split('|');
                if (parts.Length == 2)
                {
                    pairs.Add(new KeyValuePair<float, float>(ToFloat(parts[0]), ToFloat(parts[1])));
                }
            }
            return pairs;
        }

        /// <summary>
        /// The levels of an aid whose section names its lut of level|slip ratio; none when the car
        /// has not got the aid.
        /// </summary>
        private static Dictionary<decimal, int> ReadLevels(string folder, IniData electronics, string aid)
        {
            var levels = new Dictionary<decimal, int>();
            string curve = Value(electronics, aid, "CURVE");
            if (Value(electronics, aid, "PRESENT") == "0" || curve == null)
            {
                return levels;
            }
            foreach (KeyValuePair<float, float> level in ReadLut(folder, curve))
            {
                levels[Convert.ToDecimal(level.Value)] = (int)level.Key;
            }
            return levels;
        }

        /// <summary>
        /// From a tyre's performance curve of temperature|grip: the window spans the curve, its
        /// optimal part the temperatures of the highest grip.
        /// </summary>
        private static OptimalWindow GetOptimalWindow(List<KeyValuePair<float, float>> curve)
        {
            if (curve.Count == 0)
            {
                return null;
            }
            float peak = float.MinValue;
            foreach (KeyValuePair<float, float> point in curve)
            {
                peak = Math.Max(peak, point.Value);
            }
            OptimalWindow window = new OptimalWindow { min = curve[0].Key, max = curve[curve.Count - 1].Key };
            window.lowOptimal = curve.Find(point => point.Value >= peak).Key;
            window.highOptimal = curve.FindLast(point => point.Value >= peak).Key;
            window.optimal = (window.lowOptimal + window.highOptimal) / 2;
            return window;
        }

        private static float ToFloat(string value)
        {
            float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result);
            return result;
        }
    }
}
