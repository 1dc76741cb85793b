/*
 * Kinds of control an input composite can be; SimDeviceInputMapping pairs one with an index.
 */
namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    public enum SimDeviceInputType
    {
        Button,
        RockerSwitch,
        Encoder,
        AbsoluteEncoder,
        KinkySwitch,
        Hat,
        Paddle
    }
}
