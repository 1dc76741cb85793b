namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses.PMR_UDPFormat
{
    /// <summary>
    /// Packet 0: the race as a whole, sent for every update pass.
    /// </summary>
    public class RaceInfo
    {
        public string m_track;
        public string m_layout;
        public string m_season;
        public string m_session;
        public string m_gameMode;
        /// <summary>Metres.</summary>
        public float m_layoutLength;
        /// <summary>Laps when m_isLaps, else seconds.</summary>
        public float m_duration;
        public float m_overtime;
        public float m_ambientTemperature;
        public float m_trackTemperature;
        public bool m_isLaps;
        public RaceState m_state;
        public byte m_numParticipants;

        /// <summary>
        /// Reads the packet from startIdx, just past its type byte: a two-byte packet version,
        /// then the fields in order (the weather string is skipped).
        /// </summary>
        public static RaceInfo decode(ref byte[] data, int startIdx)
        {
            var reader = new PacketReader(data, startIdx);
            reader.Skip(2);
            var info = new RaceInfo();
            info.m_track = reader.ReadString();
            info.m_layout = reader.ReadString();
            info.m_season = reader.ReadString();
            reader.ReadString();
            info.m_session = reader.ReadString();
            info.m_gameMode = reader.ReadString();
            info.m_layoutLength = reader.ReadFloat();
            info.m_duration = reader.ReadFloat();
            info.m_overtime = reader.ReadFloat();
            info.m_ambientTemperature = reader.ReadFloat();
            info.m_trackTemperature = reader.ReadFloat();
            info.m_isLaps = reader.ReadBool();
            info.m_state = (RaceState)reader.ReadByte();
            info.m_numParticipants = reader.ReadByte();
            return info;
        }
    }
}
