/*
 * Builds the scene's navigation: content panels, their panel menus and the left panel buttons that
 * switch between them. BuildNavigation makes the settings and dev playground panels through
 * ContentPanel and collects their activation entries in a list. It then hands that list, as an
 * array, to the content panel handler it creates. Device screens later call DeviceContentPanel,
 * which appends its own entry to that handler's array, so it relies on the handler and on the
 * "PanelMenu" object built here. Menu buttons and left buttons share ButtonColors for their
 * per-state colours.
 */
using System.Collections.Generic;
using System.Linq;
using QuavaVex.SimSportsDevices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The background video, two content panels with two panels each and a menu of buttons
        /// per content panel, the content panel handler that switches them, and the left panel
        /// with a button per content panel and per device type (the settings button always on).
        /// </summary>
        private static void BuildNavigation(GameObject services, GameObject canvas)
        {
            var video = AddObject<VideoPlayerUtil>("BackgroundVideo", canvas.transform);
            video.videoPlayer = AddObject<VideoPlayer>("Video", video.transform);

            var menu = new GameObject("PanelMenu", typeof(RectTransform));
            menu.transform.SetParent(canvas.transform, false);
            // Filled by each ContentPanel call below and read once, when the content panel handler
            // is created. Entries added after that go through DeviceContentPanel instead.
            var entries = new List<ContentPanelActivatableObjectArray>();
            var settings = ContentPanel(canvas.transform, menu.transform, entries, ContentPanelType.SETTINGS, PanelTypes.SettingsGeneral, PanelTypes.SettingsInfo, PanelTypes.SettingsGameSetup, PanelTypes.SettingsUpgradeDevice);
            var playground = ContentPanel(canvas.transform, menu.transform, entries, ContentPanelType.DEVPLAYGROUND, PanelTypes.DevPlaygroundDropdown, PanelTypes.DevPlaygroundButtons, PanelTypes.DevPlaygroundGameDataTest);
            // The associations ContentPanel returned link each of these two content panel types to
            // its panel objects for the scene handler helper, beside the activation entries above.
            Set(services.GetComponent<SceneHandlerHelper>(), "PanelAssociations", new List<SceneHandlerPanelAssociation> { settings, playground });

            var leftPanel = AddObject<LeftPanelHandler>("LeftPanel", canvas.transform);
            var content = new GameObject("ContentPanelHandler", typeof(RectTransform));
            content.transform.SetParent(canvas.transform, false);
            var contentHandler = content.AddComponent<ContentPanelHandler>();
            contentHandler.leftPanelHandler = leftPanel;
            contentHandler.activateableObjects = entries.ToArray();
            Add<ContentPanelHandler>(content);

            leftPanel.leftPanelButtons = new[]
            {
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.DEVICEWHEELBASE, SimDeviceType.Wheelbase),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.DEVICESTEERINGWHEEL, SimDeviceType.SteeringWheel),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.DEVICEPEDAL, SimDeviceType.Pedal),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.HANDBRAKE, SimDeviceType.Handbrake),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.GEARSHIFTER, SimDeviceType.GearShifter),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.DISPLAY, SimDeviceType.Display),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.LEDCONFIG, SimDeviceType.Pedal, SimDeviceType.SteeringWheel, SimDeviceType.Wheelbase, SimDeviceType.Handbrake, SimDeviceType.GearShifter),
                LeftButton(leftPanel.transform, contentHandler, ContentPanelType.SETTINGS, SimDeviceType.None)
            };
            // SETTINGS is the only type listed, matching the one left button whose device list is
            // just SimDeviceType.None.
            Set(leftPanel, "alwaysActiveButtons", new List<ContentPanelType> { ContentPanelType.SETTINGS });
        }

        /// <summary>A left panel button that opens its content panel, active while one of its devices is connected.</summary>
        private static LeftPanelButton LeftButton(Transform parent, ContentPanelHandler contentHandler, ContentPanelType type, params SimDeviceType[] devices)
        {
            // The name carries the panel type, for example "LeftButtonDISPLAY". ButtonColors
            // copies it into the label text.
            var go = new GameObject("LeftButton" + type, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            var button = Add<LeftPanelButton>(go);
            ButtonColors(button);
            button.panelType = type;
            // params arrives as an array. ToList gives the button its own list, and a call with no
            // devices yields an empty one.
            button.deviceType = devices.ToList();
            button.toggleButton = true;
            // The lambda captures this call's type, so each button activates its own content
            // panel.
            button.button.onClick.AddListener(() => contentHandler.PanelActivateWithEnum(type));
            return button;
        }

        /// <summary>
        /// A button's colour per state over its own image and a label: the accent when selected,
        /// lighter styles on hover, subtle ones when deactivated.
        /// </summary>
        private static void ButtonColors(LeftPanelButton button)
        {
            var label = AddObject<TextMeshProUGUI>("Label", button.transform);
            label.text = button.name;
            var image = button.GetComponent<Image>();
            // The local function captures one image and one label, so every state object below
            // recolours the same two targets with a different pair of styles.
            ColorObject Colors(ColorStyleNames imageStyle, ColorStyleNames textStyle) => new ColorObject
            {
                colorImages = new[] { new ColorImage { color = imageStyle, image = image } },
                colorTexts = new[] { new ColorText { color = textStyle, textMesh = label } }
            };
            button.colorActiveObj = Colors(ColorStyleNames.PRIMARY, ColorStyleNames.TEXTNORMAL);
            button.colorActiveSelectObj = Colors(ColorStyleNames.ACCENT, ColorStyleNames.TEXTHIGHLIGHT);
            button.colorActiveHoverObj = Colors(ColorStyleNames.SECONDARY, ColorStyleNames.TEXTHIGHLIGHT);
            button.colorActiveHoverSelectObj = Colors(ColorStyleNames.ACCENTBACKGROUND, ColorStyleNames.TEXTHIGHLIGHT);
            button.colorDeactivatedObj = Colors(ColorStyleNames.BACKGROUNDSECONDARY, ColorStyleNames.TEXTSUBTLE);
        }

        /// <summary>
        /// A device's content panel, entered in the content panel handler's list: its panel
        /// handler tells the master, which stays on its own active object, of the panel and the
        /// sub-panels, one per name, that its menu's buttons select. Returns the sub-panels.
        /// </summary>
        private static Transform[] DeviceContentPanel(Transform canvas, ContentPanelType type, GameObject master, params string[] subPanels)
        {
            // Passing true finds the handler even while it is inactive. If none exists yet, this
            // is null and the append below throws, so BuildNavigation must run first.
            var contentHandler = canvas.GetComponentInChildren<ContentPanelHandler>(true);
            var content = new GameObject("ContentPanel" + type, typeof(RectTransform));
            content.transform.SetParent(canvas, false);
            content.SetActive(false);
            var handler = content.AddComponent<ContentPanelPedalsHandler>();
            handler.masterMediatorObject = master;
            var panelMenu = AddObject<PanelMenuHandler>("PanelMenu" + type, canvas.Find("PanelMenu"));
            var panels = new List<GameObject>();
            var menuButtons = new List<LeftPanelButton>();
            foreach (string name in subPanels)
            {
                // Declared inside the loop, so each click listener captures its own value. For
                // names A, B and C the buttons select 0, 1 and 2, and only A starts active.
                int index = panels.Count;
                var panel = new GameObject(name, typeof(RectTransform));
                panel.transform.SetParent(content.transform, false);
                panel.SetActive(index == 0);
                panels.Add(panel);

                var button = MenuButton("Button" + name, panelMenu.transform, menuButtons);
                button.GetComponent<Button>().onClick.AddListener(() => handler.SelectPanel(index));
            }
            handler.panels = panels.ToArray();
            panelMenu.panelMenuButtons = menuButtons.ToArray();
            // Append yields a new array with this entry last, which replaces the array
            // BuildNavigation set. Earlier entries keep their order.
            contentHandler.activateableObjects = contentHandler.activateableObjects
                .Append(new ContentPanelActivatableObjectArray { panelType = type, panelMenuHandler = panelMenu, ObjectsToActivate = new[] { content } }).ToArray();
            // The sub-panels come back in the order of the names, so callers can index them by
            // position.
            return panels.Select(p => p.transform).ToArray();
        }

        /// <summary>A panel menu's button, active and toggled on when its panel shows.</summary>
        private static GameObject MenuButton(string name, Transform menu, List<LeftPanelButton> menuButtons)
        {
            var button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            button.transform.SetParent(menu, false);
            Add<PanelMenuButtonHandler>(button);
            var menuButton = Add<LeftPanelButton>(button);
            ButtonColors(menuButton);
            menuButton.activated = true;
            menuButton.toggleButton = true;
            menuButtons.Add(menuButton);
            return button;
        }

        /// <summary>
        /// Builds an inactive content panel holding one inactive panel and one panel-select menu
        /// button per PanelTypes value. It adds the panel's activation entry to entries and returns
        /// the association of panel types to panel objects. Unlike DeviceContentPanel, no panel
        /// starts active, and each button carries its panel type instead of an index listener.
        /// </summary>
        private static SceneHandlerPanelAssociation ContentPanel(Transform canvas, Transform menu, List<ContentPanelActivatableObjectArray> entries, ContentPanelType type, params PanelTypes[] panels)
        {
            var content = new GameObject("ContentPanel" + type, typeof(RectTransform));
            content.transform.SetParent(canvas, false);
            content.SetActive(false);
            var panelMenu = AddObject<PanelMenuHandler>("PanelMenu" + type, menu);
            var menuButtons = new List<LeftPanelButton>();
            var association = new SceneHandlerPanelAssociation { contentPanelType = type, contentPanel = content, associations = new List<SceneHandlerPanelAssociationType>() };
            foreach (PanelTypes panelType in panels)
            {
                var panel = new GameObject("Panel" + panelType, typeof(RectTransform));
                panel.transform.SetParent(content.transform, false);
                panel.SetActive(false);
                association.associations.Add(new SceneHandlerPanelAssociationType { panelType = panelType, panelObject = panel });

                // MenuButton appends the button to menuButtons before PanelSelectButton is added
                // and given this iteration's panel type, so the menu's button order follows the
                // order of panels.
                Set(Add<PanelSelectButton>(MenuButton("Button" + panelType, panelMenu.transform, menuButtons)), "panelType", panelType);
            }
            panelMenu.panelMenuButtons = menuButtons.ToArray();
            // The entry goes only into the caller's list. The content panel handler receives it
            // when BuildNavigation turns that list into an array.
            entries.Add(new ContentPanelActivatableObjectArray { panelType = type, panelMenuHandler = panelMenu, ObjectsToActivate = new[] { content } });
            return association;
        }
    }
}
