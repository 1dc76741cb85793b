/*
 * Places a wheelbase LED at a flat index across equal-length strips while keeping its strip and
 * in-strip position.
 */
namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds
{
    public class WheelbaseLed : SimDeviceLed
    {
        public int IndexInStrip { get; private set; }
        public int StripIndex { get; private set; }

        public WheelbaseLed(int indexInStrip, int stripIndex, int stripLenght) : base(CalculateTotalIndex(indexInStrip, stripIndex, stripLenght))
        {
            IndexInStrip = indexInStrip;
            StripIndex = stripIndex;
        }

        /// <summary>
        /// Assumes every strip has stripLenght LEDs, e.g. LED 2 of strip 1 with 10 LEDs per strip
        /// gets index 12.
        /// </summary>
        static int CalculateTotalIndex(int indexInStrip, int stripIndex, int stripLenght)
        {
            return indexInStrip + (stripIndex * stripLenght);
        }
    }
}
