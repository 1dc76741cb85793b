using System;
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the Wreckfest 2 UDP telemetry format: packed, little endian, each starting with
    /// a Header. Main carries the player's car, standing and session; the participant packets
    /// carry one entry for each of 36 slots. Fields no reader uses are kept as byte runs so the
    /// used ones sit at their offsets.
    /// </summary>
    public static class WF_2UDPFormat
    {
        private const int ParticipantsMax = 36;

        public enum PacketType : byte
        {
            PACKET_TYPE_MAIN,
            PACKET_TYPE_PARTICIPANTS_LEADERBOARD,
            PACKET_TYPE_PARTICIPANTS_TIMING,
            PACKET_TYPE_PARTICIPANTS_TIMING_SECTORS,
            PACKET_TYPE_PARTICIPANTS_MOTION,
            PACKET_TYPE_PARTICIPANTS_INFO,
            PACKET_TYPE_PARTICIPANTS_DAMAGE
        }

        [Flags]
        public enum GameStatusFlags : byte
        {
            GAME_STATUS_PAUSED = 1 << 0,
            GAME_STATUS_REPLAY = 1 << 1,
            GAME_STATUS_SPECTATE = 1 << 2,
            GAME_STATUS_MULTIPLAYER_CLIENT = 1 << 3,
            GAME_STATUS_MULTIPLAYER_SERVER = 1 << 4,
            /// <summary>Set only while a race runs in real time.</summary>
            GAME_STATUS_IN_RACE = 1 << 5
        }

        /// <summary>
        /// Modes added later take new numbers; 255 is a modded mode.
        /// </summary>
        public enum GameMode : byte
        {
            GAME_MODE_RACE = 0,
            GAME_MODE_DEATHMATCH = 1,
            GAME_MODE_LAST_MAN_STANDING = 2,
            GAME_MODE_OTHER = 255
        }

        /// <summary>
        /// Flags shown to the player; each bit stays set while its condition holds.
        /// </summary>
        [Flags]
        public enum MarshalFlags : ushort
        {
            MARSHAL_FLAGS_GREEN = 1 << 0,
            MARSHAL_FLAGS_LASTLAP = 1 << 1,
            MARSHAL_FLAGS_FINISH = 1 << 2,
            /// <summary>The car behind is lapping the player.</summary>
            MARSHAL_FLAGS_BLUE = 1 << 6
        }

        [Flags]
        public enum PlayerStatusFlags : ushort
        {
            /// <summary>The player's car is on track.</summary>
            PLAYER_STATUS_IN_RACE = 1 << 0,
            /// <summary>In race and not paused.</summary>
            PLAYER_STATUS_PHYSICS_RUNNING = 1 << 2
        }

        [Flags]
        public enum AssistFlags : byte
        {
            ASSIST_FLAGS_ABS_ACTIVE = 1 << 0,
            ASSIST_FLAGS_TCS_ACTIVE = 1 << 1,
            ASSIST_FLAGS_ESC_ACTIVE = 1 << 2
        }

        /// <summary>
        /// 0 off, 1 half, 2 full.
        /// </summary>
        public enum AssistLevel : byte
        {
        }

        /// <summary>
        /// A participant's state; values above STATUS_DNF_DQ are other ways of not finishing.
        /// </summary>
        public enum Status : byte
        {
            STATUS_NONE = 0,
            /// <summary>The slot holds no participant; its data in every packet is garbage.</summary>
            STATUS_UNUSED = 1,
            STATUS_RACING = 2,
            STATUS_FINISH_SUCCESS = 3,
            STATUS_FINISH_ELIMINATED = 4,
            STATUS_DNF_DQ = 5
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Header
        {
            /// <summary>1869769584 in every packet of this format.</summary>
            public uint signature;
            public PacketType packetType;
            public GameStatusFlags statusFlags;
            /// <summary>Milliseconds; restarts when cars enter the countdown.</summary>
            public int sessionTime;
            /// <summary>Milliseconds from lights out.</summary>
            public int raceTime;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Leaderboard
        {
            public Status status;
            private byte trackStatus;
            /// <summary>The first lap is 1; 0 before the start.</summary>
            public ushort lapCurrent;
            /// <summary>First is 1.</summary>
            public byte position;
            /// <summary>0 - 100 %.</summary>
            public byte health;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            private byte[] wrecksFragsAssistsScorePointsDeltaLeader;
            /// <summary>The lap the timing data (last lap time) belongs to.</summary>
            public ushort lapNumTimingData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Timing
        {
            /// <summary>Milliseconds, penalties included.</summary>
            public uint lapTimeCurrent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private byte[] lapTimePenaltyCurrent;
            /// <summary>Milliseconds.</summary>
            public uint lapTimeLast;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 13)]
            private byte[] lapTimeBestLapBestDeltas;
            /// <summary>0 - 1 along the lap.</summary>
            public float lapProgress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TimingSectors
        {
            /// <summary>Milliseconds; the third sector is the lap time less the first two.</summary>
            public uint sectorTimeCurrentLap1;
            public uint sectorTimeCurrentLap2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            private byte[] lastBestLapAndBestSectors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct Info
        {
            /// <summary>Like "car04:default".</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string carId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
            public string carName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
            public string playerName;
            /// <summary>This participant's slot in the participant arrays; 255 when unused.</summary>
            public byte participantIndex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            private byte[] eventTimesAndReserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Assists
        {
            public AssistFlags flags;
            private byte assistGearbox;
            public AssistLevel levelAbs;
            public AssistLevel levelTcs;
            public AssistLevel levelEsc;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Driveline
        {
            private byte type;
            /// <summary>0 reverse, 1 neutral, 2 first gear.</summary>
            public byte gear;
            /// <summary>The top forward gear.</summary>
            public byte gearMax;
            /// <summary>Speedometer speed, m/s.</summary>
            public float speed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Engine
        {
            private byte flags;
            public int rpm;
            /// <summary>Limiter RPM.</summary>
            public int rpmMax;
            /// <summary>Upshift RPM.</summary>
            public int rpmRedline;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] rpmIdleTorquePowerTempBlock;
            /// <summary>Kelvin.</summary>
            public float tempWater;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private byte[] pressureManifold;
            /// <summary>Kilopascal.</summary>
            public float pressureOil;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Input
        {
            public float throttle;
            public float brake;
            public float clutch;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            private byte[] handbrake;
            /// <summary>-1 - +1.</summary>
            public float steering;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Tire
        {
            /// <summary>Rad/s.</summary>
            public float rps;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            private byte[] slipAndForces;
            /// <summary>Kelvin; 0 while the game does not output it.</summary>
            public float temperatureInner;
            public float temperatureTread;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            private byte[] suspensionSurfaceAndReserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarFull
        {
            public Assists assists;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 52)]
            private byte[] chassis;
            public Driveline driveline;
            public Engine engine;
            public Input input;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
            private byte[] orientationAndVelocity;
            /// <summary>FL, FR, RL, RR.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Tire[] tires;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
            private byte[] reserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct Session
        {
            /// <summary>Track layout identifier like "track01_4".</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string trackId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 96)]
            public string trackName;
            /// <summary>Metres.</summary>
            public float trackLength;
            public short laps;
            /// <summary>Seconds.</summary>
            public short eventLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            private byte[] gridSizes;
            /// <summary>0 when the mode has no sectors.</summary>
            public byte sectorCount;
            /// <summary>Where the first and second sectors end, as fractions of the lap.</summary>
            public float sectorFract1;
            public float sectorFract2;
            public GameMode gameMode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            private byte[] damageModeStatusAndReserved;
        }

        /// <summary>
        /// The player-centric packet, about 60 a second.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Main
        {
            public Header header;
            public MarshalFlags marshalFlagsPlayer;
            public Leaderboard participantPlayerLeaderboard;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 68)]
            private byte[] participantPlayerTimingAndSectors;
            public Info participantPlayerInfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
            private byte[] participantPlayerDamage;
            public CarFull carPlayer;
            public Session session;
            public PlayerStatusFlags playerStatusFlags;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsLeaderboard
        {
            public Header header;
            private byte participantVisibility;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ParticipantsMax)]
            public Leaderboard[] participantsLeaderboard;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsTiming
        {
            public Header header;
            private byte participantVisibility;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ParticipantsMax)]
            public Timing[] participantsTiming;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsTimingSectors
        {
            public Header header;
            private byte participantVisibility;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ParticipantsMax)]
            public TimingSectors[] participantsTimingSectors;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsInfo
        {
            public Header header;
            private byte participantVisibility;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ParticipantsMax)]
            public Info[] participantsInfo;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsMotion
        {
            public Header header;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ParticipantsDamage
        {
            public Header header;
        }
    }
}
