/*
 * Declares the packed layouts of the F1 23 packets that are read, so raw bytes can be marshalled
 * into them field by field. Every packet struct opens with PacketHeader24, which comes from
 * F12024UDPFormat through the static import; that class in turn imports this one for EventData23.
 * Per-car packets hold a fixed array of MaxCars element structs right after the header. The
 * element struct's size is the array's stride, so car i starts at header size plus i times element
 * size.
 */
using System.Runtime.InteropServices;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.SimClasses
{
    /// <summary>
    /// Packets of the F1 23 UDP format; packed, little endian. Its header is the one F1 24 kept,
    /// as are the packets here, which F1 24 sends unchanged. Only the packets that are read are
    /// here, each up to the last field read; wheel arrays are ordered RL, RR, FL, FR.
    /// </summary>
    public static class F12023UDPFormat
    {
        /// <summary>
        /// Fixes every per-car array at 22 entries, however many cars are active, so each such
        /// packet marshals to the same length.
        /// </summary>
        private const int MaxCars = 22;

        /// <summary>
        /// Same as EventData but behind the 29-byte PacketHeader24, so the four code bytes start at
        /// byte 29 instead of 24.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EventData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_eventStringCode;
        }

        /// <summary>
        /// 60 bytes per car: six floats (24), six shorts (12), six floats (24). The direction
        /// components are 16-bit integers, not floats.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData23
        {
            public float m_worldPositionX;
            public float m_worldPositionY;
            public float m_worldPositionZ;
            public float m_worldVelocityX;
            public float m_worldVelocityY;
            public float m_worldVelocityZ;
            public short m_worldForwardDirX;
            public short m_worldForwardDirY;
            public short m_worldForwardDirZ;
            public short m_worldRightDirX;
            public short m_worldRightDirY;
            public short m_worldRightDirZ;
            public float m_gForceLateral;
            public float m_gForceLongitudinal;
            public float m_gForceVertical;
            public float m_yaw;
            public float m_pitch;
            public float m_roll;
        }

        /// <summary>
        /// Declared size is 29 + 22 × 60 = 1349 bytes; car 3 (index 3) starts at 29 + 180 = 209.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarMotionData23[] m_carMotionData;
        }

        /// <summary>
        /// 60 bytes per car: 2 + 12 + 1 + 1 + 2 + 1 + 1 + 2 + 8 + 4 + 4 + 2 + 16 + 4. Adding,
        /// dropping or resizing a field here shifts every car after the first, because it changes
        /// the stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData23
        {
            public ushort m_speed;
            public float m_throttle;
            public float m_steer;
            public float m_brake;
            public byte m_clutch;
            public sbyte m_gear;
            public ushort m_engineRPM;
            public byte m_drs;
            public byte m_revLightsPercent;
            public ushort m_revLightsBitValue;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] m_brakesTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_tyresSurfaceTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_tyresInnerTemperature;
            public ushort m_engineTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_tyresPressure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_surfaceType;
        }

        /// <summary>
        /// Car i starts at byte 29 + 60 × i; the last car, index 21, starts at 1289.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarTelemetryData23[] m_carTelemetryData;
        }

        /// <summary>
        /// 55 bytes per car; a mix of byte, ushort and float fields, so fields sit at odd offsets,
        /// which Pack = 1 allows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData23
        {
            public byte m_tractionControl;
            public byte m_antiLockBrakes;
            public byte m_fuelMix;
            public byte m_frontBrakeBias;
            public byte m_pitLimiterStatus;
            public float m_fuelInTank;
            public float m_fuelCapacity;
            public float m_fuelRemainingLaps;
            public ushort m_maxRPM;
            public ushort m_idleRPM;
            public byte m_maxGears;
            public byte m_drsAllowed;
            public ushort m_drsActivationDistance;
            public byte m_actualTyreCompound;
            public byte m_visualTyreCompound;
            public byte m_tyresAgeLaps;
            public sbyte m_vehicleFiaFlags;
            public float m_enginePowerICE;
            public float m_enginePowerMGUK;
            public float m_ersStoreEnergy;
            public byte m_ersDeployMode;
            public float m_ersHarvestedThisLapMGUK;
            public float m_ersHarvestedThisLapMGUH;
            public float m_ersDeployedThisLap;
            public byte m_networkPaused;
        }

        /// <summary>
        /// Car i starts at byte 29 + 55 × i.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarStatusData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarStatusData23[] m_carStatusData;
        }

        /// <summary>
        /// 45 bytes per entry: six bytes, a uint, a double, three bytes and three 8-byte stint
        /// arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FinalClassificationData23
        {
            public byte m_position;
            public byte m_numLaps;
            public byte m_gridPosition;
            public byte m_points;
            public byte m_numPitStops;
            public byte m_resultStatus;
            public uint m_bestLapTimeInMS;
            public double m_totalRaceTime;
            public byte m_penaltiesTime;
            public byte m_numPenalties;
            public byte m_numTyreStints;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] m_tyreStintsActual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] m_tyreStintsVisual;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] m_tyreStintsEndLaps;
        }

        /// <summary>
        /// The count byte sits between header and array, so entry i starts at 30 + 45 × i rather
        /// than 29 + 45 × i.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketFinalClassificationData23
        {
            public PacketHeader24 m_header;
            public byte m_numCars;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public FinalClassificationData23[] m_classificationData;
        }

        /// <summary>
        /// 42 bytes per car: three 4-wheel arrays (16 + 4 + 4) and eighteen single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarDamageData23
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_tyresWear;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_tyresDamage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_brakesDamage;
            public byte m_frontLeftWingDamage;
            public byte m_frontRightWingDamage;
            public byte m_rearWingDamage;
            public byte m_floorDamage;
            public byte m_diffuserDamage;
            public byte m_sidepodDamage;
            public byte m_drsFault;
            public byte m_ersFault;
            public byte m_gearBoxDamage;
            public byte m_engineDamage;
            public byte m_engineMGUHWear;
            public byte m_engineESWear;
            public byte m_engineCEWear;
            public byte m_engineICEWear;
            public byte m_engineMGUKWear;
            public byte m_engineTCWear;
            public byte m_engineBlown;
            public byte m_engineSeized;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarDamageData23
        {
            public PacketHeader24 m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarDamageData23[] m_carDamageData;
        }

        /// <summary>
        /// 14 bytes per lap. Each sector time is split into a ushort millisecond part, which tops
        /// out at 65535, and a minutes byte beside it, so both are needed to form the time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapHistoryData23
        {
            public uint m_lapTimeInMS;
            public ushort m_sector1TimeInMS;
            public byte m_sector1TimeMinutes;
            public ushort m_sector2TimeInMS;
            public byte m_sector2TimeMinutes;
            public ushort m_sector3TimeInMS;
            public byte m_sector3TimeMinutes;
            /// <summary>F12021UDPFormat.ValidFlag bits.</summary>
            public byte m_lapValidBitFlags;
        }

        /// <summary>
        /// One packet covers a single car, picked by m_carIdx. The seven bytes before the array put
        /// lap slot i at 36 + 14 × i, and the 100 slots span 1400 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketSessionHistoryData23
        {
            public PacketHeader24 m_header;
            public byte m_carIdx;
            public byte m_numLaps;
            public byte m_numTyreStints;
            public byte m_bestLapTimeLapNum;
            public byte m_bestSector1LapNum;
            public byte m_bestSector2LapNum;
            public byte m_bestSector3LapNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public LapHistoryData23[] m_lapHistoryData;
        }

        /// <summary>
        /// The tyre sets of one car; none of its fields are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketTyreSetsData23
        {
            /// <summary>
            /// Only the 29-byte header is declared, which is enough to read the car index and
            /// packet id.
            /// </summary>
            public PacketHeader24 m_header;
        }
    }
}
