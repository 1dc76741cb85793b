namespace Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects
{
    /// <summary>
    /// Whether a sim supplies a value always, only for some cars, sessions or tracks, or not at all.
    /// </summary>
    public enum availableNew
    {
        On,
        CarDepending,
        SessionDepending,
        TrackDepending,
        NotAvailable
    }
}
