namespace Mediators.LedRendering
{
    /// <summary>
    /// LED effect driven by the device's own input: none, the whole strip, or one segment per
    /// pedal.
    /// </summary>
    public enum PedalProgrammedLedEffect
    {
        None,
        InputFullStrip,
        InputPerPedal
    }
}
