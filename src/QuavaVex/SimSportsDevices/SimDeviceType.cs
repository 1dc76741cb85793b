namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// The kind of a sim-racing device. Input types are paired with these by name, so an input
    /// type's name starts with the name of its device type.
    /// </summary>
    public enum SimDeviceType
    {
        None,
        Pedal,
        Wheelbase,
        SteeringWheel,
        Handbrake,
        GearShifter,
        Display,
        ButtonBox,
        MotionRig
    }
}
