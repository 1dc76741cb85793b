/*
 * Builds the display screen's object tree in a fixed order. First comes a layout mediator with a
 * notification handler on the same object and a content panel with two sub-panels. The mediator's
 * fields are then filled: a layout selector, four fixed layouts, three selectable layouts, a
 * brightness slider, touch areas, and one notification prefab per notification type. WireFields
 * runs on the mediator only after all of that, and only then is the settings mediator read back
 * and given the second sub-panel, unit dropdowns, localizers and unit maps. Layouts and
 * notification prefabs hang under the shared prefabs transform, while the selector and slider sit
 * on the first sub-panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.Services.SimData;
using Mediators;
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
        /// The display screen: the layout mediator on its own object (with its toggles, render
        /// parents and touch areas) with the display's content panel (the layout sub-panel with
        /// the selector and brightness slider, and the unit settings sub-panel), its layouts and
        /// the notification handler.
        /// </summary>
        private static void BuildDisplayPanel(Transform canvas, Transform prefabs)
        {
            var mediator = new GameObject("MediatorDisplayLayout").AddComponent<MediatorDisplayLayout>();
            // The notification handler shares the mediator's object, which is why it is fetched
            // again later with mediator.GetComponent.
            Add<DisplayNotificationHandler>(mediator.gameObject);
            // panels[0] receives the selector and brightness slider below, and panels[1] becomes
            // the settings mediator's sub-panel further down.
            var panels = DeviceContentPanel(canvas, ContentPanelType.DISPLAY, mediator.gameObject, "DisplayLayouts", "DisplaySettings");
            Transform panel = panels[0];

            var selector = AddObject<DisplayLayoutSelector>("DisplayLayoutSelector", panel);
            Set(selector, "dropDownMenuHandler", Dropdown("DisplayLayoutDropdown", selector.transform, prefabs));
            Set(mediator, "displayLayoutSelector", selector);
            // The Idle, Ready, Off and SimHub layouts are stored bare and never pass through
            // Elements, so they get no unit texts, fast indicator or wheel info.
            Set(mediator, "displayLayoutIdle", Layout("Idle", prefabs));
            Set(mediator, "displayLayoutReady", Layout("Ready", prefabs));
            Set(mediator, "displayLayoutOff", Layout("Off", prefabs));
            Set(mediator, "displayLayoutSimhub", Layout("SimHub", prefabs));
            // Only Race, Practice and Endurance go through Elements, and the list keeps that
            // order.
            Set(mediator, "displayLayouts", new[] { "Race", "Practice", "Endurance" }.Select(name => Elements(Layout(name, prefabs))).ToList());
            Set(mediator, "brightnessSliders", new List<SliderHandler> { AddObject<SliderHandler>("Brightness", panel) });
            // The back corner is the display's top left (a tenth across, a fifth down), the forward corner its top right.
            Set(mediator, "touchAreaBack", new Vector2(0.1f, 0.2f));
            Set(mediator, "touchAreaForward", new Vector2(0.9f, 0.2f));
            // The touch areas are a child of the mediator's own object, not of a content
            // sub-panel.
            var touchAreas = AddObject<TouchAreaHandler>("TouchAreas", mediator.transform);
            // Each name is used both as the child image's object name and as the field name passed
            // to Set, so a name here has to match a field of TouchAreaHandler.
            foreach (string area in new[] { "touchAreaRight", "touchAreaLeft", "backgroundFadeTop", "backgroundFadeBottom" })
            {
                Set(touchAreas, area, AddObject<Image>(area, touchAreas.transform));
            }
            // The object is deactivated only after its four images are added, so the touch areas
            // start hidden.
            touchAreas.gameObject.SetActive(false);
            Set(mediator, "touchAreaHandler", touchAreas);
            // There is one entry per DisplayNotificationType value, in enum order, and each entry
            // gets its own prefab from Notification, so a new enum value gets a prefab without
            // changes here.
            Set(mediator, "notificationTypes", Enum.GetValues(typeof(DisplayNotificationType)).Cast<DisplayNotificationType>()
                .Select(type => new SerializableKeyValuePair<DisplayNotificationType, DisplayLayoutNotificationHandler>(type, Notification(type, prefabs))).ToList());
            // Only three game data identifiers get notification data: the green flag as FLAG in
            // green, and ABS and traction control both as CARASSIST in yellow.
            Set(mediator.GetComponent<DisplayNotificationHandler>(), "possibleNotifications", new List<DisplayNotificationData>
            {
                new DisplayNotificationData { identifier = GameDataIdentifier.FlagGreen, type = DisplayNotificationType.FLAG, color = Color.green },
                new DisplayNotificationData { identifier = GameDataIdentifier.AbsActive, type = DisplayNotificationType.CARASSIST, color = Color.yellow },
                new DisplayNotificationData { identifier = GameDataIdentifier.TractionControlActive, type = DisplayNotificationType.CARASSIST, color = Color.yellow }
            });
            // Runs after every explicit Set above; the settings mediator is read from the mediator
            // only after this call.
            WireFields(mediator, mediator.gameObject);

            // The cast throws InvalidCastException if the field holds another type; if it is null,
            // the next line throws NullReferenceException.
            var settings = (MediatorDisplaySettings)Field(mediator, "mediatorDisplaySettings");
            settings.subPanel = panels[1].gameObject;
            // One dropdown per DisplayDefaultSettings value, named "Units" plus the value and
            // placed on the settings sub-panel.
            Set(settings, "dropdowns", Enum.GetValues(typeof(DisplayDefaultSettings)).Cast<DisplayDefaultSettings>()
                .Select(unit => new SerializableKeyValuePair<DisplayDefaultSettings, DropDownMenuHandler>(unit, Dropdown("Units" + unit, panels[1], prefabs))).ToList());
            settings.distanceUnitsLocalizer = Localizer<DisplaySettingDistanceUnits>();
            settings.fuelUnitsLocalizer = Localizer<DisplaySettingFuelUnits>();
            settings.pressureUnitsLocalizer = Localizer<DisplaySettingPressureUnits>();
            settings.temperatureUnitsLocalizer = Localizer<DisplaySettingTemperatureUnits>();
            settings.timeUnitsLocalizer = Localizer<DisplaySettingTimeUnits>();
            // Speed has no shown enum of its own; the shown distance units are paired with
            // Unit_Speed.
            Set(settings, "unitMapSpeed", UnitMap<DisplaySettingDistanceUnits, Unit_Speed>());
            Set(settings, "unitMapFuel", UnitMap<DisplaySettingFuelUnits, Unit_Fuel>());
            Set(settings, "unitMapPressure", UnitMap<DisplaySettingPressureUnits, Unit_Pressure>());
            Set(settings, "unitMapTemperature", UnitMap<DisplaySettingTemperatureUnits, Unit_Temperature>());
        }

        /// <summary>Each shown unit with the unit of the same place in GlobalSimData's enum (metric with km/h, litres with litres...).</summary>
        private static List<SerializableKeyValuePair<TShown, TData>> UnitMap<TShown, TData>() where TShown : Enum where TData : Enum
        {
            // Enum.GetValues lists values by ascending underlying value, and the i-th shown value
            // is paired with the i-th data value. For example, shown [A, B] and data [X, Y, Z]
            // give A→X and B→Y. If the data enum has fewer values, GetValue(i) throws
            // IndexOutOfRangeException.
            return Enum.GetValues(typeof(TShown)).Cast<TShown>()
                .Select((unit, i) => new SerializableKeyValuePair<TShown, TData>(unit, (TData)Enum.GetValues(typeof(TData)).GetValue(i))).ToList();
        }

        /// <summary>A notification prefab of the type: its name and value texts, colour image and one demo playlist.</summary>
        private static DisplayLayoutNotificationHandler Notification(DisplayNotificationType type, Transform prefabs)
        {
            var go = new GameObject("Notification" + type, typeof(RectTransform));
            go.transform.SetParent(prefabs, false);
            var notification = go.AddComponent<DisplayLayoutNotificationHandler>();
            // The layout name matches the object name, e.g. type FLAG gives "NotificationFLAG" for
            // both.
            Set(notification, "layoutName", "Notification" + type);
            Set(notification, "graphics", new List<Graphic> { AddObject<Image>("Background", go.transform) });
            Set(notification, "textDataNames", new List<TMPro.TextMeshProUGUI> { AddObject<TMPro.TextMeshProUGUI>("Name", go.transform) });
            Set(notification, "textDataValues", new List<TMPro.TextMeshProUGUI> { AddObject<TMPro.TextMeshProUGUI>("Value", go.transform) });
            Set(notification, "demo", new List<TweenPlaylist> { AddObject<TweenPlaylist>("Demo", go.transform) });
            return notification;
        }

        /// <summary>
        /// A selectable layout's elements: the unit of each unit setting, a fast-car indicator
        /// shown while the speed is above 50 and the wheel info.
        /// </summary>
        private static DisplayLayout Elements(DisplayLayout layout)
        {
            // Only these four settings get a unit text, and each text object carries a
            // DisplayUnitStringHandler told its setting.
            foreach (DisplayDefaultSettings unit in new[] { DisplayDefaultSettings.SPEED, DisplayDefaultSettings.FUEL, DisplayDefaultSettings.PRESSURE, DisplayDefaultSettings.TEMPERATURE })
            {
                var text = AddObject<TMPro.TextMeshProUGUI>("Unit" + unit, layout.transform);
                Set(Add<DisplayUnitStringHandler>(text.gameObject), "unit", unit);
            }
            var indicator = new GameObject("FastIndicator", typeof(RectTransform));
            indicator.transform.SetParent(layout.transform, false);
            // Starts inactive, matching the state element's default desired state of false set
            // below.
            indicator.SetActive(false);
            var state = AddObject<DisplayLayoutElementActiveState>("FastIndicatorState", layout.transform);
            // The element reads the game's Speed value, and getBoolFromFloat with a limit of 50
            // turns that float into the indicator's on/off state.
            state.AddGameData(GameDataIdentifier.Speed);
            Set(state, "defaultDesiredState", false);
            Set(state, "objectsToSetStateOn", new List<GameObject> { indicator });
            Set(state, "getBoolFromFloat", true);
            Set(state, "floatLimit", 50f);
            Set(state, "lookEveryFrame", true);
            AddObject<WheelInfoElement>("WheelInfo", layout.transform);
            return layout;
        }

        /// <summary>
        /// Makes an object named "Layout" plus the name under prefabs, with layoutName set to the
        /// bare name; "Race" gives the object LayoutRace with layoutName Race.
        /// </summary>
        private static DisplayLayout Layout(string name, Transform prefabs)
        {
            var layout = AddObject<DisplayLayout>("Layout" + name, prefabs);
            Set(layout, "layoutName", name);
            return layout;
        }
    }
}
