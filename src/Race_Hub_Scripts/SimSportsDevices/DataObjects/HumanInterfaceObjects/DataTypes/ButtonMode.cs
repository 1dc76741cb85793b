namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Button behaviour on the wheel, sent as one byte; Toggle latches on each press.
    /// </summary>
    public enum ButtonMode : byte
    {
        Push = 0x00,
        Toggle = 0x01
    }
}
