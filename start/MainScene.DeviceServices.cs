using System.Collections.Generic;
using QuavaVex.SimSportsDevices;
using ServicesAndManagers;
using UI.ProductGraphics.DeviceIdentifiers;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The services a connected device's screens and LEDs call: the device input service, the
        /// device upgrade mediator (asked for a pedal's class when it has overrides), the product
        /// graphics of the connected devices (an image and an LED image for the pedals, handbrake
        /// and shifter, with a placeholder per class, also for a device with its expansion, e.g. pedals
        /// with their clutch) and the 3D model's render camera, which
        /// renders a frame when a device is found or a profile applied.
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
            Add<DeviceUpgradeMediator>(upgrade.gameObject);
            var graphics = AddObject<PanelProductGraphicsHandler>("PanelProductGraphicsHandler", canvas.transform);
            ProductGraphics(graphics.pedalImageTargets, graphics.pedalProductGraphicsDataHandlers, graphics.transform, SimDeviceType.Pedal, SimDeviceClass.Forte);
            ProductGraphics(graphics.handbrakeImageTargets, graphics.HandbrakeProductGraphicsDataHandlers, graphics.transform, SimDeviceType.Handbrake, SimDeviceClass.Forte);
            ProductGraphics(graphics.shifterImageTargets, graphics.ShifterProductGraphicsDataHandlers, graphics.transform, SimDeviceType.GearShifter, SimDeviceClass.None);
            AddObject<RTT3DCameraUtil>("RTT3DCameraUtil");
        }

        /// <summary>A device type's image targets and the graphics of one of its classes.</summary>
        private static void ProductGraphics<T>(ProductGraphicsImageTargets targets, List<ProductGraphicsDataHandler<T>> handlers, Transform parent, SimDeviceType type, SimDeviceClass deviceClass)
            where T : ProductGraphicsDeviceIdentifier
        {
            targets.productImages.Add(AddObject<Image>(type + "Image", parent));
            targets.ProductLEDImages.Add(AddObject<Image>(type + "LedImage", parent));
            handlers.Add(new ProductGraphicsDataHandler<T>
            {
                deviceType = type, deviceClass = deviceClass, deviceManufacturer = SimDeviceManufacturer.Calvelin,
                sprite = PlaceholderSprite(), LEDSprite = PlaceholderSprite(),
                spriteWithExpansion = PlaceholderSprite(), LEDSpriteWithExpansion = PlaceholderSprite()
            });
        }
    }
}
