namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase
{
    /// <summary>
    /// LED mode of the wheelbase, sent with its solid colour. No mode is named by the program.
    /// </summary>
    public enum WheelbaseLedSettings : byte
    {
    }
}
