using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// Packet 1: one participant's standing, laps and sector times; times are in seconds.
    /// </summary>
    public class ParticipantRaceState
    {
        public int m_vehicleId;
        public bool m_isPlayer;
        public string m_vehicleName;
        public string m_driverName;
        public string m_vehicleClass;
        public int m_racePos;
        public int m_currentLap;
        public float m_currentLapTime;
        public float m_bestLapTime;
        /// <summary>0..1 along the lap; below 0 on the grid behind the start line.</summary>
        public float m_lapProgress;
        /// <summary>0 for the first sector.</summary>
        public int m_currentSector;
        public List<float> m_sectorTimes;
        public List<float> m_bestSectorTimes;
        public bool m_inPits;
        public bool m_sessionFinished;
        public bool m_dq;
        public uint m_flags;

        /// <summary>
        /// Reads the packet from startIdx, just past its type byte: a two-byte packet version,
        /// then the fields in order (the livery string is skipped).
        /// </summary>
        public static ParticipantRaceState decode(ref byte[] data, int startIdx)
        {
            var reader = new PacketReader(data, startIdx);
            reader.Skip(2);
            var state = new ParticipantRaceState();
            state.m_vehicleId = reader.ReadInt();
            state.m_isPlayer = reader.ReadBool();
            state.m_vehicleName = reader.ReadString();
            state.m_driverName = reader.ReadString();
            reader.ReadString();
            state.m_vehicleClass = reader.ReadString();
            state.m_racePos = reader.ReadInt();
            state.m_currentLap = reader.ReadInt();
            state.m_currentLapTime = reader.ReadFloat();
            state.m_bestLapTime = reader.ReadFloat();
            state.m_lapProgress = reader.ReadFloat();
            state.m_currentSector = reader.ReadInt();
            state.m_sectorTimes = reader.ReadFloatList();
            state.m_bestSectorTimes = reader.ReadFloatList();
            state.m_inPits = reader.ReadBool();
            state.m_sessionFinished = reader.ReadBool();
            state.m_dq = reader.ReadBool();
            state.m_flags = reader.ReadUInt();
            return state;
        }
    }
}
