namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses.TemporaryObjects
{
    /// <summary>
    /// A colour in 16 bits (5 red, 6 green, 5 blue bits), given as its high and its low byte.
    /// </summary>
    public struct Col16Bit
    {
        public byte High;
        public byte Low;

        public Col16Bit(int high, int low)
        {
            High = (byte)high;
            Low = (byte)low;
        }
    }
}
