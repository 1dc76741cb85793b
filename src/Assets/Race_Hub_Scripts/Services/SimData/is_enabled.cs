namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Whether a game's telemetry output is enabled.
    /// </summary>
    public enum is_enabled
    {
        Unknown,
        Enabled,
        Disabled,
        Info,
        NotAvailable
    }
}
