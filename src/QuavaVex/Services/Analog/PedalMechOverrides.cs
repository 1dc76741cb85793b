using System.Runtime.InteropServices;

namespace QuavaVex.Services.Analog
{
    /// <summary>
    /// The mechanical overrides stored on the pedals, one byte per MechOverridePropertyType in
    /// its id order; 0 means not overridden. The ABS override is a boolean, so it carries its own
    /// flag telling whether it is set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PedalMechOverrides
    {
        public byte DeviceType;
        public byte BrakeVariant;
        public byte AbsCapableOverridden;
        public byte AbsCapable;
        public byte BrakeType;
        public byte LedLayout;
    }
}
