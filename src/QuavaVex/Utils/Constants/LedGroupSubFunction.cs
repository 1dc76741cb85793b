namespace QuavaVex.Utils.Constants
{
    /// <summary>
    /// The LED group's sub-functions, sent after the General collection byte. Sequential colours
    /// are followed by the LED count, the first LED's offset (high, low) and R, G, B per LED.
    /// </summary>
    public enum LedGroupSubFunction : byte
    {
        SetArgbColorsSequential = 0x41
    }
}
