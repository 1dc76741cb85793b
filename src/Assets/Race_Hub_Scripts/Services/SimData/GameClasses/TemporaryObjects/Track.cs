namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses.TemporaryObjects
{
    /// <summary>
    /// A track: its name, where the pit lane's entry and exit are along the lap and the lap's
    /// length, in metres.
    /// </summary>
    public struct Track
    {
        public string Name;
        public int PlEnt;
        public int PlExit;
        public int length;
    }
}
