namespace QuavaVex.SimSportsDevices
{
    /// <summary>
    /// The button and LED layout of a steering wheel rim, reported by the wheel's identifier and
    /// chosen in the inspector for LED maps and product graphics.
    /// </summary>
    public enum SimDeviceWheelType
    {
        Formula
    }
}
