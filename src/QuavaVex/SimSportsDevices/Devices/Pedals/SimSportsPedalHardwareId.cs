namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// The hardware id a pedal set reports and can be given (a byte on the wire). Default means
    /// no upgrade has been applied.
    /// </summary>
    public enum SimSportsPedalHardwareId
    {
        Default,
        Forte
    }
}
