namespace Assets.Race_Hub_Scripts.SimSportsDevices
{
    /// <summary>
    /// Side of the wheelbase an LED strip sits on.
    /// </summary>
    public enum WheelbaseLedStripSide
    {
        Left,
        Top,
        Right
    }
}
