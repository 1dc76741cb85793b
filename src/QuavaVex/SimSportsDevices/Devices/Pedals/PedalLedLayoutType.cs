namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// Which LED strips a pedal set carries; LedLayoutUndefined (0) means unknown or not
    /// overridden.
    /// </summary>
    public enum PedalLedLayoutType : byte
    {
        LedLayoutUndefined = 0,
        LedLayoutNone = 1,
        LedLayoutFull = 2
    }
}
