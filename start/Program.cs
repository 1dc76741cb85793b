using System;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Race_Hub_ServerUpdatePlugin;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    /// <summary>
    /// The host's part of a start: the player settings, a builder for each scene (what the scene
    /// files hold), the boot scene loaded first, then the player loop until quit.
    /// </summary>
    public static partial class Program
    {
        public const string BootSceneName = "BootUp";
        public const string MainSceneName = "Main";

        public static void Main()
        {
            // Builders are registered before the first load, which asks for the boot scene by
            // name.
            RegisterScenes();
            SceneManager.LoadScene(BootSceneName);
            Engine.Run();
        }

        public static void RegisterScenes()
        {
            Application.Configure("Start", "Sim Racing", "1.0.0.1");
            SceneManager.RegisterSceneBuilder(BootSceneName, BuildBootScene);
            SceneManager.RegisterSceneBuilder(MainSceneName, BuildMainScene);
        }

        private static void BuildBootScene()
        {
            Debug.Log("Loading scene " + BootSceneName);
            var boot = AddObject<BootUpUI>("BootUpUI");
            boot.mainSceneName = MainSceneName;
            boot.loadingSceneName = BootSceneName;
            Add<SingleInstanceCheck>(boot.gameObject);
            // Blackout returns the object inactive, so it covers nothing at start.
            Set(boot, "blackoutObject", Blackout(boot.transform));
        }

        private static void BuildMainScene()
        {
            Debug.Log("Loading scene " + MainSceneName);
            var services = new GameObject("Services");
            Add<ThreadService>(services);
            Add<ApplicationQuitManager>(services);
            Add<LogFileManager>(services);
            Add<CoroutineHandler>(services);
            Add<SettingsManager>(services);
            Add<UIBuilderFrameRebuilderUtil>(services);
            Add<DialogBoxManager>(services);
            Add<SceneHandlerHelper>(services);

            var colors = Add<ColorStyleUtil>(services);
            // The start palette is the Calvelin theme, built from the same hue that BuildThemes
            // uses.
            colors.colorStyles = Palette();

            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var dialogs = Add<DialogBoxHandler>(canvas);
            // SetParent with false keeps the new RectTransform's local values rather than
            // adjusting them to hold a world position.
            dialogs.dialogBoxConfirmationSpawnLocation = new GameObject("Dialogs", typeof(RectTransform)).transform;
            dialogs.dialogBoxConfirmationSpawnLocation.SetParent(canvas.transform, false);
            dialogs.notificationSpawnLocation = new GameObject("Notifications", typeof(RectTransform)).transform;
            dialogs.notificationSpawnLocation.SetParent(canvas.transform, false);

            var startUp = AddObject<StartUpHandler>("StartUpHandler", canvas.transform);
            var startUpBlackout = Blackout(canvas.transform);
            Set(startUp, "blackOutObject", startUpBlackout);
            Set(startUp, "setStartupErrorTitle", new LocalizedString("UI", "Start with Windows"));
            Set(startUp, "setStartupErrorText", new LocalizedString("UI", "Couldn't change the start with Windows setting. Code {0}"));

            BuildDialogPrefabs(Add<UIBuilderSerializedVars>(services));

            // Each area of the main scene is built by its own file (MainScene.<Area>.cs).
            BuildNavigation(services, canvas);
            BuildServices(services, canvas);
            // BuildThemes takes ColorStyleUtil with GetComponent, which gives null unless the Add
            // above has already run.
            BuildThemes(services, canvas);
            BuildTelemetry(services, canvas);
            BuildGames(services, canvas);
            BuildProfiles(services, canvas);
            BuildInput(services, canvas);
            // BuildTray looks for a ContentPanelHandler already under the canvas, inactive ones
            // included, so whichever builder makes it has to run earlier.
            BuildTray(services, canvas);
            BuildDevices(services, canvas);
            BuildDeviceServices(services, canvas);
            BuildPedals(services, canvas);
            BuildSteeringWheel(services, canvas);
            BuildWheelbase(services, canvas);
            BuildHandbrake(services, canvas);
            BuildShifter(services, canvas);
            // [main scene parts]

            // The overlays are drawn over every panel: the input locker, the start-up blackout, then the dialogs and notifications.
            canvas.transform.Find("InputLockerManager").SetAsLastSibling();
            startUpBlackout.transform.SetAsLastSibling();
            dialogs.dialogBoxConfirmationSpawnLocation.SetAsLastSibling();
            // Each call moves its object to the end, and later siblings draw on top. Notifications
            // end up over dialogs, and dialogs over the blackout.
            dialogs.notificationSpawnLocation.SetAsLastSibling();
        }

        private static GameObject Blackout(Transform parent)
        {
            var blackout = new GameObject("Blackout", typeof(RectTransform), typeof(Image));
            blackout.transform.SetParent(parent, false);
            blackout.GetComponent<Image>().color = Color.black;
            blackout.SetActive(false);
            return blackout;
        }

        /// <summary>The palette the program starts with: the Calvelin theme's colours.</summary>
        private static ColorStyle[] Palette()
        {
            return Theme(ColorStyleThemeType.Calvelin, CalvelinHue).colorStyles;
        }

        /// <summary>The prefabs the dialog builder instantiates, kept under an inactive holder as assets.</summary>
        private static void BuildDialogPrefabs(UIBuilderSerializedVars vars)
        {
            var holder = new GameObject("Prefabs");
            // Because the holder is inactive, the prefabs under it neither start their scripts nor
            // draw. Each child stays activeSelf, so a copy made outside the holder is active.
            holder.SetActive(false);
            Transform assets = holder.transform;

            // The None frame gets no layout group. The others add the matching one.
            vars.UIBuilderFramePrefab = Frame(assets, UIBuilderLayoutGroup.None, null);
            vars.UIBuilderFramePrefabHorLayout = Frame(assets, UIBuilderLayoutGroup.Horizontal, typeof(HorizontalLayoutGroup));
            vars.UIBuilderFramePrefabVerLayout = Frame(assets, UIBuilderLayoutGroup.Vertical, typeof(VerticalLayoutGroup));
            vars.UIBuilderFramePrefabGridLayout = Frame(assets, UIBuilderLayoutGroup.Grid, typeof(GridLayoutGroup));
            vars.PrefabButtonActive = ButtonPrefab(assets, "ButtonActive");
            vars.PrefabButtonText = ButtonPrefab(assets, "ButtonText");

            var image = new GameObject("Image", typeof(RectTransform), typeof(Image), typeof(LayoutElement));
            image.transform.SetParent(assets, false);
            vars.PrefabImage = image;

            var checkbox = AddObject<ToggleButtonHandler>("Checkbox", assets);
            Add<Button>(checkbox.gameObject);
            checkbox.gameObject.AddComponent<RectTransform>();
            vars.prefabCheckbox = checkbox.gameObject;

            var scroll = AddObject<ScrollRect>("ScrollView", assets);
            scroll.gameObject.AddComponent<LayoutElement>();
            scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content.SetParent(scroll.transform, false);
            vars.prefabScrollView = scroll.gameObject;

            vars.prefabInputField = AddObject<TMP_InputField>("InputField", assets).gameObject;

            var titles = new List<SerializableKeyValuePair<TextTitleType, GameObject>>();
            // One prefab per enum value, named after it, so a new TextTitleType gets its title
            // prefab here without further change.
            foreach (TextTitleType type in Enum.GetValues(typeof(TextTitleType)))
            {
                titles.Add(new SerializableKeyValuePair<TextTitleType, GameObject>(type, AddObject<TextMeshProUGUI>("Title" + type, assets).gameObject));
            }
            Set(vars, "titlePrefabs", titles);

            var texts = new List<SerializableKeyValuePair<TextBaseType, GameObject>>();
            foreach (TextBaseType type in Enum.GetValues(typeof(TextBaseType)))
            {
                texts.Add(new SerializableKeyValuePair<TextBaseType, GameObject>(type, AddObject<TextMeshProUGUI>("Text" + type, assets).gameObject));
            }
            Set(vars, "textBasePrefabs", texts);

            vars.defaultOKText = new LocalizedString("UI", "OK");
            vars.defaultCancelText = new LocalizedString("UI", "Cancel");
            vars.defaultYesText = new LocalizedString("UI", "Yes");
            vars.defaultAcceptText = new LocalizedString("UI", "Accept");
            vars.defaultNoText = new LocalizedString("UI", "No");
        }

        /// <summary>
        /// layout is null for a frame without a layout group. Otherwise it must be a Component
        /// type, since it goes to AddComponent.
        /// </summary>
        private static GameObject Frame(Transform assets, UIBuilderLayoutGroup type, Type layout)
        {
            var go = new GameObject("Frame" + type, typeof(RectTransform), typeof(LayoutElement), typeof(ContentSizeFitter));
            go.transform.SetParent(assets, false);
            if (layout != null)
            {
                go.AddComponent(layout);
            }
            var frame = Add<UIBuilderFrame>(go);
            Set(frame, "layoutGroupType", type);
            return go;
        }

        private static GameObject ButtonPrefab(Transform assets, string name)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LocalizeStringEvent));
            go.transform.SetParent(assets, false);
            ((RectTransform)go.transform).sizeDelta = new Vector2(160, 40);
            Add<ButtonSerializedValues>(go);
            return go;
        }
    }
}
