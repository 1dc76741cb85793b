/*
 * Event payload pairing a game data identifier with a driver id.
 */
namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataEventArgs
    {
        public GameDataIdentifier Id;
        public int DriverId;
    }
}
