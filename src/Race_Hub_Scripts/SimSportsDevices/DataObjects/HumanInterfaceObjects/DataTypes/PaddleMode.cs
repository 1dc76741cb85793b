namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// Clutch paddle behaviour, sent as one byte: Range combines both paddles around the bite
    /// point, Split reads each paddle on its own, Button makes them digital.
    /// </summary>
    public enum PaddleMode : byte
    {
        Range = 0x00,
        Split = 0x01,
        Button = 0x02
    }
}
