namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// Mechanical brake variant of a pedal set; Undefined (0) means unknown or not overridden.
    /// </summary>
    public enum PedalBrakeVariant : byte
    {
        Undefined = 0,
        Default = 1
    }
}
