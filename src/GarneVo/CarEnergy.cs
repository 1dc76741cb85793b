namespace GarneVo
{
    /// <summary>
    /// A car's energy store as the car data's Energy.ini describes it: its capacity and, for a
    /// car with Push2Pass, how many activations it has and has left.
    /// </summary>
    public class CarEnergy
    {
        public double MaxEnergy;
        public bool hasPush2Pass;
        public int Push2Pass_Max;
        public int Push2Pass_Left;
    }
}
