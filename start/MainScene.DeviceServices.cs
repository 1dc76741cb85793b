using System.Collections.Generic;
using System.Linq;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using ServicesAndManagers;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The services a connected device's screens and LEDs call: the device input service, the
        /// device upgrade mediator (asked for a pedal's class when it has overrides), the product
        /// graphics of the connected devices (an image and an LED image for the pedals, handbrake,
        /// shifter and the Forte Formula steering wheel, with a placeholder of its own per picture,
        /// also for a device with its expansion, e.g. pedals with their clutch) and the 3D model's
        /// render camera, which renders a frame when a device is found or a profile applied.
        /// </summary>
        private static void BuildDeviceServices(GameObject services, GameObject canvas)
        {
            Add<DeviceInputService>(services);
            // The upgrade menu is the settings' upgrade panel and its menu button.
            var upgrade = new GameObject("DeviceUpgradeMediator").AddComponent<DeviceUpgradeMediator>();
            upgrade.transform.SetParent(canvas.transform, false);
            upgrade.contentPanel = canvas.transform.Find("ContentPanelSETTINGS/PanelSettingsUpgradeDevice").gameObject;
            upgrade.menuButton = canvas.transform.Find("PanelMenu/PanelMenuSETTINGS/ButtonSettingsUpgradeDevice").gameObject;
            Set(upgrade, "contentHolder", upgrade.contentPanel.transform);
            Set(upgrade, "generalPanelButton", canvas.transform.Find("PanelMenu/PanelMenuSETTINGS/ButtonSettingsGeneral").GetComponent<Button>());
            UpgradeTiers(upgrade);
            Add<DeviceUpgradeMediator>(upgrade.gameObject);
            var graphics = AddObject<PanelProductGraphicsHandler>("PanelProductGraphicsHandler", canvas.transform);
            ProductGraphics(graphics.pedalImageTargets, graphics.pedalProductGraphicsDataHandlers, graphics.transform, SimDeviceType.Pedal, SimDeviceClass.Forte);
            ProductGraphics(graphics.handbrakeImageTargets, graphics.HandbrakeProductGraphicsDataHandlers, graphics.transform, SimDeviceType.Handbrake, SimDeviceClass.Forte);
            ProductGraphics(graphics.shifterImageTargets, graphics.ShifterProductGraphicsDataHandlers, graphics.transform, SimDeviceType.GearShifter, SimDeviceClass.None);
            ProductGraphics(graphics.steeringWheelImageTargets, graphics.SteeringWheelProductGraphicsDataHandlers, graphics.transform, SimDeviceType.SteeringWheel, SimDeviceClass.Forte,
                new ProductGraphicsSteeringWheelIdentifier(null) { wheelType = SimDeviceWheelType.Formula, hasDisplay = false });
            AddObject<RTT3DCameraUtil>("RTT3DCameraUtil");
        }

        /// <summary>
        /// The upgrade panel's data: a setting explainer with a dropdown as the prefab of a device's
        /// upgrade choice (kept under an inactive holder), the upgrade targets of the fakes' hardware
        /// ids (Forte pedals can be set up as the Default set with hydraulic brake and ABS; a La Prima
        /// or Initium base, the classes that report an upgrade by their max motor current, can take
        /// the Plus tier's torque limits and go back to their own) with their overrides (the plain
        /// Forte entry has no class, so it is only looked up by id and no pedal is matched to it), and
        /// the texts; {0} is the device or target name, {1} the target.
        /// </summary>
        private static void UpgradeTiers(DeviceUpgradeMediator upgrade)
        {
            var prefabs = new GameObject("UpgradePrefabs");
            prefabs.SetActive(false);
            var explainer = new GameObject("UpgradeExplainer", typeof(RectTransform)).AddComponent<SettingExplainerHandler>();
            explainer.transform.SetParent(prefabs.transform, false);
            explainer.dropdownObject = Dropdown("UpgradeDropdown", explainer.transform, prefabs.transform);
            WireFields(explainer, explainer.gameObject);
            Set(upgrade, "settingExplainerPrefab", explainer.gameObject);
            Set(upgrade, "upgradablePedals", UpgradeChoice(SimDeviceType.Pedal, "pedals", Restriction(SimSportsPedalHardwareId.Forte, SimSportsPedalHardwareId.Forte, SimSportsPedalHardwareId.Default)));
            Set(upgrade, "upgradableWheelbases", UpgradeChoice(SimDeviceType.Wheelbase, "wheelbase",
                Restriction(WheelbaseHardwareType.LaPrima, WheelbaseHardwareType.LaPrima, WheelbaseHardwareType.LaPrimaPlus),
                Restriction(WheelbaseHardwareType.Initium, WheelbaseHardwareType.Initium, WheelbaseHardwareType.InitiumPlus)));
            Set(upgrade, "upgradeOverridesPedalDefault", new PedalUpgradeOverride());
            Set(upgrade, "upgradeOverridesPedal", new List<PedalUpgradeOverride>
            {
                new PedalUpgradeOverride { DeviceClass = SimDeviceClass.None, deviceEnum = SimSportsPedalHardwareId.Forte },
                new PedalUpgradeOverride
                {
                    DeviceClass = SimDeviceClass.Forte, deviceEnum = SimSportsPedalHardwareId.Default, brakeVariant = PedalBrakeVariant.Default,
                    brakeType = PedalBrakeType.BrakeTypeHydraulic, LedLayoutType = PedalLedLayoutType.LedLayoutFull, absCapable = true
                }
            });
            Set(upgrade, "upgradeOverridesWheelbase", new List<WheelbaseUpgradeOverride>
            {
                new WheelbaseUpgradeOverride { DeviceClass = SimDeviceClass.LaPrima, deviceEnum = WheelbaseHardwareType.LaPrimaPlus, torquelimit_cont = 12000, torquelimit_peak = 20000, max_output_power = 600 },
                new WheelbaseUpgradeOverride { DeviceClass = SimDeviceClass.LaPrima, deviceEnum = WheelbaseHardwareType.LaPrima, torquelimit_cont = 10000, torquelimit_peak = 15000, max_output_power = 400 },
                new WheelbaseUpgradeOverride { DeviceClass = SimDeviceClass.Initium, deviceEnum = WheelbaseHardwareType.InitiumPlus, torquelimit_cont = 7000, torquelimit_peak = 11000, max_output_power = 300 },
                new WheelbaseUpgradeOverride { DeviceClass = SimDeviceClass.Initium, deviceEnum = WheelbaseHardwareType.Initium, torquelimit_cont = 4000, torquelimit_peak = 6000, max_output_power = 200 }
            });
            Set(upgrade, "upgradeErrorTitle", new LocalizedString("UI", "Upgrade failed"));
            Set(upgrade, "upgradeError", new LocalizedString("UI", "The upgrade could not be completed (code {0})."));
            Set(upgrade, "upgradeNotificationSuccess", new LocalizedString("UI", "{0} upgraded to {1}"));
            Set(upgrade, "upgradeNotificationSuccessRevert", new LocalizedString("UI", "{0} reverted"));
            upgrade.noUpgradeString = new LocalizedString("UI", "No upgrade");
        }

        /// <summary>The targets of one hardware id.</summary>
        private static DeviceUpgradeRestriction<T> Restriction<T>(T hardwareId, params T[] targets)
        {
            var restriction = new DeviceUpgradeRestriction<T>();
            Set(restriction, "deviceEnum", hardwareId);
            Set(restriction, "upgradableTo", targets.ToList());
            return restriction;
        }

        /// <summary>A device type's upgrade choice: the targets of its hardware ids and the texts naming the device.</summary>
        private static DeviceUpgradeUIHandler<T> UpgradeChoice<T>(SimDeviceType type, string device, params DeviceUpgradeRestriction<T>[] restrictions)
        {
            var choice = new DeviceUpgradeUIHandler<T>
            {
                upgradeDescriptionTitle = new LocalizedString("UI", "Upgrade your " + device),
                upgradeDescription = new LocalizedString("UI", "Set up your " + device + " as another model."),
                upgradeResetWarningTitle = new LocalizedString("UI", "Revert to {0}?"),
                upgradeResetWarning = new LocalizedString("UI", "Your " + device + " will be set back to {0} and restart."),
                upgradeWarningTitle = new LocalizedString("UI", "Upgrade to {0}?"),
                upgradeWarning = new LocalizedString("UI", "Your " + device + " will be set up as {0} and restart."),
                upgradeYesButtonText = new LocalizedString("UI", "Upgrade"),
                revertYesButtonText = new LocalizedString("UI", "Revert")
            };
            Set(choice, "deviceType", type);
            Set(choice, "deviceUpgradeRestrictions", restrictions.ToList());
            return choice;
        }

        /// <summary>A device type's image targets and the graphics of one of its classes (of one identifier, where its code asks for one).</summary>
        private static void ProductGraphics<T>(ProductGraphicsImageTargets targets, List<ProductGraphicsDataHandler<T>> handlers, Transform parent, SimDeviceType type, SimDeviceClass deviceClass, T identifier = null)
            where T : ProductGraphicsDeviceIdentifier
        {
            targets.productImages.Add(AddObject<Image>(type + "Image", parent));
            targets.ProductLEDImages.Add(AddObject<Image>(type + "LedImage", parent));
            handlers.Add(new ProductGraphicsDataHandler<T>
            {
                deviceType = type, deviceClass = deviceClass, deviceManufacturer = SimDeviceManufacturer.Calvelin, deviceSpecificIdentifier = identifier,
                sprite = PlaceholderSprite(), LEDSprite = PlaceholderSprite(),
                spriteWithExpansion = PlaceholderSprite(), LEDSpriteWithExpansion = PlaceholderSprite()
            });
        }
    }
}
