// Stand-in for the UDP packets of the F1 games (F1 2019, F1 2020, F1 24): header, session, lap
// data, car telemetry, car status, motion and event packets, little endian, each field at its
// offset in the game's published format and each packet of the game's size.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandInGames
{
    /// <summary>
    /// One car's place in the lap data packet. Times are in milliseconds, distances in metres;
    /// Sector counts from 0 and ResultStatus 2 is a car on track.
    /// </summary>
    public sealed class F1Car
    {
        public int Position = 1;
        public int Lap = 1;
        public int Sector;
        public float LapDistance;
        public float TotalDistance;
        public uint LastLapTime;
        public uint CurrentLapTime;
        public ushort Sector1Time;
        public ushort Sector2Time;
        public int ResultStatus = 2;
    }

    /// <summary>
    /// The packets an F1 game sends each frame, in the format of the given year (2019, 2020 or
    /// 2024), from the values a player reads: speed in km/h, RPM, gear (-1 reverse), the player's
    /// FIA flag (0 none, 1 green, 2 blue, 3 yellow) and the cars' lap data.
    /// </summary>
    public sealed class F1Packets
    {
        public int Format = 2024;
        public ulong SessionUid = 1;
        public uint FrameId = 1;
        public float SessionTime = 1;
        public int PlayerCarIndex;
        public int SessionType = 10;
        public int TrackLength = 5000;
        public int Speed;
        public int Rpm;
        public int MaxRpm = 12000;
        public int Gear;
        public int MaxGears = 9;
        public int Flag;
        public List<F1Car> Cars = new List<F1Car> { new F1Car() };

        private bool Is2019 => Format == 2019;
        private bool Is2024 => Format == 2024;
        private int CarCount => Is2019 ? 20 : 22;

        /// <summary>
        /// One frame: session, motion, lap data, car telemetry and car status, in the order the
        /// games send them.
        /// </summary>
        public IEnumerable<byte[]> Frame()
        {
            yield return Session();
            yield return Motion();
            yield return LapData();
            yield return CarTelemetry();
            yield return CarStatus();
        }

        /// <summary>An event packet with the given four-letter code and no details.</summary>
        public byte[] Event(string code)
        {
            return Packet(3, Is2019 ? 32 : Is2024 ? 45 : 35, w => w.Write(Encoding.ASCII.GetBytes(code)));
        }

        private byte[] Session()
        {
            return Packet(1, Is2019 ? 149 : Is2024 ? 753 : 251, w =>
            {
                w.Write((byte)0);
                w.Write((sbyte)30);
                w.Write((sbyte)22);
                w.Write((byte)5);
                w.Write((ushort)TrackLength);
                w.Write((byte)SessionType);
                w.Write((sbyte)0);
                w.Write((byte)0);
                w.Write((ushort)1800);
                w.Write((ushort)3600);
                w.Write((byte)80);
            });
        }

        /// <summary>
        /// All cars at the origin; in F1 2019 and 2020 the player's wheels turn at the car's speed.
        /// </summary>
        private byte[] Motion()
        {
            return Packet(0, Is2019 ? 1343 : Is2024 ? 1349 : 1464, w =>
            {
                if (!Is2024)
                {
                    Skip(w, CarCount * 60 + 3 * 16);
                    for (int wheel = 0; wheel < 4; wheel++)
                    {
                        w.Write(Speed / 3.6f);
                    }
                }
            });
        }

        private byte[] LapData()
        {
            return Packet(2, Is2019 ? 843 : Is2024 ? 1285 : 1190, w =>
            {
                foreach (F1Car car in Cars)
                {
                    long start = w.BaseStream.Position;
                    if (Is2024)
                    {
                        w.Write(car.LastLapTime);
                        w.Write(car.CurrentLapTime);
                        w.Write(car.Sector1Time);
                        w.Write((byte)0);
                        w.Write(car.Sector2Time);
                        w.Write((byte)0);
                        Skip(w, 6);
                    }
                    else
                    {
                        w.Write(car.LastLapTime / 1000f);
                        w.Write(car.CurrentLapTime / 1000f);
                        if (Is2019)
                        {
                            w.Write(0f);
                            w.Write(car.Sector1Time / 1000f);
                            w.Write(car.Sector2Time / 1000f);
                        }
                        else
                        {
                            w.Write(car.Sector1Time);
                            w.Write(car.Sector2Time);
                            Skip(w, 4 + 1 + 3 * 2 + 3 * 3);
                        }
                    }

                    w.Write(car.LapDistance);
                    w.Write(car.TotalDistance);
                    w.Write(0f);
                    w.Write((byte)car.Position);
                    w.Write((byte)car.Lap);
                    w.Write((byte)0);
                    if (Is2024)
                    {
                        w.Write((byte)0);
                    }

                    w.Write((byte)car.Sector);
                    w.Write((byte)0);
                    Skip(w, Is2024 ? 5 : 1);
                    w.Write((byte)car.Position);
                    w.Write((byte)4);
                    w.Write((byte)car.ResultStatus);
                    w.Seek((int)start + (Is2019 ? 41 : Is2024 ? 57 : 53), SeekOrigin.Begin);
                }
            });
        }

        public byte[] CarTelemetry()
        {
            return Packet(6, Is2019 ? 1347 : Is2024 ? 1352 : 1307, w =>
            {
                Skip(w, PlayerCarIndex * (Is2019 ? 66 : Is2024 ? 60 : 58));
                w.Write((ushort)Speed);
                w.Write(Speed > 0 ? 1f : 0f);
                w.Write(0f);
                w.Write(0f);
                w.Write((byte)0);
                w.Write((sbyte)Gear);
                w.Write((ushort)Rpm);
                w.Write((byte)0);
                w.Write((byte)(MaxRpm > 0 ? 100 * Rpm / MaxRpm : 0));
            });
        }

        private byte[] CarStatus()
        {
            return Packet(7, Is2019 ? 1143 : Is2024 ? 1239 : 1344, w =>
            {
                Skip(w, PlayerCarIndex * (Is2019 ? 56 : Is2024 ? 55 : 60));
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((byte)1);
                w.Write((byte)55);
                w.Write((byte)0);
                w.Write(50f);
                w.Write(110f);
                w.Write(10f);
                w.Write((ushort)MaxRpm);
                w.Write((ushort)4000);
                w.Write((byte)MaxGears);
                w.Write((sbyte)0);
                Skip(w, Is2019 ? 15 : Is2024 ? 5 : 19);
                w.Write((sbyte)Flag);
            });
        }

        private byte[] Packet(int packetId, int size, System.Action<BinaryWriter> body)
        {
            using (var stream = new MemoryStream())
            using (var w = new BinaryWriter(stream))
            {
                w.Write((ushort)Format);
                if (Is2024)
                {
                    w.Write((byte)24);
                }

                w.Write((byte)1);
                w.Write((byte)0);
                w.Write((byte)1);
                w.Write((byte)packetId);
                w.Write(SessionUid);
                w.Write(SessionTime);
                w.Write(FrameId);
                if (Is2024)
                {
                    w.Write(FrameId);
                }

                w.Write((byte)PlayerCarIndex);
                if (!Is2019)
                {
                    w.Write((byte)255);
                }

                body(w);
                stream.SetLength(size);
                return stream.ToArray();
            }
        }

        private static void Skip(BinaryWriter w, int count)
        {
            w.Seek(count, SeekOrigin.Current);
        }
    }
}
