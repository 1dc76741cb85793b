namespace Mediators.LedRendering
{
    /// <summary>
    /// The LED config panel's sub-panels, by index: the default LED setup with the rev strip, and
    /// brightness.
    /// </summary>
    public enum MenuPanel
    {
        LEDBase,
        LEDBrightness
    }
}
