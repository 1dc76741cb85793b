namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Colours a value is shown in, e.g. a delta or a sector time.
    /// </summary>
    public enum DynamicColors
    {
        White,
        Green,
        Yellow,
        Red,
        Blue,
        Orange
    }
}
