/*
 * Mirrors packets as sequential structs packed to one byte, so ByteCaster.GetStructure can lay
 * each one straight over a received buffer with no padding between fields. Every field's type and
 * order fixes the offsets of all the fields after it. ByValArray sizes fix each inline array: per
 * car from MaxCars, per wheel at four. The New classes keep what is read later, and the To methods
 * build them from a freshly marshalled struct, sharing its arrays rather than copying them.
 */
using System.Runtime.InteropServices;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Packets of the F1 2019 UDP format (m_packetFormat 2019); packed, little endian, 20 cars.
    /// Only the packets F1_2019 reads are here, each up to the last field it reads, and the forms
    /// F1_2019 keeps of them. Wheel arrays are ordered RL, RR, FL, FR.
    /// </summary>
    public static class F12019UDPFormat
    {
        /// <summary>
        /// Sets the length of every per-car array, so each packet struct's size moves by one car
        /// record per unit, e.g. 20 × 60 bytes of CarMotionData.
        /// </summary>
        private const int MaxCars = 20;

        /// <summary>
        /// Byte-sized so the header's m_packetId stays one byte wide; the members take the values 0
        /// to 7 in order, so Car_Telemetry is 6.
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
            Car_Status
        }

        /// <summary>
        /// Names only three values; any other byte still loads into m_sessionType as an unnamed
        /// value, since a C# enum field accepts any value of its underlying type.
        /// </summary>
        public enum SessionType : byte
        {
            NONE = 0,
            OSQ = 9,
            TT = 12
        }

        /// <summary>
        /// 23 bytes: 2, then four single bytes, then 8 + 4 + 4 + 1. Without Pack = 1, the ulong
        /// m_sessionUID would be pushed from offset 6 to 8, and every later field would read from
        /// the wrong place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketHeader
        {
            public ushort m_packetFormat;
            public byte m_gameMajorVersion;
            public byte m_gameMinorVersion;
            public byte m_packetVersion;
            /// <summary>
            /// Stored as PacketType, so bytes 0 to 7 read as named members and higher bytes as
            /// unnamed ones.
            /// </summary>
            public PacketType m_packetId;
            public ulong m_sessionUID;
            public float m_sessionTime;
            public uint m_frameIdentifier;
            public byte m_playerCarIndex;
        }

        /// <summary>
        /// 60 bytes per car (six floats, six shorts, six floats), so twenty cars take 1200 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarMotionData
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
        /// Marshal.SizeOf gives 23 + 1200 + 4 × 16 = 1287 bytes, the fewest GetStructure accepts
        /// for this packet; any bytes after the last wheel speed are ignored.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketMotionData
        {
            public PacketHeader m_header;
            /// <summary>
            /// ByValArray with SizeConst stores the array inline, exactly MaxCars records long, and
            /// the marshaller builds a new managed array of that length on each read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarMotionData[] m_carMotionData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionPosition;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionVelocity;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_suspensionAcceleration;
            /// <summary>
            /// ToPacketMotionDataNew spreads entries 0 to 3 into m_wheelSpeedRL, RR, FL and FR.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_wheelSpeed;
        }

        /// <summary>
        /// 23 header bytes, 19 bytes of single fields, 105 bytes of marshal zones and the
        /// safety-car byte: 148 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SessionData
        {
            public PacketHeader m_header;
            public byte m_weather;
            /// <summary>
            /// Signed, so a byte 0xFF reads as -1 rather than 255; the same holds for
            /// m_airTemperature and m_trackId.
            /// </summary>
            public sbyte m_trackTemperature;
            public sbyte m_airTemperature;
            public byte m_totalLaps;
            public ushort m_trackLength;
            /// <summary>
            /// One byte wide because SessionType's underlying type is byte.
            /// </summary>
            public SessionType m_sessionType;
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
            /// <summary>
            /// Sits at offset 147 only because m_marshalZones takes its full 105 bytes; giving the
            /// zones any other size would move this field.
            /// </summary>
            public byte m_safetyCarStatus;
        }

        /// <summary>
        /// 41 bytes per car (eight floats, then nine single bytes), 820 bytes for twenty cars, so
        /// PacketLapData is 843 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapData
        {
            public float m_lastLapTime;
            public float m_currentLapTime;
            public float m_bestLapTime;
            public float m_sector1Time;
            public float m_sector2Time;
            public float m_lapDistance;
            public float m_totalDistance;
            public float m_safetyCarDelta;
            public byte m_carPosition;
            public byte m_currentLapNum;
            public byte m_pitStatus;
            public byte m_sector;
            public byte m_currentLapInvalid;
            public byte m_penalties;
            public byte m_gridPosition;
            public byte m_driverStatus;
            public byte m_resultStatus;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketLapData
        {
            public PacketHeader m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public LapData[] m_lapData;
        }

        /// <summary>
        /// 66 bytes per car, so PacketCarTelemetryData is 23 + 20 × 66 = 1343 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarTelemetryData
        {
            public ushort m_speed;
            public float m_throttle;
            public float m_steer;
            public float m_brake;
            public byte m_clutch;
            /// <summary>
            /// A signed byte, so values below zero load as negative numbers.
            /// </summary>
            public sbyte m_gear;
            public ushort m_engineRPM;
            public byte m_drs;
            public byte m_revLightsPercent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] m_brakesTemperature;
            /// <summary>
            /// Two bytes per tyre here, so each of these temperature arrays takes eight bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] m_tyresSurfaceTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public ushort[] m_tyresInnerTemperature;
            public ushort m_engineTemperature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public float[] m_tyresPressure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_surfaceType;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarTelemetryData
        {
            public PacketHeader m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarTelemetryData[] m_carTelemetryData;
        }

        /// <summary>
        /// 56 bytes per car, so PacketCarStatusData is 23 + 20 × 56 = 1143 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CarStatusData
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
            public sbyte m_drsAllowed;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_tyresWear;
            public byte m_actualTyreCompound;
            public byte m_tyreVisualCompound;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] m_tyresDamage;
            public byte m_frontLeftWingDamage;
            public byte m_frontRightWingDamage;
            public byte m_rearWingDamage;
            public byte m_engineDamage;
            public byte m_gearBoxDamage;
            /// <summary>
            /// Signed, so a byte 0xFF reads as -1.
            /// </summary>
            public sbyte m_vehicleFiaFlags;
            public float m_ersStoreEnergy;
            public byte m_ersDeployMode;
            public float m_ersHarvestedThisLapMGUK;
            public float m_ersHarvestedThisLapMGUH;
            /// <summary>
            /// The per-car records lie back to back, so these 56 bytes must equal one car's record
            /// in the packet for the next car to start at the right offset; only the packet as a
            /// whole may end early.
            /// </summary>
            public float m_ersDeployedThisLap;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PacketCarStatusData
        {
            public PacketHeader m_header;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCars)]
            public CarStatusData[] m_carStatusData;
        }

        /// <summary>
        /// The motion packet with the player's wheel speeds (m/s) by wheel.
        /// </summary>
        public class PacketMotionDataNew
        {
            public PacketHeader m_header;
            /// <summary>
            /// Holds the same array object as the struct it was built from; nothing is copied.
            /// </summary>
            public CarMotionData[] m_carMotionData;
            public float m_wheelSpeedRL;
            public float m_wheelSpeedRR;
            public float m_wheelSpeedFL;
            public float m_wheelSpeedFR;
        }

        /// <summary>
        /// Keeps four fields and no header, so nothing in it ties it to a session UID or session
        /// time.
        /// </summary>
        public class PacketSessionDataNew
        {
            public SessionType m_sessionType;
            public sbyte m_trackId;
            public byte m_formula;
            public byte m_safetyCarStatus;
        }

        public class PacketLapDataNew
        {
            public PacketHeader m_header;
            public LapData[] m_lapData;
        }

        public class PacketCarTelemetryDataNew
        {
            public PacketHeader m_header;
            public CarTelemetryData[] m_carTelemetryData;
        }

        public class PacketCarStatusDataNew
        {
            public PacketHeader m_header;
            public CarStatusData[] m_carStatusData;
        }

        /// <summary>
        /// Expects a struct filled by the marshaller: a default PacketMotionData has a null
        /// m_wheelSpeed, and the index reads would throw NullReferenceException.
        /// </summary>
        public static PacketMotionDataNew ToPacketMotionDataNew(PacketMotionData packet)
        {
            return new PacketMotionDataNew
            {
                m_header = packet.m_header,
                m_carMotionData = packet.m_carMotionData,
                m_wheelSpeedRL = packet.m_wheelSpeed[0],
                m_wheelSpeedRR = packet.m_wheelSpeed[1],
                m_wheelSpeedFL = packet.m_wheelSpeed[2],
                m_wheelSpeedFR = packet.m_wheelSpeed[3]
            };
        }

        /// <summary>
        /// All four are value copies; the marshal zones and the other session fields are dropped.
        /// </summary>
        public static PacketSessionDataNew ToSessionDataNew(SessionData packet)
        {
            return new PacketSessionDataNew
            {
                m_sessionType = packet.m_sessionType,
                m_trackId = packet.m_trackId,
                m_formula = packet.m_formula,
                m_safetyCarStatus = packet.m_safetyCarStatus
            };
        }

        /// <summary>
        /// The header is copied by value and the lap array by reference, so an edit to an element
        /// through either object shows through the other.
        /// </summary>
        public static PacketLapDataNew ToPacketLapDataNew(PacketLapData packet)
        {
            return new PacketLapDataNew { m_header = packet.m_header, m_lapData = packet.m_lapData };
        }

        /// <summary>
        /// Same sharing as ToPacketLapDataNew: the header by value, the per-car array by reference.
        /// </summary>
        public static PacketCarTelemetryDataNew ToPacketCarTelemetryDataNew(PacketCarTelemetryData packet)
        {
            return new PacketCarTelemetryDataNew { m_header = packet.m_header, m_carTelemetryData = packet.m_carTelemetryData };
        }

        /// <summary>
        /// Header by value, per-car array by reference, as in the other To methods.
        /// </summary>
        public static PacketCarStatusDataNew ToPacketCarStatusDataNew(PacketCarStatusData packet)
        {
            return new PacketCarStatusDataNew { m_header = packet.m_header, m_carStatusData = packet.m_carStatusData };
        }
    }
}
