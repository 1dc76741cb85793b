/*
 * Kinds of data-driven LED group, paired with an index by SimDeviceVisualMapping.
 */
namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    public enum SimDeviceVisualType
    {
        LEDRPM,
        LEDFlag
    }
}
