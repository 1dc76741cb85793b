namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// State of the race session as one byte; it rises as the session goes on (1 active, 2
    /// complete), so a lower value than before means a new session.
    /// </summary>
    public enum RaceState : byte
    {
        RS_NONE
    }
}
