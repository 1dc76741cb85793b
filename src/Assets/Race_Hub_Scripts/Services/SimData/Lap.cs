namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// One lap: its time and its sector times in order.
    /// </summary>
    public class Lap
    {
        public CustomTimes lapTime;
        public CustomTimes[] sectors;

        public Lap(CustomTimes lapTime, CustomTimes[] sectors)
        {
            this.lapTime = lapTime;
            this.sectors = sectors;
        }
    }
}
