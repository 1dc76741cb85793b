// Stand-in for what a shared-memory game publishes each frame, written from what the program
// reads of one: the player's car and lap, in the game's own memory layout.
using System;
using System.Text;

namespace StandInGames
{
    /// <summary>
    /// The values a game puts in its map, in the units a player reads: speed in m/s, RPM, gear
    /// (-1 reverse, 0 neutral), fuel in litres, laps completed and the last lap's time in seconds.
    /// Each ToBytes is the game's next frame.
    /// </summary>
    public abstract class SharedMemoryFrame
    {
        public float Speed;
        public float Rpm;
        public int Gear;
        public float Fuel;
        public float FuelCapacity = 100;
        public int LapsCompleted;
        public float LastLapTime;

        /// <summary>The name of the game's map.</summary>
        public abstract string MapName { get; }

        public abstract byte[] ToBytes();

        protected static void Put(byte[] bytes, int offset, int value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, offset);
        }

        protected static void Put(byte[] bytes, int offset, float value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, offset);
        }

        protected static void Put(byte[] bytes, int offset, double value)
        {
            BitConverter.GetBytes(value).CopyTo(bytes, offset);
        }

        protected static void Put(byte[] bytes, int offset, string value)
        {
            Encoding.UTF8.GetBytes(value).CopyTo(bytes, offset);
        }
    }
}
