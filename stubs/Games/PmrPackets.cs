// Stand-in for the UDP packets of Project Motor Racing: race info (type 0), participant race state
// (type 1) and vehicle telemetry (type 2), each a type byte and a packet version followed by the
// fields in the game's published order; little endian, bools one byte, strings and lists a
// one-byte length and their items.
using System;
using System.IO;
using System.Text;

namespace StandInGames
{
    /// <summary>
    /// One car, the player's, in a race of the game: speed in m/s, RPM, gear (-1 reverse) and
    /// the lap being driven (1 on the first lap). Race state 1 is a running race.
    /// </summary>
    public sealed class PmrPackets
    {
        public float Speed;
        public float Rpm;
        public int Gear;
        public int Lap = 1;
        public int VehicleId = 7;
        public byte RaceState = 1;
        public float TrackLength = 3000;
        public int Gears = 6;

        /// <summary>One update: race info, then the player's race state and telemetry.</summary>
        public byte[][] Frame()
        {
            return new[] { RaceInfo(), RaceStateOfPlayer(), Telemetry() };
        }

        public byte[] RaceInfo()
        {
            return Packet(0, 1, w =>
            {
                foreach (string text in new[] { "Stand-in Ring", "GP", "Summer", "Clear", "race", "Single" })
                {
                    WriteString(w, text);
                }
                w.Write(TrackLength);
                w.Write(10f);
                w.Write(0f);
                w.Write(20f);
                w.Write(30f);
                w.Write(true);
                w.Write(RaceState);
                w.Write((byte)1);
            });
        }

        public byte[] RaceStateOfPlayer()
        {
            return Packet(1, 1, w =>
            {
                w.Write(VehicleId);
                w.Write(true);
                foreach (string text in new[] { "Stand-in Car", "Player", "livery", "GT3" })
                {
                    WriteString(w, text);
                }
                w.Write(1);
                w.Write(Lap);
                w.Write(5f);
                w.Write(0f);
                w.Write(0.1f);
                w.Write(0);
                for (int list = 0; list < 2; list++)
                {
                    w.Write((byte)3);
                    Skip(w, 3 * 4);
                }
                w.Write(false);
                w.Write(false);
                w.Write(false);
                w.Write(0u);
            });
        }

        /// <summary>
        /// Four wheels turning at the car's speed, an engine that upshifts at 8000 RPM in every gear
        /// and the car facing along the world's Z axis.
        /// </summary>
        public byte[] Telemetry()
        {
            return Packet(2, 2, w =>
            {
                w.Write(VehicleId);
                w.Write((byte)4);
                for (int wheel = 0; wheel < 4; wheel++)
                {
                    Skip(w, 8);
                    w.Write(Speed);
                    Skip(w, 40);
                    w.Write(180000f);
                    Skip(w, 12 + 12 + 16);
                    w.Write(300f);
                    Skip(w, 24);
                }
                Skip(w, 12 + 12);
                w.Write(1f);
                Skip(w, 6 * 12 + 4);
                w.Write(Speed);
                Skip(w, 4);
                w.Write(Rpm);
                Skip(w, 6 * 4);
                w.Write(50f);
                Skip(w, 4 + 3 * 4 + 2 * 4 + 4 + 13 * 4 + 4 + 3);
                w.Write((byte)Gears);
                for (int gear = 0; gear < Gears; gear++)
                {
                    w.Write(8000f);
                    w.Write(4000f);
                }
                w.Write((byte)4);
                Skip(w, 4 * 4 + 4);
                Skip(w, 4 * 4 + 4);
                w.Write(Gear);
                Skip(w, 5 * 4 + 2);
                Skip(w, 12 + 7 * 4 + 1);
                Skip(w, 24 + 3 * 4);
                w.Write(8500f);
                Skip(w, 4 * 4 + 4 + 3 * 4 + 1);
                w.Write((byte)Gears);
                Skip(w, 2);
            });
        }

        private static byte[] Packet(byte type, ushort version, Action<BinaryWriter> body)
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write(type);
                w.Write(version);
                body(w);
                w.Flush();
                return stream.ToArray();
            }
        }

        private static void WriteString(BinaryWriter w, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            w.Write((byte)bytes.Length);
            w.Write(bytes);
        }

        private static void Skip(BinaryWriter w, int count)
        {
            w.Write(new byte[count]);
        }
    }
}
