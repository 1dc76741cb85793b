using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase;
using Mediators.LedRendering;
using QuavaVex.SimSportsDevices;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The wheelbase screen: its data mediator on an active object of its own (its status loop
        /// runs while the screen is closed), a device content panel with the centre calibration,
        /// torque, LED, safety and audio sub-panels holding the preset dropdown, a slider per
        /// profile and safety setting, the notification toggles, the buttons and the warnings; the
        /// status text under the left panel's wheelbase button; the wheelbase profile manager,
        /// which import offers a file to; and the wheelbase LED mediator, whose colour picker,
        /// toggle and default-colour button sit in the LED screen's wheelbase panel.
        /// </summary>
        private static void BuildWheelbase(GameObject services, GameObject canvas)
        {
            var prefabs = new GameObject("WheelbasePrefabs");
            prefabs.SetActive(false);
            AddObject<WheelbaseProfileManager>("WheelbaseProfileManager");

            var mediator = new GameObject("WheelbaseDataMediator").AddComponent<WheelbaseDataMediator>();
            var panels = DeviceContentPanel(canvas.transform, ContentPanelType.DEVICEWHEELBASE, mediator.gameObject,
                new[] { PanelTypes.WheelbaseCenterCalibration, PanelTypes.WheelbaseTorque, PanelTypes.WheelbaseLED, PanelTypes.WheelbaseSafety, PanelTypes.WheelbaseAudio }
                    .Select(type => "Panel" + type).ToArray());
            Transform centre = panels[0], torque = panels[1], safety = panels[3], audio = panels[4];
            mediator.contentPanelHandler = canvas.GetComponentInChildren<ContentPanelHandler>(true);
            foreach (var field in typeof(WheelbaseDataMediator).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                         .Where(f => f.FieldType == typeof(LocalizedString)))
            {
                Set(mediator, field.Name, new LocalizedString("UI", field.Name));
            }
            mediator.localizedStringVersion = new LocalizedString("UI", "Version ");
            mediator.leftPanelStatusHighTorque = new LocalizedString("UI", "High torque");
            mediator.leftPanelStatusLowTorque = new LocalizedString("UI", "Low torque");
            mediator.leftPanelStatusStandby = new LocalizedString("UI", "Standby");
            mediator.leftPanelStatusTorqueOff = new LocalizedString("UI", "Torque off");
            mediator.leftPanelStatusText = AddObject<TextMeshProUGUI>("StatusText", canvas.transform.Find("LeftPanel/LeftButton" + ContentPanelType.DEVICEWHEELBASE));

            // The preset dropdown, the profile sliders and the preset buttons in the torque panel.
            var dropdown = Dropdown("WheelbasePresets", torque, prefabs.transform);
            dropdown.maxMenuItems = (int)SimSportsWheelbase.MaxNumberOfProfiles;
            Set(mediator.dropDownDataHandler, "dropDownMenuHandler", dropdown);
            mediator.sliderDataHandlersProfile = ((WheelbaseProfileSettings[])Enum.GetValues(typeof(WheelbaseProfileSettings)))
                .Select(setting => new SliderDataHandler<WheelbaseProfileSettings>
                {
                    slider = AddObject<SliderHandler>("Slider" + setting, torque),
                    backEndEnum = setting,
                    normalizationRange = ProfileSliderRanges[setting]
                }).ToArray();
            mediator.toggleButtonHighTorque = Toggle("ToggleHighTorque", torque);
            var advanced = AddObject<ToggleGroupHandler>("AdvancedTorqueToggle", torque);
            advanced.toggleButtonHandlers = new List<ToggleButtonDataHandler>
            {
                AddObject<ToggleButtonDataHandler>("Simple", advanced.transform), AddObject<ToggleButtonDataHandler>("Advanced", advanced.transform)
            };
            mediator.toggleButtonAdvancedTorque = advanced;
            var defaultPreset = AddObject<RadioButtonGroup>("DefaultPreset", torque);
            defaultPreset.radioButtons = new List<RadioButtonHandler> { AddObject<RadioButtonHandler>("DefaultPresetRadio", defaultPreset.transform) };
            mediator.radioButtonDefaultPreset = defaultPreset;
            mediator.buttonSaveChanges = ActionButton("ButtonSave", torque, () => mediator.SaveButtonPressed());
            mediator.buttonSaveChangesNew = ActionButton("ButtonSaveNew", torque, () => mediator.SaveButtonPressed());
            mediator.buttonSaveAsNew = ActionButton("ButtonSaveAs", torque, mediator.SaveAsButtonPressed);
            mediator.buttonCopy = ActionButton("ButtonCopy", torque, mediator.SaveAsButtonPressed);
            mediator.buttonReset = ActionButton("ButtonReset", torque, mediator.ResetButtonPressed);
            mediator.buttonAddProfileAsNew = ActionButton("ButtonImportAsNew", torque, null);
            mediator.buttonAddProfileAsOverride = ActionButton("ButtonImportAsOverride", torque, null);
            mediator.buttonExportProfile = ActionButton("ButtonExport", torque, null);
            mediator.buttonDownloadPresets = ActionButton("ButtonDownloadPresets", torque, null);

            // The safety sliders: hands-off level 0..3, centring strength 0..100 and the safe mode's presets.
            Set(mediator, "sliderDataHandlerSafetySettings", ((SafetySliderSetting[])Enum.GetValues(typeof(SafetySliderSetting)))
                .Select(setting => new SliderDataHandlerMultiHolder<SafetySliderSetting>
                {
                    slider = AddObject<SliderHandler>("Slider" + setting, safety),
                    dataHandlers = new List<SliderDataHandlerMulti<SafetySliderSetting>>
                    {
                        new SliderDataHandlerMulti<SafetySliderSetting>
                        {
                            backEndEnum = setting,
                            rawRangeMaxCustom = setting == SafetySliderSetting.HandsOffSensitivity ? 3 : 100,
                            usePresetArray = setting == SafetySliderSetting.SafeMode,
                            presets = setting == SafetySliderSetting.SafeMode ? new[] { 0, 10, 30, 60, 100 } : new int[0]
                        }
                    }
                }).ToArray());

            // The notification toggles in the audio panel.
            mediator.toggleButtonNotificationAll = Toggle("ToggleNotificationAll", audio);
            mediator.toggleButtonNotificationDeviceStart = Toggle("ToggleNotificationDeviceStart", audio);
            mediator.toggleButtonNotificationTorqueClipping = Toggle("ToggleNotificationTorqueClipping", audio);
            mediator.toggleButtonNotificationResonanceReduction = Toggle("ToggleNotificationResonanceReduction", audio);

            // The centre calibration: the wheel graphic, its degree texts and the centre button.
            var calibration = mediator.centerCalibrationHandler;
            Set(calibration, "wheelGraphics", new[] { AddObject<Image>("WheelGraphic", centre) });
            Set(calibration, "degreesTexts", new[] { AddObject<TextMeshProUGUI>("Degrees", centre) });
            Set(calibration, "degreesTextsStart", new[] { AddObject<TextMeshProUGUI>("DegreesSign", centre) });
            Set(calibration, "degreesTextsEnd", new[] { AddObject<TextMeshProUGUI>("DegreesUnit", centre) });
            Set(calibration, "rotationObjects", new List<WheelbaseRotationObject>());
            Set(mediator, "rangeIndicator", AddObject<RangeIndicator>("RangeIndicator", centre));
            ActionButton("ButtonCenterCalibration", centre, mediator.CenterCalibrationButtonPressed);

            // The warnings: a motor fault's and the standby's, and the high-torque notice.
            mediator.warningMotorFaults = ((WheelbaseMotorFaultBits[])Enum.GetValues(typeof(WheelbaseMotorFaultBits))).Select(bit => Warning(bit)).ToList();
            mediator.warningStatusBits = new List<WarningUIObject<WheelbaseValravoStatusBits>> { Warning(WheelbaseValravoStatusBits.SERVO_STANDBY_BIT) };
            mediator.warningStatusBitsHighTorque = new List<WarningUIObject<WheelbaseValravoStatusBits>> { Warning(WheelbaseValravoStatusBits.HIGH_TORQUE_MODE_BIT) };
            Add<WheelbaseDataMediator>(mediator.gameObject);

            // The Forte's product graphics, whose LED overlay shows the LED colour.
            var graphics = canvas.GetComponentInChildren<PanelProductGraphicsHandler>(true);
            ProductGraphics(graphics.wheelbaseImageTargets, graphics.wheelbaseProductGraphicsDataHandlers, graphics.transform, SimDeviceType.Wheelbase, SimDeviceClass.Forte);

            BuildWheelbaseLeds(canvas.transform);
        }

        /// <summary>The range each profile setting's slider spans.</summary>
        private static readonly Dictionary<WheelbaseProfileSettings, PresetNormalizationRange> ProfileSliderRanges = new()
        {
            { WheelbaseProfileSettings.addr_max_angle, PresetNormalizationRange._180TO1440 },
            { WheelbaseProfileSettings.addr_main_gain, PresetNormalizationRange._0TO100 },
            { WheelbaseProfileSettings.addr_slew_rate_limit, PresetNormalizationRange._100TO9500 },
            { WheelbaseProfileSettings.addr_endstop_offset, PresetNormalizationRange._0TO100 }
        };

        private static WarningUIObject<T> Warning<T>(T identifier) where T : Enum
        {
            return new WarningUIObject<T> { warningIdentifier = identifier, warningText = new LocalizedString("UI", identifier.ToString()), errorIdsToIgnore = new List<uint>() };
        }

        /// <summary>An on/off toggle of its own, in no toggle group.</summary>
        private static ToggleButtonDataHandler Toggle(string name, Transform parent)
        {
            var toggle = AddObject<ToggleButtonDataHandler>(name, parent);
            toggle.toggleButton.group = null;
            return toggle;
        }

        /// <summary>A button whose click calls the action, as the scene's click events do.</summary>
        private static Button ActionButton(string name, Transform parent, UnityEngine.Events.UnityAction action)
        {
            var button = AddObject<Button>(name, parent);
            if (action != null)
            {
                button.onClick.AddListener(action);
            }
            return button;
        }

        /// <summary>
        /// The wheelbase LED mediator with its LED sub-panel's controls and preview materials; it
        /// sends 16-bit colours, whose last packet brings back the base's status.
        /// </summary>
        private static void BuildWheelbaseLeds(Transform canvas)
        {
            DeviceLeds<LedMediatorWheelbase>(canvas, SimDeviceType.Wheelbase, led =>
            {
                foreach (string side in new[] { "Left", "Top", "Right" })
                {
                    Set(led, "materialrenderVizualization" + side, new Material((Shader)null));
                }
                Set(led, "use16BitColors", true);
            });
        }
    }
}
