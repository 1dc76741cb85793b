/*
 * Builds the game settings screen and the supported-data service. The service gets its dialog
 * texts and a fixed list of identifiers to always show. An inactive holder then takes the game row
 * prefab, and a GameSettings object under the game-setup panel holds the game handler and the
 * mediator. The game handler receives the row prefab before wiring, then one game per
 * SimConnectGames entry, with its display name and a setting type from SettingType. The mediator
 * likewise receives the game handler first, then a localized string per text field and four enum
 * localizers from Localizer.
 */
using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using UnityEngine.Localization;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The game settings screen in the settings' game-setup panel (a row per game SimConnect knows, from the row prefab) and the
        /// supported-data dialog's service; the wheelbase mediator the screen asks for the iRacing
        /// 360 Hz option is the wheelbase screen's (MainScene.Wheelbase.cs).
        /// </summary>
        private static void BuildGames(GameObject services, GameObject canvas)
        {
            var supported = Add<GameDataSupportedService>(services);
            Set(supported, "dialogTitle", new LocalizedString("UI", "Supported data: "));
            Set(supported, "dialogText", new LocalizedString("UI", "What the game sends"));
            Set(supported, "availableTypeCarDependent", new LocalizedString("UI", "car"));
            Set(supported, "availableTypeTrackDependent", new LocalizedString("UI", "track"));
            Set(supported, "availableTypeSessionDependent", new LocalizedString("UI", "session"));
            Set(supported, "alwaysShowIdentifiers", new List<GameDataIdentifier>
            {
                GameDataIdentifier.Speed, GameDataIdentifier.Rpm, GameDataIdentifier.Gear, GameDataIdentifier.Fuel,
                GameDataIdentifier.FlagGreen, GameDataIdentifier.PitLimiter, GameDataIdentifier.TractionControlActive,
            });

            var holder = new GameObject("GamePrefabs");
            // With the holder inactive, the row prefab placed under it is not active in the
            // hierarchy.
            holder.SetActive(false);
            var itemPrefab = AddObject<GameSettingItemHandler>("GameSettingItem", holder.transform);
            Set(itemPrefab, "gamePathDialogText", new LocalizedString("UI", "Game folder"));

            var screen = new GameObject("GameSettings", typeof(RectTransform));
            // Transform.Find returns null for a missing path, and SetParent(null) would leave the
            // screen at the scene root.
            screen.transform.SetParent(canvas.transform.Find("ContentPanelSETTINGS/PanelSettingsGameSetup"), false);
            var gameHandler = Prewired<GameSettingGameHandler>("Games", screen.transform, "itemPrefab", itemPrefab);
            // Rows follow the order of SimConnectGames.
            foreach (Sim_ID id in SimConnectGames)
            {
                // The display name comes from the dictionary's indexer, so every id in
                // SimConnectGames needs an entry there.
                gameHandler.games.Add(new GameSettingGame { simID = id, gameName = GlobalData.GetSimDisplayNamesDictionary()[id], gameSettingType = SettingType(id) });
            }

            var mediator = Prewired<GameSettingMediator>("GameSettingMediator", screen.transform, "gameHandler", gameHandler);
            // Each field's localization key is the field name itself; for example,
            // gamePatchFailTitle is looked up under "gamePatchFailTitle" in the UI table.
            foreach (string field in new[]
                     {
                         "gameDetectedlocalizedStr", "gameDetectedStatuslocalizedStr", "gameDetectedWheelInfo", "gameNotDetectedWheelInfo",
                         "gameErrorTitleInput", "gameErrorTitleOutput", "gameSuccessTitleInputOutput", "gamePluginInstallSuccessTitle",
                         "gamePluginInstallFailTitle", "gamePluginUninstallSuccessTitle", "gamePluginUninstallFailTitle", "gamePortGuideText",
                         "gameGuideOkButtonText", "gameGuideCancelButtonText", "gamePatchSuccessTitle", "gamePatchSuccessText",
                         "gamePatchFailTitle", "gamePatchFailText", "gameFolderChangeSuccessTitle", "gameFolderChangeSuccessText",
                         "gameFolderChangeFailTitle", "gameFolderChangeFailText",
                     })
            {
                Set(mediator, field, new LocalizedString("UI", field));
            }
            // Both plugin result fields use a localizer over is_enabled, but each gets its own
            // instance.
            Set(mediator, "pluginResultLocalizer", Localizer<is_enabled>());
            Set(mediator, "pluginUninstallResultLocalizer", Localizer<is_enabled>());
            Set(mediator, "portResultLocalizer", Localizer<PortResult>());
            Set(mediator, "connectionStateLocalizer", Localizer<ConnectionState>());
        }

        /// <summary>The games SimConnect detects, in its order.</summary>
        private static readonly Sim_ID[] SimConnectGames =
        {
            Sim_ID.Dirt4, Sim_ID.Grid2, Sim_ID.GridA, Sim_ID.GRID19, Sim_ID.GridL, Sim_ID.KartK, Sim_ID.PMR, Sim_ID.WF_2,
            Sim_ID.F1_2019, Sim_ID.F1_2020, Sim_ID.F1_2024, Sim_ID.AC, Sim_ID.ACC, Sim_ID.ACEVO, Sim_ID.ACR,
            Sim_ID.pCARS_2, Sim_ID.pCARS_3, Sim_ID.AMS_2, Sim_ID.R3E, Sim_ID.iRace,
        };

        /// <summary>UDP games have their ports set on the screen, iRacing has its 360 Hz option, the others need nothing.</summary>
        private static GameSettingType SettingType(Sim_ID id)
        {
            // iRacing is checked before the UDP range test, so it always gets the 360 Hz setup.
            if (id == Sim_ID.iRace)
            {
                return GameSettingType.iRace360Setup;
            }
            // Both bounds are strict, so the StartOfUDPRange and EndOfUDPRange markers themselves
            // get NoSetup; only ids lying between them get PortSetup.
            return id > Sim_ID.StartOfUDPRange && id < Sim_ID.EndOfUDPRange ? GameSettingType.PortSetup : GameSettingType.NoSetup;
        }

        /// <summary>A component whose field is set before the other references are wired, so no stand-in is made for it.</summary>
        private static T Prewired<T>(string name, Transform parent, string field, object value) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The field is set on the new component before Add<T> is called on the same object,
            // and Add's result is what the method returns.
            Set(go.AddComponent<T>(), field, value);
            return Add<T>(go);
        }

        /// <summary>Each value's text is its name.</summary>
        private static EnumLocalizer<T> Localizer<T>() where T : Enum
        {
            var items = new List<EnumLocalizerItem<T>>();
            // One item per enum value in Enum.GetValues order; a value named Connected would get
            // the key "Connected".
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                items.Add(new EnumLocalizerItem<T> { localizerEnum = value, localizedString = new LocalizedString("UI", value.ToString()) });
            }
            var localizer = new EnumLocalizer<T>();
            Set(localizer, "localizerItems", items);
            return localizer;
        }
    }
}
