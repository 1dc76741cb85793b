using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using IniParser;
using IniParser.Model;
using Microsoft.Win32;
using QuavaVex.Services;
using RaceHub.Helpers;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The games page's settings of each game: its install folder, whether it is shown though not
    /// found, whether its telemetry is enabled and whether its drive files are deleted. They are
    /// kept like the UDP settings, as an INI file in "Game_Config\" in the user data folder with
    /// one section per sim. A game not set up there is found in the Steam libraries.
    /// </summary>
    public static partial class GlobalData
    {
        private const string KeyPath = "path";
        private const string KeyShowAlways = "showAlways";
        private const string KeyEnabled = "enabled";
        private const string KeyAutoDelete = "autoDelete";
        private static readonly TimeSpan steamLibraryMaxAge = TimeSpan.FromSeconds(30);
        private static readonly object gameConfigLock = new object();
        private static Dictionary<string, string> steamLibraries;
        private static DateTime steamLibrariesRead;

        /// <summary>
        /// Each game's name, which is also its name in the Steam libraries, and the folder Steam
        /// installs it in where that differs from the name.
        /// </summary>
        private static readonly Dictionary<Sim_ID, (string Name, string SteamFolder)> games = new Dictionary<Sim_ID, (string, string)>
        {
            { Sim_ID.F12019, ("F1 2019", null) },
            { Sim_ID.F1_2019, ("F1 2019", null) },
            { Sim_ID.F1_2020, ("F1 2020", null) },
            { Sim_ID.F1_2021, ("F1 2021", null) },
            { Sim_ID.F1_2022, ("F1 22", null) },
            { Sim_ID.F1_2023, ("F1 23", null) },
            { Sim_ID.F1_2024, ("F1 24", null) },
            { Sim_ID.F1_2025, ("F1 25", null) },
            { Sim_ID.Dirt4, ("DiRT 4", null) },
            { Sim_ID.DirtR, ("DiRT Rally", null) },
            { Sim_ID.DR2, ("DiRT Rally 2.0", null) },
            { Sim_ID.GRID19, ("GRID", "GRID (2019)") },
            { Sim_ID.GridL, ("GRID Legends", null) },
            { Sim_ID.Grid2, ("GRID 2", null) },
            { Sim_ID.GridA, ("GRID Autosport", null) },
            { Sim_ID.KartK, ("KartKraft", null) },
            { Sim_ID.WF_2, ("Wreckfest 2", null) },
            { Sim_ID.WRC, ("EA SPORTS WRC", null) },
            { Sim_ID.WRC_G, ("WRC Generations", null) },
            { Sim_ID.Iracing, ("iRacing", null) },
            { Sim_ID.PMR, ("Project Motor Racing", null) },
            { Sim_ID.AC, ("Assetto Corsa", "assettocorsa") },
            { Sim_ID.ACC, ("Assetto Corsa Competizione", null) },
            { Sim_ID.ACEVO, ("Assetto Corsa EVO", null) },
            { Sim_ID.ACR, ("Assetto Corsa Rally", null) },
            { Sim_ID.AMS, ("Automobilista", null) },
            { Sim_ID.AMS_2, ("Automobilista 2", null) },
            { Sim_ID.FMS, ("Forza Motorsport", null) },
            { Sim_ID.FMS_7, ("Forza Motorsport 7", null) },
            { Sim_ID.iRace, ("iRacing", null) },
            { Sim_ID.LMU, ("Le Mans Ultimate", null) },
            { Sim_ID.pCARS, ("Project CARS", null) },
            { Sim_ID.pCARS_2, ("Project CARS 2", null) },
            { Sim_ID.pCARS_3, ("Project CARS 3", null) },
            { Sim_ID.R3E, ("RaceRoom Racing Experience", "raceroom racing experience") },
            { Sim_ID.RBR, ("Richard Burns Rally", null) },
            { Sim_ID.rF2, ("rFactor 2", null) },
            { Sim_ID.rFactor, ("rFactor", null) },
            { Sim_ID.rFactor_Demo, ("rFactor Demo", null) },
            { Sim_ID.rFactor_Steam, ("rFactor", null) },
            { Sim_ID.Rennsport, ("Rennsport", null) },
        };

        /// <summary>
        /// Whether a game's telemetry is enabled, and why when that is not plain.
        /// </summary>
        public struct ExtradataInfo
        {
            public is_enabled isEnabled;
            public StateReason enabledStateReason;
        }

        public static bool IsInitialized()
        {
            return initialized;
        }

        public static Dictionary<Sim_ID, string> GetSimDisplayNamesDictionary()
        {
            Dictionary<Sim_ID, string> names = new Dictionary<Sim_ID, string>();
            foreach (KeyValuePair<Sim_ID, (string Name, string SteamFolder)> game in games)
            {
                names[game.Key] = game.Value.Name;
            }
            return names;
        }

        /// <summary>
        /// The folder set for the game, else the one Steam installed it in, else empty; it ends in
        /// a separator.
        /// </summary>
        public static string GetSimInstallationPath(Sim_ID id)
        {
            string path = ReadGameSetting(id, KeyPath);
            return string.IsNullOrEmpty(path) ? FindSteamInstallationPath(id) ?? string.Empty : path;
        }

        /// <summary>
        /// True when the game's set folder exists or Steam has installed it.
        /// </summary>
        public static bool IsInstalled(Sim_ID id)
        {
            string path = ReadGameSetting(id, KeyPath);
            return (!string.IsNullOrEmpty(path) && Directory.Exists(path)) || FindSteamInstallationPath(id) != null;
        }

        /// <summary>
        /// Keeps the folder, with a separator at its end, and returns it; null, with nothing kept,
        /// for an empty path, a folder that does not exist or a sim that is no game.
        /// </summary>
        public static string SetSimInstallationPath(Sim_ID id, string path)
        {
            if (!games.ContainsKey(id) || string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            {
                return null;
            }
            path = Misc.AddDirSlash(path);
            WriteGameSetting(id, KeyPath, path);
            return path;
        }

        public static void RemoveSimInstallationPath(Sim_ID id)
        {
            WriteGameSetting(id, KeyPath, null);
        }

        public static bool GetShowAlways(Sim_ID id)
        {
            return ReadGameSetting(id, KeyShowAlways) == bool.TrueString;
        }

        public static void SetShowAlways(Sim_ID id, bool state)
        {
            WriteGameSetting(id, KeyShowAlways, state ? bool.TrueString : null);
        }

        /// <summary>
        /// Enabled or Disabled as last set. A game never set is Enabled when it needs no set-up
        /// (it is read from shared memory) and Info when the game has to be told to send UDP, with
        /// ConfigNotFound when there is no UDP configuration for it. NotAvailable for a sim that
        /// is no game.
        /// </summary>
        public static ExtradataInfo GetEnabledState(Sim_ID id)
        {
            ExtradataInfo info = new ExtradataInfo { isEnabled = is_enabled.NotAvailable, enabledStateReason = StateReason.None };
            if (!games.ContainsKey(id))
            {
                return info;
            }
            string enabled = ReadGameSetting(id, KeyEnabled);
            if (!string.IsNullOrEmpty(enabled))
            {
                info.isEnabled = enabled == bool.TrueString ? is_enabled.Enabled : is_enabled.Disabled;
            }
            else if (id > Sim_ID.StartOfUDPRange && id < Sim_ID.EndOfUDPRange)
            {
                info.isEnabled = is_enabled.Info;
                if (GetUDPinfo(id) == null)
                {
                    info.enabledStateReason = StateReason.ConfigNotFound;
                }
            }
            else
            {
                info.isEnabled = is_enabled.Enabled;
            }
            return info;
        }

        /// <summary>
        /// Keeps whether the game's telemetry is enabled and returns the state it now has; a sim
        /// that is no game stays NotAvailable.
        /// </summary>
        public static ExtradataInfo SetEnabledState(Sim_ID id, bool state)
        {
            if (games.ContainsKey(id))
            {
                WriteGameSetting(id, KeyEnabled, state.ToString());
            }
            return GetEnabledState(id);
        }

        /// <summary>
        /// Keeps whether the game's drive files are deleted on their own; Enabled or Disabled as
        /// set, NotAvailable for a sim that is no game.
        /// </summary>
        public static is_enabled SetAutoDeleteState(Sim_ID id, bool state)
        {
            if (!games.ContainsKey(id))
            {
                return is_enabled.NotAvailable;
            }
            WriteGameSetting(id, KeyAutoDelete, state.ToString());
            return GetAutoDeleteState(id);
        }

        /// <summary>
        /// Whether the game's drive files are deleted on their own: Disabled until set,
        /// NotAvailable for a sim that is no game.
        /// </summary>
        public static is_enabled GetAutoDeleteState(Sim_ID id)
        {
            if (!games.ContainsKey(id))
            {
                return is_enabled.NotAvailable;
            }
            return ReadGameSetting(id, KeyAutoDelete) == bool.TrueString ? is_enabled.Enabled : is_enabled.Disabled;
        }

        /// <summary>
        /// The port typed in, or -1 when the text is no port number.
        /// </summary>
        public static int PortInputValidate(string text)
        {
            return int.TryParse(text?.Trim(), out int port) && port > IPEndPoint.MinPort && port <= IPEndPoint.MaxPort ? port : -1;
        }

        public static List<UDPForwarding> GetUDPForwardingList(Sim_ID id)
        {
            return Forward.GetUDPForwardingList(id);
        }

        private static string GameConfigFilePath()
        {
            return QuavaVex.Services.SoftwareUpdate.SoftwareUpdateService.GetWinUserDataPath() + "Game_Config\\Games.ini";
        }

        private static string ReadGameSetting(Sim_ID id, string key)
        {
            lock (gameConfigLock)
            {
                IniData data = ReadGameConfig();
                return data.Sections.ContainsSection(id.ToString()) ? data[id.ToString()][key] : null;
            }
        }

        /// <summary>
        /// Writes the value, or removes the key when the value is null.
        /// </summary>
        private static void WriteGameSetting(Sim_ID id, string key, string value)
        {
            lock (gameConfigLock)
            {
                IniData data = ReadGameConfig();
                if (value == null)
                {
                    if (!data.Sections.ContainsSection(id.ToString()))
                    {
                        return;
                    }
                    data[id.ToString()].RemoveKey(key);
                }
                else
                {
                    data[id.ToString()][key] = value;
                }
                string filePath = GameConfigFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                new FileIniDataParser().WriteFile(filePath, data);
            }
        }

        /// <summary>
        /// An unreadable file counts as empty and is replaced at the next write.
        /// </summary>
        private static IniData ReadGameConfig()
        {
            string filePath = GameConfigFilePath();
            if (File.Exists(filePath))
            {
                try
                {
                    return new FileIniDataParser().ReadFile(filePath);
                }
                catch (Exception e)
                {
                    ErrorInformer.AddException(e);
                }
            }
            return new IniData();
        }

        /// <summary>
        /// The Steam libraries are read again at the next look-up (a start reads them afresh).
        /// </summary>
        private static void ForgetSteamLibraries()
        {
            lock (gameConfigLock)
            {
                steamLibraries = null;
            }
        }

        /// <summary>
        /// The game's folder in a Steam library, or null when Steam has not installed it. The
        /// libraries are read again when the last reading is older than half a minute.
        /// </summary>
        private static string FindSteamInstallationPath(Sim_ID id)
        {
            if (!games.TryGetValue(id, out (string Name, string SteamFolder) game))
            {
                return null;
            }
            lock (gameConfigLock)
            {
                if (steamLibraries == null || DateTime.UtcNow - steamLibrariesRead > steamLibraryMaxAge)
                {
                    string steamPath = null;
                    try
                    {
                        using (RegistryKey steamKey = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                        {
                            steamPath = steamKey?.GetValue("SteamPath") as string;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorInformer.AddException(e);
                    }
                    steamLibraries = string.IsNullOrEmpty(steamPath) ? null : SteamVdfReader.AppNamesInstallPathDictionary(Misc.AddDirSlash(steamPath) + "steamapps");
                    steamLibraries ??= new Dictionary<string, string>();
                    steamLibrariesRead = DateTime.UtcNow;
                }
                if (!steamLibraries.TryGetValue(game.Name, out string library))
                {
                    return null;
                }
                string path = library + "common\\" + (game.SteamFolder ?? game.Name) + "\\";
                return Directory.Exists(path) ? path : null;
            }
        }
    }
}
