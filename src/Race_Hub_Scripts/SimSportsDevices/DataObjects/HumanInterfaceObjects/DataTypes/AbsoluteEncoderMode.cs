namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Rotary mode on the wheel, sent as one byte.
    /// </summary>
    public enum AbsoluteEncoderMode : byte
    {
        Incremental = 0x00,
        Absolute = 0x01,
        AbsolutePulse = 0x02
    }
}
