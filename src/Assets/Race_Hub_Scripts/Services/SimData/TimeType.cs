namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// The unit a CustomTimes value is given in: Milliseconds or Seconds. The other kinds take the
    /// unit from the value's type: an integer is milliseconds, a floating-point value seconds.
    /// </summary>
    public enum TimeType
    {
        Seconds,
        Milliseconds,
        Current,
        First,
        CleanedUp
    }
}
