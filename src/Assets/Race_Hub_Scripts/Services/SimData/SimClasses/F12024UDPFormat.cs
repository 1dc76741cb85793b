/*
 * Declares the F1 24 packet id enum, the 29-byte header every packet starts with, and the packed
 * layouts of the F1 24 packets that are read. Packet structs put per-car data in fixed 22-entry
 * arrays right after the header. In the participant packet a count byte comes first, moving the
 * array one byte later. ToEventDataNew takes a marshalled EventData23, whose code bytes sit after
 * this header, and turns its four-letter code into an EventDataNew24 with an enum type and, for
 * some types, a details object.
 */
using System.Runtime.InteropServices;
using System.Text;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12023UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 24 UDP format; packed, little endian. Only the packets that are read are
    /// here, each up to the last field read; the others F1 24 sends as F1 23 did
    /// (F12023UDPFormat).
    /// </summary>
    public static class F12024UDPFormat
    {
        /// <summary>
        /// Private, so this class and F12023UDPFormat each hold their own count; per-car arrays in
        /// the two classes agree only while both stay 22.
        /// </summary>
        private const int MaxCars = 22;

        /// <summary>
        /// Values count up from 0: the first twelve match PacketType, then TyreSets is 12, MotionEx
        /// 13 and TimeTrial 14.
        /// </summary>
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

        /// <summary>
        /// 29 bytes: 2 + 1 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 4 + 1 + 1. m_gameYear and
        /// m_overallFrameIdentifier are absent from PacketHeader, so m_packetId sits at byte 6 here
        /// but byte 5 there; reading one format with the other's header misplaces every field.
        /// </summary>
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

        /// <summary>
        /// A byte that matches no named member still casts to this enum as an unnamed value, so a
        /// switch over it needs a default.
        /// </summary>
        public enum SessionType24 : byte
        {
            NONE = 0,
            OneShotQ = 9,
            OneShotSprintShootout = 14,
            TT = 18
        }

        /// <summary>
        /// 0 and any value besides 1 and 2 cast to an unnamed member; default(SafetyCarType) is 0.
        /// </summary>
        public enum SafetyCarType : byte
        {
            FullSafetyCar = 1,
            VirtualSafetyCar = 2
        }

        /// <summary>
        /// Offsets after the header: m_weather 29, m_trackLength 33, m_sessionType 35,
        /// m_sessionTimeLeft 38, m_numMarshalZones 47, the zones 48 to 152, m_safetyCarStatus 153
        /// and m_networkGame 154, for 155 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionData24
        {
            public PacketHeader24 m_header;
            public byte m_weather;
            public sbyte m_trackTemperature;
            public sbyte m_airTemperature;
            public byte m_totalLaps;
            public ushort m_trackLength;
            public SessionType24 m_sessionType;
            public sbyte m_trackId;
            public byte m_formula;
            public ushort m_sessionTimeLeft;
            public ushort m_sessionDuration;
            public byte m_pitSpeedLimit;
            public byte m_gamePaused;
            public byte m_isSpectating;
            public byte m_spectatorCarIndex;
            public byte m_sliProNativeSupport;
            public byte m_numMarshalZones;
            /// <summary>21 zones of a float start and an int8 flag.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21 * 5)]
            public byte[] m_marshalZones;
            public SafetyCarType m_safetyCarStatus;
            public byte m_networkGame;
        }

        /// <summary>
        /// 57 bytes per car: 8 + 12 + 12 + 15 single bytes + 2 + 2 + 1 + 4 + 1. The delta fields
        /// split like sector times: a ushort millisecond part plus a minutes byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData24
        {
            public uint m_lastLapTimeInMS;
            public uint m_currentLapTimeInMS;
            public ushort m_sector1TimeInMS;
            public byte m_sector1TimeMinutes;
            public ushort m_sector2TimeInMS;
            public byte m_sector2TimeMinutes;
            public ushort m_deltaToCarInFrontInMS;
            public byte m_deltaToCarInFrontMinutes;
            public ushort m_deltaToRaceLeaderInMS;
            public byte m_deltaToRaceLeaderMinutes;
            public float m_lapDistance;
            public float m_totalDistance;
            public float m_safetyCarDelta;
            public byte m_carPosition;
            public byte m_currentLapNum;
            /// <summary>
            /// Left as a byte, so it must be cast to PitState; bytes past its members cast to
            /// unnamed values.
            /// </summary>
            public byte m_pitStatus;
            public byte m_numPitStops;
            public byte m_sector;
            public byte m_currentLapInvalid;
            public byte m_penalties;
            public byte m_totalWarnings;
            public byte m_cornerCuttingWarnings;
            public byte m_numUnservedDriveThroughPens;
            public byte m_numUnservedStopGoPens;
            public byte m_gridPosition;
            public byte m_driverStatus;
            public byte m_resultStatus;
            public byte m_pitLaneTimerActive;
            public ushort m_pitLaneTimeInLaneInMS;
            public ushort m_pitStopTimerInMS;
            public byte m_pitStopShouldServePen;
            public float m_speedTrapFastestSpeed;
            public byte m_speedTrapFastestLap;
        }

        /// <summary>
        /// Car i starts at byte 29 + 57 × i; the declared size is 29 + 1254 = 1283 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData24
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public LapData24[] m_lapData;
        }

        /// <summary>
        /// 60 bytes per car: seven bytes, the 48-byte name, two bytes, a ushort and a byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantData24
        {
            public byte m_aiControlled;
            public byte m_driverId;
            public byte m_networkId;
            public byte m_teamId;
            public byte m_myTeam;
            public byte m_raceNumber;
            public byte m_nationality;
            /// <summary>UTF-8, zero terminated.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
            public byte[] m_name;
            public byte m_yourTelemetry;
            public byte m_showOnlineNames;
            public ushort m_techLevel;
            public byte m_platform;
        }

        /// <summary>
        /// m_numActiveCars comes before the array, so participant i starts at 30 + 60 × i.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketParticipantsData24
        {
            public PacketHeader24 m_header;
            public byte m_numActiveCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public ParticipantData24[] m_participants;
        }

        /// <summary>
        /// 50 bytes per car: 4 + 16 + 9 + 16 + 1 + 4. The four tyre pressures come rear first, then
        /// front, left before right.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarSetupData24
        {
            public byte m_frontWing;
            public byte m_rearWing;
            public byte m_onThrottle;
            public byte m_offThrottle;
            public float m_frontCamber;
            public float m_rearCamber;
            public float m_frontToe;
            public float m_rearToe;
            public byte m_frontSuspension;
            public byte m_rearSuspension;
            public byte m_frontAntiRollBar;
            public byte m_rearAntiRollBar;
            public byte m_frontSuspensionHeight;
            public byte m_rearSuspensionHeight;
            public byte m_brakePressure;
            public byte m_brakeBias;
            public byte m_engineBraking;
            public float m_rearLeftTyrePressure;
            public float m_rearRightTyrePressure;
            public float m_frontLeftTyrePressure;
            public float m_frontRightTyrePressure;
            public byte m_ballast;
            public float m_fuelLoad;
        }

        /// <summary>
        /// Car i starts at 29 + 50 × i.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarSetupData24
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarSetupData24[] m_carSetups;
        }

        /// <summary>
        /// The lobby of an online game; none of its fields are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLobbyInfoData24
        {
            public PacketHeader24 m_header;
        }

        /// <summary>
        /// The player car's extra motion data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionExData24
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionPosition;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionVelocity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionAcceleration;
            /// <summary>m/s.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_wheelSpeed;
        }

        /// <summary>
        /// Time trial times; none of its fields are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketTimeTrialData
        {
            public PacketHeader24 m_header;
        }

        /// <summary>
        /// The events that are read, by their string codes.
        /// </summary>
        public static class EventDataDetails24
        {
            /// <summary>
            /// Unknown is 0, the default value, so a new EventDataNew24 reads as Unknown until a
            /// code is matched.
            /// </summary>
            public enum EventTypeEnum
            {
                Unknown,
                Flashback,
                LightsOut
            }

            /// <summary>
            /// The game was rewound; where to is not read.
            /// </summary>
            public class Flashback
            {
            }
        }

        /// <summary>
        /// An event with its type; m_eventObject holds the details of the types that have them.
        /// </summary>
        public class EventDataNew24
        {
            public EventDataDetails24.EventTypeEnum eventType;
            public object m_eventObject;
        }

        /// <summary>
        /// Matches exact four-letter ASCII codes. A code not listed, or one with a byte outside
        /// ASCII (decoded as '?'), leaves the result Unknown with a null m_eventObject.
        /// m_eventStringCode must be set, which marshalling from a packet does with four bytes.
        /// </summary>
        public static EventDataNew24 ToEventDataNew(EventData23 eventData)
        {
            var eventDataNew = new EventDataNew24();
            // The array holds four bytes, so the string has four characters and a case matches
            // only when all four agree.
            switch (Encoding.ASCII.GetString(eventData.m_eventStringCode))
            {
                case "FLBK":
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.Flashback;
                    // Flashback gets an empty details object, so m_eventObject is non-null for it.
                    eventDataNew.m_eventObject = new EventDataDetails24.Flashback();
                    break;
                case "LGOT":
                    // No details object is made, so m_eventObject stays null.
                    eventDataNew.eventType = EventDataDetails24.EventTypeEnum.LightsOut;
                    break;
            }
            // Returned for unmatched codes too, so callers check eventType rather than null.
            return eventDataNew;
        }
    }
}
