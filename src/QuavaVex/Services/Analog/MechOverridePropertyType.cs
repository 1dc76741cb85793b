/*
 * Byte-sized identifiers, starting at 1, for the device properties that can be overridden.
 */
namespace QuavaVex.Services.Analog
{
    public enum MechOverridePropertyType : byte
    {
        DeviceTypeOverride = 1,
        PedalBrakeVariantOverride = 2,
        AbsCapableOverride = 3,
        PedalBrakeTypeOverride = 4,
        LedLayoutOverride = 5
    }
}
