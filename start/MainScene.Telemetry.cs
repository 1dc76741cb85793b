using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.Localization;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The telemetry services: GameDataManager, which starts the game detection, and the
        /// game-data layer, with the mediator's map from the values the UI shows to the telemetry
        /// keys.
        /// </summary>
        private static void BuildTelemetry(GameObject services, GameObject canvas)
        {
            Add<GameDataManager>(services);
            Add<GameDataEnumGroupUtil>(services);
            var mediator = Add<GameDataMediator>(services);
            var keyShortMap = new List<SerializableEnumPair<GameDataIdentifier, KeyShort>>
            {
                Pair(GameDataIdentifier.Speed, KeyShort.SPD),
                Pair(GameDataIdentifier.Rpm, KeyShort.RPM),
                Pair(GameDataIdentifier.Gear, KeyShort.Gear),
                Pair(GameDataIdentifier.SystemTime, KeyShort.SysTime),
                Pair(GameDataIdentifier.TimeLeft, KeyShort.TimeLeft),
                Pair(GameDataIdentifier.Fuel, KeyShort.Fuel),
                Pair(GameDataIdentifier.Laps, KeyShort.Laps),
                Pair(GameDataIdentifier.Position, KeyShort.Pos),
                Pair(GameDataIdentifier.LapTimeCurrent, KeyShort.CurLpt),
                Pair(GameDataIdentifier.LapTimeLast, KeyShort.LastLpt),
            };
            for (int sector = 0; sector < 15; sector++)
            {
                keyShortMap.Add(Pair(GameDataIdentifier.SectorCurrent1 + sector, KeyShort.CurS1 + sector));
                keyShortMap.Add(Pair(GameDataIdentifier.SectorLast1 + sector, KeyShort.LastS1 + sector));
                keyShortMap.Add(Pair(GameDataIdentifier.SectorBest1 + sector, KeyShort.BestS1 + sector));
            }
            Set(mediator, "listKeyShortMap", keyShortMap);
            Set(mediator, "listFiaFlagMap", new List<SerializableEnumPair<GameDataIdentifier, FIA_Flags>>
            {
                Pair(GameDataIdentifier.FlagGreen, FIA_Flags.GreenFlag),
            });
            Set(mediator, "listLedEventNewMap", new List<SerializableEnumPair<GameDataIdentifier, LED_EventNew>>
            {
                Pair(GameDataIdentifier.AbsActive, LED_EventNew.ABS_Active),
                Pair(GameDataIdentifier.TractionControlActive, LED_EventNew.TC_Active),
                Pair(GameDataIdentifier.PitLimiter, LED_EventNew.PitLimiter),
            });
            // The name the UI shows for each value: its identifier's name.
            var names = new List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>>();
            foreach (GameDataIdentifier id in Enum.GetValues(typeof(GameDataIdentifier)))
            {
                names.Add(new SerializableKeyValuePair<GameDataIdentifier, LocalizedString>(id, new LocalizedString("GameData", id.ToString())));
            }
            Set(mediator, "listGameDataNames", names);
        }

        private static SerializableEnumPair<GameDataIdentifier, T> Pair<T>(GameDataIdentifier id, T backend) where T : Enum
        {
            return new SerializableEnumPair<GameDataIdentifier, T> { enum1 = id, enum2 = backend };
        }
    }
}
