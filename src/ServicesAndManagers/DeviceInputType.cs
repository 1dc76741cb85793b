namespace ServicesAndManagers
{
    /// <summary>
    /// An input read through DeviceInputService. Each name starts with the name of the
    /// SimDeviceType it is read from.
    /// </summary>
    public enum DeviceInputType
    {
        PedalThrottle,
        PedalBrake,
        PedalClutch,
        Handbrake,
        WheelbaseAngle,
        WheelbaseTorque,
        SteeringWheelButton,
        SteeringWheelClutch,
        SteeringWheelRockerSwitch,
        SteeringWheelThumbEncoder,
        SteeringWheelKinkySwitch,
        SteeringWheelRotary
    }
}
