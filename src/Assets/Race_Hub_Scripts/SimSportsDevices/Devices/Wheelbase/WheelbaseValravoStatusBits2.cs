namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions in the status reply's valravoStatusBits2 field: 360 Hz compatibility as set,
    /// and whether it is in use.
    /// </summary>
    public enum WheelbaseValravoStatusBits2
    {
        COMPATIBLE_360 = 0,
        ACTIVE_360 = 1
    }
}
