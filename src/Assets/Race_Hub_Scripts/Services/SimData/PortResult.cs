namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Outcome of setting a UDP receive or forward port.
    /// </summary>
    public enum PortResult
    {
        Success,
        AlreadySet,
        AccessDenied,
        SimIsRunning,
        NotUsingUDP,
        OutOfRange,
        UsedForForwarding,
        UnknownError
    }
}
