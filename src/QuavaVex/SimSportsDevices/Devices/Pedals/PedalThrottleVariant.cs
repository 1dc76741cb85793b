namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// Mechanical throttle variant of a pedal set; Undefined (0) means unknown.
    /// </summary>
    public enum PedalThrottleVariant : byte
    {
        Undefined = 0
    }
}
