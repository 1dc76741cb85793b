// Stand-in for the UDP packet of KartKraft: one FlatBuffers frame of the game's published schema
// (file identifier "KKFB") with the dash, the session and the track, session and vehicle configs.
using Google.FlatBuffers;

namespace StandInGames
{
    /// <summary>
    /// The values one KartKraft frame carries: speed in m/s, RPM, gear, the lap being driven
    /// (LapCount, 1 on the first lap) and the last lap's time in seconds.
    /// </summary>
    public sealed class KartKraftFrame
    {
        public float Timestamp = 10;
        public float TimeElapsed = 10;
        public float Speed;
        public float Rpm;
        public sbyte Gear;
        public ushort LapCount = 1;
        public float LastLap;
        public float CurrentLap = 5;
        public string Track = "Stand-in Circuit";
        public byte NumSectors = 1;
        public float TrackLength = 1000;
        public string Session = "Race";
        public uint LapLimit = 10;
        public sbyte GearMax = 6;
        public float RpmMax = 14000;

        /// <summary>The tables' fields by their slot in the schema, the frame last.</summary>
        public byte[] ToBytes()
        {
            var builder = new FlatBufferBuilder(256);
            StringOffset track = builder.CreateString(Track);
            StringOffset session = builder.CreateString(Session);

            builder.StartTable(12);
            builder.AddFloat(0, Speed, 0);
            builder.AddFloat(1, Rpm, 0);
            builder.AddSbyte(5, Gear, 0);
            builder.AddFloat(8, CurrentLap, 0);
            builder.AddFloat(9, LastLap, 0);
            builder.AddUshort(10, LapCount, 0);
            int dash = builder.EndTable();

            builder.StartTable(5);
            builder.AddFloat(4, TimeElapsed, 0);
            int sessionTable = builder.EndTable();

            builder.StartTable(3);
            builder.AddFloat(1, RpmMax, 0);
            builder.AddSbyte(2, GearMax, 0);
            int vehicleConfig = builder.EndTable();

            builder.StartTable(5);
            builder.AddOffset(0, track.Value, 0);
            builder.AddByte(1, NumSectors, 0);
            builder.AddFloat(2, TrackLength, 0);
            int trackConfig = builder.EndTable();

            builder.StartTable(3);
            builder.AddOffset(0, session.Value, 0);
            builder.AddUint(2, LapLimit, 0);
            int sessionConfig = builder.EndTable();

            builder.StartTable(7);
            builder.AddFloat(0, Timestamp, 0);
            builder.AddOffset(2, dash, 0);
            builder.AddOffset(3, sessionTable, 0);
            builder.AddOffset(4, vehicleConfig, 0);
            builder.AddOffset(5, trackConfig, 0);
            builder.AddOffset(6, sessionConfig, 0);
            builder.Finish(builder.EndTable(), "KKFB");
            return builder.SizedByteArray();
        }
    }
}
