using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 24 UDP format; packed, little endian.
    /// </summary>
    public static class F12024UDPFormat
    {
        public enum PacketType24 : byte
        {
            Motion,
            Session,
            Lap_Data,
            Event,
            Participants,
            Car_Setups,
            Car_Telemetry,
            Car_Status,
            Final_Classification,
            Lobby_Info,
            Car_Damage,
            Session_History,
            TyreSets,
            MotionEx,
            TimeTrial
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader24
        {
            public ushort m_packetFormat;
            public byte m_gameYear;
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            public PacketType24 m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public uint m_overallFrameIdentifier;
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;
        }
    }
}
