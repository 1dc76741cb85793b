namespace Mediators.LedRendering
{
    /// <summary>The car assist LED menu's settings, kept as int keys in the LED profile.</summary>
    public enum CarAssistMenuStates
    {
        FLAGLEDMODEALL,
        HANDBRAKEINPUT,
        SHIFTEROSP,
        SHIFTEROSPCOLOR
    }
}
