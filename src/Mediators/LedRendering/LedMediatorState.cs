namespace Mediators.LedRendering
{
    /// <summary>
    /// What the device LEDs show: game data, the menu's previews, the idle effect (or idle with no
    /// effect), or nothing while the program quits.
    /// </summary>
    public enum LedMediatorState
    {
        Game,
        Menu,
        Idle,
        IdleNoEffects,
        Quitting
    }
}
