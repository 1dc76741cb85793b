/*
 * Reads a racing simulator's telemetry from three named shared-memory blocks (physics, graphics
 * and static) and pushes gear, RPM, speed, pedal, temperature, pressure, brake-bias and lock-up
 * values into GlobalSimData. All the work happens inside the constructor, which loops about every
 * 10 ms while SimConnect.SimRunning reports the process alive. Each pass opens any block not yet
 * open, decodes the physics and static data, and calls ProcessPassiv before ProcessPhysic, so a
 * car change loads its learned max gear before the physics step can raise it. A new physics packet
 * sets refreshLCD, which the loop turns into a Connected state and a data-updated notification; if
 * no new data arrives within GlobalData.pauseTimeOut, the state becomes Paused. When Recording or
 * Playback is set, the raw buffers are appended to binary files or replayed from them, and the
 * readers' isOpen flags are forced so the same decode path runs. The highest gear learned for each
 * car is kept in an INI file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using IniParser;
using IniParser.Model;
using static Assets.Race_Hub_Scripts.Services.Helpers.ByteCaster;
using static Assets.Race_Hub_Scripts.Services.Helpers.Misc;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    public class ACR_EarlyAccess
    {
        /// <summary>
        /// Public flag, set true at construction and whenever any of the three blocks is not open.
        /// </summary>
        public bool isPaused = true;

        /// <summary>
        /// Packet id of the last physics frame ProcessPhysic handled. Reset sets it to -1 so the
        /// next packet is always processed, and an incoming id smaller than this one triggers
        /// Reset.
        /// </summary>
        private int Old_Pack_physic = 0;
        private int Old_Pack_Grafic = 0;

        /// <summary>
        /// One reader per shared-memory block. Each owns its mapping handles and a reusable buffer,
        /// and its Data field holds the last decoded frame, which the Process methods read.
        /// </summary>
        private SMMF_ACR_Grafic Grafic = new();
        private SMMF_ACR_Physic Physic = new();
        private SMMF_ACR_Static Passive = new();

        private bool Unlimited_Laps = false;
        private bool Unlimited_Time = false;

        private RaceState StartingState = RaceState.None;       

        double TLeftAtStart = 0.0;

        float oldLaps = 0f;

        /// <summary>
        /// When true, each loop pass that decoded data also appends the raw buffers to files in
        /// RecordFolder.
        /// </summary>
        bool Recording = false;

        /// <summary>
        /// When true, the loop does not open shared memory and feeds the readers from
        /// PlaybackStaticFile and PlaybackPhsXGfxFile instead.
        /// </summary>
        bool Playback = false;

        /// <summary>
        /// Byte position in the physics/graphics recording where the next record starts.
        /// PhysX_GFX_Read advances it, and the constructor sets it back to 0 when a playback loop
        /// ends.
        /// </summary>
        long OffsetPlayback = 0;

        private string PlaybackStaticFile = "";
        private string PlaybackPhsXGfxFile = "";

        /// <summary>
        /// Shared by recording and playback: it marks that the single static record was written to,
        /// or loaded from, its file, so that happens once per instance.
        /// </summary>
        private bool isWrittenStatic = false;

        /// <summary>
        /// Environment.TickCount deadline for the next record write or playback read. The recorder
        /// sets it 25 ms ahead and the player 5 ms ahead.
        /// </summary>
        int RecordTicks = 0;

        /// <summary>
        /// Timestamp prefix captured once at construction, so every file of one recording run
        /// shares the same name stem.
        /// </summary>
        string datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");

        string RecordFolder = "";

        public double Elapsedtime;
        public double TimeLeft;

        public int SessionID;

        public string Session;

        public bool Finished = false;

        public bool HotLap = false;

        bool inLap = false;

        bool OutLap = false;

        bool Penalty_Pending = false;

        LastValues lastValues;

        LastERSValues lastERSValues;

        /// <summary>
        /// Set by ProcessPhysic after a new packet is pushed. The main loop consumes it, marks the
        /// connection Connected and raises the data-updated event.
        /// </summary>
        bool refreshLCD = false;
        string CarName = "";
        string TrackName = "";
        /// <summary>
        /// Highest gear value seen for the current car, already reduced by one as in ProcessPhysic,
        /// and seeded from the INI file.
        /// </summary>
        int maxGear;

        readonly Sim_ID simID = Sim_ID.ACR;

        bool reset = true;
        /// <summary>
        /// Time of the last pass that produced new data; it is compared with
        /// GlobalData.pauseTimeOut to detect a stalled feed.
        /// </summary>
        System.DateTime lastReceivedDate;

        private bool isReset;

        /// <summary>
        /// Mirror of the graphics block after its 12-byte header. Grafic CastData fills it by hand
        /// at fixed offsets, so the MarshalAs sizes here record the layout but do not drive the
        /// decode.
        /// </summary>
        private struct ACGraphic_New
        {
            // char pointers
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string currTime_char_x15;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string lastTime_char_x15;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string bestTime_char_x15;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string split_char_x15;
            /// <summary>
            /// Read at byte 132, after the header and the four skipped time strings.
            /// </summary>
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
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string Compound_char_x33;
            public float replayTimeMultiplier;
            public float normalizedCarPosition;
            /// <summary>
            /// Three floats in the block. CastData skips these 12 bytes, so this field keeps its
            /// default value.
            /// </summary>
            public threeFloats carCoordinates_x3;

            public float penaltyTime;
            public AC_FLAG_TYPE flag;
            public int idealLineOn;
            public int isInPitLane;
            public float surfaceGrip;
            public int MandatoryPitDone;

            // ==================================================================
            // FIELDS IN ORDER ABOVE THIS LINE ARE FROZEN, BELOW MAY BE ADDED   
            public float windSpeed;

            public float windDirection;

            public int	isSetupMenuVisible;

	        public int	MainDisplayIndex;
        }

        /// <summary>
        /// Values are cast straight from the int in the block; a number outside this list still
        /// casts without error.
        /// </summary>
        enum AC_FLAG_TYPE
        {
            AC_NO_FLAG = 0,
            AC_BLUE_FLAG = 1,
            AC_YELLOW_FLAG = 2,
            AC_BLACK_FLAG = 3,
            AC_WHITE_FLAG = 4,
            AC_CHECKERED_FLAG = 5,
            AC_PENALTY_FLAG = 6,
        }

        /// <summary>
        /// Four floats in front-left, front-right, rear-left, rear-right order. Field order must
        /// match the 16-byte layout in the block, because GetStructure maps bytes by position.
        /// </summary>
        struct Wheel
        {
            /// float[frontLeft, frontRight, rearLeft, rearRight]->0, 1, 2, 3
            public float FrontLeft, FrontRight, RearLeft, RearRight;
        }
        struct fiveFloats
        {
            public float A, B, C, D, E;
        }

        /// <summary>
        /// Twelve floats, three per wheel, in the same wheel order as Wheel. The numbered comments
        /// give each wheel's starting float index.
        /// </summary>
        struct Wheel_threeFloats
        {
            //0
            public float FrontLeft_A, FrontLeft_B, FrontLeft_C;
            //3
            public float FrontRight_A, FrontRight_B, FrontRight_C;
            //6
            public float RearLeft_A, RearLeft_B, RearLeft_C;
            //9
            public float RearRight_A, RearRight_B, RearRight_C;
        }
        struct threeFloats
        {
            public float one, two, three;
        }
        /// <summary>
        /// Unlike the other two blocks, this struct is filled in one step by
        /// ByteCaster.GetStructure from the 800-byte buffer. Its field order and sizes are
        /// therefore the decode map: inserting, removing or resizing a field shifts every later
        /// value.
        /// </summary>
        private struct ACPhysics_New
        {
            // FIELDS IN ORDER, VERSION 1
            public int packetId;// 0 = 4 Bytes
            public float gas;// 4 = 4 Bytes
            public float brake;// 8
            public float fuel;// 12
            public int gear;// 16
            public int rpms;// 20
            public float steerAngle;// 24
            public float speedKmh;// 28
            public threeFloats velocity_x3; // The velocity vector of the car
            public threeFloats accG_x3; // The G force acting on the car

            /// float [wheelSlip][4]
            public Wheel wheelSlip_x4;
            /// float [wheelLoad][4]
            public Wheel wheelLoad_x4;
            /// float [wheelsPressure][4]
            public Wheel wheelsPressure_x4;
            /// float [wheelAngularSpeed][4]
            public Wheel wheelAngularSpeed_x4;
            /// float [tyreWear][4]
            public Wheel tyreWear_x4;
            /// float [tyreDirtyLevel][4]
            public Wheel tyreDirtyLevel_x4;
            /// float [tyreCoreTemperature][4]
            public Wheel tyreCoreTemperature_x4;
            /// float [camberRAD][4]
            public Wheel camberRAD_x4;
            /// float [suspensionTravel][4]
            public Wheel suspensionTravel_x4;
            public float drs;
            public float tc;
            public float heading;
            public float pitch;
            public float roll;
            public float cgHeight;
            /// Car damage for different levels in [front, rear, left, right, center]
            public fiveFloats carDamage_x5;
            public int numberOfTyresOut;
            public int pitLimiterOn;
            public float abs;
            public float kersCharge;
            public float kersInput;
            public int autoShifterOn;
            public float rideHeight_1, rideHeight_2;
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
            public Wheel TireTemp_Left;
            public Wheel TireTemp_Center;
            public Wheel TireTemp_Right;
            public int isAicontrolled;
            public Wheel_threeFloats TirecontactPoint;
            public Wheel_threeFloats TirecontactPoint_Normal;
            public Wheel_threeFloats TirecontactPoint_Heading;
            public float BrakeBias;
            public threeFloats loaclVelocity;
            public int P2P_Activation;
            public int P2P_Status;
            public float currentMaxRpm;
            /// <summary>
            /// Five Wheel groups in a row, four floats each, 80 bytes in all.
            /// </summary>
            public Wheel mz, fx, fy, slipRatio, slipAngle;
            public int tc_inAction;
            public int ABS_inAction;
            public Wheel suspensionDamage;
            public Wheel TireTemp_2;
            public float waterTemp;
            public Wheel brakePressure;
            public int frontBrakeCompound;
            public int rearBrakeCompound;
            public Wheel padLife, discLife;
            public int ignitionOn;
            public int starterEngineOn;
            public int isEngineRunning;
            public float kerbVibration, slipVibrations, gVibrations, absVibrations;
        }

        enum RaceState
        {
            None,
            WaitingForCoutndown,
            countDown,
            Started
        }

        /// <summary>
        /// The first three ints of the graphics block: packet id, status and session type. They are
        /// read before the rest so that a non-live status stops the decode.
        /// </summary>
        struct AC_Header
        {
            public int packetId;
            public AC_STATUS AC_STATUS;
            public AC_SESSION_TYPE AC_SESSION_TYPE;
        }

        /// <summary>
        /// Grafic CastData continues only on AC_LIVE; off, replay and pause all make it return
        /// false once the header is stored.
        /// </summary>
        enum AC_STATUS
        {
            AC_OFF = 0,
            AC_REPLAY = 1,
            AC_LIVE = 2,
            AC_PAUSE = 3
        }

        enum AC_SESSION_TYPE
        {
            AC_UNKNOWN = -1,
            AC_PRACTICE = 0,
            AC_QUALIFY = 1,
            AC_RACE = 2,
            AC_HOTLAP = 3,
            AC_TIME_ATTACK = 4,
            AC_DRIFT = 5,
            AC_DRAG = 6
        }
        /// <summary>
        /// Filled field by field by SMMF_ACR_Static.CastData. The decode ends after isOnline at
        /// byte 686, which is the length the recorder saves.
        /// </summary>
        private struct ACStatic_New
        {
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string smVersion_char_x15;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 15)]
            public string acVersion_char_x15;

            // session static info
            public int numberOfSessions;
            public int numCars;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string carModel_char_x33;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string track_char_x33;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerName_char_x33;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerSurname_char_x33;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string playerNick_char_x33;
            public int sectorCount;

            // car static info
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
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string trackConfiguration_char_x33;
            // ers / kers data
            public float ersMaxJ;

            public int isTimedRace;
            public int hasExtraLap;
            [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 33)]
            public string carSkin_char_x33;
            public int reversedGridPositions;
            public int PitWindowStart;
            public int PitWindowEnd;
            public int isOnline;


        }
        /// <summary>
        /// Reader for the graphics block. Open maps it, ReadFile_2_Buffer copies a consistent
        /// snapshot, and CastData decodes 304 bytes into Header and Data.
        /// </summary>
        private class SMMF_ACR_Grafic
        {
            public bool isOpen = false;

            public ACGraphic_New Data = new ACGraphic_New();

            public AC_Header Header = new AC_Header();

            const string smName = "Local\\acpmf_graphics";

            long smSize;

            System.IO.MemoryMappedFiles.MemoryMappedFile mmf;

            System.IO.MemoryMappedFiles.MemoryMappedViewAccessor accessor;
            System.IO.MemoryMappedFiles.MemoryMappedViewStream ViewStr;

            /// <summary>
            /// Stays MinValue only until the first Open call. After that, every Open sleeps one
            /// second before trying, which slows the main loop while this block is missing.
            /// </summary>
            DateTime timeAtExceptionLog = DateTime.MinValue;
            
            /// <summary>
            /// Routine to open a shared memory file 
            /// </summary>
            /// <returns>True if File Opening without problems, false in other case</returns>
            public bool Open()
            {
                bool hasBeenLogged = timeAtExceptionLog != DateTime.MinValue;

                if(!hasBeenLogged)
                    timeAtExceptionLog = DateTime.Now;

                try
                {
                    // The first call tries at once; the second and every later call wait 1000 ms,
                    // even if an earlier call succeeded.
                    if (hasBeenLogged)
                        System.Threading.Thread.Sleep(1000);

                    // OpenExisting throws while no process has created the named block. The catch
                    // turns that into false, and isOpen stays false.
                    mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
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
            /// Close Current Opened Memory File
            /// </summary>
            public void Close()
            {
                // Clears isOpen first so the next read or loop pass reopens. Call it only after a
                // successful Open; the loop guards each Close with isOpen.
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// The same array is returned by every successful read, so a caller must finish with it
            /// before the next read overwrites it.
            /// </summary>
            byte[] reusableReadBuffer;

            /// <summary>
            /// Read to a buffer a specified length of Memory file
            /// </summary>
            /// <param name="byteLength"> How many Bytes to read from start</param>
            /// <returns>Buffer of read data OR NULL</returns>
            public byte[]? ReadFile_2_Buffer(int byteLength)
            {
                // Reopens lazily; a failed open ends the read with null.
                if (!isOpen)
                    if (!Open())
                        return null;

                // Returns null for a non-positive length or one larger than the mapped view.
                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                    return null;

                // A new array is allocated only when the requested length changes, e.g. between
                // the 304-byte decode and a different-length request.
                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                byte[] _returnArr = reusableReadBuffer;

                // Up to 10 attempts, each failed one sleeping 1 ms, before giving up with null.
                int _reCounter = 10;

                while (_reCounter > 0)
                {
                    // The int at offset 0 is the packet id. Zero or negative means no data yet and
                    // ends the read at once, without retrying.
                    int preReadID = accessor.ReadInt32(0);
                    if (preReadID <= 0)
                        return null;
                    // An odd id above 1 is treated as a frame still being written, so the attempt
                    // is retried; an id of exactly 1 is accepted.
                    if (preReadID % 2 != 0 && preReadID > 1)
                    {
                        System.Threading.Thread.Sleep(1);
                        _reCounter--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int _checkVal = ViewStr.Read(_returnArr, 0, byteLength);

                    // Reading the id again after the copy detects a write during it. For example,
                    // 42 before and 44 after means the copied bytes may mix two frames, so the
                    // copy is discarded and retried.
                    int afterReadID = accessor.ReadInt32(0);

                    if (preReadID != afterReadID)
                    {
                        System.Threading.Thread.Sleep(1);
                        _reCounter--;
                        continue;
                    }

                    // A short stream read also yields null rather than a partly filled buffer.
                    if (_checkVal != byteLength)
                        return null;
                    else
                        return _returnArr;
                }

                return null;
            }
            /// <summary>
            /// Decodes either a supplied buffer (in playback) or a fresh 304-byte read. Returns
            /// false when the block is closed, when no snapshot could be taken, or when the status
            /// is not live.
            /// </summary>
            public bool CastData(byte[]? Buffer = null)
            {
                if (!isOpen)
                    return false;

                if (Buffer == null)
                    Buffer = ReadFile_2_Buffer(304);

                if (Buffer == null)
                    return false;

                int _counter = 0;

                #region "Header Castboard"
                Header.packetId = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Header.AC_STATUS = (AC_STATUS)BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Header.AC_SESSION_TYPE = (AC_SESSION_TYPE)BitConverter.ToInt32(Buffer, _counter); 
                _counter += 4;

                // Header is already stored when this returns false, so Header.AC_STATUS still
                // shows the non-live state.
                if (Header.AC_STATUS != AC_STATUS.AC_LIVE)
                    return false;
                #endregion

                //strings
                _counter += 15 * sizeof(char) * 4;

                // The four 15-char UTF-16 time strings (4 × 30 = 120 bytes) are skipped above, so
                // decoding resumes at byte 132.
                Data.completedLaps = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.position = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.iCurrentTime = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.iLastTime = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.iBestTime = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.sessionTimeLeft = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.distanceTraveled = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.isInPit = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.currentSectorIndex = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.lastSectorTime = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.numberOfLaps = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                // 33 UTF-16 chars take 66 bytes, ending at 242; the following 2 bytes are skipped,
                // which puts replayTimeMultiplier at 244.
                Data.Compound_char_x33 = Unicode_Array_2_String(Buffer, _counter, 33);
                _counter += 33 * 2;

                _counter += sizeof(char);

                Data.replayTimeMultiplier = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                // Skips the three car-coordinate floats (12 bytes), so penaltyTime is read at 264.
                _counter += 3 * 4;

                Data.penaltyTime = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;
  
                Data.flag = (AC_FLAG_TYPE)BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.idealLineOn = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.isInPitLane = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.surfaceGrip = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.MandatoryPitDone = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                Data.windSpeed = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.windDirection = BitConverter.ToSingle(Buffer, _counter);
                _counter += 4;

                Data.isSetupMenuVisible = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                // The last field ends at byte 304, the length CastData requests.
                Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                return true;
            }


        }

        /// <summary>
        /// Reader for the static block. That block has no packet id at offset 0, so
        /// ReadFile_2_Buffer checks consistency by reading twice and comparing.
        /// </summary>
        private class SMMF_ACR_Static
        {
            public bool isOpen = false;

            public ACStatic_New Data = new ACStatic_New();

            const string smName = "Local\\acpmf_static";

            long smSize;

            System.IO.MemoryMappedFiles.MemoryMappedFile mmf;

            System.IO.MemoryMappedFiles.MemoryMappedViewAccessor accessor;
            System.IO.MemoryMappedFiles.MemoryMappedViewStream ViewStr;

            /// <summary>
            /// Routine to open a shared memory file 
            /// </summary>
            /// <returns>True if File Opening without problems, false in other case</returns>
            public bool Open()
            {
                try
                {
                    mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Close Current Opened Memory File
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }
            /// <summary>
            /// Two buffers, kept across calls, so the double read does not allocate on each tick.
            /// </summary>
            byte[] reusableReadBuffer;
            byte[] reusableValidationBuffer;

            /// <summary>
            /// Read to a buffer a specified length of Memory file
            /// </summary>
            /// <param name="byteLength"> How many Bytes to read from start</param>
            /// <returns>Buffer of read data OR NULL</returns>
            public byte[]? ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    Open();

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                if (reusableValidationBuffer == null || reusableValidationBuffer.Length != byteLength)
                    reusableValidationBuffer = new byte[byteLength];

                byte[] _returnArr = reusableReadBuffer;
                byte[] _checkArr = reusableValidationBuffer;

                int _reCounter = 10;

                while (_reCounter > 0)
                {
                    // Two back-to-back copies of the same range. If they differ, a write was in
                    // progress, and up to 10 attempts are made with a 1 ms sleep between them.
                    ViewStr.Position = 0;
                    int _checkVal = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    ViewStr.Position = 0;
                    int _checkVal2 = ViewStr.Read(_checkArr, 0, byteLength);

                    // A short read on either copy ends with null instead of a retry.
                    if (_checkVal != byteLength || _checkVal2 != byteLength)
                        return null;

                    if (!ByteCaster.BuffersEqual(_returnArr, _checkArr, byteLength))
                    {
                        System.Threading.Thread.Sleep(1);
                        _reCounter--;
                        continue;
                    }

                    return _returnArr;
                }

                return null;
            }

            /// <summary>
            /// The default 820-byte read is longer than the decode needs, since the fields end at
            /// byte 686; a 686-byte buffer from a recording is therefore enough.
            /// </summary>
            public bool CastData(byte[]? buffer = null)
            {
                if (!isOpen)
                    return false;

                if (buffer == null)
                    buffer = ReadFile_2_Buffer(820);

                if (buffer == null)
                    return false;

                int _counter = 0;

                // Copy data from buffer
                Data.smVersion_char_x15 = Unicode_Array_2_String(buffer, _counter, 15);
                _counter += sizeof(char) * 15;

                Data.acVersion_char_x15 = Unicode_Array_2_String(buffer, _counter, 15);
                _counter += sizeof(char) * 15;

                // The two 15-char version strings take 60 bytes, so the session count is read at
                // byte 60.
                Data.numberOfSessions = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.numCars = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.carModel_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                Data.track_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                Data.playerName_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                Data.playerSurname_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                Data.playerNick_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                // After five 33-char strings (330 bytes, ending at 398), a 2-byte gap is skipped,
                // so sectorCount sits at 400.
                _counter += sizeof(char);

                Data.sectorCount = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.maxTorque = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.maxPower = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.maxRpm = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.maxFuel = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                //suspensionMaxTravel
                _counter += 4 * 4;//x4 single = float
                //tyreRadius
                _counter += 4 * 4;//x4

                // The two skipped Wheel arrays take 32 bytes, so maxTurboBoost starts at 452.
                Data.maxTurboBoost = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.airTemp_deprecated = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.roadTemp_deprecated = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.penaltiesEnabled = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.aidFuelRate = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.aidTireRate = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.aidMechanicalDamage = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.aidAllowTyreBlankets = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.aidStability = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.aidAutoClutch = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.aidAutoBlip = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.hasDRS = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.hasERS = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.hasKERS = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.kersMaxJ = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.engineBrakeSettingsCount = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.ersPowerControllerCount = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.trackSPlineLength = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.trackConfiguration_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                // 2-byte gap after the track configuration string, putting ersMaxJ at 592.
                _counter += sizeof(char);

                Data.ersMaxJ = BitConverter.ToSingle(buffer, _counter);
                _counter += 4;

                Data.isTimedRace = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.hasExtraLap = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                // The skin string spans 604 to 670, and reversedGridPositions is read directly at
                // 670 with no gap.
                Data.carSkin_char_x33 = Unicode_Array_2_String(buffer, _counter, 33);
                _counter += sizeof(char) * 33;

                Data.reversedGridPositions = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.PitWindowStart = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                Data.PitWindowEnd = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                // isOnline is read at 682 and ends at 686.
                Data.isOnline = BitConverter.ToInt32(buffer, _counter);
                _counter += 4;

                return true;
            }
        }

        /// <summary>
        /// Reader for the physics block. It uses the same packet-id check as the graphics reader,
        /// but decodes through GetStructure instead of fixed offsets.
        /// </summary>
        private class SMMF_ACR_Physic
        {
            public bool isOpen = false;

            public ACPhysics_New Data = new ACPhysics_New();

            const string smName = "Local\\acpmf_physics";

            long smSize;

            System.IO.MemoryMappedFiles.MemoryMappedFile mmf;

            System.IO.MemoryMappedFiles.MemoryMappedViewAccessor accessor;
            System.IO.MemoryMappedFiles.MemoryMappedViewStream ViewStr;

            /// <summary>
            /// Routine to open a shared memory file 
            /// </summary>
            /// <returns>True if File Opening without problems, false in other case</returns>
            public bool Open()
            {
                try
                {
                    mmf = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(smName);
                    ViewStr = mmf.CreateViewStream();
                    smSize = ViewStr.Capacity;
                    accessor = mmf.CreateViewAccessor(0, smSize, System.IO.MemoryMappedFiles.MemoryMappedFileAccess.Read);
                    isOpen = true;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Close Current Opened Memory File
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            byte[] reusableReadBuffer;

            /// <summary>
            /// Read to a buffer a specified length of Memory file
            /// </summary>
            /// <param name="byteLength"> How many Bytes to read from start</param>
            /// <returns>Buffer of read data OR NULL</returns>
            public byte[]? ReadFile_2_Buffer(int byteLength)
            {
                if (!isOpen)
                    if (!Open())
                        return null;

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                byte[] _returnArr = reusableReadBuffer;

                int _reCounter = 10;

                while (_reCounter > 0)
                {
                    int preReadID = accessor.ReadInt32(0);
                    if (preReadID <= 0)
                        return null;
                    if (preReadID % 2 != 0 && preReadID > 1)
                    {
                        System.Threading.Thread.Sleep(1);
                        _reCounter--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int _checkVal = ViewStr.Read(_returnArr, 0, byteLength);

                    int afterReadID = accessor.ReadInt32(0);

                    if (preReadID != afterReadID)
                    {
                        System.Threading.Thread.Sleep(1);
                        _reCounter--;
                        continue;
                    }

                    if (_checkVal != byteLength)
                        return null;
                    else
                        return _returnArr;
                }

                return null;
            }

            /// <summary>
            /// Decodes either a supplied buffer or a fresh 800-byte read. Data is replaced only
            /// when the frame passes every check below.
            /// </summary>
            public bool CastData(byte[]? Buffer = null)
            {
                if (!isOpen)
                    return false;

                if (Buffer == null)
                    Buffer = ReadFile_2_Buffer(800);

                if (Buffer == null)
                    return false;

                int _counter = 0;

                int DefPacketID = BitConverter.ToInt32(Buffer, _counter);
                _counter += 4;

                // A packet id below 1 means no frame has been published.
                if (DefPacketID < 1)
                    return false;

                // Scanning from byte 4 for any nonzero byte rejects a block whose id is set but
                // whose payload is still all zeros.
                bool IsBufferZero = true;

                for (int i = _counter; i < Buffer.Length; i++)
                {
                    if (Buffer[i] != 0)
                    {
                        IsBufferZero = false;
                        break;
                    }
                }

                if (IsBufferZero)
                    return false;

                // Decodes into a temporary and assigns Data only after the id check, so a rejected
                // frame leaves the previous Data in place.
                ACPhysics_New Datatmp = ByteCaster.GetStructure<ACPhysics_New>(Buffer);
                if (Datatmp.packetId < 1)
                    return false;

                Data = Datatmp;
                return true;
            }
        }

        /// <summary>
        /// The constructor does not return until SimConnect.SimRunning, given ProcessNames, reports
        /// the process gone. It runs the whole session's read loop and leaves the connection state
        /// Off when done.
        /// </summary>
        public ACR_EarlyAccess(List<string> ProcessNames)
        {
            refreshLCD = false;
            CarName = "";
            TrackName = "";
            isPaused = true;
            // Reset runs while CarName is empty, so the fallback max gear is 4 until a static
            // frame names the car.
            Reset();

            // These decode results live outside the loop, so in playback a successful read keeps
            // both true for later passes.
            bool Physic_Castbool = false, Passive_CastBool = false;

            lastReceivedDate = DateTime.Now;

            GlobalData.SetConnectionState(ConnectionState.Initializing);

            DateTime NowFPS = DateTime.Now;

            // Target period of 10 ms. If the previous pass took 3 ms, the thread sleeps 7; a pass
            // of 10 ms or more starts the next one immediately.
            float UpdateMilis = 10;
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                double _frameTime = (DateTime.Now - NowFPS).TotalMilliseconds;
                if (_frameTime < UpdateMilis)
                    System.Threading.Thread.Sleep((int)(UpdateMilis - _frameTime));
                NowFPS = DateTime.Now;

                if (!Playback)
                {
                    // Each block is opened on its own. Grafic.Open waits a second on every retry,
                    // which slows this loop while that block is absent.
                    if (!Grafic.isOpen)
                        Grafic.Open();

                    if (!Physic.isOpen)
                        Physic.Open();

                    if (!Passive.isOpen)
                        Passive.Open();
                }
                else
                {
                    // In playback, the next record is read only after the deadline set by the
                    // previous read. Until then the pass sleeps 1 ms and skips the rest of the
                    // loop body.
                    if (RecordTicks < System.Environment.TickCount)
                    {
                        // True means a record and the static data were loaded into the readers.
                        // False at end of file leaves both flags as they were.
                        if (PhysX_GFX_Read())
                        {
                            Physic_Castbool = true;
                            Passive_CastBool = true;
                        }

                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }
                }

                // All three blocks must be open; in playback, PhysX_GFX_Read sets their isOpen
                // flags.
                if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                {
                    if (!Playback)
                    {
                        // Live mode decodes physics and static data here. The graphics block is
                        // read only as raw bytes for recording, and decoded only in playback.
                        Physic_Castbool = Physic.CastData();
                        Passive_CastBool = Passive.CastData();
                    }

                    if (Passive_CastBool && Physic_Castbool)
                    {
                        // Order matters: ProcessPassiv updates CarName and loads its max gear
                        // first, so ProcessPhysic compares gears against the right car.
                        ProcessPassiv();
                        ProcessPhysic();

                        if (Recording)
                            PhysX_GFX_2_File();
                    }

                    // refreshLCD is true only after a new physics packet. Otherwise, once the gap
                    // since the last update exceeds the timeout, the state switches to Paused a
                    // single time.
                    if (refreshLCD)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Connected);
                        lastReceivedDate = DateTime.Now;
                        GlobalSimData.OnSimDataUpdated();
                        refreshLCD = false;
                    }
                    else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                        GlobalData.SetConnectionState(ConnectionState.Paused);
                }
                else
                {
                    // Any block missing sends the hub back to Initializing on every pass until all
                    // three are open.
                    isPaused = true;
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                }
            }

            // Handles are closed only in live mode. In playback, rewinding OffsetPlayback lets a
            // later run replay from the start.
            if (!Playback)
            {
                if (Grafic.isOpen)
                    Grafic.Close();

                if (Physic.isOpen)
                    Physic.Close();

                if (Passive.isOpen)
                    Passive.Close();
            }
            else
                OffsetPlayback = 0;

            GlobalData.SetConnectionState(ConnectionState.Off);
        }
        /// <summary>
        /// Pushes one physics frame to GlobalSimData. Any exception is logged, and the stored
        /// packet id is left unchanged, so the frame is not marked as handled.
        /// </summary>
        void ProcessPhysic()
        {
            try
            {
                //Do only once per game tick!
                if (Old_Pack_physic == Physic.Data.packetId)
                    return;

                // A packet id lower than the last one (e.g. 5000 then 12) is taken as a restart
                // and clears all state. Reset sets the stored id to -1, and the frame is then
                // processed normally.
                if (Old_Pack_physic > Physic.Data.packetId)
                    Reset();

                // The raw gear is shifted down by one before use, so a raw 3 is reported as 2. Any
                // value higher than seen before becomes the car's new max, saved to the INI and
                // sent to the hub.
                int _value = Physic.Data.gear - 1;
                if (_value > maxGear)
                {
                    maxGear = _value;
                    Save_MaxGear(maxGear);
                    GlobalSimData.SetMaxGear(maxGear);
                }

                GlobalSimData.UpdateGear(Physic.Data.gear - 1);
                GlobalSimData.UpdateRPM(Physic.Data.rpms);
                GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);

                // lastValues is null after Reset. The first frame only seeds the brake bias; later
                // frames push it, and call BrakeBiasChange, only when it changes and is nonzero.
                if (lastValues != null)
                {
                    if (Physic.Data.BrakeBias != 0.0 && lastValues.BBias != Physic.Data.BrakeBias)
                    {
                        lastValues.BBias = Physic.Data.BrakeBias;
                        // Scaled by 100 before it is stored, so 0.56 becomes 56.
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 0));
                        GlobalSimData.BrakeBiasChange();
                    }
                }
                else
                {
                    lastValues = new LastValues();
                    lastValues.BBias = Physic.Data.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble(lastValues.BBias * 100, false, 0));
                }

                // Convert.ToBoolean on a float is true for any nonzero value, so any nonzero abs
                // or tc reading lights its LED.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(Physic.Data.abs));
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(Physic.Data.tc));

                #region "Physic_2_dict"
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Physic.Data.gas);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Physic.Data.brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, Physic.Data.Clutch);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Physic.Data.steerAngle);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.AirTemp, Physic.Data.airTemp);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.TrackTemp, Physic.Data.roadTemp);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.WaterTemp, Physic.Data.waterTemp);

                GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontLeft);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRTyretemp, Physic.Data.tyreCoreTemperature_x4.FrontRight);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLTyretemp, Physic.Data.tyreCoreTemperature_x4.RearLeft);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRTyretemp, Physic.Data.tyreCoreTemperature_x4.RearRight);

                GlobalSimData.UpdateTemperatureKelvin(KeyShort.FLBrakeTemp, Physic.Data.brakeTemp.FrontLeft);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.FRBrakeTemp, Physic.Data.brakeTemp.FrontRight);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.RLBrakeTemp, Physic.Data.brakeTemp.RearLeft);
                GlobalSimData.UpdateTemperatureKelvin(KeyShort.RRBrakeTemp, Physic.Data.brakeTemp.RearRight);

                // Tyre pressures are passed with PSI as their unit.
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);

                // Speed is converted from km/h to m/s by dividing by 3.6 (108 km/h gives 30) and
                // passed with the four wheel angular speeds in front-left, front-right, rear-left,
                // rear-right order.
                GlobalSimData.WheelLockups(Physic.Data.speedKmh / 3.6, Physic.Data.wheelAngularSpeed_x4.FrontLeft,
                    Physic.Data.wheelAngularSpeed_x4.FrontRight, Physic.Data.wheelAngularSpeed_x4.RearLeft,
                    Physic.Data.wheelAngularSpeed_x4.RearRight);
                #endregion

                // Stored only after every update above succeeded, so the frame counts as handled
                // only then.
                Old_Pack_physic = Physic.Data.packetId;

                refreshLCD = true;
            }
            catch (Exception ex)
            {
                // The exception message and stack trace go to ErrorInformer; the loop keeps
                // running.
                ErrorInformer.AddErrorWithTrace("Unable to process Physic Data. " + ex.Message, ex.StackTrace);
            }

        }
        /// <summary>
        /// On a car model change, loads that car's learned max gear, sends it to the hub and flags
        /// a reset.
        /// </summary>
        void ProcessPassiv()
        {
            // Checked on every pass. The first decoded static frame always differs from the empty
            // name set by the constructor, so the car's gear data loads then.
            if (CarName != Passive.Data.carModel_char_x33)
            {
                CarName = Passive.Data.carModel_char_x33;

                // CarName is assigned before Load_MaxGear because that method looks up its key by
                // CarName.
                maxGear = Load_MaxGear();
                GlobalSimData.SetMaxGear(maxGear);

                reset = true;
            }
        }

        /// <summary>
        /// Clears the hub and this instance's per-session state, then re-registers a single
        /// placeholder driver and session. It is called from the constructor and when physics
        /// packet ids go backwards.
        /// </summary>
        void Reset()
        {
            if (isReset)
            {
                reset = false;
                return;
            }

            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75);

            inLap = false;

            OutLap = true;

            // GlobalSimData.Clear runs before the max gear, RPM limit and session are set again,
            // so those new values survive the clear.
            GlobalSimData.Clear();

            Session = "Unknown";

            // Fallback gear count (the loaded car's learned one, so a restart keeps it) and RPM
            // limit until the car's data raises them.
            maxGear = CarName == "" ? 4 : Load_MaxGear();
            GlobalSimData.SetMaxGear(maxGear);
            GlobalSimData.SetMaxRPM(4000.0);
            refreshLCD = false;

            // Announces the sim with an _EarlyAccess suffix and empty car and track names.
            GlobalSimData.CarTrackSessionChange(simID.ToString() + "_EarlyAccess", "", "", Session, "");
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Session, Session);

            GlobalSimData.AddDriver(1, 0, 1000, PersonalBestData.Unit.s, 1);
            GlobalSimData.SetPlayerID(1);

            TimeLeft = 0;
            Elapsedtime = 0.0;

            Penalty_Pending = false;

            oldLaps = 0;

            inLap = false;
            OutLap = false;
            Finished = false;
            HotLap = false;

            // Both ids are set to -1, so the next valid packet (id 1 or higher) is always
            // processed and never seen as a backwards jump.
            Old_Pack_Grafic = -1;
            Old_Pack_physic = -1;

            // Nulling these makes the next physics frame reseed the stored brake bias instead of
            // comparing it with the old session's value.
            lastValues = null;
            lastERSValues = null;

            reset = false;
        }

        /// <summary>
        /// Looks up CarName under section MaxGear of MaxGear.ini in the ACR_EarlyAccess folder of
        /// the car data path. Returns 3 when the file, section or key is missing, and 4 when the
        /// file cannot be parsed or the value is not an integer.
        /// </summary>
        int Load_MaxGear()
        {
            FileIniDataParser _Parser = new FileIniDataParser();
            string _ininame = GlobalSimData.GetCarDataPath() + "ACR_EarlyAccess" + "\\"
                    + "MaxGear" + ".ini";

            int _output = 3;

            if (File.Exists(_ininame))
            {
                try
                {
                    IniData _data = _Parser.ReadFile(_ininame);
                    string _iniSection = "MaxGear";

                    if (_data.Sections.ContainsSection(_iniSection))
                    {
                        if (_data.Sections[_iniSection].ContainsKey(CarName))
                        {
                            try
                            {
                                // Parsed with the invariant culture, so the value reads the same
                                // on every system locale.
                                _output = Convert.ToInt32(_data.Sections[_iniSection][CarName], CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                _output = 4;
                            }
                        }
                    }
                }
                catch
                {
                    _output = 4;
                }
            }
            return _output;
        }
        /// <summary>
        /// Writes mGear for CarName into the same INI that Load_MaxGear reads, creating the folder
        /// and file if needed; if the folder cannot be created, it returns without saving.
        /// Exceptions from reading or writing the file reach the caller, where ProcessPhysic logs
        /// them.
        /// </summary>
        void Save_MaxGear(int mGear)
        {
            FileIniDataParser _Parser = new FileIniDataParser();

            IniData? _data = null;

            string _path = GlobalSimData.GetCarDataPath() + "ACR_EarlyAccess" + "\\";
            string _ininame = _path + "MaxGear" + ".ini";

            if (File.Exists(_ininame))
                _data = _Parser.ReadFile(_ininame);
            else
            {
                if (!Directory.Exists(_path))
                {
                    try
                    {
                        Directory.CreateDirectory(_path);
                    }
                    catch
                    {
                        return;
                    }
                }

                if (Directory.Exists(_path))
                    _data = new IniData();
                else
                    return;
            }

            string _iniSection = "MaxGear";
            // Adds the section on first use; an existing key for this car is overwritten.
            if (!_data.Sections.ContainsSection(_iniSection))
                _data.Sections.AddSection(_iniSection);

            _data.Sections[_iniSection][CarName] = mGear.ToString();

            _Parser.WriteFile(_ininame, _data);
        }
        /// <summary>
        /// Appends raw block snapshots for later replay by PhysX_GFX_Read. The static block is
        /// written once to a _static file, and physics plus graphics pairs go to a _PhysX_GFX file,
        /// both named with the run's timestamp.
        /// </summary>
        void PhysX_GFX_2_File()
        {
            if (!Directory.Exists(RecordFolder))
                Directory.CreateDirectory(RecordFolder);

            if (!isWrittenStatic)
            {
                // 686 bytes is exactly the span Static CastData decodes, so the saved buffer
                // replays fully.
                byte[]? _sBuf = Passive.ReadFile_2_Buffer(686);

                // Length-prefixed record: a 4-byte int followed by the bytes, written once per
                // instance.
                using (System.IO.FileStream _file = System.IO.File.Open(RecordFolder + datestring_Rec + "_static" + ".bin", System.IO.FileMode.Append))
                {
                    using (BinaryWriter _bWrite = new BinaryWriter(_file))
                    {
                        _bWrite.Write(_sBuf.Length);
                        _bWrite.Write(_sBuf);
                    }

                    isWrittenStatic = true;
                }
            }

            // Records are throttled by the RecordTicks deadline rather than written on every pass.
            if (RecordTicks < System.Environment.TickCount)
            {
                byte[]? _pBuf = Physic.ReadFile_2_Buffer(800);

                byte[]? _gBuf = Grafic.ReadFile_2_Buffer(304);

                // Each record is [int length][800 physics bytes][int length][304 graphics bytes],
                // 1112 bytes in all, appended so records follow one another.
                using (System.IO.FileStream _file = System.IO.File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX" + ".bin", System.IO.FileMode.Append))
                {
                    using (BinaryWriter _bWrite = new BinaryWriter(_file))
                    {
                        _bWrite.Write(_pBuf.Length);
                        _bWrite.Write(_pBuf);

                        _bWrite.Write(_gBuf.Length);
                        _bWrite.Write(_gBuf);
                    }

                    // The next record is written no earlier than 25 ms later, so at most about 40
                    // records per second.
                    RecordTicks = System.Environment.TickCount + 25;
                }
            }
        }
        /// <summary>
        /// Replays one recorded tick: it loads the static record once, then reads the record at
        /// OffsetPlayback into the physics and graphics readers. Returns true only when a record
        /// was decoded and the static data is loaded; returns false at end of file.
        /// </summary>
        bool PhysX_GFX_Read()
        {
            if (!isWrittenStatic)
            {
                byte[]? _sBuf = null;

                using (System.IO.FileStream _file = System.IO.File.Open(PlaybackStaticFile, System.IO.FileMode.Open))
                {
                    using (BinaryReader _bRead = new BinaryReader(_file))
                    {
                        int _sLength = _bRead.ReadInt32();
                        _sBuf = _bRead.ReadBytes(_sLength);
                    }
                }

                if (_sBuf != null)
                {
                    // CastData refuses to decode unless isOpen is true, so the flag is forced even
                    // though no shared memory is mapped.
                    Passive.isOpen = true;
                    Passive.CastData(_sBuf);

                    isWrittenStatic = true;
                }

            }

            byte[]? _pBuf = null;
            byte[]? _gBuf = null;
            using (System.IO.FileStream _file = System.IO.File.Open(PlaybackPhsXGfxFile, System.IO.FileMode.Open))
            {
                using (BinaryReader _bRead = new BinaryReader(_file))
                {
                    // At end of file nothing is read and OffsetPlayback stays put, so each later
                    // call returns false until the loop ends.
                    if (OffsetPlayback >= _bRead.BaseStream.Length)
                        return false;

                    _bRead.BaseStream.Position = OffsetPlayback;
                    int _pLength = _bRead.ReadInt32();
                    _pBuf = _bRead.ReadBytes(_pLength);

                    int _gLength = _bRead.ReadInt32();
                    _gBuf = _bRead.ReadBytes(_gLength);

                    // Saving the position after both buffers moves to the next record; after the
                    // first 1112-byte record, the offset is 1112.
                    OffsetPlayback = _bRead.BaseStream.Position;
                }
            }

            if (_pBuf != null && _gBuf != null)
            {
                Physic.isOpen = true;
                // CastData results are not checked, so a non-live graphics status still leaves the
                // physics frame decoded.
                Physic.CastData(_pBuf);

                Grafic.isOpen = true;
                Grafic.CastData(_gBuf);

                // The next record is due 5 ms later, though the main loop's 10 ms pacing also
                // applies.
                RecordTicks = System.Environment.TickCount + 5;

                if (isWrittenStatic)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Holds the last brake bias pushed to the hub. Reset sets the instance to null so the next
        /// frame reseeds it.
        /// </summary>
        class LastValues
        {
            public float ABS;
            public float BBias;
            public float StbltyAss;
            public float TC;
        }
        class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }
    }
}
