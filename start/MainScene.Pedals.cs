/*
 * Builds the pedal screen. It creates the pedal master, gives it a device content panel with one
 * sub-panel per PedalPanels name, then fills the master's fields and the mediators it holds. After
 * WireFields, BuildPedals reads those mediators back from the master's non-public fields and hands
 * each its sub-panel. PedalCalibrationPanel and PedalMapsPanel then build one calibration bar and
 * one response-curve map per PedalPin. The screen relies on the content panel handler, the panel
 * menu and the LED screen's pedal panel already existing on the canvas.
 */
using System;
using System.Collections.Generic;
using AwesomeCharts;
using Handlers.Pedals;
using Mediators.LedRendering;
using Mediators.Pedals;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The pedal screen: its master on its own active object (its Start finds the pedals), the
        /// device content panel with the showroom, calibration, pedal-map and debug sub-panels and
        /// their mediators, the title and the profile import and export buttons.
        /// </summary>
        private static void BuildPedals(GameObject services, GameObject canvas)
        {
            // The master sits on its own root object rather than inside the content panel, which
            // DeviceContentPanel creates inactive.
            var master = new GameObject("MediatorPedalsMaster").AddComponent<MediatorPedalsMaster>();
            // Enum.GetNames sorts names by their underlying values, and DeviceContentPanel returns
            // sub-panels in that order. The (int)PedalPanels casts below therefore index the right
            // panel only while the enum values run 0, 1, 2 and onward without gaps.
            Transform[] panels = DeviceContentPanel(canvas.transform, ContentPanelType.DEVICEPEDAL, master.gameObject, Enum.GetNames(typeof(PedalPanels)));
            // Every sub-panel is a child of the same content object, so the first one's parent is
            // that object. This needs PedalPanels to have at least one name.
            Transform content = panels[0].parent;
            Set(master, "_contentPanelHandler", canvas.GetComponentInChildren<ContentPanelHandler>(true));
            Set(master, "pedalTitle", AddObject<Text>("PedalTitle", content));
            Set(master, "fileBrowserImportTitleText", new LocalizedString("UI", "Import pedal profile"));
            Set(master, "userDialogAskWarningText", new LocalizedString("UI", "Importing a profile overwrites the pedals' settings."));
            Set(master, "userDialogAskAcceptText", new LocalizedString("UI", "Import"));
            Set(master, "userDialogAskCancelText", new LocalizedString("UI", "Cancel"));
            Set(master, "localizedStringPedals", new LocalizedString("UI", "Pedals"));
            Set(master, "localizedStringVersion", new LocalizedString("UI", "Version "));
            Set(master, "updateWithArgs", new LocalizedString("UI", "Update {0}"));
            Set(master, "areUpToDateWithArgs", new LocalizedString("UI", "{0} are up to date"));
            WireFields(master, master.gameObject);
            ProfileButton(content, "ButtonImportProfile", master.OnButtonImportProfile);
            ProfileButton(content, "ButtonExportProfile", master.OnButtonExportProfile);

            ((MediatorShowroom)Field(master, "mediatorShowroom")).subPanel = panels[(int)PedalPanels.SHOWROOM].gameObject;
            // Field reads each mediator from the master's non-public field of that name. A
            // misspelt name makes GetField return null and the read throw.
            PedalCalibrationPanel((MediatorPedalsCalibration)Field(master, "mediatorPedalsCalibration"), panels[(int)PedalPanels.CALIBRATION]);
            PedalMapsPanel((MediatorPedalMaps)Field(master, "mediatorPedalMaps"), panels[(int)PedalPanels.PEDAL_MAPS]);
            // The debug handler receives whatever the master's PedalsModel field holds at this
            // point.
            Set(panels[(int)PedalPanels.DEBUG].gameObject.AddComponent<PanelPedalDebugHandler>(), "pedalModelHandler", Field(master, "PedalsModel"));
            // DeviceLeds looks up ContentPanelLEDCONFIG/ledMediatorBase/PanelPedal, which
            // BuildLedPanel creates, so the LED screen must be built before the pedals.
            DeviceLeds<LedMediatorPedals>(canvas.transform, SimDeviceType.Pedal);
        }

        /// <summary>
        /// The calibration sub-panel: a calibration bar per pedal, in PedalPin order, the
        /// calibration mode toggle and the calibration ranges of each pedal variant.
        /// </summary>
        private static void PedalCalibrationPanel(MediatorPedalsCalibration calibration, Transform panel)
        {
            calibration.subPanel = panel.gameObject;
            var handlers = new List<SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>>();
            var buttonGroups = new List<CanvasGroup>();
            // Enum.GetValues yields pins in value order. Each pin gets a fresh handler and bar,
            // and handlers and buttonGroups grow in step, so the Nth entry of each belongs to the
            // same pin.
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                var handler = new PedalCalibrationDataHandler();
                var bar = CalibrationBar("CalibrationBar" + pin, panel);
                Set(handler, "calibrationBarHandler", bar);
                handlers.Add(new SerializableKeyValuePair<PedalPin, PedalCalibrationDataHandler>(pin, handler));
                buttonGroups.Add(bar.gameObject.AddComponent<CanvasGroup>());
            }
            Set(calibration, "listCalibrationHandlers", handlers);
            Set(calibration, "calibrationButtonCanvasGroups", buttonGroups);
            // Only the whole sub-panel is a calibration canvas group, while each bar's own group
            // goes into the button list.
            Set(calibration, "calibrationCanvasGroups", new List<CanvasGroup> { panel.gameObject.AddComponent<CanvasGroup>() });
            // A sweep must cover a third of the sensor's travel; the stored range sits 65 inside it.
            CalibrationValuesContainer Range() => new CalibrationValuesContainer
            {
                CalibrationRangeMin = 0, CalibrationRangeMax = 1, CalibrationRangeNeeded = 20000, CalibrationPaddingMinVal = 65, CalibrationPaddingMaxVal = 65
            };
            // Each variant list calls Range() anew, so the three pedals hold separate containers
            // and changing one leaves the others alone. Each pedal has a single variant entry:
            // Default for the brake, Undefined for throttle and clutch.
            Set(calibration, "BrakeVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>>
            {
                new SerializableKeyValuePair<PedalBrakeVariant, CalibrationValuesContainer>(PedalBrakeVariant.Default, Range())
            });
            Set(calibration, "ThrottleVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>>
            {
                new SerializableKeyValuePair<PedalThrottleVariant, CalibrationValuesContainer>(PedalThrottleVariant.Undefined, Range())
            });
            Set(calibration, "ClutchVariantCalibrationValuesPairs", new List<SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>>
            {
                new SerializableKeyValuePair<PedalClutchVariant, CalibrationValuesContainer>(PedalClutchVariant.Undefined, Range())
            });
            Set(calibration, "calibrationBarValueEndString", "%");
            Set(calibration, "stringCalibration", new LocalizedString("UI", "Calibrate"));
            Set(calibration, "stringComplete", new LocalizedString("UI", "Complete"));
            Set(calibration, "stringCancel", new LocalizedString("UI", "Cancel"));
            WireFields(calibration, panel.gameObject);
        }

        /// <summary>A calibration bar with its primary area, which the bar copies for its other areas.</summary>
        private static CalibrationBarHandler CalibrationBar(string name, Transform parent)
        {
            var bar = new GameObject(name, typeof(RectTransform)).AddComponent<CalibrationBarHandler>();
            bar.transform.SetParent(parent, false);
            var area = new GameObject("Area", typeof(RectTransform), typeof(Image));
            area.transform.SetParent(bar.transform, false);
            Set(bar, "areas", new List<RectTransform> { (RectTransform)area.transform });
            WireFields(bar, bar.gameObject);
            return bar;
        }

        /// <summary>
        /// The pedal-map sub-panel: a response-curve editor per pedal, in PedalPin order side by
        /// side, whose chart area has a size to drag points in, and the maps' on/off toggle.
        /// </summary>
        private static void PedalMapsPanel(MediatorPedalMaps maps, Transform panel)
        {
            maps.subPanel = panel.gameObject;
            var pedalMaps = new List<SerializableKeyValuePair<PedalPin, PedalMapDataHandler>>();
            foreach (PedalPin pin in Enum.GetValues(typeof(PedalPin)))
            {
                var map = new GameObject("PedalMap" + pin, typeof(RectTransform));
                map.transform.SetParent(panel, false);
                // Maps sit 250 units apart on x by pin value, each with a 200 by 200 chart area. A
                // pin of value 0 lands at x = 0, one of value 2 at x = 500.
                map.transform.localPosition = new Vector3(250 * (int)pin, 0);
                var chartArea = AddObject<RectTransform>("ChartArea", map.transform);
                chartArea.sizeDelta = new Vector2(200, 200);
                // The chart wrapper sits on the map object itself and takes the child chart area.
                // The component handler then edits through the wrapper, and the data handler
                // reaches the curve through the component handler.
                var chart = map.AddComponent<LineChartWrapper>();
                Set(chart, "chartArea", chartArea);
                WireFields(chart, map);
                var component = Add<PedalMapComponentHandler>(map);
                Set(component, "graphEditor", chart);
                var data = Add<PedalMapDataHandler>(map);
                Set(data, "pedalMapComponentHandler", component);
                // Pins are keyed in enum order, the same order as the calibration handlers.
                pedalMaps.Add(new SerializableKeyValuePair<PedalPin, PedalMapDataHandler>(pin, data));
            }
            Set(maps, "listPedalMaps", pedalMaps);
            WireFields(maps, panel.gameObject);
        }

        /// <summary>
        /// Adds a plain button under parent whose click calls onClick. The button is not returned.
        /// </summary>
        private static void ProfileButton(Transform parent, string name, UnityAction onClick)
        {
            var button = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            button.transform.SetParent(parent, false);
            button.GetComponent<Button>().onClick.AddListener(onClick);
        }
    }
}
