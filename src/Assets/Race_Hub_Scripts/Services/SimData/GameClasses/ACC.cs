/*
 * Reads the sim's three shared-memory pages (graphics, physics and static), decodes each one at
 * fixed byte offsets into plain structs, and republishes the values through GlobalSimData. The
 * constructor itself is the polling loop. It opens the pages, takes a consistent snapshot about
 * every 10 ms while the sim process runs, and feeds the Process methods only when the graphics
 * header reports AC_LIVE. Each pass, ProcessPassiv runs first and may raise the shared reset flag;
 * ProcessPhysic and ProcessGrafic then run only for new packet ids, and ProcessGrafic's reset
 * block rebuilds session state before anything is published. Optional recording writes raw
 * length-prefixed buffers to disk, and playback feeds them back through the same CastData
 * decoders.
 */
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using IniParser;
using IniParser.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Holds the three page readers and all session-tracking state. An instance does all of its
    /// work inside its constructor, which does not return until SimConnect.SimRunning reports that
    /// the process is gone.
    /// </summary>
    public class ACC
    {
        /// <summary>
        /// The decoders cast raw 32-bit integers straight into this enum, so the numbers here must
        /// match the raw values. A value outside this list still casts; it simply has no name.
        /// </summary>
        public enum ACC_RAIN_INTENSITY : int
        {
            ACC_NO_RAIN = 0,
            ACC_DRIZZLE = 1,
            ACC_LIGHT_RAIN = 2,
            ACC_MEDIUM_RAIN = 3,
            ACC_HEAVY_RAIN = 4,
            ACC_THUNDERSTORM = 5,
        }
        /// <summary>
        /// Cast without checks from the graphics header. ProcessGrafic maps each named value to a
        /// session string, and anything else, including AC_UNKNOWN, becomes "Unknown". A change in
        /// this value between frames forces a reset.
        /// </summary>
        public enum ACC_SESSION_TYPE : int
        {
            AC_UNKNOWN = -1,
            AC_PRACTICE = 0,
            AC_QUALIFY = 1,
            AC_RACE = 2,
            AC_HOTLAP = 3,
            AC_TIME_ATTACK = 4,
            AC_DRIFT = 5,
            AC_DRAG = 6,
            ACC_HOTSTINT = 7,
            ACC_HOTSTINTSUPERPOLE = 8
        }
        /// <summary>
        /// Only AC_LIVE lets a live frame through: Grafic.CastData returns false for every other
        /// status, and the main loop then treats the frame as not received.
        /// </summary>
        public enum ACC_STATUS : int
        {
            AC_OFF = 0,
            AC_REPLAY = 1,
            AC_LIVE = 2,
            AC_PAUSE = 3
        }
        /// <summary>
        /// ProcessGrafic compares this value against single members. Black, blue, chequered, white
        /// and green come from it alone, while yellow and red also depend on the Global* fields of
        /// the graphics page.
        /// </summary>
        public enum ACC_FLAG_TYPE : int
        {
            AC_NO_FLAG = 0,
            AC_BLUE_FLAG = 1,
            AC_YELLOW_FLAG = 2,
            AC_BLACK_FLAG = 3,
            AC_WHITE_FLAG = 4,
            AC_CHECKERED_FLAG = 5,
            AC_PENALTY_FLAG = 6,
            ACC_GREEN_FLAG = 7,
            ACC_ORANGE_FLAG = 8,
        }
        public enum ACC_TRACK_GRIP_STATUS : int
        {
            ACC_GREEN = 0,
            ACC_FAST = 1,
            ACC_OPTIMUM = 2,
            ACC_GREASY = 3,
            ACC_DAMP = 4,
            ACC_WET = 5,
            ACC_FLOODED = 6,
        }
        public enum ACC_PENALTY_TYPE : int
        {
            ACC_None = 0,
            ACC_DriveThrough_Cutting = 1,
            ACC_StopAndGo_10_Cutting = 2,
            ACC_StopAndGo_20_Cutting = 3,
            ACC_StopAndGo_30_Cutting = 4,
            ACC_Disqualified_Cutting = 5,
            ACC_RemoveBestLaptime_Cutting = 6,
            ACC_DriveThrough_PitSpeeding = 7,
            ACC_StopAndGo_10_PitSpeeding = 8,
            ACC_StopAndGo_20_PitSpeeding = 9,
            ACC_StopAndGo_30_PitSpeeding = 10,
            ACC_Disqualified_PitSpeeding = 11,
            ACC_RemoveBestLaptime_PitSpeeding = 12,
            ACC_Disqualified_IgnoredMandatoryPit = 13,
            ACC_PostRaceTime = 14,
            ACC_Disqualified_Trolling = 15,
            ACC_Disqualified_PitEntry = 16,
            ACC_Disqualified_PitExit = 17,
            ACC_Disqualified_Wrongway = 18,
            ACC_DriveThrough_IgnoredDriverStint = 19,
            ACC_Disqualified_IgnoredDriverStint = 20,
            ACC_Disqualified_ExceededDriverStintLimit = 21,
        }
        /// <summary>
        /// Members are declared in ascending order because ProcessGrafic tests StartingState &lt;
        /// Started; reordering or renumbering them would change that test.
        /// </summary>
        private enum RaceState
        {
            None = 0,
            WaitingForCoutndown = 1,
            countDown = 2,
            Started = 3,
        }



        #region Structe
        /// <summary>
        /// Destination of SMMF_ACC_Grafic.CastData. Byte offsets are computed by hand in CastData
        /// and are not taken from this declaration, so field order here has no effect on decoding.
        /// Fields that CastData skips keep their default values.
        /// </summary>
        private struct ACC_Graphic_New
        {
            public string currTime_char_x15;
            public string lastTime_char_x15;
            public string bestTime_char_x15;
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
            public String Compound_char_x33;
            public float replayTimeMultiplier_NA;
            public float normalizedCarPosition;
            public int activeCars;
            /// <summary>
            /// Allocated with 60 entries on the first decode and then refilled in place; entry i
            /// belongs to the car whose id is CarID_x60[i].
            /// </summary>
            public ACC.threeFloats[] carCoordinates_x60;
            public int[] CarID_x60;
            public int playerCarID;
            public float penaltyTime;
            public ACC.ACC_FLAG_TYPE flag;
            public ACC.ACC_PENALTY_TYPE penalty;
            public int idealLineOn;
            public int isInPitLane;
            public float surfaceGrip;
            public int MandatoryPitDone;
            public float windSpeed;
            public float windDirection;
            public int isSetupMenuVisible;
            public int MainDisplayIndex;
            public int secondaryDisplayIndex;
            public int TC_Level;
            public int TCCut;
            public int EngineMap;
            public int ABS_Level;
            public float AVG_Fuel_consum_perLap;
            public int rainLights;
            public int flashingLights;
            public int lightsStage;
            public float exhaustTemperature;
            public int wiperL_V;
            public int driverStintTotalTimeLeft;
            public int driverStintTimeLeft;
            public int rainTires;
            public int sessionIndex;
            public float usedFuel;
            public string deltaLapTime_X15;
            public int iDeltaLapTime;
            public string estimatedLapTime_x15;
            public int iEstimatedLapTime;
            public int isDeltaPositive;
            public int iSplit;
            public int isValidLap;
            public float fuelEstimatedLapsLeft;
            public string TrackStatus_x33;
            public int missingMandatoryPits;
            public float Clock;
            public int directionLightsLeft;
            public int directionLightsRight;
            public int GlobalYellow;
            public int GlobalYellow_s1;
            public int GlobalYellow_s2;
            public int GlobalYellow_s3;
            public int GlobalWhite;
            public int GlobalYellow1;
            public int GlobalGreen;
            public int GlobalChequered;
            public int GlobalRed;
            public int mfdTyreSet;
            public float mfdFuelToAdd;
            public ACC.Wheel mfdTyrePressure;
            public ACC.ACC_TRACK_GRIP_STATUS trackGripStatus;
            public ACC.ACC_RAIN_INTENSITY rainIntensity;
            public ACC.ACC_RAIN_INTENSITY rainIntensityIn10min;
            public ACC.ACC_RAIN_INTENSITY rainIntensityIn30min;
            public int currentTyreSet;
            public int strategyTyreSet;
            public int gapAhead;
            public int gapBehind;
        }
        /// <summary>
        /// The first 12 bytes of the graphics page. CastData fills this before its AC_LIVE check,
        /// so Header shows the latest read even when CastData returns false and Data is left
        /// unchanged.
        /// </summary>
        private struct ACC_Header
        {
            public int packetId;
            public ACC.ACC_STATUS AC_STATUS;
            public ACC.ACC_SESSION_TYPE AC_SESSION_TYPE;
        }
        /// <summary>
        /// Destination of SMMF_ACC_Physic.CastData. As with the graphics struct, the offsets come
        /// from the hand-written decoder, and any field the decoder skips keeps its default value.
        /// </summary>
        private struct ACC_Physics_New
        {
            public int packetId;
            public float gas;
            public float brake;
            public float fuel;			// amount of fuel
            public int gear;			// 0 = reverse, 1 = neutral, 2 = first...
            public int rpms;
            public float steerAngle;	// values between -1 and 1
            public float speedKmh;
            public ACC.threeFloats velocity_x3;	// velocity in 3 axis
            public ACC.threeFloats accG_x3;	// acceleration in G force 
            public ACC.Wheel wheelSlip_x4;
            public ACC.Wheel wheelLoad_x4_NA;
            public ACC.Wheel wheelsPressure_x4;	// PSI
            public ACC.Wheel wheelAngularSpeed_x4;
            public ACC.Wheel tyreWear_x4_NA;	// Tires wear
            public ACC.Wheel tyreDirtyLevel_x4_NA;
            public ACC.Wheel tyreCoreTemperature_x4;  // Celsius
            public ACC.Wheel camberRAD_x4_NA;
            public ACC.Wheel suspensionTravel_x4;
            public float drs_NA;
            public float tc_inAction_New; // 0:OFF / 1:ON
            public float heading;         // radians
            public float pitch;           // radians
            public float roll;			// radians
            public float cgHeight_NA;
            public ACC.fiveFloats carDamage_x5;

            public int numberOfTyresOut_NA;
            public int pitLimiterOn;
            public float abs_inAction_New;	// 0:OFF / 1:ON
            public float kersCharge_NA;	// 0 = no charge and 1 = full charge. 
            public float kersInput_NA;		// 0 = no boost and 1 max Boost
            public int autoShifterOn;	// 1 on / 0 off
            public float rideHeight_1_NA;	// car ride height front
            public float rideHeight_2_NA;	// car ride height rear
            public float turboBoost;
            public float ballast_NA;       	// extra weight added
            public float airDensity_NA;	// air density in kg per cubic meter
            public float airTemp;          	// Celsius
            public float roadTemp;          // Celsius
            public ACC.threeFloats localAngularVel_x3;  // Rates of rotation
            public float finalFF;   		// -1 = Left peek, 1 = Right peek
            public float performanceMeter_NA;  // The same Performance meter in sorting order from slower (0) to faster (standard)
            public int engineBrake_NA;         // Current engine breaking level
            public int ersRecoveryLevel_NA;    // Recovery level
            public int ersPowerLevel_NA;       // Deploy level
            public int ersHeatCharging_NA;     // In ErsHeatCharging state
            public int ersIsCharging_NA;       // In ErsIsCharging state
            public float kersCurrentKJ_NA;     // current KJ (this is not available in the game)
            public int drsAvailable_NA;        // DRS availability 
            public int drsEnabled_NA;          // DRS status
            public ACC.Wheel brakeTemp_x4;			// C
            public float Clutch;			// 0 - 1, 0 is engaged
            public ACC.Wheel TireTemp_x4_NA;
            public ACC.Wheel TireTemp_M_x4_NA;
            public ACC.Wheel TireTemp_O_x4_NA;
            public int isAicontrolled;           // is the car controlled by AI
            public ACC.Wheel_threeFloats TirecontactPoint_x4_x3;  // Local car coordinates for the four wheels, this is the point which the wheel. When the car is in the air, the Y coordinate represents the height of the wheel above the ground. z is forward-backward, y is left-right.
            public ACC.Wheel_threeFloats TirecontactPoint_Normal_x4_x3;
            public ACC.Wheel_threeFloats TirecontactPoint_Heading_x4_x3;
            public float BrakeBias;	// from 0(back) to 1(front)
            public ACC.threeFloats loaclVelocity_x3;
            public int P2P_Activation_NA;
            public int P2P_Status_NA;
            public float currentMaxRpm_NA;
            public ACC.Wheel mz_x4_NA;
            public ACC.Wheel fx_x4_NA;
            public ACC.Wheel fy_x4_NA;
            public ACC.Wheel slipRatio_x4;
            public ACC.Wheel slipAngle_x4;
            public int tc_inAction_NA;
            public int ABS_inAction_NA;
            public ACC.Wheel suspensionDamage_x4_NA;
            public ACC.Wheel TireTemp_2_x4_NA;
            public float waterTemp;
            public ACC.Wheel BreakPressure_x4;
            public int frontBrakeCompound;
            public int rearBrakeCompound;
            public ACC.Wheel padLife;
            public ACC.Wheel discLife;
            public int ignitionOn;
            public int starterEngineOn;
            public int isEngineRunning;
            public float kerbVibration;
            public float slipVibrations;
            public float gVibrations;
            public float absVibrations;
        }
        /// <summary>
        /// Destination of SMMF_ACC_Static.CastData, decoded from an 820-byte block. ProcessPassiv
        /// uses the car model, track, track configuration, sector count and max rpm from it to
        /// detect session changes and keep limits current.
        /// </summary>
        private struct ACStatic_New
        {
            public string smVersion_char_x15;
            public string acVersion_char_x15;
            public int numberOfSessions;
            public int numCars;
            public string carModel_char_x33; // Car Name
            public string track_char_x33;
            public string playerName_char_x33;
            public string playerSurname_char_x33;
            public string playerNick_char_x33;
            public int sectorCount;          // Track Sectors
            public float maxTorque_NA;
            public float maxPower_NA;        // Max Horsepower
            public int maxRpm;               // RPM Cut
            public float maxFuel;
            public ACC.Wheel suspensionMaxTravel_x4_NA;
            public ACC.Wheel tyreRadius_x4_NA;
            public float maxTurboBoost_NA;
            public float airTemp_deprecated_NA;
            public float roadTemp_deprecated_NA;
            public int penaltiesEnabled;
            public float aidFuelRate;
            public float aidTireRate;
            public float aidMechanicalDamage;
            public float aidAllowTyreBlankets;
            public float aidStability;
            public int aidAutoClutch;
            public int aidAutoBlip;
            public int hasDRS_NA;
            public int hasERS_NA;
            public int hasKERS_NA;
            public float kersMaxJ_NA;
            public int engineBrakeSettingsCount_NA;
            public int ersPowerControllerCount_NA;
            public float trackSPlineLength_2_NA;
            public string trackConfiguration_x33_NA;
            public float ersMaxJ_NA;
            public int isTimedRace_NA;
            public int hasExtraLap_NA;
            public string carSkin_x33_NA;
            public int reversedGridPositions_NA;
            public int PitWindowStart;
            public int PitWindowEnd;
            public int isOnline;
            public String dryTyresName_x33;
            public String wetTyresName_x33;
        }
        private class ConfigACC
        {
            public int updateIntervalMS = 16;
            public int Port;
            public string passWord;
            public string commandPW;
        }

        /// <summary>
        /// Wraps the graphics page. Open maps it, ReadFile_2_Buffer_New copies out a consistent
        /// snapshot, and CastData decodes the header and body into Header and Data. ProcessGrafic
        /// and ProcessPhysic both read these results later in the same pass.
        /// </summary>
        private class SMMF_ACC_Grafic
        {
            private readonly String smName = "Local\\acpmf_graphics";
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            /// <summary>
            /// Set to true only after all three handles exist, and cleared by Close. Playback sets
            /// it directly so that CastData accepts recorded buffers even though no page is mapped.
            /// </summary>
            public bool isOpen = false;

            /// <summary>
            /// Starts at MinValue so the first Open tries immediately. That first call stamps the
            /// field and it is never cleared, so every later Open sleeps one second before trying.
            /// This slows the main loop's reopen attempts while the page is missing.
            /// </summary>
            private DateTime timeAtExceptionLog = DateTime.MinValue;

            public bool Open()
            {
                bool cooler = timeAtExceptionLog != DateTime.MinValue;
                if (!cooler)
                {
                    timeAtExceptionLog = DateTime.Now;
                }
                try
                {
                    if (cooler)
                        Thread.Sleep(1000);
                    // OpenExisting throws while the sim has not created the page. The catch turns
                    // that into false and leaves isOpen false, so the next loop pass tries again.
                    mmf = MemoryMappedFile.OpenExisting(smName);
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
            /// The constructor calls this only when isOpen is true, which guarantees the three
            /// handles exist; disposing them before Open has succeeded would hit null references.
            /// </summary>
            public void Close()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// One array per reader, reallocated only when the requested length changes. Callers
            /// get this same array back every time, so its contents are overwritten by the next
            /// read.
            /// </summary>
            private byte[] reusableReadBuffer;
            public byte[] ReadFile_2_Buffer_New(int byteLength)
            {
                // Opens the page lazily. A failed open returns null, which CastData treats as no
                // data for this pass.
                if (!isOpen && !Open())
                    return null;

                // Rejects non-positive lengths and lengths the mapped view cannot supply; for
                // example, asking for 1588 bytes from a shorter view yields null.
                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                // Snapshot loop keyed on the packet id at offset 0. An odd id above 1 is taken as
                // a write in progress, and an id that changes between the start and end of the
                // copy means the copy may mix two frames. Either case sleeps 1 ms and retries, at
                // most 10 times (about 10 ms), then returns null.
                int safeguard = 10;
                while (safeguard > 0)
                {
                    int packetIdStart = accessor.ReadInt32(0);
                    // An id of 0 or below means no frame has been published yet, so the read gives
                    // up at once without retrying.
                    if (packetIdStart <= 0)
                        return null;

                    // Example: id 43 sleeps and retries, id 44 goes on to copy, and id 1 also
                    // copies because of the > 1 test.
                    if (packetIdStart % 2 != 0 && packetIdStart > 1)
                    {
                        Thread.Sleep(1);
                        safeguard--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    // The id is read again after the copy to catch a writer that started during
                    // ViewStr.Read; for example, a start id of 44 and an end id of 46 discards the
                    // copy.
                    int packetIdEnd = accessor.ReadInt32(0);

                    if (packetIdStart != packetIdEnd)
                    {
                        Thread.Sleep(1);
                        safeguard--;
                        continue;
                    }

                    // A short read also yields null rather than a partial buffer, so CastData
                    // never decodes past the bytes actually copied.
                    return bytesRead == byteLength ? reusableReadBuffer : null;
                }

                return null;
            }

            public ACC_Graphic_New Data;
            public ACC_Header Header;
            /// <summary>
            /// Decodes a 1588-byte graphics block. A buffer is passed in during playback; otherwise
            /// one is read from the page. Returns false when the reader is not open, when no
            /// snapshot could be taken, or when the header status is not AC_LIVE.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {

                if (!isOpen)
                {
                    return false;
                }

                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer_New(1588);
                }

                if (Buffer == null)
                {
                    return false;
                }

                // Every field is read at a running offset with BitConverter in machine byte order.
                // Each increment must match the block layout exactly, because one wrong step
                // shifts every later field.
                int offset = 0;

                // Header
                Header.packetId = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Header.AC_STATUS = (ACC_STATUS)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Header.AC_SESSION_TYPE = (ACC_SESSION_TYPE)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // Header end

                if (Header.AC_STATUS != ACC.ACC_STATUS.AC_LIVE)
                {
                    // Returning here leaves Data holding the previous live frame; only Header has
                    // been refreshed.
                    return false;
                }

                // Skips the four 15-unit wchar_t time strings, 4 × 15 × 2 = 120 bytes, which moves
                // the offset from 12 to 132, where completedLaps starts.
                offset += 120;//15 => currTime[15]  wchar_t
                              //15 => lastTime[15] wchar_t
                              //15 => bestTime[15] wchar_t
                              //15 => split[15] wchar_t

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
                // The offset moves 66 bytes for the 33 wchar_t units and then 2 bytes of padding.
                // The compound text starts at 176, so replayTimeMultiplier lands at 244.
                Data.Compound_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 66);
                offset += 2 * 33;//wchar_t
                offset += 2; //padding
                Data.replayTimeMultiplier_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.normalizedCarPosition = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.activeCars = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // The arrays are created once and overwritten in place on later frames, so a
                // by-value copy of Data still shares them with the next decode.
                if (Data.carCoordinates_x60 == null)
                    Data.carCoordinates_x60 = new threeFloats[60];
                // Sixty entries of three floats starting at offset 256 take 720 bytes, and the 60
                // car ids take 240 more, so playerCarID is read at 1216.
                for (int i = 0; i < 60; i++)
                {
                    Data.carCoordinates_x60[i].one = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                    Data.carCoordinates_x60[i].two = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                    Data.carCoordinates_x60[i].three = BitConverter.ToSingle(Buffer, offset);
                    offset += 4;
                }
                if (Data.CarID_x60 == null)
                    Data.CarID_x60 = new int[60];
                for (int i = 0; i < 60; i++)
                {
                    Data.CarID_x60[i] = BitConverter.ToInt32(Buffer, offset);
                    offset += 4;
                }
                Data.playerCarID = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.penaltyTime = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.flag = (ACC_FLAG_TYPE)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.penalty = (ACC_PENALTY_TYPE)BitConverter.ToInt32(Buffer, offset);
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
                Data.MainDisplayIndex = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.secondaryDisplayIndex = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.TC_Level = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.TCCut = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.EngineMap = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.ABS_Level = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.AVG_Fuel_consum_perLap = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.rainLights = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.flashingLights = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.lightsStage = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.exhaustTemperature = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wiperL_V = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.driverStintTotalTimeLeft = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.driverStintTimeLeft = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rainTires = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.sessionIndex = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.usedFuel = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips the deltaLapTime text (15 wchar_t, 30 bytes) and 2 padding bytes, which
                // puts iDeltaLapTime at 1360.
                offset += 30; // deltaLapTime[15] wchar
                offset += 2; // padding
                Data.iDeltaLapTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // The same skip for the estimatedLapTime text: 1364 plus 32 gives 1396 for
                // iEstimatedLapTime.
                offset += 30; //15 => estimatedLapTime[15]
                offset += 2; // padding
                Data.iEstimatedLapTime = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.isDeltaPositive = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.iSplit = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.isValidLap = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.fuelEstimatedLapsLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // TrackStatus starts at 1416; after its 66 bytes and 2 bytes of padding,
                // missingMandatoryPits sits at 1484.
                Data.TrackStatus_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                offset += 2; //padding
                Data.missingMandatoryPits = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.Clock = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.directionLightsLeft = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.directionLightsRight = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalYellow = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalYellow_s1 = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalYellow_s2 = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalYellow_s3 = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalWhite = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalGreen = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalChequered = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.GlobalRed = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // Stored one higher than the raw value, so a raw 0 becomes 1.
                Data.mfdTyreSet = BitConverter.ToInt32(Buffer, offset) + 1;
                offset += 4;
                Data.mfdFuelToAdd = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.mfdTyrePressure.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.mfdTyrePressure.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.mfdTyrePressure.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.mfdTyrePressure.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.trackGripStatus = (ACC_TRACK_GRIP_STATUS)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rainIntensity = (ACC_RAIN_INTENSITY)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rainIntensityIn10min = (ACC_RAIN_INTENSITY)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rainIntensityIn30min = (ACC_RAIN_INTENSITY)BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.currentTyreSet = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.strategyTyreSet = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.gapAhead = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // gapBehind takes bytes 1584 to 1587, the last four of the 1588 requested, so the
                // block length and this layout must change together.
                Data.gapBehind = BitConverter.ToInt32(Buffer, offset);

                return true;
            }
        }

        /// <summary>
        /// Reader for the physics page, using the same open, snapshot and decode pattern as the
        /// graphics reader. The accessor here is read-only and there is no reopen delay, so a
        /// missing page is retried on every loop pass.
        /// </summary>
        private class SMMF_ACC_Physic
        {
            private readonly String smName = "Local\\acpmf_physics";
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            public bool isOpen = false;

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
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Shared snapshot buffer with the same rules as in the graphics reader: it is reused
            /// across calls and holds valid data only until the next read.
            /// </summary>
            private byte[] reusableReadBuffer;
            public byte[] ReadFile_2_Buffer_New(int byteLength)
            {
                if (!isOpen && !Open())
                    return null;

                if (ViewStr.Length < byteLength || byteLength <= 0 || !isOpen)
                    return null;

                if (reusableReadBuffer == null || reusableReadBuffer.Length != byteLength)
                    reusableReadBuffer = new byte[byteLength];

                // The same odd/even and before/after packet-id check as the graphics reader,
                // capped at 10 retries of 1 ms each.
                int safeguard = 10;
                while (safeguard > 0)
                {
                    int packetIdStart = accessor.ReadInt32(0);
                    if (packetIdStart <= 0)
                        return null;

                    if (packetIdStart % 2 != 0 && packetIdStart > 1)
                    {
                        Thread.Sleep(1);
                        safeguard--;
                        continue;
                    }

                    ViewStr.Position = 0;
                    int bytesRead = ViewStr.Read(reusableReadBuffer, 0, byteLength);
                    int packetIdEnd = accessor.ReadInt32(0);

                    if (packetIdStart != packetIdEnd)
                    {
                        Thread.Sleep(1);
                        safeguard--;
                        continue;
                    }

                    return bytesRead == byteLength ? reusableReadBuffer : null;
                }

                return null;
            }

            public ACC_Physics_New Data;


            /// <summary>
            /// Decodes the 800-byte physics block into Data. A packet id below 1 returns false
            /// before any field is written, so Data keeps the last valid frame.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }

                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer_New(800);
                }
                if (Buffer == null)
                {
                    return false;
                }

                int offset = 0;
                int packetId = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                if (packetId < 1)
                {
                    return false;
                }
                Data.packetId = packetId;
                Data.gas = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.brake = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.fuel = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.gear = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rpms = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.steerAngle = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.speedKmh = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips velocity, acceleration, wheel slip and wheel load (12 + 12 + 16 + 16 = 56
                // bytes), moving from 32 to 88, where the tyre pressures begin.
                offset += 56;
                Data.wheelsPressure_x4.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelsPressure_x4.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelsPressure_x4.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelsPressure_x4.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelAngularSpeed_x4.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelAngularSpeed_x4.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelAngularSpeed_x4.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.wheelAngularSpeed_x4.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips tyre wear and tyre dirt, two four-wheel blocks of 16 bytes each, moving
                // from 120 to 152.
                offset += 32;
                Data.tyreCoreTemperature_x4.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreCoreTemperature_x4.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreCoreTemperature_x4.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreCoreTemperature_x4.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips camber and suspension travel, 32 bytes in total, so drs_NA is read at 200.
                offset += 32;
                Data.drs_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tc_inAction_New = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.heading = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.pitch = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.roll = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.cgHeight_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.carDamage_x5.A = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.carDamage_x5.B = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.carDamage_x5.C = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.carDamage_x5.D = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.carDamage_x5.E = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.numberOfTyresOut_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.pitLimiterOn = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.abs_inAction_New = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.kersCharge_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.kersInput_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.autoShifterOn = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rideHeight_1_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.rideHeight_2_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.turboBoost = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.ballast_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.airDensity_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.airTemp = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.roadTemp = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips localAngularVel, three floats or 12 bytes: roadTemp ends at 296, so
                // finalFF is read at 308.
                offset += 12;
                Data.finalFF = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.performanceMeter_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips the eight 4-byte values from engineBrake_NA to drsEnabled_NA (32 bytes),
                // so brakeTemp_x4 starts at 348.
                offset += 32;
                Data.brakeTemp_x4.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.brakeTemp_x4.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.brakeTemp_x4.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.brakeTemp_x4.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.Clutch = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips three four-wheel tyre temperature blocks (48 bytes): Clutch ends at 368,
                // and isAicontrolled is read at 416.
                offset += 48;
                Data.isAicontrolled = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // Skips the three per-wheel contact point blocks, 3 × 48 = 144 bytes, moving from
                // 420 to 564 for BrakeBias.
                offset += 144;
                Data.BrakeBias = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // Skips the local velocity (12 bytes) and the two P2P ints (8 bytes): BrakeBias at
                // 564 plus 4 plus 20 reaches 588.
                offset += 20;
                // Two bytes are read here and two are skipped, so the pair still uses 4 bytes and
                // later offsets stay aligned.
                Data.currentMaxRpm_NA = BitConverter.ToUInt16(Buffer, offset);
                offset += 2;
                offset += 2; //padding
                // Skips 120 bytes: five four-wheel float blocks (80), two ints (8) and two more
                // four-wheel blocks (32). This lands on waterTemp at 712.
                offset += 120;
                Data.waterTemp = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.BreakPressure_x4.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.BreakPressure_x4.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.BreakPressure_x4.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.BreakPressure_x4.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.frontBrakeCompound = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.rearBrakeCompound = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.padLife.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.padLife.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.padLife.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.padLife.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.discLife.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.discLife.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.discLife.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.discLife.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.ignitionOn = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.starterEngineOn = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.isEngineRunning = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.kerbVibration = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.slipVibrations = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.gVibrations = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.absVibrations = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                // absVibrations ends at byte 800, exactly the requested length.
                return true;
            }

        }

        /// <summary>
        /// Reader for the static page, which holds per-session values. Unlike the other two
        /// readers, it copies into a new array on each call and does not check packet ids.
        /// </summary>
        private class SMMF_ACC_Static
        {
            private readonly String smName = "Local\\acpmf_static";
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;

            public bool isOpen = false;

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
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Allocates a fresh array on each call, so a returned buffer can be kept. Returns null
            /// when the view is shorter than requested or when the read comes back short.
            /// </summary>
            public byte[] ReadFile_2_Buffer(int ByteLength)
            {
                if (ViewStr.Length < ByteLength)
                {
                    return null;
                }

                byte[] buffer = new Byte[ByteLength];
                ViewStr.Position = 0;
                if (ViewStr.Read(buffer, 0, ByteLength) != ByteLength)
                {
                    return null;
                }
                return buffer;
            }

            public ACStatic_New Data;

            /// <summary>
            /// Decodes the 820-byte static block. Passing in a buffer skips the page read; this is
            /// how playback injects recorded data.
            /// </summary>
            public bool CastData(byte[] Buffer = null)
            {
                if (!isOpen)
                {
                    return false;
                }

                if (Buffer == null)
                {
                    Buffer = ReadFile_2_Buffer(820);
                }
                if (Buffer == null)
                {
                    return false;
                }

                int offset = 0;

                // The two 15-unit wchar_t strings take 30 bytes each, so numberOfSessions is at 60
                // and carModel at 68.
                Data.smVersion_char_x15 = Misc.Unicode_Array_2_String(Buffer, offset, 15);
                offset += 2 * 15;//wchar_t
                Data.acVersion_char_x15 = Misc.Unicode_Array_2_String(Buffer, offset, 15);
                offset += 2 * 15;//wchar_t
                Data.numberOfSessions = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.numCars = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.carModel_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                Data.track_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 66);
                offset += 2 * 33;//wchar_t
                Data.playerName_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                Data.playerSurname_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                Data.playerNick_char_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                // After five 66-byte strings starting at 68, the offset is 398; two bytes of
                // padding bring sectorCount to 400.
                offset += 2;//padding
                Data.sectorCount = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.maxTorque_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.maxPower_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.maxRpm = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.maxFuel = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.suspensionMaxTravel_x4_NA.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.suspensionMaxTravel_x4_NA.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.suspensionMaxTravel_x4_NA.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.suspensionMaxTravel_x4_NA.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreRadius_x4_NA.FrontLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreRadius_x4_NA.FrontRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreRadius_x4_NA.RearLeft = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.tyreRadius_x4_NA.RearRight = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.maxTurboBoost_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.airTemp_deprecated_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.roadTemp_deprecated_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.penaltiesEnabled = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.aidFuelRate = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.aidTireRate = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.aidMechanicalDamage = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.aidAllowTyreBlankets = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.aidStability = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.aidAutoClutch = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.aidAutoBlip = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.hasDRS_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.hasERS_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.hasKERS_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.kersMaxJ_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.engineBrakeSettingsCount_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.ersPowerControllerCount_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.trackSPlineLength_2_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.trackConfiguration_x33_NA = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33; //wchar_t
                // trackConfiguration takes bytes 524 to 589 and is padded to 592, where ersMaxJ_NA
                // is read.
                offset += 2; //padding
                Data.ersMaxJ_NA = BitConverter.ToSingle(Buffer, offset);
                offset += 4;
                Data.isTimedRace_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.hasExtraLap_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                // The skin name is skipped, not decoded: 66 bytes plus padding, moving from 604 to
                // 672.
                offset += 66; //wchar_t
                offset += 2; //padding
                Data.reversedGridPositions_NA = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.PitWindowStart = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.PitWindowEnd = BitConverter.ToInt32(Buffer, offset);
                offset += 4;
                Data.isOnline = BitConverter.ToInt32(Buffer, offset);
                offset += 4;

                Data.dryTyresName_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t

                // wetTyresName ends at byte 820, the end of the static block.
                Data.wetTyresName_x33 = Misc.Unicode_Array_2_String(Buffer, offset, 33);
                offset += 2 * 33;//wchar_t
                return true;
            }
        }

        public struct wchar_15
        {
            public UInt16 a;
            public UInt16 b;
            public UInt16 c;
            public UInt16 d;
            public UInt16 e;
            public UInt16 f;
            public UInt16 g;
            public UInt16 h;
            public UInt16 i;
            public UInt16 j;
            public UInt16 k;
            public UInt16 l;
            public UInt16 m;
            public UInt16 n;
            public UInt16 o;
        }
        public struct wchar_33
        {
            public ACC.wchar_15 part_1_wchar_x15;
            public ACC.wchar_15 part_2_wchar_x15;
            public UInt16 wchar_No_31;
            public UInt16 wchar_No_32;
            public UInt16 wchar_No_33;
        }

        /// <summary>
        /// A four-corner float group in front-left, front-right, rear-left, rear-right order; every
        /// decoder fills the members in that same order.
        /// </summary>
        public struct Wheel
        {
            public float FrontLeft;
            public float FrontRight;
            public float RearLeft;
            public float RearRight;
        }

        public struct Wheel_threeFloats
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
        /// Three floats in memory order. ProcessGrafic passes them to CoordinateSystem as one,
        /// three, two, so the second and third members swap roles there.
        /// </summary>
        public struct threeFloats
        {
            public float one;
            public float two;
            public float three;
        }

        /// <summary>
        /// Filled in order A to E with the five car damage values from the physics page.
        /// </summary>
        public struct fiveFloats
        {
            public float A;
            public float B;
            public float C;
            public float D;
            public float E;
        }

        public struct Sixty_Cars_int
        {
            public int Car_1;
            public int Car_2;
            public int Car_3;
            public int Car_4;
            public int Car_5;
            public int Car_6;
            public int Car_7;
            public int Car_8;
            public int Car_9;
            public int Car_10;
            public int Car_11;
            public int Car_12;
            public int Car_13;
            public int Car_14;
            public int Car_15;
            public int Car_16;
            public int Car_17;
            public int Car_18;
            public int Car_19;
            public int Car_20;
            public int Car_21;
            public int Car_22;
            public int Car_23;
            public int Car_24;
            public int Car_25;
            public int Car_26;
            public int Car_27;
            public int Car_28;
            public int Car_29;
            public int Car_30;
            public int Car_31;
            public int Car_32;
            public int Car_33;
            public int Car_34;
            public int Car_35;
            public int Car_36;
            public int Car_37;
            public int Car_38;
            public int Car_39;
            public int Car_40;
            public int Car_41;
            public int Car_42;
            public int Car_43;
            public int Car_44;
            public int Car_45;
            public int Car_46;
            public int Car_47;
            public int Car_48;
            public int Car_49;
            public int Car_50;
            public int Car_51;
            public int Car_52;
            public int Car_53;
            public int Car_54;
            public int Car_55;
            public int Car_56;
            public int Car_57;
            public int Car_58;
            public int Car_59;
            public int Car_60;
        }

        public struct Sixty_Cars_threeFloats
        {
            public ACC.threeFloats Car_1;
            public ACC.threeFloats Car_2;
            public ACC.threeFloats Car_3;
            public ACC.threeFloats Car_4;
            public ACC.threeFloats Car_5;
            public ACC.threeFloats Car_6;
            public ACC.threeFloats Car_7;
            public ACC.threeFloats Car_8;
            public ACC.threeFloats Car_9;
            public ACC.threeFloats Car_10;
            public ACC.threeFloats Car_11;
            public ACC.threeFloats Car_12;
            public ACC.threeFloats Car_13;
            public ACC.threeFloats Car_14;
            public ACC.threeFloats Car_15;
            public ACC.threeFloats Car_16;
            public ACC.threeFloats Car_17;
            public ACC.threeFloats Car_18;
            public ACC.threeFloats Car_19;
            public ACC.threeFloats Car_20;
            public ACC.threeFloats Car_21;
            public ACC.threeFloats Car_22;
            public ACC.threeFloats Car_23;
            public ACC.threeFloats Car_24;
            public ACC.threeFloats Car_25;
            public ACC.threeFloats Car_26;
            public ACC.threeFloats Car_27;
            public ACC.threeFloats Car_28;
            public ACC.threeFloats Car_29;
            public ACC.threeFloats Car_30;
            public ACC.threeFloats Car_31;
            public ACC.threeFloats Car_32;
            public ACC.threeFloats Car_33;
            public ACC.threeFloats Car_34;
            public ACC.threeFloats Car_35;
            public ACC.threeFloats Car_36;
            public ACC.threeFloats Car_37;
            public ACC.threeFloats Car_38;
            public ACC.threeFloats Car_39;
            public ACC.threeFloats Car_40;
            public ACC.threeFloats Car_41;
            public ACC.threeFloats Car_42;
            public ACC.threeFloats Car_43;
            public ACC.threeFloats Car_44;
            public ACC.threeFloats Car_45;
            public ACC.threeFloats Car_46;
            public ACC.threeFloats Car_47;
            public ACC.threeFloats Car_48;
            public ACC.threeFloats Car_49;
            public ACC.threeFloats Car_50;
            public ACC.threeFloats Car_51;
            public ACC.threeFloats Car_52;
            public ACC.threeFloats Car_53;
            public ACC.threeFloats Car_54;
            public ACC.threeFloats Car_55;
            public ACC.threeFloats Car_56;
            public ACC.threeFloats Car_57;
            public ACC.threeFloats Car_58;
            public ACC.threeFloats Car_59;
            public ACC.threeFloats Car_60;
        }
        #endregion Structe

        /// <summary>
        /// The last published ABS, brake bias, stability aid and TC values. ProcessPhysic compares
        /// new readings against these so change events fire only on real changes. Null means
        /// nothing has been published since the last reset.
        /// </summary>
        private class LastValues
        {
            public float ABS;
            public double BBias;
            public float StbltyAss;
            public float TC;
        }

        private class LastERSValues
        {
            public int E_DeployMode;
            public int E_HarvestMode;
        }

        /// <summary>
        /// Public flag. It stays true until ProcessGrafic handles a live frame, and it is set back
        /// to true when a frame's header is not live or the pages are not all open.
        /// </summary>
        public bool isPaused = true;

        /// <summary>
        /// The three readers live for the whole loop. ProcessPhysic reads Grafic.Data and
        /// Passive.Data as well as Physic.Data, so all three must be decoded in the same pass.
        /// </summary>
        private ACC.SMMF_ACC_Grafic Grafic = new ACC.SMMF_ACC_Grafic();
        private ACC.SMMF_ACC_Physic Physic = new ACC.SMMF_ACC_Physic();
        private ACC.SMMF_ACC_Static Passive = new ACC.SMMF_ACC_Static();

        /// <summary>
        /// Packet ids already handled; when the current id matches, the Process method skips the
        /// frame. ProcessGrafic's reset sets both to -1 so the next frame is processed again.
        /// </summary>
        private int Old_Pack_physic;
        private int Old_Pack_Grafic;
        /// <summary>
        /// Shared reset request. ProcessPassiv, ProcessPhysic and ProcessGrafic can all raise it,
        /// but only ProcessGrafic's reset block clears it. It starts as true so the first live
        /// frame sets up the session.
        /// </summary>
        private bool reset = true;

        private bool Unlimited_Laps;
        private bool Unlimited_Time;
        private int oldSector = 1;
        /// <summary>
        /// Tracks the race start so RaceStart fires only once per session; the reset block sets it
        /// back to None.
        /// </summary>
        private ACC.RaceState StartingState = ACC.RaceState.None;
        /// <summary>
        /// Session time left, in seconds, at the point where elapsed-time counting began;
        /// Elapsedtime is this value minus TimeLeft.
        /// </summary>
        private double TLeftAtStart;

        /// <summary>
        /// completedLaps from the last processed frame. A lower value in a new frame is taken as a
        /// restart and forces a reset.
        /// </summary>
        private float oldLaps;
        /// <summary>
        /// sessionIndex from the last processed frame; any change forces a reset.
        /// </summary>
        private int old_session_idx;

        /// <summary>
        /// Public seconds elapsed and seconds remaining, both derived from the graphics page's
        /// sessionTimeLeft, which is in milliseconds.
        /// </summary>
        public double Elapsedtime;
        public double TimeLeft;
        /// <summary>
        /// The raw ACC_SESSION_TYPE value of the current session and its display string; a change
        /// in SessionID forces a reset.
        /// </summary>
        public int SessionID;
        public String Session;
        public bool Finished;

        //Playback
        private String PlaybackStaticFile = "D:\\SMM Recording\\ACC\\Without UDP\\2025-03-26_[11-36-41]_Qual25_static.bin";
        private String PlaybackPhsXGfxFile = "D:\\SMM Recording\\ACC\\Without UDP\\2025-03-26_[11-36-41]_Qual25_PhysX_GFX.bin";
        /// <summary>
        /// Both flags start as false. With Recording on, each pass writes raw buffers and skips
        /// processing. With Playback on, the pages are never opened and frames come from the
        /// recorded files instead.
        /// </summary>
        private bool Recording = false;
        private bool Playback = false;
        /// <summary>
        /// Byte position of the next frame pair in the playback file; it is reset to 0 when the
        /// loop ends.
        /// </summary>
        private long OffsetPlayback = 0;

        //Record
        private bool isWrittenStatic = false;
        /// <summary>
        /// Tick deadline shared by recording and playback. Recording writes a frame only after it
        /// has passed, and playback waits for it before reading the next pair.
        /// </summary>
        private int RecordTicks = 0;
        /// <summary>
        /// Timestamp text taken at construction and used as the prefix of both recording files, so
        /// the two files from one run share a name.
        /// </summary>
        private String datestring_Rec;
        private string RecordFolder = @"E:\SMM Recording\ACC\";

        private ACC.LastValues lastValues;
        /// <summary>
        /// Set by ProcessGrafic after it publishes a frame. The main loop consumes it to mark the
        /// connection and raise OnSimDataUpdated, then clears it.
        /// </summary>
        private bool refreshLCD = false;
        private Sim_ID simID = Sim_ID.ACC;

        /// <summary>
        /// Filled once by Load_BB_CarModels from the ini files and keyed by the raw car model
        /// string from the static page.
        /// </summary>
        private Dictionary<String, String> CarNames;
        private Dictionary<String, String> CarClassNames;
        private Dictionary<String, double> BrakeBias_Add;
        /// <summary>
        /// Raw model string of the current car. ProcessPassiv compares against it to detect a car
        /// change, and it is the key for every ini lookup.
        /// </summary>
        private String Current_Safe_CarName;
        /// <summary>
        /// Added to the brake bias percentage before it is published; it is 0 when the model has no
        /// entry in BrakeBias.ini.
        /// </summary>
        private double Current_BBias_Correction;

        private String CarName;
        private String TrackName;

        /// <summary>
        /// Highest forward gear known for the current car. It is loaded from MaxGear.ini and raised
        /// whenever the car is seen in a higher gear.
        /// </summary>
        private int maxGear;

        /// <summary>
        /// Time of the last frame that reached OnSimDataUpdated. Once it is older than
        /// GlobalData.pauseTimeOut, the connection is marked Paused.
        /// </summary>
        private DateTime lastReceivedDate;

        /// <summary>
        /// Blocks for the whole sim session. It sets up state, polls until SimConnect.SimRunning
        /// returns false, then closes the pages and reports Off. ProcessNames is only passed
        /// through to SimRunning.
        /// </summary>
        public ACC(List<string> ProcessNames)
        {
            // Must run before the loop, because ProcessPassiv and Load_MaxGear read the
            // dictionaries it creates.
            Load_BB_CarModels();

            datestring_Rec = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");
            RecordTicks = Environment.TickCount;


            reset = true;
            refreshLCD = false;
            
            CarName = "";
            TrackName = "";
            isPaused = true;
            OffsetPlayback = 0;
            isWrittenStatic = false;
            // Zeroing the deadline makes the first recording or playback frame due at once.
            RecordTicks = 0;
            // Success flags for the three decodes. They persist across passes, so in playback the
            // last successful read keeps them true.
            bool Physics = false;
            bool Graphics = false;
            bool Static = false;
            lastReceivedDate = DateTime.Now;
            GlobalData.SetConnectionState(ConnectionState.Initializing);

            // Pacing: each pass waits out the rest of a 10 ms slot measured from the start of the
            // previous pass. For example, if 3 ms have passed since sentAt it sleeps 7 ms, and a
            // pass longer than 10 ms does not sleep at all.
            DateTime sentAt = DateTime.Now;
            float expectedSleep = 10.0f;

            // Any exception in a pass is swallowed by the catch at the bottom of the loop, so a
            // bad frame or a file error skips that pass and polling continues.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                try
                {
                    double gap = (DateTime.Now - sentAt).TotalMilliseconds;
                    if (gap < expectedSleep)
                    {
                        Thread.Sleep((int)(expectedSleep - gap));
                    }

                    sentAt = DateTime.Now;

                    // In live mode, every pass retries opening any page that is still closed;
                    // Grafic.Open adds its own one-second delay after its first attempt.
                    if (!Playback)
                    {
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
                    else if (RecordTicks < Environment.TickCount)
                    {
                        // In playback, a new recorded pair is read only once the tick deadline has
                        // passed. Success marks all three decodes as done, because PhysX_GFX_Read
                        // has already run CastData on them.
                        if (PhysX_GFX_Read())
                        {
                            Graphics = true;
                            Physics = true;
                            Static = true;
                        }
                    }
                    else
                    {
                        // Before the deadline, the pass only yields for 1 ms and skips the rest of
                        // the loop body.
                        Thread.Sleep(1);
                        continue;
                    }

                    // All three pages must be open; in playback, PhysX_GFX_Read sets the isOpen
                    // flags itself.
                    if (Grafic.isOpen && Passive.isOpen && Physic.isOpen)
                    {
                        if (!Playback)
                        {
                            // In live mode, Graphics is true only for a live frame that was read
                            // consistently; in playback it keeps the value set above.
                            Graphics = Grafic.CastData();
                        }

                        if (Recording)
                        {
                            // Recording replaces processing: the pass writes raw buffers and goes
                            // straight to the next iteration.
                            PhysX_GFX_2_File();
                            continue;
                        }

                        if (Graphics)
                        {
                            // In live mode, Graphics being true already implies AC_LIVE, so this
                            // test matters for playback frames, whose status the flag does not
                            // reflect.
                            if (Grafic.Header.AC_STATUS == ACC_STATUS.AC_LIVE)
                            {

                                if (!Playback)
                                {
                                    // Static data is decoded on every pass, not just once, because
                                    // ProcessPassiv detects car and track changes from it.
                                    Static = Passive.CastData();
                                    Physics = Physic.CastData();
                                }

                                // ProcessPassiv goes first, so any car, track or sector change it
                                // finds has already raised reset when ProcessPhysic and
                                // ProcessGrafic run. The packet-id tests skip frames the sim has
                                // not advanced.
                                if (Static && Physics && Graphics)
                                {
                                    ProcessPassiv();
                                    if (Old_Pack_physic != Physic.Data.packetId) ProcessPhysic();
                                    if (Old_Pack_Grafic != Grafic.Header.packetId) ProcessGrafic();



                                    // A processed graphics frame refreshes lastReceivedDate and
                                    // fires the update. If none arrives for longer than
                                    // pauseTimeOut, the state drops to Paused; the ConnectionInfo
                                    // test keeps Paused from being set again on every pass.
                                    if (refreshLCD)
                                    {
                                        GlobalData.SetConnectionState(ConnectionState.Connected);
                                        lastReceivedDate = DateTime.Now;
                                        GlobalSimData.OnSimDataUpdated();
                                        refreshLCD = false;
                                    }
                                    else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                                    {
                                        GlobalData.SetConnectionState(ConnectionState.Paused);
                                    }
                                }
                                else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                                {
                                    GlobalData.SetConnectionState(ConnectionState.Paused);
                                }
                            }
                            else
                            {
                                // Reached for a recorded frame whose header is not live; that
                                // frame pauses the state at once, without waiting for the timeout.
                                isPaused = true;
                                GlobalData.SetConnectionState(ConnectionState.Paused);
                            }
                        }
                        else if (GlobalData.ConnectionInfo != ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut)
                        {
                            // In live mode, a frame that is not live or could not be read lands
                            // here, so the Paused state follows only after pauseTimeOut.
                            GlobalData.SetConnectionState(ConnectionState.Paused);
                        }
                    }
                    else
                    {
                        // While any page is still closed, the state stays at Initializing.
                        isPaused = true;
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Cleanup after the process is gone. Only pages marked open are closed, because Close
            // disposes handles that exist only after a successful Open.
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
                OffsetPlayback = 0;
            }

            GlobalData.SetConnectionState(ConnectionState.Off);
            return;
        }

        /// <summary>
        /// Turns the decoded graphics frame into session, lap, sector, flag and proximity updates.
        /// It first looks for signs of a new session. If reset is set, it rebuilds GlobalSimData
        /// and returns without publishing, so the frame after a reset is the first one published.
        /// </summary>
        private void ProcessGrafic()
        {
            // Also guards against a call for a frame that has already been handled.
            if (Old_Pack_Grafic == Grafic.Header.packetId)
            {
                return;
            }

            if (Grafic.Header.packetId < 1)
                return;

            // A packet id lower than the last one means the counter started over, which is treated
            // as a new session.
            if (Old_Pack_Grafic > Grafic.Header.packetId)
            {
                reset = true;
            }

            // Laps going down, for example from 5 to 0 after a restart, also force a reset.
            if (oldLaps > Grafic.Data.completedLaps)
            {
                reset = true;
            }

            if (old_session_idx != Grafic.Data.sessionIndex)
            {
                reset = true;
            }
            // sessionTimeLeft is in milliseconds; an infinite value is skipped so it never reaches
            // TimeLeft.
            if (!double.IsInfinity(Grafic.Data.sessionTimeLeft))
            {

                // Time left growing by more than 0.2 s means the clock was set back. For example,
                // TimeLeft 600.0 s followed by 600.5 s resets, while 600.1 s does not.
                if (TimeLeft + 0.2 < Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000)
                {
                    reset = true;
                }

                // Only positive values update the clock, so TimeLeft and Elapsedtime freeze at the
                // last positive reading once time runs out.
                if (Grafic.Data.sessionTimeLeft > 0)
                {
                    TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;

                    // If the new elapsed time would be more than 0.2 s below the last one, the
                    // start anchor moves to the current time left and a reset is raised. Example:
                    // with TLeftAtStart 1800, Elapsedtime 60 and TimeLeft 1750, the new value is
                    // 50, and 59.8 > 50 triggers it.
                    if ((Elapsedtime - 0.2) > TLeftAtStart - TimeLeft)
                    {
                        TLeftAtStart = (Grafic.Data.sessionTimeLeft) / 1000;
                        reset = true;
                    }
                    Elapsedtime = TLeftAtStart - TimeLeft;
                }
            }

            // A change of session type forces a reset; SessionID is then updated before the
            // display name is chosen.
            if (SessionID != (int)Grafic.Header.AC_SESSION_TYPE)
                reset = true;

            SessionID = (int)Grafic.Header.AC_SESSION_TYPE;
            // Maps the session type to the display string passed to GlobalSimData; unlisted
            // values, including AC_UNKNOWN, become "Unknown".
            if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_PRACTICE)
            {
                Session = "Practice";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_QUALIFY)
            {
                Session = "Qualy";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_RACE)
            {
                Session = "Race";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_HOTLAP)
            {
                Session = "Hotlap";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_TIME_ATTACK)
            {
                Session = "TimeAttack";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_DRIFT)
            {
                Session = "Drift";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.AC_DRAG)
            {
                Session = "Drag";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.ACC_HOTSTINT)
            {
                Session = "HotStint";
            }
            else if (Grafic.Header.AC_SESSION_TYPE == ACC.ACC_SESSION_TYPE.ACC_HOTSTINTSUPERPOLE)
            {
                Session = "HotStintSuperPole";
            }
            else
            {
                Session = "Unknown";
            }

            // A struct copy of Data; its arrays are still the ones CastData refills in place.
            ACC.ACC_Graphic_New Graph = Grafic.Data;

            //Reset-Code
            if (reset)
            {
                // Reset block: clears GlobalSimData for the static page's sector count, sets
                // units, car class and names, registers the single player driver and the race
                // length, and zeroes the session counters before returning.
                CoordinateSystem.SetCarDimensions(2f, 4.4f);

                oldSector = 1;

                StartingState = ACC.RaceState.None;

                //Setup
                int staticTrackSectorCount = Passive.Data.sectorCount;
                // A sector count of 0 or less from the static page is treated as 1, so Clear
                // always receives a positive count.
                if (staticTrackSectorCount <= 0)
                    staticTrackSectorCount = 1;

                // Only one driver is tracked, with ID 1, the same ID that driver1Nbr uses later in
                // this method.
                int vDrivers = 1;


                GlobalSimData.Clear(staticTrackSectorCount, false);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Liters, 0.75d);
                GlobalSimData.ChangePressureUnit(Unit_Pressure.PSI);
                GlobalSimData.ChangeTemperatureUnit(Unit_Temperature.Celsius);
                GlobalSimData.SetMaxGear(maxGear);

                refreshLCD = false;
                // The class name comes from the ini files when the model is listed there;
                // otherwise the raw model string is used in its place.
                if (CarClassNames.ContainsKey(Current_Safe_CarName))
                    GlobalSimData.SetCarClassName(CarClassNames[Current_Safe_CarName]);
                else
                    GlobalSimData.SetCarClassName(Current_Safe_CarName);

                GlobalSimData.CarTrackSessionChange(simID.ToString(), Current_Safe_CarName, TrackName, Session);
                GlobalSimData.SetSessionName(Session);
                GlobalSimData.SetTrackName(TrackName);
                GlobalSimData.SetCarName(CarName);


                GlobalSimData.AddDriver(vDrivers, Grafic.Data.completedLaps, 1000, PersonalBestData.Unit.Laps);
                GlobalSimData.SetPlayerID(vDrivers);
                TimeLeft = 0;
                Elapsedtime = 0;

                // Both flags are fixed here. With Unlimited_Time false, the time-based race length
                // below is set and TimeLeft is published on every frame.
                Unlimited_Laps = true;
                Unlimited_Time = false;
                // TLeftAtStart and TimeLeft restart from the current time left, so Elapsedtime
                // counts up from 0; for example, 1,800,000 ms gives 1800 s. With an infinite
                // value, the anchor is 0.
                if (!double.IsInfinity(Grafic.Data.sessionTimeLeft))
                {
                    TLeftAtStart = (Grafic.Data.sessionTimeLeft) / 1000;
                    TimeLeft = Convert.ToDouble(Grafic.Data.sessionTimeLeft) / 1000;
                }
                else
                    TLeftAtStart = 0;
                
                if ((!Unlimited_Time) && (!double.IsInfinity(Grafic.Data.sessionTimeLeft)))
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(Convert.ToDouble(Grafic.Data.sessionTimeLeft / 1000))));

                if (!Unlimited_Laps)
                    GlobalSimData.SetRaceLength(new RaceLength(Grafic.Data.numberOfLaps));

                oldLaps = 0;
                Finished = false;

                // Setting both old packet ids to -1 makes the next frame count as new for
                // ProcessPhysic and ProcessGrafic. Clearing lastValues makes ProcessPhysic
                // republish its baseline values.
                Old_Pack_Grafic = -1;
                Old_Pack_physic = -1;
                lastValues = null;

                reset = false;

                // Stored here as well, because the early return skips the update at the end of the
                // method.
                old_session_idx = Grafic.Data.sessionIndex;
                return;
            }
            //Reset End//

            //LEDs
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Left_Indicator, Convert.ToBoolean(Graph.directionLightsLeft));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Right_Indicator, Convert.ToBoolean(Graph.directionLightsRight));

            // lightsStage selects the beam LEDs: 2 or more lights both beams, 1 lights only the
            // low beam, and 0 turns both off.
            if (Graph.lightsStage > 1)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, true);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, true);
            }
            else if (Graph.lightsStage > 0)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, true);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, false);
            }
            else
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.LowBeam, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.HighBeam, false);
            }

            //Starting for all Drivers
            //Find positions of cars
            int playerNbr = -1;
            // Finds the player's slot in the 60-entry arrays by matching playerCarID against
            // CarID_x60. If no slot matches, playerNbr stays at -1 and the left/right check is
            // skipped.
            for (int i = 0; i < Graph.CarID_x60.Length; i++)
            {
                if (Graph.CarID_x60[i] == Graph.playerCarID)
                {
                    playerNbr = i;
                    break;
                }
            }


            if (playerNbr >= 0)
            {
                // heading is in radians; the yaw is converted to degrees and then turned by 180.
                // Example: π/2 gives 90, which becomes 270.
                float carYaw = Convert.ToSingle(Physic.Data.heading * (180 / Math.PI));
                carYaw += 180;

                // Coordinates are passed as one, three, two, so the second and third floats swap
                // places for CoordinateSystem.
                CoordinateSystem.CarCoordinates playerCarCoordinates = new CoordinateSystem.CarCoordinates(Grafic.Data.carCoordinates_x60[playerNbr].one, Grafic.Data.carCoordinates_x60[playerNbr].three, Grafic.Data.carCoordinates_x60[playerNbr].two, carYaw);

                List<CoordinateSystem.CarCoordinates> allCarsCoordinates = new List<CoordinateSystem.CarCoordinates>();
                // Only the first activeCars slots are used, capped at the array length, and the
                // player's own slot is left out.
                for (int i = 0; i < Graph.activeCars; i++)
                {
                    if (i >= Grafic.Data.carCoordinates_x60.Length)
                        break;

                    if (i != playerNbr)
                    {
                        CoordinateSystem.CarCoordinates tmp = new CoordinateSystem.CarCoordinates(Grafic.Data.carCoordinates_x60[i].one, Grafic.Data.carCoordinates_x60[i].three, Grafic.Data.carCoordinates_x60[i].two);
                        allCarsCoordinates.Add(tmp);
                    }
                }

                CoordinateSystem.CheckCarLeftAndRight(playerCarCoordinates, allCarsCoordinates);
            }


            //Flags
            if (Graph.flag == ACC.ACC_FLAG_TYPE.AC_BLACK_FLAG)
            {
                // Each flag is written on every frame as either true or false, so a flag that is
                // no longer shown clears on the next frame.
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
            }

            if (Graph.flag == ACC.ACC_FLAG_TYPE.AC_BLUE_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
            }

            if (Graph.flag == ACC.ACC_FLAG_TYPE.AC_CHECKERED_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
            }

            if (Graph.flag == ACC.ACC_FLAG_TYPE.AC_WHITE_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
            }

            // Yellow is set by the flag itself, by a global yellow, or by a sector yellow for the
            // sector the player is in. currentSectorIndex is 0-based, so GlobalYellow_s2 applies
            // at index 1.
            if (Graph.flag == ACC.ACC_FLAG_TYPE.AC_YELLOW_FLAG || Graph.GlobalYellow > 0
                || (Graph.GlobalYellow_s1 > 0 && Graph.currentSectorIndex == 0)
                || (Graph.GlobalYellow_s2 > 0 && Graph.currentSectorIndex == 1)
                || (Graph.GlobalYellow_s3 > 0 && Graph.currentSectorIndex == 2))
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);
            }

            if (Graph.GlobalRed > 0)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);
            }

            if (Graph.flag == ACC.ACC_FLAG_TYPE.ACC_GREEN_FLAG)
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            }
            else
            {
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
            }

            if (SessionID == (int)ACC.ACC_SESSION_TYPE.AC_RACE)
            {
                // Fires RaceStart once per reset in a race session. The lap timer must be running
                // and the car must be within the first 20% of the lap; for example, iCurrentTime
                // 300 with position 0.05 triggers it.
                if (StartingState < ACC.RaceState.Started && Grafic.Data.iCurrentTime > 0 && Grafic.Data.normalizedCarPosition < 0.2)//Race Start now
                {
                    GlobalSimData.RaceStart();
                    StartingState = ACC.RaceState.Started;
                }
            }

            // Laps and sectors are made 1-based: completedLaps 3 means the car is on lap 4, and
            // sector index 0 is sector 1.
            int driverID_Current_Lap = Grafic.Data.completedLaps + 1;
            int driverID_Current_Sector = Grafic.Data.currentSectorIndex + 1;
            //driverIDs start with 1!
            //Driver 1
            int driver1Nbr = 1;
            int drivers_Laps = GlobalSimData.GetDriversLapCount(driver1Nbr);
            bool validStmp = true;
            // A stored lap count below the current lap means a lap has ended since the last frame,
            // so the last lap time is added as a confirmed lap with its final sector. Example: 3
            // stored laps with completedLaps 3 gives current lap 4, so lap 3 is added.
            if (drivers_Laps < driverID_Current_Lap)
            {

                // Finished is set only for lap-limited sessions, once completedLaps reaches
                // numberOfLaps.
                if (Grafic.Data.numberOfLaps > 0)
                {
                    if (Grafic.Data.completedLaps >= Grafic.Data.numberOfLaps)
                    {
                        Finished = true;
                    }
                }

                GlobalSimData.AddLap(driver1Nbr, new CustomTimes(Grafic.Data.iLastTime), Grafic.Data.completedLaps, Confirmed.LapAndFinalSectorConfirmed);
                oldSector = driverID_Current_Sector;
            }

            bool sectorIsValid = false;
            if (Grafic.Data.isValidLap == 0)
            {
                sectorIsValid = true;
            }

            // Runs when the sector stored for the driver differs from the current one, that is, at
            // a sector boundary.
            if (GlobalSimData.GetDriversInSector(driver1Nbr) != driverID_Current_Sector)
            {
                // Entering sector 1 with less than 500 ms on the lap clock skips the lap-time and
                // fuel update below for this frame.
                if (driverID_Current_Sector == 1 && Grafic.Data.iCurrentTime < 500)
                {
                    validStmp = false;
                }

                // Entering sector 2: lastSectorTime is recorded as is, as the time of sector 1.
                if (driverID_Current_Sector == 2)
                {
                    {
                        oldSector = driverID_Current_Sector;
                        GlobalSimData.AddCurrentSector(driver1Nbr, new CustomTimes(Grafic.Data.lastSectorTime, sectorIsValid), Grafic.Data.currentSectorIndex, true);
                    }
                }
                else if (driverID_Current_Sector > 2)
                {
                    // Entering sector 3 or later: lastSectorTime is treated as time since the lap
                    // started, so the stored times of the earlier sectors are subtracted. Example:
                    // 62,000 ms minus a combined 30,000 ms for sector 1 gives 32,000 ms for sector
                    // 2.
                    oldSector = driverID_Current_Sector;
                    CustomTimes combinedSectorTime = GlobalSimData.GetCombinedSectorTime(driver1Nbr, driverID_Current_Sector - 2);
                    int sectorTime = Grafic.Data.lastSectorTime - combinedSectorTime.totalTimeInMS;

                    // A result of 1 ms or less is dropped and no sector is recorded.
                    if (sectorTime > 1)
                    {
                        GlobalSimData.AddCurrentSector(driver1Nbr, new CustomTimes(sectorTime, sectorIsValid || combinedSectorTime.inValid), Grafic.Data.currentSectorIndex, true);
                    }

                }
            }

            // Pit state priority: in the box beats in the pit lane, and in the pit lane beats on
            // track.
            if (validStmp)
            {
                PitState pitState;
                if (Grafic.Data.isInPit > 0)
                {
                    pitState = PitState.Box;
                }
                else if (Grafic.Data.isInPitLane > 0)
                {
                    pitState = PitState.FastLane;
                }
                else
                {
                    pitState = PitState.None;
                }

                GlobalSimData.UpdateCurrentLapTime(driver1Nbr, new CustomTimes(Grafic.Data.iCurrentTime, sectorIsValid, (sbyte)1), driverID_Current_Sector, Grafic.Data.normalizedCarPosition, pitState);

                // Fuel combines the physics page's current fuel with the static page's tank size,
                // so both decodes must be from this pass.
                GlobalSimData.UpdateFuel(Physic.Data.fuel, Passive.Data.maxFuel, Grafic.Data.completedLaps, Grafic.Data.normalizedCarPosition, true, false);
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt(Grafic.Data.position));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(Elapsedtime, false, 0));
            // Time left is published here only because Unlimited_Time is false after a reset.
            if (!Unlimited_Time)
                GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false, (sbyte)1));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, Grafic.Data.Compound_char_x33);

            // Bookkeeping comes last: the packet id marks the frame as handled, refreshLCD tells
            // the loop to publish, and the lap count and session index feed the next frame's reset
            // checks.
            Old_Pack_Grafic = Grafic.Header.packetId;

            isPaused = false;
            refreshLCD = true;
            oldLaps = Grafic.Data.completedLaps;
            old_session_idx = Grafic.Data.sessionIndex;
            return;
        }

        /// <summary>
        /// Publishes driver inputs, gear, rpm, temperatures, pressures and aid settings. It reads
        /// TC, ABS and engine map levels from Grafic.Data and the stability aid from Passive.Data,
        /// so it depends on all three decodes of the same pass.
        /// </summary>
        private void ProcessPhysic()
        {
            if (Old_Pack_physic == Physic.Data.packetId)
            {
                return;
            }

            if (Physic.Data.packetId < 1)
                return;

            // A packet id going backwards raises reset, which ProcessGrafic acts on later in the
            // same pass.
            if (Old_Pack_physic > Physic.Data.packetId)
            {
                reset = true;
            }

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Cut, new CustomDouble(Grafic.Data.TCCut, false, 0));
            // The engine map is published one higher, so a raw 0 shows as 1.
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.EngineMode, new CustomInt(Grafic.Data.EngineMap + 1));
            // When lastValues holds a baseline, only changed values are republished, each with its
            // change event. Without one, after a reset, the current values are published as the
            // new baseline and no events fire.
            if (lastValues != null)
            {
                if (lastValues.ABS != Grafic.Data.ABS_Level)
                {
                    lastValues.ABS = Grafic.Data.ABS_Level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS, false, 0));
                    GlobalSimData.ABSChange();
                }

                // A brake bias of 0 is ignored. The published percentage is BrakeBias × 100 plus
                // the per-car correction, so 0.565 with a correction of 1.5 gives 58.0. The change
                // event is skipped when the previous value was 0, so the first real value raises
                // none.
                if (Physic.Data.BrakeBias != 0 && lastValues.BBias != Physic.Data.BrakeBias)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((Convert.ToDouble(Physic.Data.BrakeBias * 100f) + Current_BBias_Correction), false, 1));
                    if (lastValues.BBias != 0)
                        GlobalSimData.BrakeBiasChange();
                    lastValues.BBias = Physic.Data.BrakeBias;
                }


                if (lastValues.StbltyAss != Passive.Data.aidStability)
                {
                    lastValues.StbltyAss = Passive.Data.aidStability;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss, false, 2));
                    GlobalSimData.StabilityAssistChange();
                }

                if (lastValues.TC != Grafic.Data.TC_Level)
                {
                    lastValues.TC = Grafic.Data.TC_Level;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC, false, 0));
                    GlobalSimData.TCChange();
                }
            }
            else
            {
                lastValues = new LastValues();
                if (Physic.Data.BrakeBias != 0)
                {
                    lastValues.BBias = Physic.Data.BrakeBias;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomDouble((Convert.ToDouble(Physic.Data.BrakeBias * 100f) + Current_BBias_Correction), false, 1));
                }
                lastValues.ABS = Grafic.Data.ABS_Level;
                lastValues.StbltyAss = Passive.Data.aidStability;
                lastValues.TC = Grafic.Data.TC_Level;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomDouble(lastValues.ABS, false, 0));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.StbltyAss, new CustomDouble(lastValues.StbltyAss, false, 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomDouble(lastValues.TC, false, 0));
            }


            GlobalSimData.UpdateSpeedKPH(Physic.Data.speedKmh);


            if (reset)
            {
                // On a reset, the gear limit is reloaded from MaxGear.ini for the current car.
                maxGear = Load_MaxGear();
            }

            // The raw gear counts reverse as 0 and neutral as 1, so subtracting 1 gives -1 for
            // reverse, 0 for neutral and 1 for first.
            int localGear = Physic.Data.gear - 1;
            // A gear above the known maximum raises the limit and writes it back to the ini file.
            // Example: with the default of 4, shifting into sixth (raw 7) gives 6, which is saved
            // and published.
            if (localGear > maxGear)
            {
                maxGear = localGear;
                Save_MaxGear(maxGear);
                GlobalSimData.SetMaxGear(maxGear);
            }

            GlobalSimData.UpdateGear(localGear);

            GlobalSimData.UpdateRPM(Physic.Data.rpms, true);

            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(Physic.Data.pitLimiterOn));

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

            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, Physic.Data.brakeTemp_x4.FrontLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, Physic.Data.brakeTemp_x4.FrontRight);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, Physic.Data.brakeTemp_x4.RearLeft);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, Physic.Data.brakeTemp_x4.RearRight);
            //pressureFL
            GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontLeft);
            GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.FrontRight);
            GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearLeft);
            GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, Physic.Data.wheelsPressure_x4.RearRight);

            // Speed is passed in metres per second: 180 km/h / 3.6 = 50.
            GlobalSimData.WheelLockups(Physic.Data.speedKmh / 3.6, Physic.Data.wheelAngularSpeed_x4.FrontLeft, Physic.Data.wheelAngularSpeed_x4.FrontRight, Physic.Data.wheelAngularSpeed_x4.RearLeft, Physic.Data.wheelAngularSpeed_x4.RearRight);

            // The ignition and engine LEDs are inverted, so they light when the ignition is off or
            // the engine has stopped. Convert.ToBoolean on the float aid values is true for any
            // nonzero value.
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Ignition_Off, !Convert.ToBoolean(Physic.Data.ignitionOn));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Engine_Off, !Convert.ToBoolean(Physic.Data.isEngineRunning));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, Convert.ToBoolean(Physic.Data.abs_inAction_New));
            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.TC_Active, Convert.ToBoolean(Physic.Data.tc_inAction_New));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC_Active, Convert.ToBoolean(Physic.Data.tc_inAction_New));
            // Stored last, so a frame that throws partway through is processed again on the next
            // pass.
            Old_Pack_physic = Physic.Data.packetId;
        }

        /// <summary>
        /// Checks the static page for a new car, track or sector count and raises reset when one
        /// changes; it also keeps GlobalSimData's max rpm in step.
        /// </summary>
        private void ProcessPassiv()
        {

            // An empty model string never counts as a car change.
            if (Passive.Data.carModel_char_x33 != "" && Current_Safe_CarName != Passive.Data.carModel_char_x33)
            {
                Current_Safe_CarName = Passive.Data.carModel_char_x33;
                // Display name, brake-bias correction and gear limit all come from ini data keyed
                // by the raw model string. An unknown model falls back to the raw string, a
                // correction of 0 and Load_MaxGear's default.
                if (CarNames.Keys.Contains(Current_Safe_CarName))
                    CarName = CarNames[Current_Safe_CarName];
                else
                    CarName = Passive.Data.carModel_char_x33;

                if (BrakeBias_Add.Keys.Contains(Current_Safe_CarName))
                    Current_BBias_Correction = BrakeBias_Add[Current_Safe_CarName];
                else
                    Current_BBias_Correction = 0;

                maxGear = Load_MaxGear();

                reset = true;
            }

            // The track key is the track name plus "_" and the configuration, unless the
            // configuration is empty or the literal "track config"; any change to the key raises
            // reset.
            String stmpTName = Passive.Data.track_char_x33;
            try
            {
                String stmp = Passive.Data.trackConfiguration_x33_NA;
                if (stmp != "" && stmp != "track config")
                    stmpTName += ("_" + stmp);
            }
            catch
            {

            }

            if (TrackName != stmpTName)
            {
                TrackName = stmpTName;
                reset = true;
            }

            // A sector count below 1 is treated as 1, matching ProcessGrafic's reset block, so
            // this comparison with GlobalSimData does not keep raising resets.
            int stmp_SectorCount = Passive.Data.sectorCount;
            if (stmp_SectorCount <= 0)
                stmp_SectorCount = 1;
            if (GlobalSimData.GetSectorCount() != stmp_SectorCount)
            {
                reset = true;
            }

            // Clear runs here and again in ProcessGrafic's reset block during the same pass.
            if (reset)
                GlobalSimData.Clear(stmp_SectorCount, false);

            // Max rpm is sent only when it differs from the value GlobalSimData already holds.
            if (GlobalSimData.GetMaxRPM() != Passive.Data.maxRpm)
            {
                GlobalSimData.SetMaxRPM(Passive.Data.maxRpm);
            }
        }

        //Max Gear DB
        private void Load_BB_CarModels()
        {
            // Builds the lookup tables from CarModel.ini and BrakeBias.ini under GlobalSimData's
            // car data path. In both files each section is a car class and each key a raw model
            // string; the values are display names in the first file and brake-bias corrections in
            // the second.
            CarNames = new Dictionary<string, string>();
            CarClassNames = new Dictionary<string, string>();

            BrakeBias_Add = new Dictionary<string, double>();
            Current_Safe_CarName = "";
            Current_BBias_Correction = 0;

            IniParser.FileIniDataParser iniDataParser = new FileIniDataParser();
            String cust_Path = GlobalSimData.GetCarDataPath() + "ACC\\";
            String fileCarModel = cust_Path + "CarModel.ini";
            try
            {
                if (File.Exists(fileCarModel))
                {
                    IniData data = iniDataParser.ReadFile(fileCarModel);
                    foreach (IniParser.Model.SectionData Category in data.Sections)
                    {
                        foreach (IniParser.Model.KeyData Car in Category.Keys)
                        {

                            // A model repeated in a later section overwrites the earlier entry, so
                            // the last occurrence wins for both name and class.
                            if (!CarNames.ContainsKey(Car.KeyName))
                            {
                                CarNames.Add(Car.KeyName, Car.Value);
                            }
                            else
                            {
                                CarNames[Car.KeyName] = Car.Value;
                            }

                            if (!CarClassNames.ContainsKey(Car.KeyName))
                            {
                                CarClassNames.Add(Car.KeyName, Category.SectionName);
                            }
                            else
                            {
                                CarClassNames[Car.KeyName] = Category.SectionName;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // A read or parse error is reported, and the tables keep whatever was loaded
                // before it; the brake-bias file is still read.
                ErrorInformer.AddException(e);
            }

            String fileBrakeBias = cust_Path + "BrakeBias.ini";
            try
            {
                if (File.Exists(fileBrakeBias))
                {
                    IniData data = iniDataParser.ReadFile(fileBrakeBias);
                    foreach (IniParser.Model.SectionData Category in data.Sections)
                    {
                        foreach (IniParser.Model.KeyData Car in Category.Keys)
                        {
                            double correction = 0;
                            try
                            {
                                // Parsed with the invariant culture, so "1.5" reads the same on
                                // any locale; values that do not parse are skipped.
                                correction = Convert.ToDouble(Car.Value, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                                continue;
                            }

                            if (!BrakeBias_Add.ContainsKey(Car.KeyName))
                            {
                                BrakeBias_Add.Add(Car.KeyName, correction);
                            }
                            else
                            {
                                BrakeBias_Add[Car.KeyName] = correction;
                            }

                            // BrakeBias.ini also sets the class and, because it is read second,
                            // overrides CarModel.ini for the same model.
                            if (!CarClassNames.ContainsKey(Car.KeyName))
                            {
                                CarClassNames.Add(Car.KeyName, Category.SectionName);
                            }
                            else
                            {
                                CarClassNames[Car.KeyName] = Category.SectionName;
                            }
                        }

                    }

                }
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }

        /// <summary>
        /// Looks up the gear limit in MaxGear.ini as [class] model=gear. It falls back to 4 when
        /// the file, section or key is missing or the value does not parse. Models without a known
        /// class use the "Unknown" section, the same one Save_MaxGear writes to.
        /// </summary>
        private int Load_MaxGear()
        {
            IniParser.FileIniDataParser iniDataParser = new FileIniDataParser();
            String cust_Path = GlobalSimData.GetCarDataPath() + "ACC\\";
            String fileName = cust_Path + "MaxGear.ini";
            int vDefMaxGear = 4;
            if (File.Exists(fileName))
            {
                // A read error here is not caught locally; inside the loop it ends up in the
                // constructor's catch, and that pass is skipped.
                IniData data = iniDataParser.ReadFile(fileName);
                String cClassName;
                if (CarClassNames.ContainsKey(Current_Safe_CarName))
                    cClassName = CarClassNames[Current_Safe_CarName];
                else
                    cClassName = "Unknown";

                if (data.Sections.ContainsSection(cClassName))
                {
                    IniParser.Model.KeyDataCollection cClass = data.Sections[cClassName];
                    if (cClass.ContainsKey(Current_Safe_CarName))
                    {
                        try
                        {
                            vDefMaxGear = (Convert.ToInt32(cClass[Current_Safe_CarName], CultureInfo.InvariantCulture));
                        }
                        catch
                        {
                            vDefMaxGear = 4;//Failsave
                        }
                    }
                }
            }
            return vDefMaxGear;
        }

        /// <summary>
        /// Writes the gear limit for the current car into MaxGear.ini, creating the folder and file
        /// when they are missing; it returns without writing if the folder cannot be created.
        /// </summary>
        private void Save_MaxGear(int mGear)
        {
            IniParser.FileIniDataParser iniDataParser = new FileIniDataParser();
            String cust_Path = GlobalSimData.GetCarDataPath() + "ACC\\";
            String FileName = cust_Path + "MaxGear.ini";
            IniData data;
            if (File.Exists(FileName))
            {
                data = iniDataParser.ReadFile(FileName);
            }
            else
            {
                //Create file 
                if (!Directory.Exists(cust_Path))
                {
                    try
                    {
                        Directory.CreateDirectory(cust_Path);
                    }
                    catch
                    {
                        return;
                    }
                }

                if (!Directory.Exists(cust_Path))
                    return;

                data = new IniData();
            }

            String cClassName;
            if (CarClassNames.ContainsKey(Current_Safe_CarName))
                cClassName = CarClassNames[Current_Safe_CarName];
            else
                cClassName = "Unknown";


            if (!data.Sections.ContainsSection(cClassName))
            {
                data.Sections.AddSection(cClassName);
            }

            // Replaces any existing value for the model in its class section, then rewrites the
            // whole file.
            data.Sections[cClassName][Current_Safe_CarName] = mGear.ToString();

            iniDataParser.WriteFile(FileName, data);
        }



        //UDP
        private ConfigACC GetACCConfig()
        {
            String myPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!myPath.EndsWith("\\"))
                myPath += "\\";
            myPath += @"Assetto Corsa Competizione\Config\";
            String filename = myPath + "broadcasting.json";

            if (!File.Exists(filename))
                return null;

            ConfigACC config = new ConfigACC();
            char[] charsToTrim = new char[1] { '\"' };

            foreach (string line in File.ReadAllLines(filename, Encoding.Unicode))
            {
                int index = line.IndexOf(":");

                if (index > 0 && index < line.Length)
                {
                    String val = line.Substring(index + 1);
                    int index2 = val.IndexOf(",");
                    if (index2 > 0 && index2 < val.Length)
                        val = val.Substring(0, index2);
                    val = val.Trim();
                    val = val.Trim(charsToTrim);
                    if (line.Contains("updListenerPort"))
                    {

                        try
                        {
                            config.Port = Convert.ToInt32(val);
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    else if (line.Contains("connectionPassword"))
                        config.passWord = val;
                    else if (line.Contains("commandPassword"))
                        config.commandPW = val;
                }
            }

            if (config.passWord == null || config.Port == 0)
                return null;

            return config;
        }

        //Recording
        private void PhysX_GFX_2_File()
        {
            // Recording format: each record is a 4-byte length followed by that many bytes. The
            // static file gets one 820-byte record; the frames file gets one physics record (800)
            // and one graphics record (1588) per frame, appended in that order.
            if (!Directory.Exists(RecordFolder))
            {
                Directory.CreateDirectory(RecordFolder);
            }

            // Static data is written only once per instance, guarded by isWrittenStatic.
            if (!isWrittenStatic)
            {
                byte[] buff = Passive.ReadFile_2_Buffer(820);
                using (FileStream stream = File.Open(RecordFolder + datestring_Rec + "_static.bin", FileMode.Append))
                {
                    using (var bw = new BinaryWriter(stream as Stream))
                    {
                        bw.Write(buff.Length);
                        bw.Write(buff);
                    }

                    isWrittenStatic = true;
                }

            }

            // Frames are written at most once every 10 ms of tick count. If either read returns
            // null, the Length access throws and that pass is dropped in the loop's catch.
            if (RecordTicks < Environment.TickCount)
            {
                byte[] buffPhysX = Physic.ReadFile_2_Buffer_New(800);
                byte[] buffGFX = Grafic.ReadFile_2_Buffer_New(1588);

                using (FileStream stream = File.Open(RecordFolder + datestring_Rec + "_PhysX_GFX.bin", FileMode.Append))
                {
                    using (var bw = new BinaryWriter(stream as Stream))
                    {
                        bw.Write(buffPhysX.Length);
                        bw.Write(buffPhysX);

                        bw.Write(buffGFX.Length);
                        bw.Write(buffGFX);
                    }

                    RecordTicks = Environment.TickCount + 10;
                }
            }
        }

        /// <summary>
        /// Plays back files in the recording format. It loads the static record once, then on each
        /// call reads one physics and graphics pair from OffsetPlayback and decodes it through the
        /// normal CastData methods. Returns false once the offset reaches the end of the file.
        /// </summary>
        private bool PhysX_GFX_Read()
        {
            if (!isWrittenStatic)
            {
                using (FileStream stream = File.Open(PlaybackStaticFile, FileMode.Open))
                {
                    byte[] BufferPlaybackStatic = new byte[0];
                    using (var reader = new BinaryReader(stream as Stream))
                    {
                        int length = reader.ReadInt32();
                        BufferPlaybackStatic = reader.ReadBytes(length);
                    }

                    if (BufferPlaybackStatic != null)
                    {
                        // isOpen is set by hand because CastData refuses to decode while it is
                        // false, and no page is mapped during playback.
                        Passive.isOpen = true;
                        Passive.CastData(BufferPlaybackStatic);
                        isWrittenStatic = true;
                    }


                }
            }

            byte[] BufferPlaybackPhysX = null;
            byte[] BufferPlaybackGFX = null;
            using (FileStream stream = File.Open(PlaybackPhsXGfxFile, FileMode.Open))
            {
                using (var reader = new BinaryReader(stream as Stream))
                {
                    // At the end of the file no new pair is decoded, so the loop keeps its old
                    // data and the Process methods see unchanged packet ids.
                    if (OffsetPlayback >= reader.BaseStream.Length)
                    {
                        return false;
                    }

                    reader.BaseStream.Position = OffsetPlayback;
                    int length = reader.ReadInt32();
                    BufferPlaybackPhysX = reader.ReadBytes(length);

                    int length2 = reader.ReadInt32();
                    BufferPlaybackGFX = reader.ReadBytes(length2);

                    // The reader's position after both records becomes the start of the next pair.
                    OffsetPlayback = reader.BaseStream.Position;
                }
            }

            if (BufferPlaybackPhysX != null && BufferPlaybackGFX != null)
            {
                Physic.isOpen = true;
                Physic.CastData(BufferPlaybackPhysX);
                Grafic.isOpen = true;
                Grafic.CastData(BufferPlaybackGFX);
                // The next pair is due 20 ms later; until then the loop only yields.
                RecordTicks = Environment.TickCount + 20;

                if (isWrittenStatic)
                    return true;
            }

            return false;
        }
    }
}
