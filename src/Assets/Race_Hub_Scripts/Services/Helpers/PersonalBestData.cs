namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Terms of a driver's progress.
    /// </summary>
    public class PersonalBestData
    {
        /// <summary>
        /// What a lap's length is measured in; Meters, Seconds and s are other names of Meter and
        /// Second.
        /// </summary>
        public enum Unit
        {
            Meter,
            Laps,
            Second,
            Meters = Meter,
            Seconds = Second,
            s = Second
        }
    }
}
