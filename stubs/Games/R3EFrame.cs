// Stand-in for the shared memory of RaceRoom Racing Experience (map "$R3E", layout 3.4): one car,
// the player's, in practice.
namespace StandInGames
{
    /// <summary>
    /// The game gives the engine's speed in radians per second and the last lap's time as the
    /// third sector of the previous lap; each frame advances its simulation clock.
    /// </summary>
    public sealed class R3EFrame : SharedMemoryFrame
    {
        private const int Size = 43996;
        private const int FirstDriver = 2012;
        private const float RadiansPerSecondPerRpm = (float)(2 * System.Math.PI / 60);

        private int ticks;

        public override string MapName => "$R3E";

        public override byte[] ToBytes()
        {
            byte[] bytes = new byte[Size];
            Put(bytes, 0, 3);
            Put(bytes, 4, 4);
            ticks++;
            Put(bytes, 44, ticks);
            Put(bytes, 48, ticks / 60d); // simulation time in seconds
            Put(bytes, 600, "Stand-in Raceway");
            Put(bytes, 736, 3000f); // layout length in metres
            Put(bytes, 744, 0.3f); // sector 2 starts
            Put(bytes, 748, 0.6f); // sector 3 starts
            Put(bytes, 780, 0); // practice
            Put(bytes, 788, 0); // time based
            Put(bytes, 816, 600f);
            Put(bytes, 820, 600f - ticks / 60f);
            Put(bytes, 1196, "Stand-in Car");
            Put(bytes, 1288, 0); // the player's slot
            Put(bytes, 1388, 0); // the player drives
            Put(bytes, 1392, Speed);
            Put(bytes, 1396, Rpm * RadiansPerSecondPerRpm);
            Put(bytes, 1400, 8000 * RadiansPerSecondPerRpm);
            Put(bytes, 1408, Gear);
            Put(bytes, 1412, 6); // gears
            Put(bytes, 1456, Fuel);
            Put(bytes, 1460, FuelCapacity);
            Put(bytes, 2008, 1); // cars
            Put(bytes, FirstDriver, "Stand-in Driver");
            Put(bytes, FirstDriver + 92, 0); // slot
            Put(bytes, FirstDriver + 164, LapsCompleted);
            Put(bytes, FirstDriver + 196, LastLapTime);
            return bytes;
        }
    }
}
