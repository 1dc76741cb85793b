using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Reply to Get_Mech_Layout: the header, then the detected layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_MECH_LAYOUT_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public PedalSubFunctions UsbGroupCommand;
        public PedalMechLayout Layout;
    }
}
