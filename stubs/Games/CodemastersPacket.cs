// Stand-in for the UDP packet the Codemasters games (DiRT 4, GRID 2, GRID Autosport, GRID,
// GRID Legends) send with extradata on: 66 little-endian floats.
using System;

namespace StandInGames
{
    /// <summary>
    /// The values a game puts in its packet, in the units a player reads: speed in m/s, RPM, gear
    /// (-1 reverse, 0 neutral). The packet carries engine rates in tens of RPM and reverse as 10.
    /// </summary>
    public sealed class CodemastersPacket
    {
        public float ElapsedTime = 10;
        public float LapTime = 5;
        public float Speed;
        public float Throttle;
        public float Brake;
        public int Gear;
        public float Rpm;
        public float LapsTotal = 3;
        public float TrackLength = 3000;
        public float MaxRpm = 8000;
        public float IdleRpm = 900;
        public int MaxGear = 6;

        public byte[] ToBytes()
        {
            float[] fields = new float[66];
            fields[0] = ElapsedTime;
            fields[1] = LapTime;
            fields[7] = Speed;
            // All four wheels turn at the car's speed: no wheel locks.
            for (int wheel = 25; wheel <= 28; wheel++)
            {
                fields[wheel] = Speed;
            }
            fields[29] = Throttle;
            fields[31] = Brake;
            fields[33] = Gear < 0 ? 10 : Gear;
            fields[37] = Rpm / 10;
            fields[60] = LapsTotal;
            fields[61] = TrackLength;
            fields[63] = MaxRpm / 10;
            fields[64] = IdleRpm / 10;
            fields[65] = MaxGear;
            byte[] bytes = new byte[fields.Length * sizeof(float)];
            Buffer.BlockCopy(fields, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
