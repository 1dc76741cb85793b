/*
 * Declares packed layouts for the F1 2021 UDP format: the packet id enum, the lap validity bits,
 * the header and the event packet. Pack = 1 with sequential layout puts each field right after the
 * one before with no padding. Marshalled bytes therefore map onto the fields in declared order.
 * The header comes to 24 bytes, so an event's code starts at byte 24.
 */
using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 2021 UDP format, which F1 22 keeps; packed, little endian.
    /// </summary>
    public static class F12021UDPFormat
    {
        /// <summary>
        /// Values count up from 0 in declared order, so Motion is 0 and Session_History is 11; the
        /// byte base keeps m_packetId one byte wide in the header.
        /// </summary>
        public enum PacketType : byte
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
            Session_History
        }

        /// <summary>
        /// Bits of a lap history's m_lapValidBitFlags: which of the lap and its sectors are valid.
        /// </summary>
        [Flags]
        public enum ValidFlag : byte
        {
            /// <summary>
            /// Several bits can be set at once, so test each with &amp;; for example 0x0B is Lap,
            /// Sector_1 and Sector_3 (0x01 + 0x02 + 0x08), with sector 2 invalid.
            /// </summary>
            Lap = 0x01,
            Sector_1 = 0x02,
            Sector_2 = 0x04,
            Sector_3 = 0x08
        }

        /// <summary>
        /// Size is 2 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 1 + 1 = 24 bytes; changing any field moves every
        /// later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader
        {
            public ushort m_packetFormat;
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            public PacketType m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public byte m_playerCarIndex;
            public byte m_secondaryPlayerCarIndex;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData
        {
            public PacketHeader m_header;
            /// <summary>
            /// ByValArray with SizeConst 4 marshals the four code bytes inline, directly after the
            /// 24-byte header.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;
        }
    }
}
