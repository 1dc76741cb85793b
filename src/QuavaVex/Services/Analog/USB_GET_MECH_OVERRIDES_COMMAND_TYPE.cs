using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Get_Mech_Overrides request; the reply repeats the header and carries the overrides.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_GET_MECH_OVERRIDES_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public PedalSubFunctions UsbGroupCommand;
        public PedalMechOverrides Overrides;
    }
}
