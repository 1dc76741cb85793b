namespace QuavaVex.SimSportsDevices.Devices.Wheel
{
    /// <summary>
    /// The hardware variant of a steering wheel, which selects its human interface object layout.
    /// </summary>
    public enum SimSportsWheelHardwareId
    {
        Default,
        TrueForce
    }
}
