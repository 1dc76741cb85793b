/// <summary>
/// Set while the boot window is being resized and placed; StartUpHandler waits for it to clear
/// before it minimizes the window.
/// </summary>
public static class ResolutionChangeUtil
{
    public static bool resolutionChangeHappening;
}
