using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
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
            Set(mediator, "listKeyShortMap", new List<SerializableEnumPair<GameDataIdentifier, KeyShort>>
            {
                Pair(GameDataIdentifier.Speed, KeyShort.SPD),
                Pair(GameDataIdentifier.Rpm, KeyShort.RPM),
                Pair(GameDataIdentifier.Gear, KeyShort.Gear),
                Pair(GameDataIdentifier.SystemTime, KeyShort.SysTime),
                Pair(GameDataIdentifier.TimeLeft, KeyShort.TimeLeft),
            });
        }

        private static SerializableEnumPair<GameDataIdentifier, T> Pair<T>(GameDataIdentifier id, T backend) where T : Enum
        {
            return new SerializableEnumPair<GameDataIdentifier, T> { enum1 = id, enum2 = backend };
        }
    }
}
