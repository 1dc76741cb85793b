namespace QuavaVex.Services.DAO
{
    /// <summary>
    /// Which source a communicator's worker serves on its current pass, in priority order.
    /// </summary>
    public enum QueueExecutionState
    {
        PrimaryQueue,
        ReplacementQueue,
        SendLedOverride,
        NoActions
    }
}
