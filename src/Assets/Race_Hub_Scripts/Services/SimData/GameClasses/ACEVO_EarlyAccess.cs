/*
 * Polls the shared-memory blocks the ACEVO game publishes and feeds the car's physics values into
 * GlobalSimData for the display. The constructor runs the whole session: it loops while the game
 * process runs and opens the graphics, physics and static maps through three reader classes. It
 * reads physics at most every 10 ms and calls ProcessPhysicOnly whenever a new, consistent packet
 * arrives. Each reader copies its block under a packet-id check, so a half-written frame is
 * retried rather than used, then decodes the bytes into its Data struct. With Recording or
 * Playback set, raw buffers are appended to length-prefixed files or read back from them in place
 * of the live maps, and the connection state moves between Initializing, Connected, Paused and
 * Off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using System.Runtime.InteropServices;
using IniParser;
using IniParser.Model;
using Debug = UnityEngine.Debug;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Building an instance blocks the calling thread until the game process stops, because the
    /// polling loop lives in the constructor; the other members are private helpers for that loop.
    /// </summary>
    public class ACEVO_EarlyAccess
    {
        #region CLASSES, ENUMS, STRUCTS

        /// <summary>
        /// Reader for the graphics block. Only the first 304 bytes are copied and decoded, and
        /// CastData keeps Data from the last live frame when the game is not live.
        /// </summary>
        private class SMMF_AC_Grafic
        {
            #region Definition

            public bool isOpen;
            /// <summary>
            /// Name of the shared map the game creates; OpenExisting throws until it exists, and
            /// Open turns that into a false return.
            /// </summary>
            private string smName = "Local\\acevo_pmf_graphics";
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            /// <summary>
            /// One array reused for every read of the same length. Callers get this same array
            /// back, so its contents change on the next ReadFile_2_Buffer call.
            /// </summary>
            private byte[] reusableReadBuffer;
            private long smSize;
            /// <summary>
            /// Struct field that CastData updates in place; values from the last successful decode
            /// stay when a later call returns false.
            /// </summary>
            public ACGraphic_New Data;
            /// <summary>
            /// Set on the first Open call and not cleared anywhere in this class; Open uses it to
            /// add a one-second wait before every later attempt.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;
            /// <summary>
            /// Packet id, status and session type from the first 12 bytes; CastData fills these
            /// even when it then rejects the frame as not live.
            /// </summary>
            public AC_Header Header;

            #endregion Definition

            public SMMF_AC_Grafic()
            {
            }

            /// <summary>
            /// Opens the map, a stream view and an accessor; if any step throws it returns false
            /// and isOpen stays false.
            /// </summary>
            public bool Open()
            {
                // False only on the very first call; every later call takes the one-second sleep
                // below, whether earlier attempts succeeded or not.
                bool waitSomeTimeBetweenRetries = timeAtExceptionLog != DateTime.MinValue;
                if (!waitSomeTimeBetweenRetries)
                {
                    timeAtExceptionLog = DateTime.Now;
                }

                try
                {
                    if (waitSomeTimeBetweenRetries)
                    {
                        // Throttles retries, because the main loop calls Open on every pass while
                        // this map is missing and would otherwise retry every 10 ms.
                        Thread.Sleep(1000);
                    }
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    // Capacity of the whole view; ReadFile_2_Buffer compares each requested length
                    // with the stream length.
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor();
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Callers check isOpen first, because on a reader that never opened the three handles
            /// disposed here are null.
            /// </summary>
            public void Close()
            {
                isOpen = false;

                //Close Memory Mapped File handles for shared memory
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Copies byteLength bytes from offset 0 into the reused buffer and treats the int at
            /// offset 0 as a version stamp. A stamp of 0 or below means no data, and an odd stamp
            /// above 1 counts as a write in progress. A copy is accepted only when the stamp is the
            /// same before and after it. Up to 10 attempts are made with 1 ms sleeps between them,
            /// so a busy writer costs about 10 ms before null is returned.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                {
                    // Opens on demand, so a reader that is closed or never opened can recover on
                    // its next read.
                    if (!Open())
                        return null;
                }

                // A request longer than the mapped view returns null rather than a short copy.
                if (ViewStr.Length < byteLength)
                {
                    return null;
                }
                if (byteLength <= 0)
                {
                    return null;
                }
                if (!isOpen)
                {
                    return null;
                }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }
                int attemptCountDown = 10;
                while (attemptCountDown > 0)
                {
                    // Stamp before the copy: 40 is even and goes ahead, 41 sleeps and retries, and
                    // 1 goes ahead because the odd check requires a value above 1.
                    int packetIdAtStart = accessor.ReadInt32(0);
                    if (packetIdAtStart <= 0)
                    {
                        return null;
                    }
                    if (packetIdAtStart % 2 != 0 && packetIdAtStart > 1)
                    {
                        Thread.Sleep(1);
                        attemptCountDown--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int totalBytesReadSofar = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    // Stamp after the copy. If it moved from 40 to 42, the game wrote during the
                    // copy and the bytes may mix two frames, so the copy is retried.
                    int packetIdAtEnd = accessor.ReadInt32(0);
                    if (packetIdAtStart != packetIdAtEnd)
                    {
                        Thread.Sleep(1);
                        attemptCountDown--;
                        continue;
                    }
                    // A short read under a stable stamp is not retried; it returns null at once.
                    if (totalBytesReadSofar != byteLength)
                    {
                        return null;
                    }
                    // Returns the shared buffer itself, not a copy.
                    return reusableReadBuffer;
                }
                return null;
            }

            /// <summary>
            /// Decodes the graphics buffer by fixed byte offsets. With no argument it reads 304
            /// bytes from the map; a passed buffer, as in playback, is decoded instead. Returns
            /// false when the reader is closed, no bytes are available or the status is not live,
            /// and the last field ends exactly at offset 304.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                // Playback sets isOpen before calling, so a recorded buffer passes this check
                // without a map.
                if (!isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer(304);
                }

                if (Buffer == null)
                {
                    return false;
                }

                int offset = 0;

                Header.packetId = BitConverter.ToInt32(Buffer, offset);
                offset += 4;//4

                Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, offset);
                offset += 4;//8

                Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, offset);
                offset += 4;//12

                // The status is cast from a raw int, so AC_LIVE is 2. Off, replay, pause or any
                // other value stops here and leaves Data untouched.
                if (Header.AC_STATUS != AC_STATUS.AC_LIVE)
                {
                    return false;
                }

                // Skips 120 bytes, which matches the four 15-character time strings of
                // ACGraphic_New at two bytes per character (4 × 15 × 2), so completedLaps is read
                // at offset 132.
                offset += 120;
                Data.completedLaps = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                Data.position = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.iCurrentTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.iLastTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.iBestTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;


                Data.distanceTraveled = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.isInPit = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.currentSectorIndex = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.lastSectorTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                Data.numberOfLaps = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                // 33 characters at two bytes each take 66 bytes, from 176 to 242. The extra 2
                // bytes that follow move the offset to 244, so the next float starts on a multiple
                // of four.
                Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 66;
                offset += 2;

                Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, offset);
                offset += 4;

                Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // These 12 bytes, offsets 252 to 264, are the three floats of carCoordinates_x3,
                // which are not decoded.
                offset += 12; //skipping threeFloats

                Data.penaltyTime = BitConverter.ToSingle(Buffer, offset);
                offset += 4;

                Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                Data.idealLineOn = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.isInPitLane = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                Data.surfaceGrip = BitConverter.ToSingle(Buffer, offset);
                offset += 4;

                Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.windSpeed = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.windDirection = BitConverter.ToSingle(Buffer, offset);
                offset += 4;

                Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // MainDisplayIndex ends at offset 304, the exact read length, so a field added
                // after it also needs a larger length here and in PhysX_GFX_2_File.
                Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                return true;
            }
        }

        /// <summary>
        /// Filled by hand in SMMF_AC_Grafic.CastData with explicit offsets, so the MarshalAs sizes
        /// play no part on that path, and the four time strings are skipped rather than filled.
        /// </summary>
        [Serializable]
        private struct ACGraphic_New
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string currTime_char_x15;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string lastTime_char_x15;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string bestTime_char_x15;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string split_char_x15;
            public int completedLaps;
            public int position;
            public int iCurrentTime;
            public int iLastTime;
            public int iBestTime;
            public float sessionTimeLeft;
            public float distanceTraveled;
            public int isInPit;
            public int currentSectorIndex;
            public int lastSectorTime;
            public int numberOfLaps;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string Compound_char_x33;
            public float replayTimeMultiplier;

            public float normalizedCarPosition;
            /// <summary>
            /// Sits in the 12 bytes CastData skips, so it keeps its default value.
            /// </summary>
            public threeFloats carCoordinates_x3;
            public float penaltyTime;
            public AC_FLAG_TYPE flag;
            public int idealLineOn;
            public int isInPitLane;
            public float surfaceGrip;
            public int MandatoryPitDone;
            public float windSpeed;
            public float windDirection;
            public int isSetupMenuVisible;
            public int MainDisplayIndex;
        }

        /// <summary>
        /// Members take values from 0 in order, so a raw header int maps as off 0, replay 1, live
        /// 2, pause 3; any other int stays an unnamed value.
        /// </summary>
        private enum AC_STATUS : int
        {
            AC_OFF,
            AC_REPLAY,
            AC_LIVE,
            AC_PAUSE
        }

        /// <summary>
        /// Decoded from a raw int by a plain cast, so values outside 0 to 6 stay as unnamed numbers
        /// rather than throwing.
        /// </summary>
        private enum AC_FLAG_TYPE : int
        {
            AC_NO_FLAG,
            AC_BLUE_FLAG,
            AC_YELLOW_FLAG,
            AC_BLACK_FLAG,
            AC_WHITE_FLAG,
            AC_CHECKERED_FLAG,
            AC_PENALTY_FLAG
        }

        /// <summary>
        /// Explicit values let the raw header int map straight across; -1 is the only negative
        /// member.
        /// </summary>
        private enum AC_SESSION_TYPE : int
        {
            AC_UNKNOWN = -1,
            AC_PRACTICE = 0, //0
            AC_QUALIFY = 1,
            AC_RACE = 2,//2
            AC_HOTLAP = 3,// 3
            AC_TIME_ATTACK = 4,
            AC_DRIFT = 5,//5
            AC_DRAG = 6,
        }

        /// <summary>
        /// First 12 bytes of the graphics block: three 4-byte ints in declaration order.
        /// </summary>
        private struct AC_Header
        {
            public int packetId;
            public AC_STATUS AC_STATUS;
            public AC_SESSION_TYPE AC_SESSION_TYPE;
        }

        /// <summary>
        /// Reader for the physics block. It uses the same stamp-checked copy as the graphics
        /// reader, but opens without a retry delay and decodes 800 bytes in one step through
        /// ByteCaster.
        /// </summary>
        private class SMMF_AC_Physic
        {
            #region Definition

            /// <summary>
            /// Public so playback can set it directly; the main loop checks it on every pass.
            /// </summary>
            public bool isOpen;
            private string smName = "Local\\acevo_pmf_physics";
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            private byte[] reusableReadBuffer;
            private long smSize;
            public ACPhysics_New Data;

            #endregion Definition
            public SMMF_AC_Physic()
            {
            }

            /// <summary>
            /// Unlike the graphics reader, there is no wait between attempts; a failed open is
            /// simply tried again on the next loop pass.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    // The read-only accessor covers the full capacity and is used only to read the
                    // stamp at offset 0.
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            public void Close()
            {
                isOpen = false;

                //Close Memory Mapped File handles for shared memory
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Same stamp-checked copy as the graphics reader: the stamp must be the same on both
            /// sides of the copy and must not be an odd value above 1. It tries up to 10 times with
            /// 1 ms sleeps, and returns null on a missing map, a stamp of zero or below, a short
            /// view or a short read.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                {
                    if (!Open())
                        return null;
                }

                if (ViewStr.Length < byteLength)
                {
                    return null;
                }
                if (byteLength <= 0)
                {
                    return null;
                }
                if (!isOpen)
                {
                    return null;
                }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                {
                    reusableReadBuffer = new byte[byteLength];
                }
                int attemptCountDown = 10;
                while (attemptCountDown > 0)
                {
                    int packetIdAtStart = accessor.ReadInt32(0);
                    if (packetIdAtStart <= 0)
                    {
                        return null;
                    }
                    if (packetIdAtStart % 2 != 0 && packetIdAtStart > 1)
                    {
                        Thread.Sleep(1);
                        attemptCountDown--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int totalBytesReadSofar = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    int packetIdAtEnd = accessor.ReadInt32(0);
                    if (packetIdAtStart != packetIdAtEnd)
                    {
                        Thread.Sleep(1);
                        attemptCountDown--;
                        continue;
                    }
                    if (totalBytesReadSofar != byteLength)
                    {
                        return null;
                    }
                    return reusableReadBuffer;
                }
                return null;
            }

            /// <summary>
            /// Returns true only for a frame with a positive leading int, at least one non-zero
            /// byte after it and a positive packetId once mapped. Data is replaced only in that
            /// case, so a rejected frame leaves the previous one in place for ProcessPhysicOnly.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }
                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer(800);
                }

                if (Buffer == null)
                {
                    return false;
                }

                int offset = 0;

                // The int at offset 0 must be at least 1, matching the packetId check after
                // mapping.
                int PackageCount = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                if (PackageCount < 1)
                {
                    return false;
                }


                //Check if Zero
                bool isZero = true;
                // Scans offsets 4 to 799. A block whose 796 data bytes are all zero is rejected,
                // so a stamp with nothing behind it is not published.
                for (int i = offset; i < Buffer.Length; i++)
                {
                    if (Buffer[i] != 0)
                    {
                        isZero = false;
                        break;
                    }
                }
                if(isZero) return false;

                // Maps the whole buffer onto the struct in one step, so the field order and sizes
                // in ACPhysics_New decide which bytes each value comes from.
                ACPhysics_New temp = ByteCaster.GetStructure<ACPhysics_New>(Buffer);
                if (temp.packetId < 1)
                {
                    return false;
                }
                // The only place Data is assigned, reached after every check has passed.
                Data = temp;
                return true;
            }
        }

        /// <summary>
        /// Layout of the physics block as mapped by ByteCaster.GetStructure, so fields must stay in
        /// block order. Each Wheel holds one float per wheel, in the order front left, front right,
        /// rear left, rear right.
        /// </summary>
        [Serializable]
        private struct ACPhysics_New
        {
            public int packetId;
            public float gas;
            public float brake;
            public float fuel;
            /// <summary>
            /// ProcessPhysicOnly publishes this value minus one, so a raw 1 is sent as 0.
            /// </summary>
            public int gear;
            public int rpms;
            public float steerAngle;
            /// <summary>
            /// Divided by 3.6 for WheelLockups, which turns km/h into m/s: 180 km/h gives 50.
            /// </summary>
            public float speedKmh;
            public threeFloats velocity_x3;
            public threeFloats accG_x3;
            public Wheel wheelSlip_x4;
            public Wheel wheelLoad_x4;
            public Wheel wheelsPressure_x4;
            public Wheel wheelAngularSpeed_x4;
            public Wheel tyreWear_x4;
            public Wheel tyreDirtyLevel_x4;

            public Wheel tyreCoreTemperature_x4;
            public Wheel camberRAD_x4;
            public Wheel suspensionTravel_x4;
            /// <summary>
            /// drs and tc are floats; ProcessPhysicOnly turns tc and abs into LED states with
            /// Convert.ToBoolean, so any non-zero level such as 0.2 lights the LED.
            /// </summary>
            public float drs;
            public float tc;

            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;
            public fiveFloats carDamage_x5;

            public int numberOfTyresOut;
            public int pitLimiterOn;
            public float abs;
            public float kersCharge;
            public float kersInput;
            public int autoShifterOn;
            public float rideHeight_1;
            public float rideHeight_2;
            public float turboBoost;
            public float ballast;
            public float airDensity;

            public float airTemp;
            public float roadTemp;

            public threeFloats localAngularVel;
            public float finalFF;
            public float performanceMeter;

            public int engineBrake;
            public int ersRecoveryLevel;
            public int ersPowerLevel;
            public int ersHeatCharging;
            public int ersIsCharging;
            public float kersCurrentKJ;

            public int drsAvailable;
            public int drsEnabled;

            public Wheel brakeTemp;
            public float Clutch;

            public Wheel TireTemp_Left;// Front L R Re
            public Wheel TireTemp_Center;// Front L R Re
            public Wheel TireTemp_Right;// Front L R Re

            public int isAicontrolled;

            /// <summary>
            /// Each of these three holds four wheels × three floats, which is 12 floats or 48
            /// bytes, matching SizeConst.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct, SizeConst = 48)]
            public Wheel_threeFloats TirecontactPoint;// FL A,B,C      FR A,B,C  RL A,B,C  RR A,B,C
            [MarshalAs(UnmanagedType.Struct, SizeConst = 48)]
            public Wheel_threeFloats TirecontactPoint_Normal;
            [MarshalAs(UnmanagedType.Struct, SizeConst = 48)]
            public Wheel_threeFloats TirecontactPoint_Heading;

            /// <summary>
            /// Published multiplied by 100, so 0.56 shows as 56; once a first value is stored,
            /// later zero readings are ignored.
            /// </summary>
            public float BrakeBias;
            public threeFloats loaclVelocity;
            public int P2P_Activation;
            public int P2P_Status;
            public float currentMaxRpm;

            public Wheel mz;
            public Wheel fx;
            public Wheel fy;
            public Wheel slipRatio;
            public Wheel slipAngle;
            public int tc_inAction;
            public int ABS_inAction;

            public Wheel suspensionDamage;
            public Wheel TireTemp_2;
            public float waterTemp;
            public Wheel brakePressure;

            public int frontBrakeCompound;
            public int rearBrakeCompound;

            public Wheel padLife;
            public Wheel discLife;
            public int ignitionOn;
            public int starterEngineOn;
            public int isEngineRunning;

            public float kerbVibration;
            public float slipVibrations;
            public float gVibrations;
            public float absVibrations;

         };

        /// <summary>
        /// Reader for the static block with car, track and session settings. Its read has no stamp
        /// check, and it decodes 686 bytes by hand.
        /// </summary>
        private class SMMF_AC_Static
        {
            #region Definition

            public bool isOpen;
            private string smName = "Local\\acevo_pmf_static";

            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            private byte[] reusableReadBuffer;
            private long smSize;
            public ACStatic_New Data;

            #endregion Definition

            public SMMF_AC_Static()
            {
            }

            /// <summary>
            /// Opens the map with a read-only accessor; failures return false and are retried on
            /// the next loop pass.
            /// </summary>
            public bool Open()
            {
                try
                {
                    mmf = MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            public void Close()
            {
                isOpen = false;

                //Close Memory Mapped File handles for shared memory
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Copies from offset 0 without the version stamp and without opening the map first, so
            /// the map must already be open: ViewStr is used directly.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int ByteLength)
            {
                if (ViewStr.Length < ByteLength)
                {
                    return null;
                }

                if (reusableReadBuffer == null || reusableReadBuffer.Length != ByteLength)
                {
                    reusableReadBuffer = new byte[ByteLength];
                }

                ViewStr.Position = 0;
                if (ViewStr.Read(reusableReadBuffer, 0, ByteLength) != ByteLength)
                {
                    return null;
                }
                return reusableReadBuffer;
            }

            /// <summary>
            /// Fills Data by fixed offsets up to 686, the default read length; a passed buffer, as
            /// in playback, is decoded in its place.
            /// </summary>
            public bool CastData(byte[] buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }
                if (buffer == null)
                {
                    buffer = ReadFile_2_Buffer(686);
                }

                if (buffer == null)
                {
                    return false;
                }


                int offset = 0;

                // Each 15-character field takes 30 bytes at two per character, so the two version
                // strings end at offset 60.
                Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, offset, 15);
                offset += 30;
                Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(buffer, offset, 15);
                offset += 30;

                Data.numberOfSessions = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.numCars = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.carModel_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                Data.track_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                Data.playerName_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;

                // The five 33-character names end at 398; these 2 bytes put sectorCount at 400, a
                // multiple of four.
                offset += 2;

                Data.sectorCount = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.maxTorque = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.maxPower = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.maxRpm = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.maxFuel = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                // Skips 32 bytes, offsets 420 to 452, which are the two four-float Wheel fields
                // suspensionMaxTravel_x4 and tyreRadius_x4; these are not decoded.
                offset += 32;

                Data.maxTurboBoost = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.airTemp_deprecated = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, offset);
                offset += 4;

                Data.penaltiesEnabled = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                Data.aidFuelRate = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.aidTireRate = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.aidStability = BitConverter.ToSingle(buffer, offset);
                offset += 4;

                Data.aidAutoClutch = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.aidAutoBlip = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                Data.hasDRS = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.hasERS = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.hasKERS = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.kersMaxJ = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, offset);
                offset += 4;


                Data.trackSPlineLength = BitConverter.ToSingle(buffer, offset);
                offset += 4;
                // The track configuration spans 524 to 590, and 2 padding bytes then put ersMaxJ
                // at 592.
                Data.trackConfiguration_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                offset += 2;

                Data.ersMaxJ = BitConverter.ToSingle(buffer, offset);
                offset += 4;

                Data.isTimedRace = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.hasExtraLap = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                // The skin name runs from 604 to 670 with no padding after it, so the last four
                // ints are read at 670, 674, 678 and 682 and end exactly at 686.
                Data.carSkin_char_x33 = Misc.Unicode_Array_2_String(buffer, offset, 33);
                offset += 66;
                Data.reversedGridPositions = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.PitWindowStart = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.PitWindowEnd = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                Data.isOnline = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                return true;
            }
        }

        /// <summary>
        /// Filled by hand in SMMF_AC_Static.CastData, so field order here does not drive the read;
        /// the two Wheel fields keep their defaults.
        /// </summary>
        [Serializable]
        private struct ACStatic_New
        {

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string smVersion_char_x15;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string acVersion_char_x15;

            public int numberOfSessions;
            public int numCars;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string carModel_char_x33;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string track_char_x33;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerName_char_x33;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerSurname_char_x33;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerNick_char_x33;

            public int sectorCount;

            public float maxTorque;
            public float maxPower;
            public int maxRpm;
            public float maxFuel;

            public Wheel suspensionMaxTravel_x4;
            public Wheel tyreRadius_x4;

            public float maxTurboBoost;

            public float airTemp_deprecated;
            public float roadTemp_deprecated;

            public int penaltiesEnabled;

            public float aidFuelRate;
            public float aidTireRate;
            public float aidMechanicalDamage;
            public float aidAllowTyreBlankets;
            public float aidStability;

            public int aidAutoClutch;
            public int aidAutoBlip;

            public int hasDRS;
            public int hasERS;
            public int hasKERS;
            public float kersMaxJ;
            public int engineBrakeSettingsCount;
            public int ersPowerControllerCount;


            public float trackSPlineLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string trackConfiguration_char_x33;

            public float ersMaxJ;

            public int isTimedRace;
            public int hasExtraLap;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string carSkin_char_x33;

            public int reversedGridPositions;

            public int PitWindowStart;
            public int PitWindowEnd;

            public int isOnline;

        };

        /// <summary>
        /// Last published values. It is null after Reset, and ProcessPhysicOnly creates it again on
        /// the next packet.
        /// </summary>
        private class LastValues
        {
            public float ABS;
            public float BBias;
            public float StbltyAss;
            public float TC;
        }

        private class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }

        private enum RaceState : int
        {
            None = 0,
            WaitingForCoutndown = 1,
            countDown = 2,
            Started = 3
        };

        /// <summary>
        /// Five consecutive floats, 20 bytes.
        /// </summary>
        private struct fiveFloats
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
        }
        /// <summary>
        /// Three floats, 12 bytes: the size the graphics decoder skips for carCoordinates_x3.
        /// </summary>
        private struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }
        struct Wheel_threeFloats
        {
            public float FrontLeft_A;
            public float FrontLeft_B;
            public float FrontLeft_C;
            public float FrontRight_A;
            public float FrontRight_B;
            public float FrontRight_C;
            public float RearLeft_A;
            public float RearLeft_B;
            public float RearLeft_C;
            public float RearRight_A;
            public float RearRight_B;
            public float RearRight_C;

        }
        /// <summary>
        /// One float per wheel, 16 bytes, in front-left, front-right, rear-left, rear-right order.
        /// </summary>
        struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }

        #endregion CLASSES, ENUMS, STRUCTS

        #region InstanceData

        #region Variables

        /// <summary>
        /// Last physics packet id handled; -1 means none, so the first packet after a Reset is
        /// always processed, since CastData only accepts ids of 1 or more.
        /// </summary>
        private int Old_Pack_physic = -1;
        private int Old_Pack_Grafic = -1;

        private bool reset = true;

        private bool Unlimited_Laps = false;
        private bool Unlimited_Time = false;

        private RaceState StartingState = RaceState.None;
        private double TLeftAtStart = 0;

        private float oldLaps = 0f;

        #region RecordLoad

        /// <summary>
        /// With Playback true, the loop reads frames from PlaybackPhsXGfxFile instead of the game's
        /// maps; with Recording true, each processed physics packet also leads to a raw frame on
        /// disk.
        /// </summary>
        private bool Recording = false;
        private bool Playback = false;

        /// <summary>
        /// Byte position of the next record in the playback frame file; the constructor sets it
        /// back to 0 when the loop ends.
        /// </summary>
        private long OffsetPlayback = 0;

        /// <summary>
        /// The three readers stay open across loop passes, and the loop processes data only while
        /// all three are open.
        /// </summary>
        private SMMF_AC_Grafic Grafic = new SMMF_AC_Grafic();
        private SMMF_AC_Physic Physic = new SMMF_AC_Physic();
        private SMMF_AC_Static Passive = new SMMF_AC_Static();

        /// <summary>
        /// The same flag marks the static block as written when recording and as loaded when
        /// playing back.
        /// </summary>
        private bool isWrittenStatic = false;

        /// <summary>
        /// Environment.TickCount deadline: the next frame may be recorded 25 ms after the last one
        /// and played back 5 ms after it.
        /// </summary>
        private int RecordTicks;

        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";
        private string RecordFolder = "";
        /// <summary>
        /// Fixed once per instance, so every record this instance writes goes into the same pair of
        /// files.
        /// </summary>
        private string datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

        #endregion RecordLoad

        public double Elapsedtime = 0;
        public double TimeLeft = 0;

        public int SessionID = 0;
        public string Session;

        public bool Finished = false;

        public bool HotLap = false;

        /// <summary>
        /// Starts true and is set true again on every pass while any map is closed.
        /// </summary>
        public bool isPaused = true;

        private bool inLap = false;

        private bool OutLap = false;
        private bool Penalty_Pending = false;

        private LastValues lastValues = null;
        private LastERSValues lastERSValues = null;

        private bool refreshLCD = false;
        private string CarName = "";
        private string TrackName = "";
        private Sim_ID simID = Sim_ID.ACEVO;

        private int maxGear = 0;

        /// <summary>
        /// Time of the last published update; compared with GlobalData.pauseTimeOut to switch to
        /// Paused.
        /// </summary>
        private System.DateTime lastReceivedDate;
        /// <summary>
        /// When true, Reset leaves all state alone and only clears reset.
        /// </summary>
        private bool isReset = false;
        #endregion Variables
        #endregion InstanceData


        /// <summary>
        /// Returns only after SimConnect.SimRunning reports the game gone; ProcessNames is passed
        /// straight to that check.
        /// </summary>
        public ACEVO_EarlyAccess(List<string> ProcessNames)
        {

            refreshLCD = false;
            CarName = "";
            TrackName = "";

            isPaused = true;

            // Clears shared data and sets defaults before the first packet, so the display starts
            // from a known state.
            Reset();
            // Whether this pass has a new frame to process; in live mode each pass recomputes it
            // from Physic.CastData.
            bool anyPackageSinceCoutRefresh = false;

            lastReceivedDate = System.DateTime.Now;
            // Stays Initializing until all three maps are open and a new packet has been
            // published.
            GlobalData.SetConnectionState(ConnectionState.Initializing);
            DateTime timeAtCounterLastRefresh = System.DateTime.Now;
            const int timeLeftTillNextCheck_ms = 10;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // Caps the loop at one pass per 10 ms: if the last pass started 3 ms ago the
                // thread sleeps 7 ms, and after 12 ms it runs at once.
                double timeSinceLastCheck_ms = (System.DateTime.Now - timeAtCounterLastRefresh).TotalMilliseconds;
                if (timeSinceLastCheck_ms < timeLeftTillNextCheck_ms)
                {
                    System.Threading.Thread.Sleep((int)(timeLeftTillNextCheck_ms - timeSinceLastCheck_ms));
                }

                timeAtCounterLastRefresh = System.DateTime.Now;


                if (!Playback)
                {
                    // Each closed map is reopened on every pass. After its first attempt the
                    // graphics reader waits a second each time, which slows the whole loop while
                    // that map is missing.
                    if (!Grafic.isOpen)
                    {
                        Grafic.Open();
                    }
                    if (!Physic.isOpen)
                    {
                        Physic.Open();
                    }
                    if (!Passive.isOpen)
                    {
                        Passive.Open();
                    }
                }
                else
                {
                    // Playback frames are fed only once RecordTicks has passed. Otherwise the pass
                    // sleeps 1 ms and starts over, skipping processing and the pause check.
                    if (RecordTicks < Environment.TickCount)
                    {
                        if (PhysX_GFX_Read())
                        {
                            anyPackageSinceCoutRefresh = true;
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }
                }

                // All three readers must be open; in playback, PhysX_GFX_Read marks them open
                // itself.
                if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                {
                    #region If something changed: Process
                    if (!Playback)
                    {
                        // Each live pass decodes only the physics block; graphics and static data
                        // are decoded only when they come from a playback file.
                        anyPackageSinceCoutRefresh = Physic.CastData();
                    }

                    if (anyPackageSinceCoutRefresh)
                    {
                        // Returns early without setting refreshLCD when the packet id has not
                        // changed, so a stalled game ends up in the pause check below.
                        ProcessPhysicOnly();

                        if (Recording)
                        {
                            // Recording follows each processed packet, and PhysX_GFX_2_File itself
                            // limits writes to one per 25 ms.
                            PhysX_GFX_2_File();
                        }

                    }
                    #endregion If something changed: Process
                    #region Refresh LCD If needed
                    // Only ProcessPhysicOnly sets refreshLCD, after a new packet. Each such pass
                    // marks the link Connected, records the time and notifies listeners once.
                    if (refreshLCD)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Connected);
                        lastReceivedDate = System.DateTime.Now;
                        GlobalSimData.OnSimDataUpdated();
                        refreshLCD = false;
                    }
                    else if (GlobalData.ConnectionInfo != ConnectionState.Paused && System.DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                    {
                        // With no new packet for longer than pauseTimeOut the state becomes Paused
                        // once; the state check above keeps it from being set again on every pass.
                        GlobalData.SetConnectionState(ConnectionState.Paused);
                    }
                    #endregion Refresh LCD If needed
                }
                else
                {
                    // A missing map puts the state back to Initializing on every pass until all
                    // three are open.
                    isPaused = true;
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                }

            }

            // Handles are released only in live mode and only for open readers, because Close
            // disposes fields that are null on a reader that never opened.
            if (!Playback)
            {
                if (Grafic.isOpen)
                {
                    Grafic.Close();
                }
                if (Physic.isOpen)
                {
                    Physic.Close();
                }
                if (Passive.isOpen)
                {
                    Passive.Close();
                }
            }
            else
            {
                // Rewinds playback, so a new run over the file starts at its first record.
                OffsetPlayback = 0;
            }


            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Publishes one physics packet to GlobalSimData. It skips a packet id already handled and
        /// runs Reset when the id goes backwards. It then sends gear, rpm, speed, brake bias, aid
        /// LEDs, pedals, temperatures, pressures, lockups and fuel. The id is stored and refreshLCD
        /// set only at the end, so a packet that throws part way through is not marked as handled.
        /// </summary>
        private void ProcessPhysicOnly()
        {
            try
            {
                if (Old_Pack_physic == Physic.Data.packetId)
                {
                    return;
                }
                // A lower id than the last, such as 500 after 12000, is taken as a new session:
                // shared data is cleared before the new values go out.
                if (Old_Pack_physic > Physic.Data.packetId)
                {
                    Reset();
                }

                // The raw gear is shifted down by one before publishing, so 0 becomes -1 and 3
                // becomes 2.
                GlobalSimData.UpdateGear(Physic.Data.gear - 1);

                GlobalSimData.UpdateRPM(Physic.Data.rpms);
                GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

                if (lastValues != null)
                {
                    // The first packet after Reset publishes the bias without calling
                    // BrakeBiasChange. Later packets publish and notify only for a non-zero value
                    // that differs from the stored one.
                    if (Physic.Data.BrakeBias != 0)
                    {
                        if (lastValues.BBias != Physic.Data.BrakeBias)
                        {
                            lastValues.BBias = Physic.Data.BrakeBias;
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100d, false));
                            GlobalSimData.BrakeBiasChange();
                        }
                    }
                }
                else
                {
                    lastValues = new LastValues();
                    lastValues.BBias = Physic.Data.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100d, false));
                }

                // Convert.ToBoolean maps zero to false and any non-zero int or float to true.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Physic.Data.pitLimiterOn));
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(Physic.Data.abs));
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(Physic.Data.tc));

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Physic.Data.Clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, Physic.Data.airTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, Physic.Data.roadTemp);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.WaterTemp, Physic.Data.waterTemp);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, Physic.Data.tyreCoreTemperature_x4.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, Physic.Data.tyreCoreTemperature_x4.RearRight);

                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, Physic.Data.brakeTemp.FrontLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, Physic.Data.brakeTemp.FrontRight);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, Physic.Data.brakeTemp.RearLeft);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, Physic.Data.brakeTemp.RearRight);
                                
                // Speed goes in as m/s (90 km/h becomes 25), together with the four wheel angular
                // speeds in FL, FR, RL, RR order.
                GlobalSimData.WheelLockups(Physic.Data.speedKmh / 3.6, Physic.Data.wheelAngularSpeed_x4.FrontLeft,Physic.Data.wheelAngularSpeed_x4.FrontRight, Physic.Data.wheelAngularSpeed_x4.RearLeft, Physic.Data.wheelAngularSpeed_x4.RearRight);

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Fuel, new CustomDouble(Physic.Data.fuel, false, 2));

                // Stored only after every update above has gone through.
                Old_Pack_physic = Physic.Data.packetId;
                refreshLCD = true;
            }
            catch(Exception e)
            {
                // The exception is reported with its stack trace and the loop keeps running. The
                // same packet is processed again on the next pass, because its id was not stored.
                ErrorInformer.AddErrorWithTrace("Unable to process Physic Data. " + e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Clears GlobalSimData and this instance's lap, timing and cache state, then publishes
        /// defaults: fuel in liters, session "Unknown", max gear 4, max rpm 4000 and one driver set
        /// as player. Called from the constructor and whenever the physics packet id goes
        /// backwards.
        /// </summary>
        private void Reset()
        {
            if(isReset)
            {
                reset = false;
                return;
            }
            // The fuel unit is set before and again after GlobalSimData.Clear, so the setting is
            // in place once the clear has run.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);
            inLap = false;
            OutLap = true;

            GlobalSimData.Clear();

            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            Session = "Unknown";
            maxGear = 4;
            GlobalSimData.SetMaxGear(maxGear);
            GlobalSimData.SetMaxRPM(4000);

            refreshLCD = false;

            // Announces the sim with empty car and track names, so listeners see a fresh session
            // before any data arrives.
            GlobalSimData.CarTrackSessionChange(simID.ToString(), "", "", Session, "", false);

            GlobalSimData.AddDriver(1, 0, 1000, (Services.Helpers.PersonalBestData.Unit)2, 1);
            GlobalSimData.SetPlayerID(1);

            TimeLeft = 0;
            Elapsedtime = 0;
            Penalty_Pending = false;

            oldLaps = 0;
            inLap = false;
            OutLap = false;
            Finished = false;
            HotLap = false;
            // Both ids go back to -1, so the next physics packet counts as new and, being
            // positive, cannot look like a step backwards.
            Old_Pack_Grafic = -1;
            Old_Pack_physic = -1;



            // Nulling the caches makes the next packet publish brake bias again without firing
            // BrakeBiasChange.
            lastValues = null;
            lastERSValues = null;

            reset = false;
        }







        /// <summary>
        /// Looks up the stored top gear for CarName in MaxGear.ini, inside the ACEVO folder under
        /// the car data path, section MaxGear. Returns 3 when the file, section or key is missing,
        /// and 4 when the file cannot be read or the value is not an integer: "six" gives 4, "6"
        /// gives 6.
        /// </summary>
        private int Load_MaxGear()
        {
            FileIniDataParser fileIniData = new FileIniDataParser();
            string Path = GlobalSimData.GetCarDataPath() + "ACEVO" + "\\";
            string gearPath = Path + "MaxGear.ini";
            int Maxgear = 3;
            if (File.Exists(gearPath))
            {
                try
                {
                    IniData loadGear = fileIniData.ReadFile(gearPath);
                    string keyGear = "MaxGear";

                    if (loadGear.Sections.ContainsSection(keyGear) && loadGear.Sections[keyGear].ContainsKey(CarName))
                    {
                        try
                        {
                            // Invariant culture keeps the parse the same whatever the machine's
                            // regional settings.
                            Maxgear = Convert.ToInt32(loadGear.Sections[keyGear][CarName], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            Maxgear = 4;
                        }
                    }
                }
                catch
                {
                    Maxgear = 4;
                }
            }
            return Maxgear;
        }

        /// <summary>
        /// Writes mGear under CarName in the same MaxGear.ini, loading an existing file first so
        /// other cars' entries are kept. When the file is missing it creates the folder, returns
        /// without writing if that fails, and starts a new IniData.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            FileIniDataParser fileIniData = new FileIniDataParser();
            string Path = GlobalSimData.GetCarDataPath() + "ACEVO" + "\\";
            string gearPath = Path + "MaxGear.ini";


            IniData saveGear;

            if (File.Exists(gearPath))
            {
                saveGear = fileIniData.ReadFile(gearPath);
            }
            else
            {
                if (!Directory.Exists(Path))
                {
                    try
                    {
                        Directory.CreateDirectory(Path);
                    }
                    catch
                    {
                        return;
                    }
                }
                if (!Directory.Exists(Path))
                {
                    return;
                }

                saveGear = new IniData();
            }

            string keyGear = "MaxGear";

            if (!saveGear.Sections.ContainsSection(keyGear))
            {
                saveGear.Sections.AddSection(keyGear);
            }
            // Overwrites any earlier value for the same car.
            saveGear.Sections[keyGear][CarName] = mGear.ToString();

            fileIniData.WriteFile(gearPath, saveGear);
        }

        /// <summary>
        /// Appends raw frames for later playback. The static block goes once into the _static.bin
        /// file as an int length followed by its bytes. Then, at most once per 25 ms, physics (800
        /// bytes) and graphics (304 bytes) are read and appended to the PhysX_GFX file as one
        /// record: length, physics bytes, length, graphics bytes.
        /// </summary>
        private void PhysX_GFX_2_File()
        {
            if (!Directory.Exists(RecordFolder))
            {
                System.IO.Directory.CreateDirectory(RecordFolder);
            }

            if (!isWrittenStatic)
            {
                byte[] buffer = Passive.ReadFile_2_Buffer(686);
                // Append mode adds to an existing file with the same name rather than replacing
                // it.
                using (FileStream ms2 = File.Open(RecordFolder + datestring_Rec + "_static.bin", FileMode.Append))
                {
                    using (BinaryWriter writer = new BinaryWriter(ms2))
                    {
                        writer.Write(buffer.Length);
                        writer.Write(buffer);
                    }
                    isWrittenStatic = true;
                }
            }

            if (RecordTicks < Environment.TickCount)
            {

                // Both blocks are read again here rather than reusing the buffer just decoded. If
                // either read fails nothing is written and RecordTicks stays as it is, so the next
                // pass tries again.
                byte[] bufferPhysic = Physic.ReadFile_2_Buffer(800);
                byte[] bufferGrafic = Grafic.ReadFile_2_Buffer(304);
                if (bufferPhysic == null || bufferGrafic == null)
                {
                    return;
                }

                using (FileStream ms2 = File.Open(RecordFolder + datestring_Rec + "_" + "PhysX_GFX" + ".bin", FileMode.Append))
                {
                    using (BinaryWriter writer = new BinaryWriter(ms2))
                    {
                        writer.Write(bufferPhysic.Length);
                        writer.Write(bufferPhysic);
                        writer.Write(bufferGrafic.Length);
                        writer.Write(bufferGrafic);
                    }
                    // The next record is allowed 25 ms later; with the loop's 10 ms pacing, that
                    // is about every third processed pass.
                    RecordTicks = Environment.TickCount + 25;
                }
            }
        }
        /// <summary>
        /// Feeds one recorded frame into the readers in place of shared memory. The static file is
        /// loaded once. Each call reopens the frame file, seeks to OffsetPlayback, reads a physics
        /// record and then a graphics record in the order PhysX_GFX_2_File wrote them, and stores
        /// the new position. Returns false at end of file or while the static block has not been
        /// loaded.
        /// </summary>
        private bool PhysX_GFX_Read()
        {
            if (!isWrittenStatic)
            {
                using (FileStream file = File.Open(PlaybackStaticFile, FileMode.Open))
                {
                    byte[] bufferStatic = null;
                    using (BinaryReader reader = new BinaryReader(file))
                    {
                        // Each record starts with its byte count, as written by
                        // BinaryWriter.Write(int).
                        int size = reader.ReadInt32();
                        bufferStatic = reader.ReadBytes(size);
                    }

                    if (bufferStatic != null)
                    {
                        // Marking the reader open lets CastData accept the buffer and lets the
                        // main loop's all-open check pass without a map.
                        Passive.isOpen = true;
                        Passive.CastData(bufferStatic);
                        isWrittenStatic = true;
                    }
                }
            }

            byte[] bufferPhysic = null;
            byte[] bufferGrafic = null;
            using (FileStream file = File.Open(PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(file))
                {
                    // At end of file no frame is fed, and every later call returns false here
                    // until the loop ends.
                    if (OffsetPlayback >= reader.BaseStream.Length)
                    {
                        return false;
                    }
                    // Reopening and seeking on each call keeps no file handle open between frames;
                    // OffsetPlayback carries the position from one call to the next.
                    reader.BaseStream.Position = OffsetPlayback;
                    int size;
                    size = reader.ReadInt32();
                    bufferPhysic = reader.ReadBytes(size);
                    size = reader.ReadInt32();
                    bufferGrafic = reader.ReadBytes(size);

                    OffsetPlayback = reader.BaseStream.Position;
                }
            }

            if (bufferPhysic != null && bufferGrafic != null)
            {

                Physic.isOpen = true;
                // Physics goes through the same CastData checks as live data, so a recorded frame
                // with a packet id below 1 leaves the previous Data in place.
                Physic.CastData(bufferPhysic);

                Grafic.isOpen = true;
                Grafic.CastData(bufferGrafic);

                // The next frame is allowed 5 ms later, while records were written at least 25 ms
                // apart.
                RecordTicks = Environment.TickCount + 5;
                if (isWrittenStatic)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
