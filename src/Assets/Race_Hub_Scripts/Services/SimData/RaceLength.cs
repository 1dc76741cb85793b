namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Length of a session in laps, in time, or both; a part that is not given stays 0 or unset.
    /// </summary>
    public class RaceLength
    {
        public int laps;
        public CustomTimes time;

        public RaceLength()
        {
        }

        public RaceLength(int laps)
        {
            this.laps = laps;
        }

        public RaceLength(CustomTimes time)
        {
            this.time = time;
        }

        public RaceLength(int laps, CustomTimes time)
        {
            this.laps = laps;
            this.time = time;
        }
    }
}
