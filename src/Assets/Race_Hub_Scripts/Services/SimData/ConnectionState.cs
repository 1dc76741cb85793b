namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// State of the telemetry connection to the running sim.
    /// </summary>
    public enum ConnectionState
    {
        Off,
        Initializing,
        Connected,
        Paused,
        PortOutOfRange,
        PortUnavailable,
        UnknownError
    }
}
