namespace Mediators.Pedals
{
    /// <summary>
    /// The calibration values of one pedal axis that the calibration panels show and edit.
    /// </summary>
    public enum PedalCalibration
    {
        MinCalibration,
        MaxCalibration,
        InnerDeadzone,
        OuterDeadzone,
        SensorMin,
        SensorMax
    }
}
