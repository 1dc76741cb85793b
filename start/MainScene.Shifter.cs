using System.Collections.Generic;
using System.Linq;
using Mediators.Handlers.Shifter;
using Mediators.LedRendering;
using Mediators.Shifter;
using QuavaVex.SimSportsDevices;
using UnityEngine;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The gear shifter screen: its master mediator on its own active object, and its content
        /// panel with the input mode (H-pattern or sequential) and a graphic per mode that shows
        /// the engaged gear: eight gears in the H-pattern, up and down in sequential.
        /// </summary>
        private static void BuildShifter(GameObject services, GameObject canvas)
        {
            var master = new GameObject("MediatorShifterMaster").AddComponent<MediatorShifterMaster>();
            Set(master, "contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            Transform panel = DeviceContentPanel(canvas.transform, ContentPanelType.GEARSHIFTER, master.gameObject, "Shifter")[0];

            var shifter = (ShifterDataHandler)Field(master, "shifterDataHandler");
            shifter.subPanel = panel.gameObject;
            Set(shifter, "Hshifter", ShifterGraphic("HPattern", panel, Enumerable.Range(1, 8).Select(gear => "Gear" + gear)));
            Set(shifter, "SequentialShifter", ShifterGraphic("Sequential", panel, new[] { "Up", "Down" }));
            Set(shifter, "inputModeRadioButtonGroup", RadioGroup("InputModes", panel, "HPattern", "Sequential"));
            WireFields(shifter, panel.gameObject);
            DeviceLeds<LedMediatorShifter>(canvas.transform, SimDeviceType.GearShifter);
        }

        /// <summary>A shifter graphic with an object per gear, in the order of the shifter's buttons, none shown in neutral.</summary>
        private static ShifterHandler ShifterGraphic(string name, Transform parent, IEnumerable<string> gears)
        {
            var graphic = new GameObject(name, typeof(RectTransform)).AddComponent<ShifterHandler>();
            graphic.transform.SetParent(parent, false);
            var gearObjects = gears.Select(gear => AddObject<RectTransform>(gear, graphic.transform).gameObject).ToList();
            gearObjects.ForEach(gear => gear.SetActive(false));
            Set(graphic, "gearObjects", gearObjects);
            return graphic;
        }
    }
}
