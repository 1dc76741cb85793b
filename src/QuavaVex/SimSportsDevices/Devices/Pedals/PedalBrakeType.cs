namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
    /// <summary>
    /// How the brake measures force; BrakeTypeUndefined (0) means unknown or not overridden.
    /// </summary>
    public enum PedalBrakeType : byte
    {
        BrakeTypeUndefined = 0,
        BrakeTypeHydraulic = 1
    }
}
