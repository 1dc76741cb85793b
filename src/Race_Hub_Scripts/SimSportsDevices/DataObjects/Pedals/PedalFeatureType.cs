namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals
{
    /// <summary>
    /// Features a pedal, handbrake or shifter may support; each device keeps a table of them.
    /// </summary>
    public enum PedalFeatureType
    {
        AnalogValuesExtended,
        CalibrationInProgressState,
        CalibrationModes,
        CalibrationModeManual,
        CalibrationModeAutomatic,
        PedalMaps,
        Leds,
        PedalPosition
    }
}
