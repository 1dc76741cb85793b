namespace Mediators.LedRendering
{
    /// <summary>
    /// The LED effect shown while no game runs. Random picks one of the scene's idle effects;
    /// SideColors (coloured sides only) lets the program drop to its lowest-impact graphics mode.
    /// </summary>
    public enum DeviceIdleModeEffect
    {
        None,
        OFF,
        SideColors,
        Random
    }
}
