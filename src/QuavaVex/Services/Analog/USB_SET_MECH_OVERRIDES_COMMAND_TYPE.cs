using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// Sets one mechanical override; UseBooleanTypeOverride marks a boolean override, whose value
    /// 0 means false rather than cleared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_MECH_OVERRIDES_COMMAND_TYPE
    {
        public DeviceCollection UsbCollection;
        public PedalSubFunctions UsbGroupCommand;
        public MechOverridePropertyType OverrideType;
        public byte OverrideValue;
        public byte UseBooleanTypeOverride;
    }
}
