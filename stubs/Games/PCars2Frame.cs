// Stand-in for the shared memory of Project CARS 2 and 3 and Automobilista 2 (map "$pcars2$",
// layout version 9): one car, the player's, racing.
namespace StandInGames
{
    /// <summary>
    /// The game keeps the fuel as a share of the tank and numbers its frames at byte 7320: the
    /// number is odd while the game writes and goes up by two with each frame.
    /// </summary>
    public sealed class PCars2Frame : SharedMemoryFrame
    {
        private const int Size = 24576;

        public float MaxRpm = 8000;
        public bool SpeedLimiter;
        private int sequence;

        public override string MapName => "$pcars2$";

        public override byte[] ToBytes()
        {
            byte[] bytes = new byte[Size];
            Put(bytes, 0, 9);
            Put(bytes, 8, 2); // in game, playing
            Put(bytes, 12, 5); // race session
            Put(bytes, 16, 2); // racing
            Put(bytes, 20, 0); // the viewed car
            Put(bytes, 24, 1); // cars
            bytes[28] = 1; // the car is active
            Put(bytes, 29, "Stand-in Driver");
            Put(bytes, 112, 1); // position
            Put(bytes, 116, LapsCompleted);
            Put(bytes, 120, LapsCompleted + 1); // the lap being driven
            Put(bytes, 6444, "Stand-in Car");
            Put(bytes, 6576, "Stand-in Raceway");
            Put(bytes, 6704, 3000f); // track length in metres
            Put(bytes, 6708, 3); // sectors
            Put(bytes, 6816, SpeedLimiter ? 1 << 3 : 0);
            Put(bytes, 6840, Fuel / FuelCapacity);
            Put(bytes, 6844, FuelCapacity);
            Put(bytes, 6848, Speed);
            Put(bytes, 6852, Rpm);
            Put(bytes, 6856, MaxRpm);
            Put(bytes, 6876, Gear);
            Put(bytes, 6880, 6); // gears
            sequence += 2;
            Put(bytes, 7320, sequence);
            Put(bytes, 9200, LastLapTime); // last lap times, one per car
            return bytes;
        }
    }
}
