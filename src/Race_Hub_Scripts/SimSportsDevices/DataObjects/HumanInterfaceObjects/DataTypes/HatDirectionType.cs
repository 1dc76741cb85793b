namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.HumanInterfaceObjects.DataTypes
{
    /// <summary>
    /// The directions after None run clockwise from Up, numbered 1 to 8; DirectionUtil relies on
    /// that order.
    /// </summary>
    public enum HatDirectionType
    {
        None = 0,
        Up = 1,
        UpRight = 2,
        Right = 3,
        DownRight = 4,
        Down = 5,
        DownLeft = 6,
        Left = 7,
        UpLeft = 8
    }
}
