// Stand-in for MadWizard.WinUSBNet, written from the calls the project makes.
namespace MadWizard.WinUSBNet
{
    /// <summary>
    /// The descriptor strings of an opened device.
    /// </summary>
    public class USBDeviceDescriptor
    {
        public string PathName { get; }
        public int VID { get; }
        public int PID { get; }
        public string Manufacturer { get; }
        public string Product { get; }

        internal USBDeviceDescriptor(USBDeviceInfo info)
        {
            PathName = info.DevicePath;
            VID = info.VID;
            PID = info.PID;
            Manufacturer = info.Manufacturer;
            Product = info.Product;
        }
    }
}
