namespace Mediators.Handlers.Shifter
{
    /// <summary>
    /// The engaged gear as the index of the pressed shifter button; Neutral (-1) when no button
    /// is pressed.
    /// </summary>
    public enum ShifterGearLevels
    {
        Neutral = -1
    }
}
