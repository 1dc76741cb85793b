using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.Devices
{
    public abstract partial class SimSportsDevice
    {
        /// <summary>
        /// The base's own name and identifier, for a device of no known kind; every device class
        /// declares its own.
        /// </summary>
        private static string Name => "Device";
        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new(SimDeviceType.None, SimDeviceClass.None, SimDeviceManufacturer.Calvelin);
    }
}
