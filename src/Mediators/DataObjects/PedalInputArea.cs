namespace Mediators.DataObjects
{
    /// <summary>
    /// The areas of a calibration bar: the usable range and the deadzones below and above it.
    /// </summary>
    public enum PedalInputArea
    {
        Primary,
        DeadzoneLow,
        DeadzoneHigh
    }
}
