/*
 * Builds the handbrake screen. It creates the master mediator with its dialog texts and a content
 * panel with two sub-panels, and adds import and export buttons bound to the master's handlers.
 * The calibration and map mediators are then read back from the master's fields. Calibration gets
 * one handler keyed to the throttle pin, a calibration range for the default brake variant, its
 * texts and an Analog/Button radio group, and is then wired against the first sub-panel. The map
 * mediator gets a response-curve editor from MapEditor and is wired against the second sub-panel,
 * and the handbrake's LED mediator is added last.
 */
using System.Collections.Generic;
using System.Linq;
using Handlers.Handbrake;
using Handlers.Pedals;
using Mediators.Handbrake;
using Mediators.LedRendering;
using Mediators.Pedals;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The handbrake screen: its master mediator on its own active object, and its content
        /// panel with the calibration sub-panel (calibration bar, deadzones, button indicator,
        /// analog/button input mode) and the response-curve sub-panel, plus the profile import
        /// and export buttons.
        /// </summary>
        private static void BuildHandbrake(GameObject services, GameObject canvas)
        {
            var master = new GameObject("MediatorHandbrakeMaster").AddComponent<MediatorHandbrakeMaster>();
            // The true argument lets GetComponentInChildren also find a ContentPanelHandler on an
            // inactive child; it returns the first one found, or null.
            Set(master, "contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            Set(master, "fileBrowserImportTitleText", new LocalizedString("UI", "Import handbrake profile"));
            Set(master, "userDialogAskWarningText", new LocalizedString("UI", "Importing a profile overwrites the handbrake's settings."));
            Set(master, "userDialogAskAcceptText", new LocalizedString("UI", "Import"));
            Set(master, "userDialogAskCancelText", new LocalizedString("UI", "Cancel"));

            Transform[] panels = DeviceContentPanel(canvas.transform, ContentPanelType.HANDBRAKE, master.gameObject, "HandbrakeCalibration", "HandbrakeMap");
            // Both buttons go on the parent of the calibration sub-panel, not inside either
            // sub-panel.
            ProfileButton(panels[0].parent, "ButtonImportProfile", master.OnButtonImportProfile);
            ProfileButton(panels[0].parent, "ButtonExportProfile", master.OnButtonExportProfile);

            // Cast like the map mediator below: a wrong type throws InvalidCastException, and a
            // null field fails on the next line.
            var calibration = (MediatorHandbrakeCalibration)Field(master, "mediatorHandbrakeCalibration");
            calibration.subPanel = panels[0].gameObject;
            var handler = new HandbrakeCalibrationDataHandler();
            Set(handler, "calibrationBarHandler", CalibrationBar("CalibrationBar", panels[0]));
            // The handbrake's single axis is keyed under PedalPin.Throttle, like the default
            // handbrake profile, which sets only a throttle axis.
            Set(calibration, "listCalibrationHandlers", new List<SerializableKeyValuePair<PedalPin, HandbrakeCalibrationDataHandler>>
            {
                new SerializableKeyValuePair<PedalPin, HandbrakeCalibrationDataHandler>(PedalPin.Throttle, handler)
            });
            // Calibration values exist only for PedalBrakeVariant.Default.
            Set(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>
            {
                new SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>(PedalBrakeVariant.Default, new CalibrationValuesContainer
                {
                    CalibrationRangeMin = 0f, CalibrationRangeMax = 1f, CalibrationRangeNeeded = 10000, CalibrationPaddingMinVal = 65, CalibrationPaddingMaxVal = 65
                })
            });
            Set(calibration, "calibrationBarValueEndString", "%");
            Set(calibration, "stringCalibration", new LocalizedString("UI", "Calibrate"));
            Set(calibration, "stringComplete", new LocalizedString("UI", "Complete"));
            Set(calibration, "stringCancel", new LocalizedString("UI", "Cancel"));
            // Buttons are created in argument order, so Analog is radioButtons[0] and Button is
            // radioButtons[1].
            Set(calibration, "radioInputModes", RadioGroup("InputModes", panels[0], "Analog", "Button"));
            // The button data handler inside the calibration mediator is wired against the
            // calibration sub-panel before the mediator itself is.
            WireFields(Field(calibration, "buttonDataHandler"), panels[0].gameObject);
            WireFields(calibration, panels[0].gameObject);

            var map = (MediatorHandbrakeMap)Field(master, "mediatorHandbrakeMap");
            map.subPanel = panels[1].gameObject;
            Set(map, "handbrakeMapDataHandler", MapEditor("HandbrakeMapEditor", panels[1]));
            WireFields(map, panels[1].gameObject);
            DeviceLeds<LedMediatorHandbrake>(canvas.transform, SimDeviceType.Handbrake);
        }

        /// <summary>A radio button group with one button per mode, named by the modes, in their order.</summary>
        private static RadioButtonGroup RadioGroup(string name, Transform parent, params string[] modes)
        {
            var group = new GameObject(name, typeof(RectTransform)).AddComponent<RadioButtonGroup>();
            group.transform.SetParent(parent, false);
            // Each mode gets a child named "Radio" plus the mode, e.g. RadioAnalog.
            group.radioButtons = modes.Select(mode => AddObject<RadioButtonHandler>("Radio" + mode, group.transform)).ToList();
            return group;
        }

        /// <summary>A response-curve editor: the map handler over its graph editor.</summary>
        private static PedalMapDataHandler MapEditor(string name, Transform parent)
        {
            var map = new GameObject(name, typeof(RectTransform));
            map.transform.SetParent(parent, false);
            // The component handler, chart and map data handler all sit on the one editor object.
            var component = Add<PedalMapComponentHandler>(map);
            var editor = Add<AwesomeCharts.LineChartWrapper>(map);
            // A dragged point's position is measured against the chart area's size.
            ((RectTransform)Field(editor, "chartArea")).sizeDelta = new Vector2(400, 400);
            Set(component, "graphEditor", editor);
            // The map data handler is added last and returned; the map mediator stores it as
            // handbrakeMapDataHandler.
            return Add<PedalMapDataHandler>(map);
        }
    }
}
