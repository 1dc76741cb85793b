namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Why an enabled state is what it is.
    /// </summary>
    public enum StateReason
    {
        None,
        ConfigNotFound
    }
}
