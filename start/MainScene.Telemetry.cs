/*
 * Sets up the game-data layer on the services object. GameDataManager, the enum-group utility and
 * GameDataMediator are added. The mediator is then given maps from UI identifiers to telemetry
 * keys, flag and LED-event codes, a localized name per identifier and one typed handler per
 * identifier. Finally the dev playground's game-data test page is built under a panel found by
 * path. The steering wheel builder appends to the key list set here through the mediator, so it
 * depends on this running first.
 */
using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The telemetry services: GameDataManager, which starts the game detection, and the
        /// game-data layer, with the mediator's map from the values the UI shows to the telemetry
        /// keys and a handler per value, and the dev playground's game-data page.
        /// </summary>
        private static void BuildTelemetry(GameObject services, GameObject canvas)
        {
            Add<GameDataManager>(services);
            Add<GameDataEnumGroupUtil>(services);
            var mediator = Add<GameDataMediator>(services);
            // Ten fixed pairs; the sector loop below adds 45 more, three per sector.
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
            // Relies on both enums keeping 15 consecutive members from sector 1. With sector = 2,
            // SectorCurrent1 + 2 is SectorCurrent3 and pairs with CurS3, and likewise for last and
            // best.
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
            // Every identifier, None included, gets a name from the GameData table keyed by its
            // enum name.
            foreach (GameDataIdentifier id in Enum.GetValues(typeof(GameDataIdentifier)))
            {
                names.Add(new SerializableKeyValuePair<GameDataIdentifier, LocalizedString>(id, new LocalizedString("GameData", id.ToString())));
            }
            Set(mediator, "listGameDataNames", names);

            // A handler per value, of the kind its readers take it as: flags, assists and
            // invalid sectors are bools, sector, lap and delta times are times, the clock and
            // time left are strings, every other value is a number.
            var strings = new List<GameDataHandlerString>();
            var floats = new List<GameDataHandlerFloat>();
            var bools = new List<GameDataHandlerBool>();
            var times = new List<GameDataHandlerTime>();
            foreach (GameDataIdentifier id in Enum.GetValues(typeof(GameDataIdentifier)))
            {
                string name = id.ToString();
                // None gets no handler, though it still has a name above.
                if (id == GameDataIdentifier.None)
                {
                    continue;
                }
                // The tests run in order and the first match wins. OptimalShiftPoint is a bool
                // even though it matches no prefix, and the clock and time left become strings
                // before any time test is reached.
                if (id == GameDataIdentifier.SystemTime || id == GameDataIdentifier.TimeLeft)
                {
                    strings.Add(Handler<GameDataHandlerString>(id));
                }
                else if (name.StartsWith("Flag") || name.StartsWith("DeltaInvalid") || id == GameDataIdentifier.PitLimiter || id == GameDataIdentifier.AbsActive
                         || id == GameDataIdentifier.TractionControlActive || id == GameDataIdentifier.OptimalShiftPoint)
                {
                    bools.Add(Handler<GameDataHandlerBool>(id));
                }
                else if (name.StartsWith("Sector") && id != GameDataIdentifier.SectorCount || name.StartsWith("DeltaBest") || name.StartsWith("LapTime"))
                {
                    times.Add(Handler<GameDataHandlerTime>(id));
                }
                else
                {
                    floats.Add(Handler<GameDataHandlerFloat>(id));
                }
            }
            Set(mediator, "gameDataHandlerString", strings);
            Set(mediator, "gameDataHandlerFloat", floats);
            Set(mediator, "gameDataHandlerBool", bools);
            Set(mediator, "gameDataHandlerTime", times);
            // These are the same four identifiers that appear in the flag and LED-event maps
            // above.
            Set(mediator, "eventCompatibleIdentifiers", new List<GameDataIdentifier>
            {
                GameDataIdentifier.FlagGreen, GameDataIdentifier.AbsActive, GameDataIdentifier.TractionControlActive, GameDataIdentifier.PitLimiter
            });

            // Transform.Find walks the path one child level per segment, so the playground panel
            // must be a direct child of the canvas, with the test panel directly below it.
            BuildGameDataPage(canvas.transform.Find("ContentPanelDEVPLAYGROUND/PanelDevPlaygroundGameDataTest"));
        }

        /// <summary>
        /// The new() constraint lets each handler be built without arguments; the identifier is set
        /// right after construction.
        /// </summary>
        private static T Handler<T>(GameDataIdentifier id) where T : GameDataHandler, new()
        {
            var handler = new T();
            handler.SetDataIdentifier(id);
            return handler;
        }

        /// <summary>
        /// The dev playground's game-data page: its grid, the row prefab (a label and a value
        /// text, and a button that bool rows enable) and the test sim's toggle.
        /// </summary>
        private static void BuildGameDataPage(Transform panel)
        {
            var page = new GameObject("GameDataWrapperTest", typeof(RectTransform));
            page.transform.SetParent(panel, false);
            var test = page.AddComponent<GameDataWrapperTest>();
            test.GridLayout = new GameObject("GridLayout", typeof(RectTransform), typeof(GridLayoutGroup));
            test.GridLayout.transform.SetParent(page.transform, false);
            var prefabs = new GameObject("GameDataPrefabs");
            // The row template sits under an inactive holder, so it stays hidden while rows are
            // made from it.
            prefabs.SetActive(false);
            test.textTemplate = new GameObject("TextTemplate", typeof(RectTransform), typeof(Image), typeof(Button));
            test.textTemplate.transform.SetParent(prefabs.transform, false);
            test.textTemplate.GetComponent<Button>().enabled = false;
            AddObject<TextMeshProUGUI>("Id", test.textTemplate.transform);
            AddObject<TextMeshProUGUI>("Data", test.textTemplate.transform);
            var toggle = AddObject<ToggleButtonHandler>("TestSimToggle", page.transform);
            toggle.gameObject.AddComponent<RectTransform>();
            test.toggle = toggle;
        }

        /// <summary>
        /// Builds one serializable pair with the identifier as enum1 and the backend code as enum2;
        /// every map entry in these builders goes through it.
        /// </summary>
        private static SerializableEnumPair<GameDataIdentifier, T> Pair<T>(GameDataIdentifier id, T backend) where T : Enum
        {
            return new SerializableEnumPair<GameDataIdentifier, T> { enum1 = id, enum2 = backend };
        }
    }
}
