namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    /// <summary>
    /// Bit positions in the addr_valravo_options hardware setting. Bits 0 and 1 hold the hands-off
    /// detection level, so the flags start at bit 2.
    /// </summary>
    public enum WheelbaseValravoOptionFlags
    {
        torqueSaturationFlag = 2,
        resonanceReductionFlag = 3,
        trackingCenterDampingPosition = 4
    }
}
