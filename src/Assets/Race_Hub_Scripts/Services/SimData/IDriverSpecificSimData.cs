namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Sim data that is held per driver.
    /// </summary>
    public interface IDriverSpecificSimData
    {
        /// <summary>
        /// Driver id that stands for the player's own car.
        /// </summary>
        public const int PLAYER_ID = -1;
    }
}
