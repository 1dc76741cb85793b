using System.Collections.Generic;
using Mediators;
using UnityEngine;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The display screen: the layout mediator on its own object with the display's content
        /// panel (the layout sub-panel with the selector, brightness and toggles, and the unit
        /// settings sub-panel), its layouts and the notification handler.
        /// </summary>
        private static void BuildDisplayPanel(Transform canvas, Transform prefabs)
        {
            var mediator = new GameObject("MediatorDisplayLayout").AddComponent<MediatorDisplayLayout>();
            Add<DisplayNotificationHandler>(mediator.gameObject);
            var panels = DeviceContentPanel(canvas, ContentPanelType.DISPLAY, mediator.gameObject, "DisplayLayouts", "DisplaySettings");
            Transform panel = panels[0];

            var selector = AddObject<DisplayLayoutSelector>("DisplayLayoutSelector", panel);
            Set(selector, "dropDownMenuHandler", Dropdown("DisplayLayoutDropdown", selector.transform, prefabs));
            Set(mediator, "displayLayoutSelector", selector);
            Set(mediator, "displayLayoutIdle", Layout("Idle", prefabs));
            Set(mediator, "displayLayoutReady", Layout("Ready", prefabs));
            Set(mediator, "displayLayoutOff", Layout("Off", prefabs));
            Set(mediator, "displayLayoutSimhub", Layout("SimHub", prefabs));
            Set(mediator, "displayLayouts", new List<DisplayLayout> { Layout("Race", prefabs), Layout("Practice", prefabs), Layout("Endurance", prefabs) });
            Set(mediator, "brightnessSliders", new List<SliderHandler> { AddObject<SliderHandler>("Brightness", panel) });
            WireFields(mediator, mediator.gameObject);

            var settings = (MediatorDisplaySettings)Field(mediator, "mediatorDisplaySettings");
            settings.subPanel = panels[1].gameObject;
        }

        private static DisplayLayout Layout(string name, Transform prefabs)
        {
            var layout = AddObject<DisplayLayout>("Layout" + name, prefabs);
            Set(layout, "layoutName", name);
            return layout;
        }
    }
}
