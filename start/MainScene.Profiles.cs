/*
 * Builds the profile store, the device rendering and the LED and display screens. BuildProfiles
 * puts the two services and their handler on one object, gives the rendering director a camera per
 * render target from RenderCameras, and adds the display master. It then builds both screens into
 * the canvas, with their prefabs under one inactive holder. BuildLedPanel gets four sub-panels
 * from DeviceContentPanel and passes each to WireSubPanel, whose callback fills the sub-panel
 * mediator before it is wired. The helpers below build selector groups, menu items, LED effects
 * and dropdowns from prefabs kept under that holder, and Field is the shared reader for non-public
 * fields by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Display.Profile;
using Mediators;
using Mediators.Display;
using Mediators.LED;
using Mediators.LedRendering;
using QuavaVex.SimSportsDevices;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The LED and display profile store with its two profile builders, the device rendering
        /// (director, camera renderer and its cameras), the display master and the LED and display
        /// layout screens with their sub-panels, dropdowns and layouts.
        /// </summary>
        private static void BuildProfiles(GameObject services, GameObject canvas)
        {
            var store = new GameObject("ProfileManager");
            Add<LEDEffectService>(store);
            Add<DisplayLayoutService>(store);
            var handler = Add<ProfileManagerHandler>(store);
            // Field returns the objects held in the handler's _LED and _display fields, and each
            // is given its own subfolder name, "LED" or "Display".
            Set(Field(handler, "_LED"), "_profileSubFolderName", "LED");
            Set(Field(handler, "_display"), "_profileSubFolderName", "Display");

            var rendering = new GameObject("DeviceRendering");
            Add<DeviceRenderingDirector>(rendering);
            Set(Add<CameraRenderer>(rendering), "cameras", RenderCameras(rendering.transform));
            Add<MediatorDisplayMaster>(new GameObject("MediatorDisplayMaster")).TestDisplayRenderTransmission = true;

            var prefabs = new GameObject("ProfilePrefabs");
            // Everything parented under this inactive holder stays inactive in the hierarchy, so
            // prefabs built there do not start. Copies made with Instantiate under active parents
            // can.
            prefabs.SetActive(false);
            BuildLedPanel(canvas.transform, prefabs.transform);
            BuildDisplayPanel(canvas.transform, prefabs.transform);
        }

        /// <summary>
        /// Reads a non-public instance field by name through reflection and returns its value as
        /// object for the caller to cast. If the type has no such field, GetField returns null and
        /// the call throws NullReferenceException.
        /// </summary>
        private static object Field(object target, string field)
        {
            return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>A camera with its texture for each device LED strip and for the display.</summary>
        private static List<CameraRendererCamera> RenderCameras(Transform parent)
        {
            // Each identifier maps to its texture size in pixels: 64 by 1 for most strips, 64 by 8
            // for the wheel and 800 by 480 for the display.
            var sizes = new Dictionary<CameraRendererCameraIdentifier, Vector2Int>
            {
                { CameraRendererCameraIdentifier.RTTPedals, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTWheel, new Vector2Int(64, 8) },
                { CameraRendererCameraIdentifier.RTTWheelbaseTop, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTWheelbaseLeft, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTWheelbaseRight, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTShifter, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTHandbrake, new Vector2Int(64, 1) },
                { CameraRendererCameraIdentifier.RTTDisplay, new Vector2Int(800, 480) }
            };
            // One camera and one texture per entry. Each RenderTexture comes from the
            // parameterless constructor and is then given that entry's width and height.
            return sizes.Select(size => new CameraRendererCamera
            {
                identifier = size.Key,
                camera = AddObject<Camera>("Camera" + size.Key, parent),
                renderTexture = new RenderTexture { width = size.Value.x, height = size.Value.y }
            }).ToList();
        }

        /// <summary>
        /// Every identifier RenderCameras creates except RTTDisplay, seven in all. They are handed
        /// to the LED master as its render cameras.
        /// </summary>
        private static readonly CameraRendererCameraIdentifier[] LedCameras =
        {
            CameraRendererCameraIdentifier.RTTPedals, CameraRendererCameraIdentifier.RTTWheel,
            CameraRendererCameraIdentifier.RTTWheelbaseTop, CameraRendererCameraIdentifier.RTTWheelbaseLeft,
            CameraRendererCameraIdentifier.RTTWheelbaseRight, CameraRendererCameraIdentifier.RTTShifter,
            CameraRendererCameraIdentifier.RTTHandbrake
        };

        /// <summary>
        /// The LED screen: its master mediator on its own active object, the LEDCONFIG content
        /// panel with the four sub-panels in MenuPanel order (base, brightness, then car assists
        /// and idle mode) and the idle effects.
        /// </summary>
        private static void BuildLedPanel(Transform canvas, Transform prefabs)
        {
            var master = new GameObject("LedMediatorMaster").AddComponent<LedMediatorMaster>();
            // The names go into DeviceContentPanel in this order and come back as panels[0] to
            // panels[3]. Each WireSubPanel call below pairs one of them with the master field of
            // the same name.
            Transform[] panels = DeviceContentPanel(canvas, ContentPanelType.LEDCONFIG, master.gameObject, "ledMediatorBase", "ledMediatorBrightness", "ledMediatorCarAssists", "ledMediatorIdleMode");
            Set(master, "_contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            Set(master, "ledRenderCameras", LedCameras.ToList());
            Set(master, "deviceClassesLedAllowed", new List<SimDeviceClass> { SimDeviceClass.Forte, SimDeviceClass.None });
            var effects = new List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>>();
            // One child object per DeviceIdleModeEffect value, listed in value order, with the
            // enum name as its display name.
            foreach (DeviceIdleModeEffect effect in Enum.GetValues(typeof(DeviceIdleModeEffect)))
            {
                var effectObject = new GameObject("IdleEffect" + effect);
                effectObject.transform.SetParent(master.transform, false);
                effects.Add(new SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>(effect, new GameObjectAndName { gameObject = effectObject, displayName = effect.ToString() }));
            }
            Set(master, "idleEffects", effects);
            WireFields(master, master.gameObject);

            // Inside this lambda, panels names the list of per-device panels, not the outer
            // sub-panel array.
            WireSubPanel(master, "ledMediatorBase", panels[0], (ledBase, subPanel) =>
            {
                var toggles = AddObject<ToggleGroupHandler>("DeviceToggles", subPanel);
                var buttons = new List<SerializableKeyValuePair<SimDeviceType, GameObject>>();
                var panels = new List<SerializableKeyValuePair<SimDeviceType, GameObject>>();
                // These four devices each get a toggle, a button and a panel, and no SteeringWheel
                // panel is made. The panel names, such as PanelPedal, are where DeviceLeds later
                // finds each device's LED controls.
                foreach (var device in new[] { SimDeviceType.Wheelbase, SimDeviceType.Pedal, SimDeviceType.GearShifter, SimDeviceType.Handbrake })
                {
                    toggles.toggleButtonHandlers.Add(AddObject<ToggleButtonDataHandler>("Toggle" + device, toggles.transform));
                    buttons.Add(new SerializableKeyValuePair<SimDeviceType, GameObject>(device, AddObject<RectTransform>("Button" + device, subPanel).gameObject));
                    panels.Add(new SerializableKeyValuePair<SimDeviceType, GameObject>(device, AddObject<RectTransform>("Panel" + device, subPanel).gameObject));
                }
                Set(ledBase, "_toggleGroupHandler", toggles);
                Set(ledBase, "toggleButtonHandlers", buttons);
                Set(ledBase, "objectHandlers", panels);
            });
            WireSubPanel(master, "ledMediatorBrightness", panels[1], (brightness, subPanel) =>
            {
                var explainers = new List<SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler>>();
                // One explainer per BrightnessZone value, each with its own slider child, keyed by
                // zone.
                foreach (BrightnessZone zone in Enum.GetValues(typeof(BrightnessZone)))
                {
                    var explainer = new GameObject("Brightness" + zone, typeof(RectTransform)).AddComponent<SettingExplainerHandler>();
                    explainer.transform.SetParent(subPanel, false);
                    explainer.sliderObject = AddObject<SliderHandler>("Slider", explainer.transform).gameObject;
                    WireFields(explainer, explainer.gameObject);
                    explainers.Add(new SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler>(zone, explainer));
                }
                Set(brightness, "settingExplainerHandlers", explainers);
            });
            WireSubPanel(master, "ledMediatorCarAssists", panels[2], (carAssists, subPanel) =>
            {
                // DeviceLeds for the shifter finds this group by the name ColorSelectorShifterOSP
                // with Single, which throws unless exactly one group under the canvas has that
                // name. The menu item groups are named Colors, so they do not collide.
                Set(carAssists, "colorSelectorShifterOSP", LedSelectorGroup("ColorSelectorShifterOSP", subPanel, prefabs));
                Set(carAssists, "defaultColorGroup", new List<Color> { Color.blue, Color.green, Color.red });
                Set(carAssists, "ledFlagsRadioButtonGroup", RadioGroup("FlagModes", subPanel, Enum.GetNames(typeof(FlagModeStates))));
                Set(carAssists, "radioButtonGroupShifterOSP", RadioGroup("ShifterOSP", subPanel, "OSPOff", "OSPOn"));
                // The item prefab stays under the inactive holder. It is given to the factory and
                // also cloned twice into this sub-panel, one clone per element type for the prefab
                // data handler.
                var item = LedMenuItemPrefab(prefabs);
                Set(AddObject<LedPrefabFactory>("LedPrefabFactory"), "LEDMenuItemPrefab", item.gameObject);
                ((LedPrefabDataHandler)Field(carAssists, "ledPrefabDataHandler")).LedMenuItemHandlerMaster = new[] { DisplayLayoutElementType.LEDEFFECTCAR, DisplayLayoutElementType.LEDEFFECTFLAG }
                    .Select(type => new SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>(type, UnityEngine.Object.Instantiate(item, subPanel))).ToList();
                // Adds the twenty LED effect objects under the master: five devices times four
                // effects.
                LedEffects(master.transform);
            });
            WireSubPanel(master, "ledMediatorIdleMode", panels[3], (idle, subPanel) =>
            {
                var explainer = new GameObject("IdleExplainer").AddComponent<SettingExplainerHandler>();
                explainer.transform.SetParent(subPanel, false);
                // The dropdown sits under the explainer, while its item prefab goes under the
                // prefabs holder.
                explainer.dropdownObject = Dropdown("IdleDropdown", explainer.transform, prefabs);
                WireFields(explainer, explainer.gameObject);
                Set(idle, "idlePanelSettingsExplainer", explainer);
            });
        }

        /// <summary>A group of colour selectors built from the selector prefab.</summary>
        private static LEDSelectorGroup LedSelectorGroup(string name, Transform parent, Transform prefabs)
        {
            var colors = new GameObject(name, typeof(RectTransform)).AddComponent<LEDSelectorGroup>();
            colors.transform.SetParent(parent, false);
            // The group's grid layout is added to its own object, and its selectors can be
            // selected as a group.
            Set(colors, "layoutGroup", colors.gameObject.AddComponent<GridLayoutGroup>());
            Set(colors, "groupSelectable", true);
            Set(colors, "selectorHandlerPrefab", LedSelectorPrefab(prefabs));
            WireFields(colors, colors.gameObject);
            return colors;
        }

        /// <summary>A car-assist menu item: its title, colours and a toggle per device, the first for all devices.</summary>
        private static LedMenuItemHandler LedMenuItemPrefab(Transform prefabs)
        {
            var item = new GameObject("LedMenuItem", typeof(RectTransform)).AddComponent<LedMenuItemHandler>();
            item.transform.SetParent(prefabs, false);
            // SimDeviceType.None comes first, ahead of the five LedDevices, giving six toggles in
            // that order.
            foreach (var device in new[] { SimDeviceType.None }.Concat(LedDevices))
            {
                item.listOfToggles.Add(new SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>(device, AddObject<ToggleButtonHandler>("Toggle" + device, item.transform)));
            }
            item.ledSelectorGroup = LedSelectorGroup("Colors", item.transform, prefabs);
            WireFields(item, item.gameObject);
            return item;
        }

        private static readonly SimDeviceType[] LedDevices =
        {
            SimDeviceType.SteeringWheel, SimDeviceType.Pedal, SimDeviceType.Wheelbase, SimDeviceType.Handbrake, SimDeviceType.GearShifter
        };

        /// <summary>
        /// The LED effects the car-assist menu lists, each registered with the LED effect service:
        /// ABS, traction control and the pit limiter per device, the green flag on the devices'
        /// strips and on the wheel's flag lights.
        /// </summary>
        private static void LedEffects(Transform parent)
        {
            // Each device yields four tuples in a fixed order. Only the steering wheel's green
            // flag uses LEDFLAGLIGHTS; every other device's flag uses LEDEFFECTFLAG.
            var effects = LedDevices.SelectMany(device => new[]
                {
                    (DisplayLayoutElementType.LEDEFFECTCAR, GameDataIdentifier.AbsActive, device, Color.yellow),
                    (DisplayLayoutElementType.LEDEFFECTCAR, GameDataIdentifier.TractionControlActive, device, Color.blue),
                    (DisplayLayoutElementType.LEDEFFECTCAR, GameDataIdentifier.PitLimiter, device, Color.white),
                    (device == SimDeviceType.SteeringWheel ? DisplayLayoutElementType.LEDFLAGLIGHTS : DisplayLayoutElementType.LEDEFFECTFLAG, GameDataIdentifier.FlagGreen, device, Color.green)
                });
            foreach (var (type, data, device, color) in effects)
            {
                // The name joins device and data, for example LedEffectPedalAbsActive, so each of
                // the twenty names is distinct.
                var element = new GameObject("LedEffect" + device + data).AddComponent<DisplayLayoutElementBase>();
                element.transform.SetParent(parent, false);
                Set(element, "registerAsLedEffect", true);
                element.AddGameData(data);
                // The identifier comes from the element's non-public field, after the game data is
                // added. Its serializables then get the device, element type, name and colours.
                var identifier = (DisplayLayoutElementIdentifier)Field(element, "identifier");
                identifier.Serializables.SimDeviceType = device;
                identifier.Serializables.DisplayLayoutElementType = type;
                identifier.Serializables.name = data.ToString();
                // Six entries of the one colour.
                identifier.Serializables.Color = Enumerable.Repeat(color, 6).ToList();
            }
        }

        private static GameObject LedSelectorPrefab(Transform prefabs)
        {
            var selector = new GameObject("LEDSelector", typeof(RectTransform), typeof(Image), typeof(Button)).AddComponent<LEDSelectorHandler>();
            selector.transform.SetParent(prefabs, false);
            var button = selector.GetComponent<Button>();
            Set(selector, "button", button);
            // Both colour states point at the same button.
            Set(selector, "colorButtonSelected", new ColorButton { button = button });
            Set(selector, "colorButtonNormal", new ColorButton { button = button });
            WireFields(selector, selector.gameObject);
            return selector.gameObject;
        }

        /// <summary>Gives a sub-panel mediator its panel object and the UI its fields name.</summary>
        private static void WireSubPanel(MonoBehaviour master, string field, Transform panel, Action<SubPanelMediatorBase, Transform> values = null)
        {
            var subPanel = (SubPanelMediatorBase)Field(master, field);
            // The mediator gets its panel object before the callback runs, and WireFields runs
            // last, after the callback has set its fields.
            subPanel.subPanel = panel.gameObject;
            values?.Invoke(subPanel, panel);
            WireFields(subPanel, panel.gameObject);
        }

        /// <summary>A dropdown with its closed item list, item prefab and its add, edit and trash buttons wired to the handler.</summary>
        private static DropDownMenuHandler Dropdown(string name, Transform parent, Transform prefabs)
        {
            var dropdown = new GameObject(name, typeof(RectTransform)).AddComponent<DropDownMenuHandler>();
            dropdown.transform.SetParent(parent, false);
            var selector = new GameObject("Items", typeof(RectTransform), typeof(VerticalLayoutGroup));
            selector.transform.SetParent(dropdown.transform, false);
            // The item list starts inactive, so the dropdown starts closed until its own button
            // toggles it.
            selector.SetActive(false);
            dropdown.dropDownItemSelector = (RectTransform)selector.transform;

            // The item prefab goes under the prefabs holder with a per-dropdown name, for example
            // DropDownMenuItemIdleDropdown.
            var item = AddObject<DropDownMenuItem>("DropDownMenuItem" + name, prefabs);
            item.gameObject.AddComponent<RectTransform>();
            item.button.gameObject.AddComponent<ToolTipInstantiator>();
            dropdown.dropDownMenuItemPrefab = item.gameObject;
            WireFields(dropdown, dropdown.gameObject);
            // The same three button listeners as EditableDropdown adds, attached here after
            // WireFields.
            dropdown.dropDownAddButton.onClick.AddListener(dropdown.MenuItemAddStart);
            dropdown.dropDownEditButton.onClick.AddListener(() => dropdown.MenuItemRenameStart(-1));
            dropdown.dropDownTrashButton.onClick.AddListener(dropdown.MenuItemTrash);
            OpenButton(dropdown);
            return dropdown;
        }

        /// <summary>The dropdown's own button, which opens and closes its item list.</summary>
        private static void OpenButton(DropDownMenuHandler dropdown)
        {
            var button = new GameObject("DropDownButton", typeof(RectTransform), typeof(Image), typeof(Button));
            button.transform.SetParent(dropdown.transform, false);
            button.GetComponent<Button>().onClick.AddListener(dropdown.DropDownSelectorStateToggle);
        }
    }
}
