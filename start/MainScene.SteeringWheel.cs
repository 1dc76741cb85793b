/*
 * Builds the steering wheel screen in a fixed order. First comes a profile manager with auto
 * import. Then the master mediator is wired on an inactive object to its content panel, import and
 * export buttons and two sub-mediators, and is switched on at the end. The button-configuration
 * mediator gets a wheel picture shared by two wheel entries, calibration bars, radio groups sized
 * by enums, LED colour groups, colour-mode toggles and selector panels. Last come the wheel LED
 * mediator's maps and an extra telemetry key added to the game-data mediator built earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Mediators;
using Mediators.LedRendering;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.SimSportsDevices.XML;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The steering wheel: its profile manager (auto import), the master mediator on its own
        /// object with the wheel's content panel (button configuration and shift-light sub-panels,
        /// import and export buttons), the button configuration's wheel picture for the Forte
        /// Formula and its radio groups, LED palettes, calibration bars and sliders, and the wheel
        /// LED mediator with the Forte Formula's LEDs placed in the RTTWheel texture. The Invicta
        /// wheel with display shares the Forte Formula's picture and LED places.
        /// </summary>
        private static void BuildSteeringWheel(GameObject services, GameObject canvas)
        {
            Set(AddObject<SteeringWheelProfileManager>(nameof(SteeringWheelProfileManager)), "_autoImport", true);

            // Holds templates only. Because it is inactive, the objects created beneath it stay
            // hidden and their components do not wake up, while active copies can still be made
            // from them.
            var prefabs = new GameObject("SteeringWheelPrefabs");
            prefabs.SetActive(false);
            // Kept inactive until everything below is wired, so the master's Awake and OnEnable
            // run against filled-in fields once it is switched on at the end of this block.
            var masterObject = new GameObject("MediatorSteeringWheelMaster");
            masterObject.SetActive(false);
            var master = masterObject.AddComponent<MediatorSteeringWheelMaster>();
            // One sub-panel comes back per name, in the order given: index 0 is the button
            // configuration and index 1 the shift lights. The first one's parent is taken as the
            // content panel.
            var panels = DeviceContentPanel(canvas.transform, ContentPanelType.DEVICESTEERINGWHEEL, masterObject,
                nameof(PanelTypes.WheelButtonConfiguration), nameof(PanelTypes.WheelShiftLights));
            Transform content = panels[0].parent;
            Set(master, "contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            var import = AddObject<Button>("ImportButton", content);
            import.onClick.AddListener(master.ImportSettings);
            var export = AddObject<Button>("ExportButton", content);
            export.onClick.AddListener(master.ExportCurrentSettings);
            Set(master, "userDialogAskAcceptText", new UnityEngine.Localization.LocalizedString("UI", "Accept"));
            Set(master, "userDialogAskCancelText", new UnityEngine.Localization.LocalizedString("UI", "Cancel"));
            WireFields(master, content.gameObject);

            // The sub-mediator is read from the master rather than created, so it must already
            // exist on the master at this point.
            var buttons = (MediatorSteeringWheelButtonConfiguration)Field(master, "mediatorButtonConfiguration");
            Transform panel = panels[0];
            buttons.subPanel = panel.gameObject;
            Set(buttons, "mediatorSteeringWheelMaster", master);
            // The instantiator is ready once awake, so it stays on the master's active object.
            var instantiator = AddObject<WheelButtonSelectorInstantiator>("WheelButtonSelectorInstantiator", masterObject.transform);
            Set(instantiator, "selectorParent", AddObject<RectTransform>("WheelPicture", panel));
            // The entry type is a private nested type, so it is looked up by reflection, built
            // with Activator and added through the non-generic IList view of the instantiator's
            // list.
            var selectorPrefab = instantiator.GetType().GetNestedType("WheelButtonSelectorPrefab", System.Reflection.BindingFlags.NonPublic);
            var picture = WheelSelectorPrefab(prefabs.transform);
            // Two entries, both Calvelin Formula wheels, point at the same picture: the Forte
            // without a display and the Invicta with one.
            foreach (var (deviceClass, hasDisplay) in new[] { (SimDeviceClass.Forte, false), (SimDeviceClass.Invicta, true) })
            {
                var entry = Activator.CreateInstance(selectorPrefab);
                Set(entry, "deviceClass", deviceClass);
                Set(entry, "deviceManufacturer", SimDeviceManufacturer.Calvelin);
                Set(entry, "wheelType", SimDeviceWheelType.Formula);
                Set(entry, "hasDisplay", hasDisplay);
                Set(entry, "prefab", picture);
                ((System.Collections.IList)Field(instantiator, "wheelButtonSelectorPrefabs")).Add(entry);
            }
            Set(buttons, "wheelButtonSelectorInstantiator", instantiator);
            // Each calibration bar object is named after the field it fills.
            foreach (string bar in new[] { "calibrationBarHandler", "calibrationBarHandlerSplitL", "calibrationBarHandlerSplitR" })
            {
                Set(buttons, bar, CalibrationBar(bar, panel));
            }
            // Each group is built from one index string per enum name, so an enum with three names
            // gives "0", "1" and "2".
            Set(buttons, "radioButtonButtons", RadioGroup("ButtonModes", panel, Enum.GetNames(typeof(SteeringWheelButtonModes)).Length));
            Set(buttons, "radioButtonRotaries", RadioGroup("RotaryModes", panel, Enum.GetNames(typeof(Race_Hub_Scripts.SimSportsDevices.Devices.Wheel.AbsoluteEncoder.AbsoluteEncoderMode)).Length));
            Set(buttons, "radioButtonPaddles", RadioGroup("PaddleModes", panel, Enum.GetNames(typeof(PaddleMode)).Length));
            // The palette's length sets the selector count of every LED colour group below, so six
            // colours give six selectors per group.
            var palette = new List<Color> { Color.red, Color.green, Color.blue, Color.white, Color.yellow, Color.cyan };
            Set(buttons, "defaultGroupColors", palette);
            foreach (string group in new[] { "LEDGroupButtons", "LEDGroupButtonsPressed", "LEDGroupRotaries" })
            {
                var colors = new GameObject(group, typeof(RectTransform)).AddComponent<LEDSelectorGroup>();
                colors.transform.SetParent(panel, false);
                colors.numberOfSelectors = palette.Count;
                colors.rebuildOnStart = false; // the mediator builds and colours them
                Set(colors, "layoutGroup", colors.gameObject.AddComponent<GridLayoutGroup>());
                Set(colors, "selectorHandlerPrefab", LedSelectorPrefab(prefabs.transform));
                WireFields(colors, colors.gameObject);
                Set(buttons, group, colors);
            }
            var colorModes = AddObject<ToggleGroupHandler>("ColorModes", panel);
            // One toggle per colour mode, named after the mode and collected in enum order by the
            // group handler.
            foreach (SteeringWheelColorMode mode in Enum.GetValues(typeof(SteeringWheelColorMode)))
            {
                var toggle = AddObject<ToggleButtonDataHandler>("ColorMode" + mode, colorModes.transform);
                toggle.toggleButton.group = null; // the handler groups them
                colorModes.toggleButtonHandlers.Add(toggle);
            }
            Set(buttons, "toggleGroupHandler", colorModes);
            Set(buttons, "sliderBrightness", AddObject<SliderHandler>("ButtonBrightness", panel));
            Set(buttons, "calibrationBarValueMaxScale", 100f);
            Set(buttons, "calibrationBarValueEndString", "%");
            // Each selector gets one empty panel per value of its enum, appended to the panels it
            // already lists.
            SelectorPanels((GenericToggleGameobjectsWithIdentifier<WheelButtonType>)Field(buttons, "subPanelSelector"), panel);
            SelectorPanels((GenericToggleGameobjectsWithIdentifier<PaddleMode>)Field(buttons, "subPanelSelectorPaddleCalibration"), panel);
            SelectorPanels((GenericToggleGameobjectsWithIdentifier<SteeringWheelClutchSetupVariations>)Field(buttons, "paddleCalibrationGameObjectStates"), panel);
            WireFields(buttons, panel.gameObject);

            var shiftLights = (MediatorSteeringWheelShiftLights)Field(master, "mediatorShiftLights");
            shiftLights.subPanel = panels[1].gameObject;
            Set(shiftLights, "sliderBrightness", AddObject<SliderHandler>("ShiftLightBrightness", panels[1]));
            // Switching the master on here wakes it and the instantiator on its object, after all
            // their fields are set.
            masterObject.SetActive(true);

            var leds = new GameObject("LedMediatorSteeringWheel").AddComponent<LedMediatorSteeringWheel>();
            Set(leds, "materialrenderVizualization", new Material((Shader)null));
            Set(leds, "WheelLedMaps", new[]
            {
                new SteeringWheelLayoutAndLedMap
                {
                    // Both maps place 40 LEDs along the texture's first row. LED i goes to (i, 0),
                    // so LED 39 lands at (39, 0). The Invicta map differs only by its wheel class
                    // and display flag.
                    wheelLayoutType = SimDeviceWheelType.Formula,
                    wheelTypes = new List<SimDeviceClass> { SimDeviceClass.Forte },
                    wheelLedMap = Enumerable.Range(0, 40).Select(i => new Vector2Int(i, 0)).ToArray(),
                    flagLedSimHubMap = new List<int>()
                },
                new SteeringWheelLayoutAndLedMap
                {
                    wheelLayoutType = SimDeviceWheelType.Formula,
                    wheelTypes = new List<SimDeviceClass> { SimDeviceClass.Invicta },
                    withDisplay = true,
                    wheelLedMap = Enumerable.Range(0, 40).Select(i => new Vector2Int(i, 0)).ToArray(),
                    flagLedSimHubMap = new List<int>()
                }
            });
            WireFields(leds, leds.gameObject);
            // The RPM lights read the RPM's share of the maximum.
            ((List<SerializableEnumPair<GameDataIdentifier, KeyShort>>)Field(services.GetComponent<GameDataMediator>(), "listKeyShortMap"))
                .Add(Pair(GameDataIdentifier.RpmNormalized, KeyShort.RPM_Bar));
        }

        /// <summary>
        /// The Forte Formula's picture: a selector per control of HIODeviceFactory's layout, the
        /// paddles without colour.
        /// </summary>
        private static WheelButtonSelectorHandler WheelSelectorPrefab(Transform prefabs)
        {
            var picture = AddObject<WheelButtonSelectorHandler>("WheelButtonSelectorForteFormula", prefabs);
            picture.gameObject.AddComponent<RectTransform>();
            // Nineteen selectors in all: twelve buttons, two rocker switches, three rotaries and
            // two paddles. The index restarts at 0 for each type, so the rotaries are
            // SelectorROTARY0 to SelectorROTARY2.
            var controls = new[] { (WheelButtonType.BUTTON, 12), (WheelButtonType.ROCKERSWITCH, 2), (WheelButtonType.ROTARY, 3), (WheelButtonType.PADDLE, 2) };
            foreach (var (type, count) in controls)
            {
                for (int i = 0; i < count; i++)
                {
                    // Image and Button are added with the object so the selector can be handed
                    // both below.
                    var go = new GameObject("Selector" + type + i, typeof(RectTransform), typeof(Image), typeof(Button));
                    go.transform.SetParent(picture.transform, false);
                    var selector = go.AddComponent<SelectorButtonHandler>();
                    selector.selectorType = type;
                    selector.buttonIndex = i;
                    selector.noColor = type == WheelButtonType.PADDLE;
                    Set(selector, "button", go.GetComponent<Button>());
                    Set(selector, "colorImage", go.GetComponent<Image>());
                    Add<SelectorButtonHandler>(go);
                }
            }
            return picture;
        }

        /// <summary>A radio button group with a button per mode, in the modes' order.</summary>
        private static RadioButtonGroup RadioGroup(string name, Transform parent, int count)
        {
            // Turns a count into the strings "0" up to count minus one and builds the group from
            // them; a count of 0 gives no strings.
            return RadioGroup(name, parent, Enumerable.Range(0, count).Select(i => i.ToString()).ToArray());
        }

        /// <summary>A panel per identifier, of which the selector shows one.</summary>
        private static void SelectorPanels<T>(GenericToggleGameobjectsWithIdentifier<T> selector, Transform parent) where T : Enum
        {
            // One empty panel per enum value, named as the type name followed by the member's
            // name. The pairs are appended, so calling this twice on one selector would list each
            // value twice.
            foreach (T identifier in Enum.GetValues(typeof(T)))
            {
                var go = new GameObject(typeof(T).Name + identifier, typeof(RectTransform));
                go.transform.SetParent(parent, false);
                selector.gameObjects.Add(new SerializableKeyValuePair<T, GameObject>(identifier, go));
            }
        }
    }
}
