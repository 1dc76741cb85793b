namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// Mechanical clutch variant of a pedal set; Undefined (0) means unknown.
    /// </summary>
    public enum PedalClutchVariant : byte
    {
        Undefined = 0
    }
}
