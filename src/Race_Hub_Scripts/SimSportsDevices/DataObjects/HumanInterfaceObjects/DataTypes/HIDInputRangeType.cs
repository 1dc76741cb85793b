namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Resolution of a HID axis; the value is its number of bits.
    /// </summary>
    public enum HIDInputRangeType
    {
        Bit16 = 16
    }
}
