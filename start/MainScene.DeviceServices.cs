using ServicesAndManagers;
using UnityEngine;
using static Start.SceneWiring;

namespace Start
{
    public static partial class Program
    {
        /// <summary>
        /// The services a connected device's screens and LEDs call: the device input service, the
        /// device upgrade mediator (asked for a pedal's class when it has overrides), the product
        /// graphics of the connected devices and the 3D model's render camera, which renders a frame
        /// when a device is found or a profile applied.
        /// </summary>
        private static void BuildDeviceServices(GameObject services, GameObject canvas)
        {
            Add<DeviceInputService>(services);
            AddObject<DeviceUpgradeMediator>("DeviceUpgradeMediator", canvas.transform);
            AddObject<PanelProductGraphicsHandler>("PanelProductGraphicsHandler", canvas.transform);
            AddObject<RTT3DCameraUtil>("RTT3DCameraUtil");
        }
    }
}
