// Stand-in for the Main UDP packet of Wreckfest 2: 1218 bytes, packed, little endian, each field
// at its offset in the game's published format.
using System.IO;
using System.Text;

namespace StandInGames
{
    /// <summary>
    /// The player's car in a race: speed in m/s, RPM, gear (-1 reverse) and the lap being driven
    /// (1 on the first lap). The game counts gears from 0 for reverse, so it sends gear + 1.
    /// </summary>
    public sealed class WreckfestPacket
    {
        public float Speed;
        public int Rpm;
        public int Gear;
        public int Lap = 1;
        public int SessionTime = 10000;
        public int RaceTime = 5000;

        public byte[] ToBytes()
        {
            var bytes = new byte[1218];
            using (var w = new BinaryWriter(new MemoryStream(bytes)))
            {
                w.Write(1869769584u);
                w.Write((byte)0);
                // In race.
                w.Write((byte)(1 << 5));
                w.Write(SessionTime);
                w.Write(RaceTime);

                // Leaderboard: racing, lap, position 1, full health.
                At(w, 16).Write((byte)2);
                At(w, 18).Write((ushort)Lap);
                w.Write((byte)1);
                w.Write((byte)100);

                At(w, 116).Write(Encoding.ASCII.GetBytes("car04:default"));
                At(w, 180).Write(Encoding.ASCII.GetBytes("Stand-in Car"));
                At(w, 276).Write(Encoding.ASCII.GetBytes("Player"));
                At(w, 300).Write((byte)0);

                // Driveline: gear, top gear, speed.
                At(w, 411).Write((byte)(Gear + 1));
                w.Write((byte)6);
                w.Write(Speed);
                // Engine: rpm, limiter, redline.
                At(w, 435).Write(Rpm);
                w.Write(9000);
                w.Write(8500);

                At(w, 882).Write(Encoding.ASCII.GetBytes("track01_1"));
                At(w, 946).Write(Encoding.ASCII.GetBytes("Stand-in Speedway"));
                At(w, 1042).Write(1500f);
                w.Write((short)5);
                w.Write((short)600);
                // Three sectors ending at a third and two thirds of the lap, race mode.
                At(w, 1052).Write((byte)3);
                w.Write(0.33f);
                w.Write(0.67f);
                w.Write((byte)0);

                // Player in race with the physics running.
                At(w, 1090).Write((ushort)(1 << 0 | 1 << 2));
            }
            return bytes;
        }

        private static BinaryWriter At(BinaryWriter w, int offset)
        {
            w.Seek(offset, SeekOrigin.Begin);
            return w;
        }
    }
}
