namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// How far a lap or sector time is confirmed by the sim.
    /// </summary>
    public enum Confirmed
    {
        Confirmed,
        Unconfirmed,
        LapAndFinalSectorConfirmed,
        LapTimeConfirmed,
        InvalidatedFromBefore
    }
}
