namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>
    /// How a software or firmware version stands against the newest one online. Devices to update
    /// are sorted by this value, highest first, so the more pressing states come later in the list.
    /// Unknown is the state before any check; UpToDate ends a check that found nothing newer.
    /// </summary>
    public enum UpdateState
    {
        Unknown,
        UpToDate,
        OutDated,
        UnsupportedTooNew,
        UnsupportedTooOld,
        Required,
        Incompatible
    }
}
