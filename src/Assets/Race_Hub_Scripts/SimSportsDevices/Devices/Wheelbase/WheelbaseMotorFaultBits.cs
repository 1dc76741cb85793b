namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions in the status reply's motorfaults field.
    /// </summary>
    public enum WheelbaseMotorFaultBits
    {
        FLT_FOLLOWERROR = 0,
        FLT_PSTAGE_FORCED_OFF = 1
    }
}
