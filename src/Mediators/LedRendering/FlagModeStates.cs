namespace Mediators.LedRendering
{
    /// <summary>
    /// How the wheel's flag LEDs are driven, in the order of the flag-mode radio buttons: no flag
    /// LEDs, all LEDs, or left to SimHub.
    /// </summary>
    public enum FlagModeStates
    {
        None,
        AllLeds,
        SimHub
    }
}
