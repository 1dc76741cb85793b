// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// A WinUSB device found by USBDevice.GetDevices, before it is opened.
    /// </summary>
    public class USBDeviceInfo
    {
        public string DevicePath { get; }
        public int VID { get; }
        public int PID { get; }
        public string Manufacturer => Behaviour.Manufacturer;
        public string Product => Behaviour.Product;
        /// <summary>
        /// The description Windows gives the device; here its product string.
        /// </summary>
        public string DeviceDescription => Behaviour.Product;

        internal IWinUsbDeviceBehaviour Behaviour { get; }

        public USBDeviceInfo(string devicePath, int vid, int pid, IWinUsbDeviceBehaviour behaviour)
        {
            DevicePath = devicePath;
            VID = vid;
            PID = pid;
            Behaviour = behaviour;
        }
    }
}
