/*
 * Reads the simulator's shared-memory telemetry and its YAML session-info text, and pushes the
 * derived values into GlobalSimData: pedals, setup values, temperatures, flags, LEDs, laps,
 * sectors and positions. The constructor owns the whole lifetime. It loops until the sim process
 * is gone, reopens the map through Startup and Reset when needed, and calls ProcessData on each
 * pass. ProcessData reparses the YAML through Update_WeekendInfo only when the header's
 * session-info counter changes, and runs the per-car timing block only once per new telemetry
 * tick. Lookups by name go through VarHeaders, which GetVarHeaders builds from the map's header
 * table, and GetData reads each value at the latest buffer offset plus the variable's offset.
 * Optional recording copies raw map bytes and YAML snapshots to disk, and Replay_MMF writes such a
 * recording back into a map of the same name so the same reading path consumes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO.MemoryMappedFiles;
using System.IO;
using System.Threading;
using System.Text;
using System.Globalization;
using YamlDotNet.RepresentationModel;
using IniParser;
using QuavaVex.Services;
using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// All work happens inside the constructor, which blocks the calling thread until
    /// SimConnect.SimRunning reports the process gone; the fields below carry state from one loop
    /// pass to the next and are cleared selectively by Reset.
    /// </summary>
    public class iRace
    {
        #region iRacing structs   
        /// <summary>
        /// Values are cast directly from the integers in the CarIdxTrackSurface array, so their
        /// numbers must match that source: NotInWorld is -1 and the rest count up from 0.
        /// Comparisons such as "&gt; NotInWorld" rely on this order.
        /// </summary>
        private enum TrackLocation
        {
            NotInWorld = -1,
            OffTrack,
            InPitStall,
            AproachingPits,
            OnTrack
        }
        /// <summary>
        /// Cast straight from the CarLeftRight integer. ProcessData lights the left LED for Left
        /// and twoCarsLeft, the right LED for Right and twoCarsRight, both for LeftRight, and
        /// neither for Off or Clear.
        /// </summary>
        private enum irsdk_CarLeftRight
        {
            Off = 0,    //irsdk_CarLeftRight_off,
            Clear,      //irsdk_CarLeftRight_clear,        // no cars around us.
            Left,       //irsdk_CarLeftRight_carLeft,      // there is a car to our left.
            Right,      //irsdk_CarLeftRight_carRight,     // there is a car to our right.
            LeftRight,  //irsdk_CarLeftRight_carLeftRight,  // there are cars on each side.
            twoCarsLeft,//irsdk_CarLeftRight_carLR2L,       // there are two cars to our left.
            twoCarsRight//irsdk_CarLeftRight_carLR2R,       // there are two cars to our right.
        };
        /// <summary>
        /// Type tag stored in ValObject; it mirrors CVarHeader.VarType except that the char type
        /// becomes irString, because char data is read as one whole string rather than an array.
        /// </summary>
        enum irVarType
        {
            irString = 0,
            irBool,
            irInt,
            irBitField,
            irFloat,
            irDouble
        }
        /// <summary>
        /// Chosen each time the session info changes: RacePos for a session typed "Race", LapsToAvg
        /// when SessionNumLapsToAvg is non-zero, and Best_Lap otherwise. It decides which
        /// GlobalSimData position and gap routines run.
        /// </summary>
        private enum scoringType
        {
            Best_Lap = 0,
            LapsToAvg = 1,
            RacePos = 2
        }
        /// <summary>
        /// Cast from the SessionState variable, so the numbers must match the sim's values. The
        /// order matters too: ProcessData tests S_state &lt; Racing for the pre-race grid order and
        /// S_state &gt; Racing (Checkered, CoolDown) to mark cars finished, and Invalid makes the
        /// main loop reopen the map.
        /// </summary>
        private enum SessionState
        {
            Invalid = 0,
            GetInCar = 1,
            Warmup = 2,
            ParadeLaps = 3,
            Racing = 4,
            Checkered = 5,
            CoolDown = 6
        }
        /// <summary>
        /// Bit mask read from the EngineWarnings variable; ProcessData turns PitSpeedLimiter and
        /// WaterTempWarning into LED states.
        /// </summary>
        [Flags]
        private enum EngineWarnings : uint
        {
            None = 0x00,
            WaterTempWarning = 0x01,
            FuelPressureWarning = 0x02,
            OilPressureWarning = 0x04,
            EngineStalled = 0x08,
            PitSpeedLimiter = 0x10,
            RevLimiterActive = 0x20
        }
        private enum PitCommandMode
        {
            Clear = 0,
            Windshield = 1,
            Fuel = 2,
            LeftFront = 3,
            RightFront = 4,
            LeftRear = 5,
            RightRear = 6,
            ClearTires = 7,
            FastRepair = 8
        }
        [Flags]
        private enum PitServiceFlags : uint
        {
            FL_TireChange = 0x01,
            FR_TireChange = 0x02,
            RL_TireChange = 0x04,
            RR_TireChange = 0x08,
            FuelFill = 0x10,
            WindshieldTearoff = 0x20,
            FastRepair = 0x40
        }
        /// <summary>
        /// Bit mask read from the SessionFlags variable. ProcessData maps yellow, yellowWaving,
        /// blue, red, black or disqualify, green, white and checkered onto FIA flag entries,
        /// setting or clearing each one on every processed tick.
        /// </summary>
        [Flags]
        private enum SessionFlags : uint
        {
            checkered = 0x00000001,
            white = 0x00000002,
            green = 0x00000004,
            yellow = 0x00000008,
            red = 0x00000010,
            blue = 0x00000020,
            debris = 0x00000040,
            crossed = 0x00000080,
            yellowWaving = 0x00000100,
            oneLapToGreen = 0x00000200,
            greenHeld = 0x00000400,
            tenToGo = 0x00000800,
            fiveToGo = 0x00001000,
            randomWaving = 0x00002000,
            caution = 0x00004000,
            cautionWaving = 0x00008000,
            black = 0x00010000,
            disqualify = 0x00020000,
            servicible = 0x00040000,
            furled = 0x00080000,
            repair = 0x00100000,
            startHidden = 0x10000000,
            startReady = 0x20000000,
            startSet = 0x40000000,
            startGo = 0x80000000
        }
        /// <summary>
        /// One value parsed from a YAML scalar by Yaml_to_Dictionary. Val is a double when the
        /// text, or its part before the last space, parses as a number, and the raw string
        /// otherwise; Unit holds the text after that space only when a number was found.
        /// </summary>
        public struct InfoObj
        {
            public object Val;
            public object Unit;
        }
        /// <summary>
        /// Temporary holder for one SplitTimeInfo entry before it is copied into the Sectors array
        /// at index SectorNum.
        /// </summary>
        private struct sector
        {
            public int SectorNum;
            public double SectorStartPct;
        }
        #endregion

        #region Global Variables
        /// <summary>
        /// Keyed by car index and filled from DriverInfo in Update_WeekendInfo; pace cars are left
        /// out when an entry would first be created. CalculatedData holds per-car lap bookkeeping
        /// between passes. Reset clears the whole dictionary.
        /// </summary>
        private Dictionary<int, OtherCar_New> AllCarsDictionary = new Dictionary<int, OtherCar_New>();
        /// <summary>
        /// Rebuilt on every pass from cars that are finished, or placed by the qualifying grid, and
        /// passed to UpdatePositionsRaceStyle; it stays null when no car qualifies for a fixed
        /// position.
        /// </summary>
        private Dictionary<int, int> absolutPosDict; // this will get defined quali only
        /// <summary>
        /// Built from the previous session's ResultsPositions when that session is named QUALIFY.
        /// Reset sets it to null, and so does any session that is not scored by race position.
        /// </summary>
        private Dictionary<int, int> qualyAbsolutPosDict; // this will get defined race breifing and race only
        /// <summary>
        /// Last snapshot seen for each watched adjustment variable; CheckLastValDict compares the
        /// new reading against it to tell a first reading from a change.
        /// </summary>
        private Dictionary<KeyShort, ValObject> lastValDict = new Dictionary<KeyShort, ValObject>();
        /// <summary>
        /// Maps each watched KeyShort to its telemetry variable name; filled once in the
        /// constructor and walked by CheckLastValDict on every processed tick.
        /// </summary>
        private Dictionary<KeyShort, string> valNamesDict = new Dictionary<KeyShort, string>();

        // E wear stuff
        private double K_used;
        /// <summary>
        /// Fraction of the lap's deployment budget already used, read from EnergyMGU_KLapDeployPct;
        /// together with K_used it gives K_Max.
        /// </summary>
        private double K_percent;
        /// <summary>
        /// Estimated per-lap total, K_used / K_percent. It keeps its previous value on passes where
        /// either input is zero, and is zeroed when the inputs are missing.
        /// </summary>
        private double K_Max;
        private double E_LapUsed_Percent;
        private double E_LapLeft_Percent;
        private double E_LapUsed;
        private double E_LapLeft;
        private double Kers;

        private bool Push2Pass_Active;
        private int Push2Pass_Count;
        /// <summary>
        /// Captured from the view in Startup; -1 until the first successful open.
        /// </summary>
        private long capacity = -1;
        private long offset = -1;
        /// <summary>
        /// Guards Reset so it clears state once. ProcessData sets it back to false only after a
        /// complete session-level update, so several reset triggers before then do not clear twice.
        /// </summary>
        private bool isReset;
        /// <summary>
        /// Set at the end of a ProcessData pass that handled a new tick. The constructor loop then
        /// marks the connection live, raises OnSimDataUpdated and clears it again.
        /// </summary>
        private bool refreshLCD = false;

        private string CarName = "";
        private string CarClass;
        private string TrackName = "";
        private string Session;
        private int TrackID;
        /// <summary>
        /// Track length from TrackLength times 1000, so "3.52 km" gives 3520. It feeds the default
        /// sector times in Reset and the per-car speed plausibility check.
        /// </summary>
        private double TrackSize;
        private bool Unlimited_Time;
        private bool Unlimited_Laps;
        /// <summary>
        /// 0 when SessionLaps is "unlimited"; Unlimited_Laps then disables the finish-by-lap-count
        /// check.
        /// </summary>
        private int lapsTotal;
        /// <summary>
        /// Shift point derived after a reset from the player's shift-light and red-line values.
        /// </summary>
        private double OSP_RPM;
        /// <summary>
        /// Index of the player's car in every CarIdx array, read from PlayerCarIdx on each pass.
        /// </summary>
        private int MyCar_idx;
        private int Player_IncidentCount;
        /// <summary>
        /// -1 when the IncidentLimit option is "unlimited"; the incident display then shows "--"
        /// for the limit.
        /// </summary>
        private int incidentLimit = -1;
        /// <summary>
        /// Mean iRating of cars with a positive rating, recomputed on each session-level update.
        /// </summary>
        private int strengthOfField;

        private int CarID;
        private int CarClassID;

        private Sim_ID simID = Sim_ID.iRace;
        private InfoObj OBj;

        private scoringType ScoringType;

        private int N_LapsToAvg;
        private int SessionNum;
        private int SessionUniqueID;
        private int oldSessionNum = 0;
        /// <summary>
        /// Starts at -1 so the first parsed SessionID always differs and triggers the new-event
        /// path.
        /// </summary>
        private int SessionID = -1;
        private int SubSessionID = -1;

        private bool Finished;

        /// <summary>
        /// SessionTime of the previous processed frame; it detects clock restarts and computes
        /// UpdateDelta.
        /// </summary>
        private double oldElapsed;

        private double TimeLeft;
        private double Elapsedtime;
        /// <summary>
        /// Seconds between this and the previous processed SessionTime. Lap starts and ends are
        /// placed midway between the two samples, at Elapsedtime - UpdateDelta / 2.
        /// </summary>
        private double UpdateDelta;
        /// <summary>
        /// Session time of the Warmup to Racing transition, used as every car's first lap start.
        /// </summary>
        private double RaceStartET;

        /// <summary>
        /// Last plausible position sample per car index. There are 64 slots, so car indices taken
        /// from the telemetry arrays must stay below 64. A slot stays null until that car is first
        /// seen in the world.
        /// </summary>
        private testCarData[] lastValidCarData = new testCarData[64];

        /// <summary>
        /// Session-info tick of the YAML being processed. It names the recorded or replayed
        /// "&lt;UpdateNum&gt;.yaml" file, so ProcessData assigns it before calling
        /// Update_WeekendInfo.
        /// </summary>
        private int UpdateNum;
        /// <summary>
        /// -1 makes the next ProcessData pass treat the session info as new and load it.
        /// </summary>
        private int last_SessInfo_Update = -1;
        /// <summary>
        /// Tick count of the last telemetry frame processed; a pass that sees the same tick returns
        /// before the timing block.
        /// </summary>
        private int oldOffsetLatest = -1;

        /// <summary>
        /// State from the previous processed tick, kept so the Warmup to Racing transition can be
        /// detected.
        /// </summary>
        private SessionState oldSessionState;
        // Stuff to get data
        private int Last_State;

        // Stuff to replay data
        private Replay_MMF ReplayMMF;
        /// <summary>
        /// When true, the constructor opens Replay_MMF, and Update_WeekendInfo reads YAML files
        /// from ReplayFolder instead of the map.
        /// </summary>
        private bool ReplayMode;

        // Stuff to record data
        private bool Recording;
        /// <summary>
        /// Target recording rate. It is written into the recording header and lowered to the sim's
        /// TickRate when that is smaller.
        /// </summary>
        private int FPS = 20;
        /// <summary>
        /// Sim ticks per recorded frame, computed from TickRate / FPS before the header is written.
        /// </summary>
        private int RecTickRatio = 1;
        /// <summary>
        /// Root folder from the recording config, ending in a backslash; empty when recording is
        /// off.
        /// </summary>
        private string RecordMainFolder = "";
        /// <summary>
        /// Folder for the current event,
        /// &lt;RecordMainFolder&gt;&lt;datestring&gt;\&lt;SessionID&gt;_&lt;SubSessionID&gt;\, set
        /// by CreateRecSIDFolder.
        /// </summary>
        private string RecordFolder = "";
        /// <summary>
        /// Folder holding a recording to replay; YAML files are read from it by tick number.
        /// </summary>
        private string ReplayFolder = "";
        /// <summary>
        /// Byte position in VarBuffer.bin at which replay starts, like the *_Offset values written
        /// to Offset.txt; 0 starts right after the file header.
        /// </summary>
        private int ReplayOffset = 0;
        /// <summary>
        /// False until VarHeader.bin and the VarBuffer.bin header have been written into the
        /// current folder; CreateRecSIDFolder clears it for a newly created folder.
        /// </summary>
        private bool isWrittenRecHeader = false;
        /// <summary>
        /// False until Offset.txt has a marker for the current session number; a session number
        /// change clears it.
        /// </summary>
        private bool isWrittenSessionNumOffset = false;
        /// <summary>
        /// Tick of the last recorded frame, compared with the processed tick to space recordings by
        /// RecTickRatio.
        /// </summary>
        private int RecordTicks = 0;

        /// <summary>
        /// Timestamp text used as the per-run folder name under RecordMainFolder;
        /// GetRecordingConfig refreshes it.
        /// </summary>
        string datestring = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");
        private FileIniDataParser parser = new FileIniDataParser();
        /// <summary>
        /// Created from the empty culture name, which yields the invariant culture, so YAML
        /// decimals parse with "." whatever the machine's regional settings are.
        /// </summary>
        private CultureInfo CultInfo = CultureInfo.CreateSpecificCulture("");

        /// <summary>
        /// These three are replaced with fresh instances on every Update_WeekendInfo call, so
        /// readers only ever see data from the latest YAML.
        /// </summary>
        private iR_Weekend_Info Weekend_Info = new iR_Weekend_Info();
        private Player_CarInfo PlayerCarInfo = new Player_CarInfo();
        private iR_Curr_Session_Info Curr_Session_Info = new iR_Curr_Session_Info();
        private SessionState S_state;
        /// <summary>
        /// Start fraction of each sector, indexed by sector number, for example [0, 0.33, 0.66]. It
        /// stays empty until SplitTimeInfo has been parsed.
        /// </summary>
        private double[] Sectors = new double[0];
        /// <summary>
        /// Time of the last pass that produced fresh data; CheckPaused compares it with
        /// GlobalData.pauseTimeOut.
        /// </summary>
        private DateTime lastReceivedDate;

        /// <summary>
        /// Ensure the open-failure report and the time-to-open message are each logged once;
        /// timeAtExceptionLog marks the first connection attempt.
        /// </summary>
        public bool loggedExceptionOnTryOpen;
        public bool loggedTimeToFindMemoryMappedFile;
        public DateTime timeAtExceptionLog = DateTime.MinValue;

        #endregion
        #region Manage file

        /// <summary>
        /// Reads iRaceRecord.ini from the user data folder. Recording is enabled only when Record
        /// parses as true and both Drive and MainFolder are non-empty; a missing file, a missing
        /// Config section or an unparsable Record value leaves it off. The result is stored in
        /// Recording and returned.
        /// </summary>
        private bool GetRecordingConfig()
        {
            string filepath = SoftwareUpdateService.GetWinUserDataPath()+"iRaceRecord.ini";
            string drive = "";
            string MainFolder = "";
            bool isRecording = false;

            if (File.Exists(filepath))
            {
                IniParser.Model.IniData data = parser.ReadFile(filepath);
                
                if(data.Sections.ContainsSection("Config")){
                    if (data["Config"].ContainsKey("Drive"))
                       drive = data["Config"]["Drive"];
                    if (data["Config"].ContainsKey("MainFolder"))
                        MainFolder = data["Config"]["MainFolder"];
                    if (data["Config"].ContainsKey("Record")){
                        try{
                           // Convert.ToBoolean accepts only true or false text, in any letter
                           // case; anything else throws and is swallowed, leaving recording off.
                           isRecording = Convert.ToBoolean(data["Config"]["Record"]);
                        }
                        catch{}
                    }

                    if (data["Config"].ContainsKey("FPS")){
                        try{
                            Convert.ToInt16(data["Config"]["FPS"]);
                        }
                        catch{}
                    }
                }
            }
            // Builds the root path from the drive letter and folder, so "D" and "Races" give
            // D:\Races\. Failure to create it turns recording off instead of throwing into the
            // constructor.
            if (isRecording && drive != "" && MainFolder != "")
            {
                try
                {
                    string rootFolder = drive + ":\\" + MainFolder + "\\";
                    if (!Directory.Exists(rootFolder))
                    {
                        Directory.CreateDirectory(rootFolder);
                    }
                    RecordMainFolder = rootFolder;
                }
                catch
                {
                    RecordMainFolder = "";
                    isRecording = false;
                }
            }

            
            // Each config read takes a fresh timestamp, so each run records into its own folder.
            datestring = DateTime.Now.ToString("yyyy-MM-dd_[HH-mm-ss]");
            Recording = isRecording;

            return Recording;
        }

        /// <summary>
        /// Creates
        /// &lt;RecordMainFolder&gt;&lt;datestring&gt;\&lt;SessionID&gt;_&lt;SubSessionID&gt;\ and
        /// points RecordFolder at it, so IDs 123 and 456 give the folder "123_456". Any directory
        /// failure turns recording off. It is called when the session IDs change or when the
        /// session info starts over.
        /// </summary>
        private void CreateRecSIDFolder()
        {

            if (!Recording) return;

            string folderName = SessionID.ToString() + "_" + SubSessionID.ToString();
            string dirPath = RecordMainFolder + datestring + "\\";

            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Directory.CreateDirectory(dirPath);
                }
                catch
                {
                    Recording = false;
                    return;
                }
            }

            // Both IDs at zero, which is also what missing IDs read as, use an "Offline_" name
            // with a numeric suffix instead of "0_0".
            if ((SessionID == 0) & (SubSessionID == 0))
            {
                int x = 0;
                folderName =  "Offline_" + x.ToString();
                while (Directory.Exists(folderName))
                {
                    x++;
                    folderName = "Offline_" + x.ToString();
                }
            }

            RecordFolder = dirPath + folderName + "\\";

            // Only a newly created folder resets the header flags, so the next mmf_Safe_Var_Buffer
            // call writes VarHeader.bin and the VarBuffer.bin header into it. Reusing an existing
            // folder appends to the files already there.
            if (!Directory.Exists(RecordFolder))
            {
                try
                {
                    Directory.CreateDirectory(RecordFolder);
                    isWrittenRecHeader = false;
                    isWrittenSessionNumOffset = false;
                }
                catch
                {
                    Recording = false;
                }
            }
        }

        /// <summary>
        /// Saves the raw YAML as "&lt;UpdateNum&gt;.yaml" in RecordFolder while recording. Write
        /// errors are swallowed, so a disk problem does not stop data processing.
        /// </summary>
        private void Write_SessionInfo_Yaml(string DataString, int Num)
        {
            if (!Recording) return;
            try
            {
                File.WriteAllText(RecordFolder + UpdateNum.ToString() + ".yaml", DataString);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Appends one frame of the live map to the recording. Once per folder, VarHeader.bin gets
        /// the variable-header offset and table. Once per session number, Offset.txt gets the
        /// current VarBuffer.bin length and the current UpdateNum. VarBuffer.bin gets the map
        /// capacity (long) and FPS (int) once, then for each frame the byte count and bytes from
        /// offset 0 up to SessionInfoOffset, the latest buffer offset, and the buffer's byte count
        /// and bytes. Replay_MMF reads them back in this order.
        /// </summary>
        private void mmf_Safe_Var_Buffer()
        {
            if (!IsInitialized) return;
            if (Header == null) return;
            if (FileMapView == null) return;
            // Skips the frame when the latest buffer would reach the end of the view or beyond it.
            if (FileMapView.Capacity <= Header.Buffer+Header.BufferLength) return;

            if (!isWrittenRecHeader)
            {
                // Starting with session info!!
                byte[] VarHeaderData = new byte[Header.VarCount * VarHeaderSize];
                FileMapView.ReadArray<byte>(Header.VarHeaderOffset, VarHeaderData, 0, VarHeaderData.Length);
                using (var fs = File.Open(RecordFolder + "VarHeader.bin", FileMode.Append))
                using (var binWriter = new BinaryWriter(fs))
                {
                    binWriter.Write(Header.VarHeaderOffset);
                    binWriter.Write(VarHeaderData);
                }
            }

            if (!isWrittenSessionNumOffset)
            {
                // The current size of VarBuffer.bin is the byte position where this session's
                // frames begin, which a replay can pass as StartAtOffset.
                long offset = 0;
                if (File.Exists(RecordFolder + "VarBuffer.bin"))
                {
                    var info = new FileInfo(RecordFolder + "VarBuffer.bin");
                    offset = info.Length;
                }
                using (StreamWriter sw = File.AppendText(RecordFolder + "Offset.txt"))
                {
                    sw.WriteLine(SessionNum.ToString() + "_Offset = " + (offset).ToString());
                    sw.WriteLine(SessionNum.ToString() + "_UpdateNum = " + UpdateNum.ToString());
                }
                isWrittenSessionNumOffset = true;
            }

            // ReadArray returns how many bytes it actually copied, and those counts are what get
            // written as the record's length fields.
            byte[] SessionInfoData = new byte[Header.SessionInfoOffset];
            int SessionInfoCount = FileMapView.ReadArray<byte>(0, SessionInfoData, 0, SessionInfoData.Length);
            byte[] VarBufferData = new byte[Header.BufferLength];
            int VarBufferCount = FileMapView.ReadArray<byte>(Header.Buffer, VarBufferData, 0, VarBufferData.Length);
            using (var fs = File.Open(RecordFolder + "VarBuffer.bin", FileMode.Append))
            using (var binWriter = new BinaryWriter(fs))
            {
                // The file header goes first in a fresh VarBuffer.bin; Replay_MMF.Open reads these
                // 8 + 4 bytes before the first frame record.
                if (!isWrittenRecHeader){
                    binWriter.Write(FileMapView.Capacity);
                    binWriter.Write(FPS);
                    isWrittenRecHeader = true;
                }
                binWriter.Write(SessionInfoCount);
                binWriter.Write(SessionInfoData);
                binWriter.Write(Header.Buffer);
                binWriter.Write(VarBufferCount);
                binWriter.Write(VarBufferData);
            }
        }
        /// <summary>
        /// Plays a recording back by creating or opening a memory-mapped file under the live map's
        /// name and copying recorded frames into it at the recorded rate, so Startup and GetData
        /// read the replay the same way they read the sim. Open must succeed before UpdateMMF does
        /// anything. Reaching the end of VarBuffer.bin, or any read error inside UpdateMMF's try
        /// block, closes the map.
        /// </summary>
        private class Replay_MMF
        {
            public bool isOpen = false;
            /// <summary>
            /// Same name as Defines.MemMapFileName, so the main reader's OpenExisting finds this
            /// map.
            /// </summary>
            private string smName = "Local\\IRSDKMemMapFileName";
            private long LastTicks = 0;
            private int ReplayFPS;
            private string BinFileName;
            /// <summary>
            /// Byte position of the next frame record in VarBuffer.bin; it advances only after a
            /// whole frame has been copied.
            /// </summary>
            private long BinPos;
            private long smSize;
            private MemoryMappedFile mmf;
            private MemoryMappedViewAccessor accessor;
            private MemoryMappedViewStream ViewStr;
            /// <summary>
            /// Reads the 8-byte capacity and 4-byte FPS header from VarBuffer.bin, then starts at
            /// StartAtOffset when it is positive and right after the header otherwise. A capacity
            /// of zero or less leaves the player closed. After creating the map it loads the
            /// variable headers and pushes the first frame without waiting for the rate limit.
            /// </summary>
            public void Open(string Folder, int StartAtOffset = 0)
            {
                string fileVarBuffer = Folder + "VarBuffer.bin";
                try
                {
                    using (FileStream fs = File.Open(fileVarBuffer, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] smSizeArray = new byte[8];
                        fs.Position = 0; 
                        fs.Read(smSizeArray, 0, smSizeArray.Length);

                        smSize = BitConverter.ToInt64(smSizeArray, 0);
                        byte[] FPSArray = new byte[4];
                        fs.Read(FPSArray, 0, FPSArray.Length);
                        ReplayFPS = BitConverter.ToInt32(FPSArray, 0);

                        // StartAtOffset is a raw byte position in VarBuffer.bin, such as a value
                        // from an _Offset line in Offset.txt; it must land on the start of a frame
                        // record.
                        if (StartAtOffset > 0) {
                            BinPos = StartAtOffset; 
                        } else { 
                            BinPos = fs.Position; 
                        }
                    }

                    if (smSize <= 0)
                    {
                        BinPos = 0;
                        isOpen = false;
                        return;
                    }

                    mmf = MemoryMappedFile.CreateOrOpen(smName, smSize);
                    accessor = mmf.CreateViewAccessor();
                    ViewStr = mmf.CreateViewStream();

                    // isOpen must be true before these calls, because both initialize_VarBuffer
                    // and UpdateMMF return at once when it is false.
                    BinFileName = fileVarBuffer;
                    isOpen = true;
                    initialize_VarBuffer(Folder);
                    UpdateMMF(true);
                }
                catch
                {
                    isOpen = false;
                }
            }

            /// <summary>
            /// Marks the player closed before disposing, so later UpdateMMF calls and the main
            /// loop's isOpen check stop using the map.
            /// </summary>
            public void CloseMMF()
            {
                isOpen = false;
                ViewStr.Dispose();
                accessor.Dispose();
                mmf.Dispose();
            }

            /// <summary>
            /// Reads VarHeader.bin as one 4-byte offset followed by the header table, and writes
            /// the table back into the map at that offset. Everything after the first int is
            /// treated as one block. Errors are ignored, which leaves the table area untouched.
            /// </summary>
            private void initialize_VarBuffer(string Folder)
            {
                if (!isOpen) return;
                string fileVarBuffer = Folder + "VarHeader.bin";
                try
                {
                    using (FileStream fs = File.Open(fileVarBuffer, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] NUMarray = new byte[4];
                        fs.Position = 0;
                        fs.Read(NUMarray, 0, NUMarray.Length);

                        int varOffset = BitConverter.ToInt32(NUMarray, 0);
                        byte[] readDataArray = new byte[fs.Length - fs.Position];
                        fs.Read(readDataArray, 0, readDataArray.Length);

                        accessor.WriteArray<byte>(varOffset, readDataArray, 0, readDataArray.Length);
                    }
                }
                catch { }
            }
            /// <summary>
            /// Writes the next recorded frame into the map at most ReplayFPS times per second
            /// unless ignoreTicks is set; with ReplayFPS 20 the minimum gap is TicksPerSecond / 20
            /// = 500000 ticks, which is 50 ms. A frame is copied only when both byte blocks read
            /// completely, the buffer offset is not below the info block length, and offset plus
            /// length fit within smSize. Otherwise BinPos stays where it was and the same frame is
            /// tried again on the next call.
            /// </summary>
            public void UpdateMMF(bool ignoreTicks = false)
            {
                if (!isOpen) return;

                if (!ignoreTicks)
                {
                    if ((DateTime.Now.Ticks - LastTicks) < (TimeSpan.TicksPerSecond / ReplayFPS)) return;
                }
                try
                {
                    using (FileStream fs = File.Open(BinFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] SizeArray = new byte[4];                     
                        fs.Position = BinPos;
                        fs.Read(SizeArray, 0, SizeArray.Length);
                        
                        // The record layout matches mmf_Safe_Var_Buffer: info length and bytes,
                        // buffer offset (named BufLen here), then buffer length and bytes.
                        int infoLen = BitConverter.ToInt32(SizeArray, 0);
                        byte[] writeInfoToMMF = new byte[infoLen];
                        if (fs.Read(writeInfoToMMF, 0, writeInfoToMMF.Length) != infoLen) return;

                        fs.Read(SizeArray, 0, SizeArray.Length);
                        int BufLen = BitConverter.ToInt32(SizeArray, 0);

                        fs.Read(SizeArray, 0, SizeArray.Length);
                        int BufferLen = BitConverter.ToInt32(SizeArray, 0);
                        byte[] writeToMMF = new byte[BufferLen];
                        int sz2 = fs.Read(writeToMMF, 0, writeToMMF.Length);
                        if (sz2 != BufferLen) return;

                        // A buffer offset below the info length would start inside the block that
                        // is written at offset 0.
                        if (BufLen < infoLen) return;
                        if ((BufLen + BufferLen) > smSize) return;

                        // The info block goes back to offset 0 and the buffer to its recorded
                        // offset, rebuilding the map as it was when the frame was recorded.
                        accessor.WriteArray<byte>(0, writeInfoToMMF, 0, writeInfoToMMF.Length);
                        accessor.WriteArray<byte>(BufLen, writeToMMF, 0, writeToMMF.Length);
                        BinPos = fs.Position;
                        LastTicks = DateTime.Now.Ticks;

                        // At the end of the file the player closes itself, and the main loop stops
                        // calling UpdateMMF because isOpen is now false.
                        if (BinPos >= fs.Length)
                        {
                            CloseMMF();
                        }
                    }
                }
                catch { CloseMMF(); }
            }
        }
        #endregion
        #region iRacingStructs
        /// <summary>
        /// Mirrors the shared-memory header layout. CiRSDKHeader reads the same fields by fixed
        /// byte offsets (ver at 0, status at 4 and so on to bufLen at 36), and the varBuf array
        /// begins at byte 48, after the two padding ints.
        /// </summary>
        struct iRSDKHeader
        {
            public int ver;
            public int status;
            public int tickRate;
            public int sessionInfoUpdate;	// to watch for changes
            public int sessionInfoLen; //length of session info string, including null termination
            public int sessionInfoOffset;	// offset from start of memmapped file
            public int numVars;
            public int varHeaderOffset;
            public int numBuf;
            public int bufLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)] public int[] pad1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public VarBuf[] varBuf;
        }
        /// <summary>
        /// One buffer descriptor of 16 bytes: tick count at +0, buffer offset at +4, then padding.
        /// CVarBuf uses its marshalled size as the stride between descriptors.
        /// </summary>
        struct VarBuf
        {
            public Int32 tickCount;
            public Int32 bufOffset;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Int32[] pad;
        }

        /// <summary>
        /// One variable descriptor. With ANSI fixed-length strings its marshalled size is 16 bytes
        /// of ints plus 32 + 64 + 32, which is 144; that is VarHeaderSize, and the name, desc and
        /// unit fields sit at 16, 48 and 112, the offsets GetVarHeaders uses.
        /// </summary>
        struct VarHeader
        {
            public Int32 type;
            public int offset;
            public int count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)] public int[] pad;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string desc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string unit;
        }
        private class Defines
        {
            public const string MemMapFileName = "Local\\IRSDKMemMapFileName";
            public const int MaxString = 32;
            public const int MaxDesc = 64;
            public const int MaxVars = 4096;
            public const int MaxBufs = 4;
            /// <summary>
            /// Tested as a bit of the header's status word in IsConnected.
            /// </summary>
            public const int StatusConnected = 1;
        }
        /// <summary>
        /// Reads the buffer descriptor array that starts VarBufOffset bytes into the header, one
        /// VarBufSize stride per buffer.
        /// </summary>
        private class CVarBuf
        {
            public const int VarHeaderOffset = 56;
            public const int VarTickCountOffset = 0;
            public const int VarBufOffsetOffset = 4;
            private MemoryMappedViewAccessor FileMapView;
            private CiRSDKHeader Header;
            /// <summary>
            /// These defaults are replaced by Marshal.SizeOf results in the constructor.
            /// </summary>
            public int VarHeaderSize = 144;
            public int VarBufOffset = 48;
            public int VarBufSize = 32;

            public CVarBuf(MemoryMappedViewAccessor mapView, CiRSDKHeader header)
            {
                FileMapView = mapView;
                Header = header;
                VarHeaderSize = Marshal.SizeOf(typeof(VarHeader));
                VarBufSize = Marshal.SizeOf(typeof(VarBuf));
            }

            /// <summary>
            /// Reads every buffer's tick count and returns the largest, so ticks [1200, 1201, 1199]
            /// give 1201. ProcessData uses this to skip passes with no new telemetry. Each access
            /// reads the map again.
            /// </summary>
            public int LatestTicks
            {
                get
                {
                    int numBuf = Header.BufferCount;
                    int[] ticks = new int[Header.BufferCount];
                    for (int i = 0; i < numBuf; i++)
                    {
                        ticks[i] = FileMapView.ReadInt32(VarBufOffset + i * VarBufSize);
                    }
                    int latest = ticks[0];
                    for (int i = 0; i < numBuf; i++)
                    {
                        if (latest < ticks[i])
                        {
                            latest = ticks[i];
                        }
                    }
                    return latest;
                }
            }

            /// <summary>
            /// Returns the bufOffset field, 4 bytes into a descriptor, of the buffer picked by
            /// comparing each tick count with the first buffer's. GetData adds variable offsets to
            /// this value.
            /// </summary>
            public int OffsetLatest
            {
                get
                {
                    int numBuf = Header.BufferCount;
                    int[] ticks = new int[Header.BufferCount];
                    for (int i = 0; i < numBuf; i++)
                    {
                        ticks[i] = FileMapView.ReadInt32(VarBufOffset + i * VarBufSize);
                    }
                    int latest = ticks[0];
                    int latestIndex = 0;
                    for (int i = 0; i < numBuf; i++)
                    {
                        if (latest < ticks[i])
                        {
                            latestIndex = i;
                        }
                    }
                    return FileMapView.ReadInt32(VarBufOffset + (latestIndex * VarBufSize + VarBufOffsetOffset));
                }
            }

            public byte[] Read_LatestBufferBytes()
            {
                byte[] data = new byte[0];
                FileMapView.ReadArray<byte>(OffsetLatest, data, 0, data.Length);
                return data;
            }
        }
        /// <summary>
        /// Live view of the shared header. Each property reads its int from the map on every access
        /// instead of caching it, so two reads of the same property within one pass can differ once
        /// the sim writes a new frame.
        /// </summary>
        private class CiRSDKHeader
        {
            public const int HVerOffset = 0;
            public const int HStatusOffset = 4;
            public const int HTickRateOffset = 8;
            public const int HSesInfoUpdateOffset = 12;
            public const int HSesInfoLenOffset = 16;
            public const int HSesInfoOffsetOffset = 20;
            public const int HNumVarsOffset = 24;
            public const int HVarHeaderOffsetOffset = 28;
            public const int HNumBufOffset = 32;
            public const int HBufLenOffset = 36;
            private MemoryMappedViewAccessor FileMapView;
            private CVarBuf buffer;

            /// <summary>
            /// The CVarBuf gets a back-reference because it needs BufferCount from this header.
            /// </summary>
            public CiRSDKHeader(MemoryMappedViewAccessor mapView)
            {
                FileMapView = mapView;
                buffer = new CVarBuf(mapView, this);
            }

            public int Version
            {
                get { return FileMapView.ReadInt32(HVerOffset); }
            }
            public int Status
            {
                get { return FileMapView.ReadInt32(HStatusOffset); }
            }
            public int TickRate
            {
                get { return FileMapView.ReadInt32(HTickRateOffset); }
            }
            public int SessionInfoUpdate
            {
                get { return FileMapView.ReadInt32(HSesInfoUpdateOffset); }
            }
            public int SessionInfoLength
            {
                get { return FileMapView.ReadInt32(HSesInfoLenOffset); }
            }
            public int SessionInfoOffset
            {
                get { return FileMapView.ReadInt32(HSesInfoOffsetOffset); }
            }
            public int VarCount
            {
                get { return FileMapView.ReadInt32(HNumVarsOffset); }
            }
            public int VarHeaderOffset
            {
                get { return FileMapView.ReadInt32(HVarHeaderOffsetOffset); }
            }
            public int BufferCount
            {
                get { return FileMapView.ReadInt32(HNumBufOffset); }
            }
            public int BufferLength
            {
                get { return FileMapView.ReadInt32(HBufLenOffset); }
            }
            /// <summary>
            /// Offset of the latest telemetry buffer; every GetData call reads it again through
            /// CVarBuf.
            /// </summary>
            public int Buffer
            {
                get { return buffer.OffsetLatest; }
            }
            public int GetLatestTicks
            {
                get { return buffer.LatestTicks; }
            }
        }
        /// <summary>
        /// Unchangeable description of one telemetry variable from the header table; Offset is
        /// relative to the start of a telemetry buffer, not to the map.
        /// </summary>
        class CVarHeader
        {
            public enum VarType
            {
                irChar = 0,
                irBool = 1,
                irInt = 2,
                irBitField = 3,
                irFloat = 4,
                irDouble = 5
            }
            private VarType type;
            private int offset;
            private int count;
            private string name;
            private string desc;
            private string unit;

            public CVarHeader(int type, Int32 offset, int count, string name, string desc, string unit)
            {
                this.type = (VarType)type;
                this.offset = offset;
                this.count = count;
                this.name = name;
                this.desc = desc;
                this.unit = unit;
            }

            public VarType Type
            {
                get { return type; }
            }

            public int Offset
            {
                get { return offset; }
            }
            public int Count
            {
                get { return count; }
            }
            public string Name
            {
                get { return name; }
            }
            public string Desc
            {
                get { return desc; }
            }
            public string Unit
            {
                get { return unit; }
            }
            /// <summary>
            /// Element size by type: 1 byte for char and bool, 4 for int, bitfield and float, 8 for
            /// double, and 0 for an unknown type code.
            /// </summary>
            public int Bytes
            {
                get
                {
                    if (type == VarType.irChar || type == VarType.irBool)
                        return 1;
                    else if (type == VarType.irInt || type == VarType.irBitField || type == VarType.irFloat)
                        return 4;
                    else if (type == VarType.irDouble)
                        return 8;
                    else
                        return 0;
                }
            }
            /// <summary>
            /// Total bytes of the variable, so a float array with count 64 takes 4 * 64 = 256.
            /// </summary>
            public int Length
            {
                get { return Bytes * Count; }
            }
        }
        #endregion
        #region Subclasses
        /// <summary>
        /// WeekendInfo from the YAML, split three ways: the children of WeekendOptions and
        /// TelemetryOptions get their own dictionaries, and every other child goes to Info_Dict.
        /// </summary>
        public class iR_Weekend_Info
        {
            public Dictionary<string, InfoObj> Info_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> Options_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> Telem_Options_Dict = new Dictionary<string, InfoObj>();
        }
        /// <summary>
        /// Data for the session whose SessionNum matches the telemetry's SessionNum, plus the
        /// participant list filled from DriverInfo; results are keyed by CarIdx.
        /// </summary>
        private class iR_Curr_Session_Info
        {
            public Dictionary<string, InfoObj> Info_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<string, InfoObj> ResultsFastestLap_Dict = new Dictionary<string, InfoObj>();
            public Dictionary<int, Results_Position_Data> resultsPositions_Dict = new Dictionary<int, Results_Position_Data>();
            public Dictionary<int, Participant_Data> participants_Dict = new Dictionary<int, Participant_Data>();
        }
        /// <summary>
        /// Player car constants from DriverInfo; the -1 indices mean not yet parsed. After a reset
        /// they supply the shift-light RPM, gear count, red line and fuel density.
        /// </summary>
        private class Player_CarInfo
        {
            public int DriverCarIdx = -1;
            public int DriverUserID = -1;
            public double DriverCarIdleRPM;
            public double DriverCarSLFirstRPM;
            public double DriverCarSLLastRPM;
            public double DriverCarSLShiftRPM;
            public double DriverCarRedLine;
            public double DriverCarSLBlinkRPM;
            public int DriverIncidentCount;
            public int DriverCarGearNumForward;
            public double DriverCarFuelKgPerLtr;
            public double DriverCarFuelMaxLtr;
            public double DriverCarMaxFuelPct;
        }

        /// <summary>
        /// One DriverInfo entry; the numeric IDs stay at -1 when the YAML value is missing or fails
        /// to parse.
        /// </summary>
        private class Participant_Data
        {
            public int CarIdx = -1;
            public string UserName;
            public string AbbrevName;
            public int UserID = -1;
            public int TeamID = -1;
            public string TeamName;
            public string CarNumber;
            public int CarClassID = -1;
            public int CarID = -1;
            public bool CarIsPaceCar;
            public bool CarIsAI;
            public string CarScreenName;
            public string CarScreenNameShort;
            public string CarClassShortName;
            public bool IsSpectator;
            public int IRating;

        }
        /// <summary>
        /// Per-car lap bookkeeping kept between passes. Lap is the lap number last seen, LapStartET
        /// the session time the current lap began, and LapsProcessed the highest completed-lap
        /// count already turned into a lap entry from the results.
        /// </summary>
        private class Calculated_Data
        {
            public int Sector = 1;
            public int Lap;
            public int LapsProcessed = 0;
            public double LapStartET = 0;
            public double Last_LapStartET = 0;
            public bool Finished;
            public double lapTimeChangedAt = 0.0;
            /// <summary>
            /// Last CarIdxLastLapTime value seen, used to notice when the sim publishes a new one.
            /// </summary>
            public float lastLapTimeFromArray;

        }

        /// <summary>
        /// One ResultsPositions entry of a session; times are seconds parsed with the invariant
        /// culture, and fields absent from the YAML keep their defaults.
        /// </summary>
        private class Results_Position_Data
        {
            public int CarIdx = -1;
            public int Position;
            public int ClassPosition;
            public int Lap;
            public double Time;
            public int FastestLap;
            public double FastestTime;
            public double LastTime;
            public int LapsLed;
            public int LapsComplete;
            public int JokerLapsComplete;
            public double LapsDriven;
            public int Incidents;
            public int ReasonOutId;
            public string ReasonOutStr;
        }
        /// <summary>
        /// Pairs a car's static DriverInfo data with its running lap bookkeeping.
        /// </summary>
        private class OtherCar_New
        {
            public Participant_Data staticData = new Participant_Data();
            public Calculated_Data CalculatedData = new Calculated_Data();
        }
        /// <summary>
        /// Snapshot of one variable for change detection: type tag, element count, boxed data
        /// (scalar or array) and unit text.
        /// </summary>
        private class ValObject
        {
            public irVarType type;
            public int count;
            public object data;
            public string unit;
        }
        /// <summary>
        /// Last accepted position sample of a car: lap and completed-lap counts, lap fraction,
        /// surface, pit road flag and the session time of the sample. inValid marks the current lap
        /// as not clean.
        /// </summary>
        private class testCarData
        {
            public int lap;
            public int lapCompleted;
            public float lapDistPct;
            public TrackLocation trackLocation;
            public bool onPitRoad;
            public bool inValid;
            public double elapsedTime;
        }
        #endregion
        /// <summary>
        /// True only after a successful Startup and while the header's status has the connected bit
        /// set; a failed Startup leaves IsInitialized false, so this returns false.
        /// </summary>
        private bool IsConnected()
        {
            if (!IsInitialized) return false;
            if (Header == null) return false;
            if ((Header.Status & Defines.StatusConnected) <= 0) return false;
            else return true;
        }

        #region Startup / Shutdown

        /// <summary>
        /// Startup sets these together; GetData and the helpers built on it return null until
        /// IsInitialized is true.
        /// </summary>
        private bool IsInitialized;
        private MemoryMappedFile iRacingFile;
        private MemoryMappedViewAccessor FileMapView;
        private CiRSDKHeader Header;
        
        /// <summary>
        /// Replaced in Startup by the marshalled VarHeader size; GetVarHeaders and
        /// mmf_Safe_Var_Buffer use it as the table stride.
        /// </summary>
        private int VarHeaderSize = 144;

        /// <summary>
        /// Opens the existing shared map, loads the variable table and returns whether that worked.
        /// Every attempt after the first waits one second before trying, which also paces the main
        /// loop while the sim is not running. A failure is reported once, and only after a minute
        /// has passed since the first attempt; success logs the time taken, once.
        /// </summary>
        public bool Startup()
        {
            IsInitialized = false;

            bool firstAttempt = (timeAtExceptionLog == DateTime.MinValue);
            if (firstAttempt)
            {
                timeAtExceptionLog = DateTime.Now;
            }
            try
            {
                if (!firstAttempt)
                {
                    System.Threading.Thread.Sleep(1000); // Sleep to wait for memory map to exist
                }
                iRacingFile = MemoryMappedFile.OpenExisting(Defines.MemMapFileName);
                FileMapView = iRacingFile.CreateViewAccessor();
                VarHeaderSize = Marshal.SizeOf(typeof(VarHeader));
                Header = new CiRSDKHeader(FileMapView);
                // Rebuilds VarHeaders for the map just opened; until this runs, lookups by name
                // find nothing.
                GetVarHeaders();

                IsInitialized = true;
                capacity = FileMapView.Capacity;
                offset = FileMapView.PointerOffset;
            }
            catch (Exception ex)
            {
                if (!loggedExceptionOnTryOpen)
                {
                    // The minute is counted from the first attempt, so a sim that appears within a
                    // minute produces no error report.
                    if ((DateTime.Now - timeAtExceptionLog).TotalMinutes >= 1)
                    {
                        loggedExceptionOnTryOpen = true;
                        ErrorInformer.AddMessage("Didn't find shared memory file Local\\IRSDKMemMapFileName | User may not have set up game yet.");
                        ErrorInformer.AddException(ex);
                        MenuHandling.DialogBoxes.DialogBoxHandler.AddToNotificationQueueError("Couldn't get data from detected game. It may not have started correctly.", 15f, false);
                    }
                }
                IsInitialized = false;
            }
            if (IsInitialized && !loggedTimeToFindMemoryMappedFile)
            {
                loggedTimeToFindMemoryMappedFile = true;
                ErrorInformer.AddMessage(string.Format("Found memory mapped file for {0} after {1} seconds", Defines.MemMapFileName, (DateTime.Now - timeAtExceptionLog).TotalSeconds));
            }
            return IsInitialized;
        }

        /// <summary>
        /// Walks the VarCount entries of the header table, each VarHeaderSize bytes apart starting
        /// at VarHeaderOffset. Type, offset and count are read as ints, and name, description and
        /// unit as fixed-width text with trailing NULs trimmed. A repeated name overwrites the
        /// earlier entry.
        /// </summary>
        private void GetVarHeaders()
        {
            VarHeaders.Clear();
            for (var i = 0; i < Header.VarCount; i++)
            {
                int type = FileMapView.ReadInt32(Header.VarHeaderOffset + i * VarHeaderSize);
                int offset = FileMapView.ReadInt32(Header.VarHeaderOffset + (i * VarHeaderSize + VarOffsetOffset));
                int count = FileMapView.ReadInt32(Header.VarHeaderOffset + (i * VarHeaderSize + VarCountOffset));

                byte[] readname = new byte[32];
                byte[] readdesc = new byte[64];
                byte[] readunit = new byte[32];
                FileMapView.ReadArray<byte>(Header.VarHeaderOffset + (i * VarHeaderSize + VarNameOffset), readname, 0, 32);
                FileMapView.ReadArray<byte>(Header.VarHeaderOffset + (i * VarHeaderSize + VarDescOffset), readdesc, 0, 64);
                FileMapView.ReadArray<byte>(Header.VarHeaderOffset + (i * VarHeaderSize + VarUnitOffset), readunit, 0, 32);

                string name = Encoding.Default.GetString(readname).TrimEnd('\0');
                string desc = Encoding.Default.GetString(readdesc).TrimEnd('\0');
                string unit = Encoding.Default.GetString(readunit).TrimEnd('\0');

                VarHeaders[name] = new CVarHeader(type, offset, count, name, desc, unit);
            }
        }
        Dictionary<string, CVarHeader> VarHeaders = new Dictionary<string, CVarHeader>();
        /// <summary>
        /// Byte offsets inside one variable header entry; they follow the field order of the
        /// VarHeader struct.
        /// </summary>
        const int VarOffsetOffset =  4;
        const int VarCountOffset = 8;
        const int VarNameOffset = 16;
        const int VarDescOffset = 48;
        const int VarUnitOffset = 112;
        /// <summary>
        /// Unit text from the variable table, or an empty string when not connected or the name is
        /// unknown; the Set*Data helpers choose their conversion by it.
        /// </summary>
        private string GetDataUnit(string name)
        {
            if (!IsInitialized || Header == null) return "";

            if (VarHeaders.ContainsKey(name)){
                return VarHeaders[name].Unit;
            }
            return "";
        }
        /// <summary>
        /// Reads a variable the same way GetData does, but wraps the value with its type tag, count
        /// and unit for comparison in CheckLastValDict. It returns null when not connected, when
        /// the name is unknown, or when the type code is not recognised.
        /// </summary>
        private ValObject GetDataObject(string name)
        {
            if (!IsInitialized || Header == null) return null;

            if (VarHeaders.ContainsKey(name))
            {
                ValObject irv_object = new ValObject();
                irv_object.unit = VarHeaders[name].Unit;
                irv_object.count = VarHeaders[name].Count;

                int offset = VarHeaders[name].Offset;
                int count = VarHeaders[name].Count;

                // Char variables are read as count bytes and returned as one string whatever the
                // count is.
                if (VarHeaders[name].Type == CVarHeader.VarType.irChar)
                {
                    irv_object.type = irVarType.irString;

                    byte[] charReadDataArray = new byte[count];
                    FileMapView.ReadArray<byte>(Header.Buffer + offset, charReadDataArray, 0, count);
                    irv_object.data = Encoding.Default.GetString(charReadDataArray).TrimEnd('\0');
                    return irv_object;
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irBool)
                {
                    irv_object.type = irVarType.irBool;
                    // A count above 1 gives an array of count elements; a count of 1 gives a
                    // single boxed value.
                    if (count > 1)
                    {
                        bool[] boolArray = new bool[count];
                        FileMapView.ReadArray<bool>(Header.Buffer + offset, boolArray, 0, count);
                        irv_object.data = boolArray;
                        return irv_object;
                    }
                    else
                    {
                        irv_object.data = FileMapView.ReadBoolean(Header.Buffer + offset);
                        return irv_object;
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irInt || VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                {
                    if (VarHeaders[name].Type == CVarHeader.VarType.irInt)
                        irv_object.type = irVarType.irInt;
                    else if (VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                        irv_object.type = irVarType.irBitField;

                    if (count > 1)
                    {
                        int[] intArray = new int[count];
                        FileMapView.ReadArray<int>(Header.Buffer + offset, intArray, 0, count);
                        irv_object.data = intArray;
                        return irv_object;
                    }
                    else
                    {
                        irv_object.data = FileMapView.ReadInt32(Header.Buffer + offset);
                        return irv_object;
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irFloat)
                {
                    irv_object.type = irVarType.irFloat;
                    if (count > 1)
                    {
                        float[] floatArray = new float[count];
                        FileMapView.ReadArray<float>(Header.Buffer + offset, floatArray, 0, count);
                        irv_object.data = floatArray;
                        return irv_object;
                    }
                    else
                    {
                        irv_object.data = FileMapView.ReadSingle(Header.Buffer + offset);
                        return irv_object;
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irDouble)
                {
                    irv_object.type = irVarType.irDouble;
                    if (count > 1)
                    {
                        double[] doubleArray = new double[count];
                        FileMapView.ReadArray<double>(Header.Buffer + offset, doubleArray, 0, count);
                        irv_object.data = doubleArray;
                        return irv_object;
                    }
                    else
                    {
                        irv_object.data = FileMapView.ReadDouble(Header.Buffer + offset);
                        return irv_object;
                    }
                }       
            }
            return null;
        }
        /// <summary>
        /// Reads a named variable from the latest buffer, at Header.Buffer plus the variable's
        /// offset. It returns a boxed scalar when count is 1, an array otherwise, a string for char
        /// data, and null when not connected or the name is unknown. Callers cast the result to the
        /// type they expect, as with (bool) for BrakeABSactive, so that must match the variable's
        /// declared type.
        /// </summary>
        private object GetData(string name)
        {
            if (!IsInitialized || Header == null) return null;

            if (VarHeaders.ContainsKey(name))
            {
                int offset = VarHeaders[name].Offset;
                int count = VarHeaders[name].Count;

                if (VarHeaders[name].Type == CVarHeader.VarType.irChar)
                {
                    byte[] charReadDataArray = new byte[count];
                    FileMapView.ReadArray<byte>(Header.Buffer + offset, charReadDataArray, 0, count);
                    return Encoding.Default.GetString(charReadDataArray).TrimEnd('\0');

                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irBool)
                {
                    if (count > 1)
                    {
                        bool[] boolArray = new bool[count];
                        FileMapView.ReadArray<bool>(Header.Buffer + offset, boolArray, 0, count);
                        return boolArray;
                    }
                    else
                    {
                        return FileMapView.ReadBoolean(Header.Buffer + offset);
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irInt || VarHeaders[name].Type == CVarHeader.VarType.irBitField)
                {
                    if (count > 1)
                    {
                        int[] intArray = new int[count];
                        FileMapView.ReadArray<int>(Header.Buffer + offset, intArray, 0, count);
                        return intArray;
                    }
                    else
                    {
                        return FileMapView.ReadInt32(Header.Buffer + offset);
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irFloat)
                {
                    if (count > 1)
                    {
                        float[] floatArray = new float[count];
                        FileMapView.ReadArray<float>(Header.Buffer + offset, floatArray, 0, count);
                        return floatArray;
                    }
                    else
                    {
                        return FileMapView.ReadSingle(Header.Buffer + offset);
                    }
                }
                else if (VarHeaders[name].Type == CVarHeader.VarType.irDouble)
                {
                    if (count > 1)
                    {
                        double[] doubleArray = new double[count];
                        FileMapView.ReadArray<double>(Header.Buffer + offset, doubleArray, 0, count);
                        return doubleArray;
                    }
                    else
                    {
                        return FileMapView.ReadDouble(Header.Buffer + offset);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Stores a numeric variable in the data dictionary: float and double become CustomDouble
        /// with the given sign and decimal settings, and int becomes CustomInt. It returns false
        /// for a missing variable or any other type (bool, string, arrays), and otherwise passes on
        /// the dictionary's own result, which the tyre wear code uses to decide whether to derive a
        /// percentage.
        /// </summary>
        private bool SetData(String varName, KeyShort k, Type destType, bool showSign = false, sbyte decimalDigits = 1)
        {
            object val = GetData(varName);
            if (val == null) return false;

            Type DataType = val.GetType();
            if (DataType == typeof(float) || DataType == typeof(double)) {
                return GlobalSimData.AddorUpdate_DataDictionary(k, new CustomDouble(Convert.ToDouble(val), showSign, decimalDigits));
            } else if (DataType == typeof(int)) {
                return GlobalSimData.AddorUpdate_DataDictionary(k, new CustomInt(Convert.ToInt32(val), showSign));
            }
            return false;
        }
        /// <summary>
        /// Sends a temperature to the converter for its declared unit, C, F or K. Any other unit,
        /// or a missing variable, stores nothing and returns false.
        /// </summary>
        private bool SetTemperatureData(String varName, KeyShort k)
        {
            object val = GetData(varName);
            if (val == null) return false;

            string unit = GetDataUnit(varName);
            if (unit == "C")
            {
                return GlobalSimData.UpdateTemperatureCelsius(k, Convert.ToDouble(val));
            }else if (unit == "F")
            {
                return GlobalSimData.UpdateTemperatureFahrenheit(k, Convert.ToDouble(val));
            }else if (unit == "K")
            {
                return GlobalSimData.UpdateTemperatureKelvin(k, Convert.ToDouble(val));
            }
            return false;
        }
        /// <summary>
        /// Same pattern for pressures, with the units kPa, psi and bar.
        /// </summary>
        private bool SetPressureData(String varName, KeyShort k)
        {
            object val = GetData(varName);
            if (val == null) return false;

            string unit = GetDataUnit(varName);
            if (unit == "kPa")
            {
                return GlobalSimData.UpdatePressure(k, Unit_Pressure.kPa, Convert.ToDouble(val));
            }
            else if (unit == "psi")
            {
                return GlobalSimData.UpdatePressure(k, Unit_Pressure.PSI, Convert.ToDouble(val));
            }
            else if (unit == "bar")
            {
                return GlobalSimData.UpdatePressure(k, Unit_Pressure.Bar, Convert.ToDouble(val));
            }
            return false;
        }
        /// <summary>
        /// Fires the GlobalSimData change notification for a watched adjustment. CheckLastValDict
        /// calls it only when a value differs from the one stored before. Keys with no notification
        /// of their own fall through and do nothing.
        /// </summary>
        private void RaiseEvent(KeyShort key)
        {
            switch (key)
            {
                case KeyShort.ABS:
                    GlobalSimData.ABSChange();
                    break;
                case KeyShort.BBias:
                    GlobalSimData.BrakeBiasChange();
                    break;
                case KeyShort.EngineMode:
                    GlobalSimData.EngineModeChange();
                    break;
                case KeyShort.E_DeployMode:
                    GlobalSimData.ERSDeployModeChange();
                    break;
                case KeyShort.E_HarvestMode:
                    GlobalSimData.ERSHarvestModeChange();
                    break;
                case KeyShort.Adj_F_Wing:
                    GlobalSimData.FrontWingChange();
                    break;
                case KeyShort.FuelAdd:
                    GlobalSimData.FuelAddChange();
                    break;
                case KeyShort.FuelMap:
                    GlobalSimData.FuelModeChange();
                    break;
                case KeyShort.Change_FL:
                    GlobalSimData.TireChange(KeyShort.Change_FL);
                    break;
                case KeyShort.Change_FR:
                    GlobalSimData.TireChange(KeyShort.Change_FR);
                    break;
                case KeyShort.Change_RL:
                    GlobalSimData.TireChange(KeyShort.Change_RL);
                    break;
                case KeyShort.Change_RR:
                    GlobalSimData.TireChange(KeyShort.Change_RR);
                    break;
                case KeyShort.TC:
                    GlobalSimData.TCChange();
                    break;
                case KeyShort.Kers:
                case KeyShort.Damage:
                case KeyShort.Kers_Bar:
                case KeyShort.Push2Pass:
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs for each variable in valNamesDict. A first reading is stored without an event, a
        /// changed reading is stored and raised, and an unchanged one is ignored. If
        /// GetDataDictObject cannot convert the value, nothing is stored and no event fires. A
        /// variable that disappears is dropped from lastValDict, so its return counts as a first
        /// reading again. Example: dcBrakeBias going from 56.0 to 56.5 stores 56.5 and calls
        /// BrakeBiasChange.
        /// </summary>
        private void CheckLastValDict()
        {
            foreach (KeyShort key in valNamesDict.Keys)
            {
                ValObject valObj = GetDataObject(valNamesDict[key]);
                if (valObj != null)
                {
                    bool updateValObjDict = false;
                    bool shouldRaiseEvent = false;
                    if (!lastValDict.ContainsKey(key))
                    {
                        updateValObjDict = true;
                    }
                    else if (!CompareValObject(lastValDict[key], valObj))
                    {
                        updateValObjDict = true;
                        shouldRaiseEvent = true;
                    }

                    if (updateValObjDict)
                    {
                        object obj = GetDataDictObject(valObj, key);
                        if (obj != null)
                        {
                            GlobalSimData.AddorUpdate_DataDictionary(key, obj);
                            lastValDict[key] = valObj;
                        }
                        else
                        {
                            shouldRaiseEvent = false;
                        }
                    }
                    if (shouldRaiseEvent)
                    {
                        RaiseEvent(key);
                    }
                }
                else
                {
                    if (lastValDict.ContainsKey(key))
                    {
                        lastValDict.Remove(key);
                    }
                }
            }
        }
        /// <summary>
        /// True only when both snapshots have the same type tag and an equal scalar value, with
        /// strings compared by text. Differing types, and any bool or number array whose count is
        /// not 1, compare as unequal, that is as changed.
        /// </summary>
        private bool CompareValObject(ValObject oldObject, ValObject newObject)
        {
            if (newObject.type != oldObject.type)
            {
                return false;
            }
            else
            {
                if (newObject.type == irVarType.irString)
                {
                    return (string)newObject.data == (string)oldObject.data;
                }
                else if (newObject.type == irVarType.irBool)
                {
                    if (newObject.count == 1)
                    {
                        return (bool)newObject.data == (bool)oldObject.data;
                    }
                }
                else if (newObject.type == irVarType.irInt || newObject.type == irVarType.irBitField)
                {
                    if (newObject.count == 1)
                    {
                        return (int)newObject.data == (int)oldObject.data;
                    }
                }
                else if (newObject.type == irVarType.irFloat)
                {
                    if (newObject.count == 1)
                    {
                        return (float)newObject.data == (float)oldObject.data;
                    }
                }
                else if (newObject.type == irVarType.irDouble)
                {
                    if (newObject.count == 1)
                    {
                        return (double)newObject.data == (double)oldObject.data;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Converts a snapshot into the object stored in the data dictionary. The four tyre change
        /// keys become booleans, where a number is true when non-zero. Strings and single bools
        /// pass through, single ints become CustomInt, and single floats and doubles become
        /// CustomDouble with one decimal. Arrays for other keys give null.
        /// </summary>
        private object GetDataDictObject(ValObject valObject, KeyShort key)
        {
            if (valObject == null) { return null; }

            if (key == KeyShort.Change_FL || key == KeyShort.Change_FR || key == KeyShort.Change_RL || key == KeyShort.Change_RR)
            {
                return Convert.ToBoolean(valObject.data);
            }

            if (valObject.type == irVarType.irString)
            {
                return (string)valObject.data;
            }else if (valObject.type == irVarType.irBool)
            {
                if (valObject.count == 1)
                {
                    return (bool)valObject.data;
                }
            }else if (valObject.type == irVarType.irInt || valObject.type == irVarType.irBitField)
            {
                if (valObject.count == 1)
                {
                    return new CustomInt(Convert.ToInt32(valObject.data), false);
                }
            }else if (valObject.type == irVarType.irFloat || valObject.type == irVarType.irDouble)
            {
                if (valObject.count == 1)
                {
                    return new CustomDouble(Convert.ToDouble(valObject.data), false, 1);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the YAML session info, from the map or in replay from "&lt;UpdateNum&gt;.yaml",
        /// and repairs it until YamlDotNet can parse it. It then rebuilds Weekend_Info,
        /// PlayerCarInfo, Curr_Session_Info, the qualifying grid table, the static data in
        /// AllCarsDictionary, and Sectors. A change of SessionID or SubSessionID resets state and
        /// starts a new recording folder. UpdateNum must already hold the current session-info
        /// tick.
        /// </summary>
        public void Update_WeekendInfo()
        {
            if (!IsInitialized || Header == null) return;
            string sessInfo = "";
            if (ReplayMode)
            {
                try
                {
                    sessInfo = File.ReadAllText(ReplayFolder + UpdateNum.ToString() + ".yaml");
                }
                catch (Exception ex)
                {
                    ErrorInformer.AddException(ex);
                    return;
                }
            }
            else
            {
                // The length includes the terminating NUL, which TrimEnd removes; the live text is
                // recorded before any of the repairs below.
                byte[] SessionInfoData = new byte[Header.SessionInfoLength];
                FileMapView.ReadArray<byte>(Header.SessionInfoOffset, SessionInfoData, 0, Header.SessionInfoLength);
                sessInfo = Encoding.Default.GetString(SessionInfoData).TrimEnd('\0');
                Write_SessionInfo_Yaml(sessInfo, UpdateNum);
            }

            // Fresh objects every time, so keys missing from the new YAML do not linger from the
            // previous one.
            Weekend_Info = new iR_Weekend_Info();
            PlayerCarInfo = new Player_CarInfo();
            Curr_Session_Info = new iR_Curr_Session_Info();
            // Renames every "At:" with a running number so keys ending in At get distinct names:
            // "XAt: 1 YAt: 2" splits into ["X", " 1 Y", " 2"] and is rebuilt as "XAt_1: 1 YAt_2:
            // 2".
            if (sessInfo.Contains("At:"))
            {
                string[] name_of_game = sessInfo.Split(new string[] { "At:" }, StringSplitOptions.None);
                if (name_of_game.Length > 1)
                {
                    string tmp = name_of_game[0];
                    for (int i = 1; i < name_of_game.Length; i++)
                    {
                        tmp = tmp + "At_" + i.ToString() + ":" + name_of_game[i];
                    }
                    sessInfo = tmp;
                }
            }

            System.IO.StringReader _str = new System.IO.StringReader(sessInfo);
            var y = new YamlStream();
            int cntLoad = 0;
            bool hasLoaded = false;
            // Parse loop: on a YamlException the text between the error's start and end index is
            // cut out and parsing starts again from a new reader, for up to 100 attempts. It stops
            // early when the error span is empty or ends past the text.
            do
            {
                cntLoad++;
                if (cntLoad > 100) break;
                try
                {
                    y.Load(_str);
                    hasLoaded = true;
                }
                catch (YamlDotNet.Core.YamlException e)
                {
                    if (e.Start.Index < e.End.Index && e.End.Index < sessInfo.Length){
                        sessInfo = sessInfo.Remove((int)e.Start.Index, (int)(e.End.Index - e.Start.Index));
                        _str = new System.IO.StringReader(sessInfo);
                    }else{
                        break;
                    }
                }
            } while (!hasLoaded);
            // When no attempt succeeded, one last Load runs outside any try block.
            if (false == hasLoaded) {
                y.Load(_str);
            }

            foreach (var node in ((YamlMappingNode)y.Documents[0].RootNode).Children)
            {
                switch(node.Key.ToString()){
                    case "WeekendInfo":
                        foreach (var subNode in (YamlMappingNode)node.Value)
                        {
                            switch (subNode.Key.ToString())
                            {
                                case "WeekendOptions":
                                    foreach (var optionNode in (YamlMappingNode)subNode.Value)
                                    {
                                        Yaml_to_Dictionary(optionNode, Weekend_Info.Options_Dict);
                                    }
                                    break;
                                case "TelemetryOptions":
                                    foreach (var optionNode in (YamlMappingNode)subNode.Value)
                                    {
                                        Yaml_to_Dictionary(optionNode, Weekend_Info.Telem_Options_Dict);
                                    }
                                    break;
                                default:
                                    Yaml_to_Dictionary(subNode, Weekend_Info.Info_Dict);
                                    break;
                            }
                        }

                        // Missing IDs read as 0. A different pair means a new event: Reset first,
                        // then adopt the IDs, create the matching recording folder, and save this
                        // YAML again, because the earlier save went to the previous folder.
                        Weekend_Info.Info_Dict.TryGetValue("SessionID", out OBj);
                        int sessID = Convert.ToInt32(OBj.Val);
                        Weekend_Info.Info_Dict.TryGetValue("SubSessionID", out OBj);
                        int subID = Convert.ToInt32(OBj.Val);
                        
                        if (SessionID != sessID || SubSessionID != subID)
                        {
                            Reset();
                            SessionID = sessID;
                            SubSessionID = subID;
                            CreateRecSIDFolder();
                            Write_SessionInfo_Yaml(sessInfo, UpdateNum);
                        }

                        break;
                    case "SessionInfo":
                        foreach (var subNode in ((YamlMappingNode)node.Value))
                        {
                            switch (subNode.Key.ToString())
                            {
                                // foundSess and foundQualy are declared outside the per-entry
                                // loop, so they keep the previous entry's values until this
                                // entry's SessionNum key sets them. With SessionNum 2, entry 1
                                // becomes the qualifying candidate and entry 2 the current
                                // session. An entry whose number is neither SessionNum nor
                                // SessionNum - 1 clears both flags and stops reading that entry's
                                // remaining keys.
                                case "Sessions":
                                    bool foundSess = false;
                                    bool foundQualy = false;
                                    foreach (var SessionNodes in (YamlSequenceNode)subNode.Value)
                                    {
                                        YamlMappingNode sessions = (YamlMappingNode)SessionNodes;
                                        iR_Curr_Session_Info tmpSessInfo = new iR_Curr_Session_Info();
                                        foreach (var session in sessions.Children)
                                        {

                                            if (session.Key.ToString() == "SessionNum")
                                            {
                                                try
                                                {
                                                    int tmp = Convert.ToInt32(session.Value.ToString());
                                                    if (SessionNum == tmp)
                                                        foundSess = true;
                                                    else if (SessionNum - 1 == tmp)
                                                        foundQualy = true;
                                                    else
                                                    {
                                                        foundQualy = false;
                                                        foundSess = false;
                                                        break;
                                                    }
                                                }
                                                catch (Exception ex) { ErrorInformer.AddException(ex); }


                                            }
                                            if (session.Key.ToString() == "ResultsFastestLap")
                                            {
                                                foreach (var Lap in (YamlSequenceNode)session.Value)
                                                    foreach (var laps in ((YamlMappingNode)Lap).Children)
                                                    {
                                                        Yaml_to_Dictionary(laps, tmpSessInfo.ResultsFastestLap_Dict);
                                                    }
                                            }
                                            else if (session.Key.ToString() == "ResultsPositions")
                                            {
                                                // An empty ResultsPositions value, meaning no
                                                // results yet, is skipped instead of being cast to a
                                                // sequence.
                                                if (session.Value.ToString() == "")
                                                {
                                                    continue;
                                                }
                                                try
                                                {
                                                    foreach (var ResultsPosition in (YamlSequenceNode)session.Value)
                                                    {
                                                        YamlMappingNode ResultPosition = (YamlMappingNode)ResultsPosition;
                                                        Results_Position_Data posData = new Results_Position_Data();
                                                        foreach (var Result in ResultPosition.Children)
                                                        {
                                                            switch (Result.Key.ToString())
                                                            {
                                                                case "Position":
                                                                    try
                                                                    {
                                                                        posData.Position = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "ClassPosition":
                                                                    try
                                                                    {
                                                                        posData.ClassPosition = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "CarIdx":
                                                                    try
                                                                    {
                                                                        posData.CarIdx = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "Lap":
                                                                    try
                                                                    {
                                                                        posData.Lap = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "Time":
                                                                    try
                                                                    {
                                                                        posData.Time = Convert.ToDouble(Result.Value.ToString(), CultInfo);
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "FastestLap":
                                                                    try
                                                                    {
                                                                        posData.FastestLap = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "FastestTime":
                                                                    try
                                                                    {
                                                                        posData.FastestTime = Convert.ToDouble(Result.Value.ToString(), CultInfo);
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "LastTime":
                                                                    try
                                                                    {
                                                                        posData.LastTime = Convert.ToDouble(Result.Value.ToString(), CultInfo);
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "LapsLed":
                                                                    try
                                                                    {
                                                                        posData.LapsLed = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "LapsComplete":
                                                                    try
                                                                    {
                                                                        posData.LapsComplete = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "JokerLapsComplete":
                                                                    try
                                                                    {
                                                                        posData.JokerLapsComplete = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "LapsDriven":
                                                                    try
                                                                    {
                                                                        posData.LapsDriven = Convert.ToDouble(Result.Value.ToString(), CultInfo);
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "Incidents":
                                                                    try
                                                                    {
                                                                        posData.Incidents = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "ReasonOutId":
                                                                    try
                                                                    {
                                                                        posData.ReasonOutId = Convert.ToInt32(Result.Value.ToString());
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                case "ReasonOutStr":
                                                                    try
                                                                    {
                                                                        posData.ReasonOutStr = Result.Value.ToString();
                                                                    }
                                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                                    break;
                                                                default:
                                                                    break;
                                                            }
                                                        }
                                                        // Results are keyed by CarIdx. An entry whose CarIdx
                                                        // failed to parse lands under -1, and a repeated
                                                        // CarIdx replaces the earlier entry.
                                                        tmpSessInfo.resultsPositions_Dict[posData.CarIdx] = posData;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorInformer.AddException(ex);
                                                }

                                            }
                                            else
                                            {
                                                Yaml_to_Dictionary(session, tmpSessInfo.Info_Dict);
                                            }
                                        }
                                        // The matching session replaces Curr_Session_Info as a
                                        // whole, including its participants_Dict, so participants
                                        // stored from DriverInfo survive only when DriverInfo
                                        // comes after the Sessions list in the document.
                                        if (foundSess)
                                        {
                                           Curr_Session_Info = tmpSessInfo;
                                        }
                                        else if (foundQualy)
                                        {
                                            // The previous session counts as qualifying only when
                                            // its SessionName trims to QUALIFY. Its finishing
                                            // positions are then kept by CarIdx for the pre-race
                                            // grid order in ProcessData.
                                            if (tmpSessInfo.Info_Dict.ContainsKey("SessionName"))
                                            {
                                                InfoObj _OBj = tmpSessInfo.Info_Dict["SessionName"];
                                                if ((_OBj.Val != null) && (_OBj.Val.ToString().Trim() == "QUALIFY"))
                                                {
                                                    qualyAbsolutPosDict = new Dictionary<int, int>();
                                                    foreach (int key in tmpSessInfo.resultsPositions_Dict.Keys)
                                                    {
                                                        qualyAbsolutPosDict.Add(key, tmpSessInfo.resultsPositions_Dict[key].Position);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    case "CameraInfo": break;
                    case "RadioInfo": break;
                    case "DriverInfo":
                        foreach (var subNode in (YamlMappingNode)node.Value)
                        {
                            switch (subNode.Key.ToString())
                            {
                                case "Drivers":
                                    foreach (var DriverNodes in (YamlSequenceNode)subNode.Value)
                                    {
                                        YamlMappingNode drivers = (YamlMappingNode)DriverNodes;
                                        Participant_Data participant_data = new Participant_Data();

                                        foreach (var driver in drivers.Children)
                                            switch (driver.Key.ToString())
                                            {
                                                case "CarIdx":
                                                    try
                                                    {
                                                        participant_data.CarIdx = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "UserName":
                                                    try
                                                    {
                                                        participant_data.UserName = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "AbbrevName":
                                                    try
                                                    {
                                                        participant_data.AbbrevName = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "UserID":
                                                    try
                                                    {
                                                        participant_data.UserID = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "TeamID":
                                                    try
                                                    {
                                                        participant_data.TeamID = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "TeamName":
                                                    try
                                                    {
                                                        participant_data.TeamName = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarNumber":
                                                    try
                                                    {
                                                        participant_data.CarNumber = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarClassID":
                                                    try
                                                    {
                                                        participant_data.CarClassID = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarID":
                                                    try
                                                    {
                                                        participant_data.CarID = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarIsPaceCar":
                                                    try
                                                    {
                                                        // The YAML flag is an integer, so 1 becomes true and
                                                        // 0 false; other text fails to parse and the error
                                                        // is logged.
                                                        participant_data.CarIsPaceCar = Convert.ToBoolean(Convert.ToInt32(driver.Value.ToString()));
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarIsAI":
                                                    try
                                                    {
                                                        participant_data.CarIsAI = Convert.ToBoolean(Convert.ToInt32(driver.Value.ToString()));
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarScreenName":
                                                    try
                                                    {
                                                        participant_data.CarScreenName = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarScreenNameShort":
                                                    try
                                                    {
                                                        participant_data.CarScreenNameShort = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "CarClassShortName":
                                                    try
                                                    {
                                                        participant_data.CarClassShortName = driver.Value.ToString();
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "IsSpectator":
                                                    try
                                                    {
                                                        participant_data.IsSpectator = Convert.ToBoolean(Convert.ToInt32(driver.Value.ToString()));
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                case "IRating":
                                                    try
                                                    {
                                                        participant_data.IRating = Convert.ToInt32(driver.Value.ToString());
                                                    }
                                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        // An existing car entry gets the new static data even if
                                        // it is the pace car; a new entry is created only for cars
                                        // that are not the pace car.
                                        if (AllCarsDictionary.ContainsKey(participant_data.CarIdx))
                                        {
                                            AllCarsDictionary[participant_data.CarIdx].staticData = participant_data;
                                        }
                                        else{
                                            if (!participant_data.CarIsPaceCar){
                                                OtherCar_New occ = new OtherCar_New();
                                                occ.staticData = participant_data;
                                                AllCarsDictionary[participant_data.CarIdx] = occ;
                                            }
                                        }

                                        // Non-pace participants go into whichever
                                        // Curr_Session_Info object is current at this point of the
                                        // parse.
                                        if (!participant_data.CarIsPaceCar)
                                        {
                                            Curr_Session_Info.participants_Dict[participant_data.CarIdx] = participant_data;
                                        }
                                                    
                                    }
                                    break;
                                case "DriverCarIdx": 
                                    try
                                    {
                                        PlayerCarInfo.DriverCarIdx = Convert.ToInt32(subNode.Value.ToString());
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverUserID": 
                                    try
                                    {
                                        PlayerCarInfo.DriverUserID = Convert.ToInt32(subNode.Value.ToString());
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarIdleRPM": 
                                    try
                                    {
                                        PlayerCarInfo.DriverCarIdleRPM = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch { }
                                    break;
                                case "DriverCarSLFirstRPM":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarSLFirstRPM = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarSLLastRPM":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarSLLastRPM = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarSLShiftRPM":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarSLShiftRPM = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarRedLine":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarRedLine = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarSLBlinkRPM":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarSLBlinkRPM = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverIncidentCount":
                                    try
                                    {
                                        PlayerCarInfo.DriverIncidentCount = Convert.ToInt32(subNode.Value.ToString());
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarGearNumForward":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarGearNumForward = Convert.ToInt32(subNode.Value.ToString());
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;


                                case "DriverCarFuelKgPerLtr":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarFuelKgPerLtr = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarFuelMaxLtr":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarFuelMaxLtr = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                                case "DriverCarMaxFuelPct":
                                    try
                                    {
                                        PlayerCarInfo.DriverCarMaxFuelPct = Convert.ToDouble(subNode.Value.ToString(), CultInfo);
                                    }
                                    catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    break;
                            }
                        }
                        break;
                    case "SplitTimeInfo":
                        foreach (var subNode in (YamlMappingNode)node.Value)
                        {
                            switch (subNode.Key.ToString())
                            {
                                // Builds the Sectors array from SplitTimeInfo, skipping entries
                                // that lack SectorNum or SectorStartPct. Sector numbers index the
                                // array directly, so they must run from 0 to count - 1: entries 0,
                                // 1 and 2 starting at 0, 0.33 and 0.66 give [0, 0.33, 0.66]. A
                                // number outside that range throws when the array is filled.
                                case "Sectors":
                                    List<sector> tmpsectors = new List<sector>();
                                    foreach (var Sectors in (YamlSequenceNode)subNode.Value)
                                    {
                                        YamlMappingNode sect_node = (YamlMappingNode)Sectors;

                                        sector tmpsector = new sector();
                                        try
                                        {
                                            bool hasChildren = true;
                                            if (!sect_node.Children.ContainsKey("SectorNum"))
                                            {
                                                hasChildren = false;
                                                GlobalSimData.AddKeyNotFount("sect_node.Children", "SectorNum @ iRace 2577");
                                            }
                                            if (!sect_node.Children.ContainsKey("SectorStartPct"))
                                            {
                                                hasChildren = false;
                                                GlobalSimData.AddKeyNotFount("sect_node.Children", "SectorStartPct @ iRace 2582");
                                            }
                                            if (!hasChildren) continue;
                                            tmpsector.SectorNum = Convert.ToInt16(sect_node.Children["SectorNum"].ToString());
                                            tmpsector.SectorStartPct = Convert.ToDouble(sect_node.Children["SectorStartPct"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                            tmpsectors.Add(tmpsector);
                                        }
                                        catch (Exception ex) { ErrorInformer.AddException(ex); }
                                    }

                                    // With no usable entries there is one sector starting at 0, so
                                    // the sector lookup in ProcessData still has a boundary to
                                    // match.
                                    if (tmpsectors.Count == 0)
                                    {
                                        sector sec;
                                        sec.SectorNum = 0;
                                        sec.SectorStartPct = 0;
                                        tmpsectors.Add(sec);
                                    }
                                    this.Sectors = new double[tmpsectors.Count];
                                    foreach (sector sec in tmpsectors)
                                    {
                                        this.Sectors[sec.SectorNum] = sec.SectorStartPct;
                                    }
                                    break;
                            }
                        }
                        break;
                    case "CarSetup": break;
                    default:
                        break;
                }
                
            }
        }
        /// <summary>
        /// Stores one YAML key and value as an InfoObj; a repeated key overwrites. If the text has
        /// a space after its first character, the part before the last space is tried as an
        /// invariant-culture number and the rest becomes the unit, so "3.52 km" gives 3.52 and
        /// "km". Otherwise the whole text is tried as a number. Text that does not parse stays a
        /// string, such as "unlimited" or "Lone Qualify".
        /// </summary>
        private void Yaml_to_Dictionary(KeyValuePair<YamlNode, YamlNode> node, Dictionary<string, InfoObj> dictionary)
        {
            if (dictionary == null || node.Key == null || node.Value == null)
                return;
            string key = node.Key.ToString();
            string str = node.Value.ToString();
            InfoObj _OBj = new InfoObj();
            
            int lastSpace = str.LastIndexOf(" ", StringComparison.Ordinal);
            if (lastSpace > 0)
            {
                string unitStr = str.Substring(0, lastSpace);
                string strVal = str.Substring(lastSpace + 1, str.Length - (lastSpace + 1));

                double num;
                if (double.TryParse(unitStr, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                {
                    _OBj.Val = num;
                    _OBj.Unit = strVal;
                }
                else
                {
                    _OBj.Val = str;
                }
            }
            else
            {
                double num;
                if (double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                {
                    _OBj.Val = num;
                }
                else
                {
                    _OBj.Val = str;
                }
            }
            dictionary[key] = _OBj;
        }

        /// <summary>
        /// Releases the view and the map. Header and IsInitialized are cleared first, so
        /// IsConnected and GetData stop using them.
        /// </summary>
        private void Shutdown()
        {
            IsInitialized = false;
            Header = null;
            FileMapView.Dispose();
            iRacingFile.Dispose();
        }
        #endregion
        #region Update loop 

        // Main loop waits until sim is running then enters an update loop
        public iRace(List<string> ProcessNames)
        {
            // Adjustment variables watched for change events by CheckLastValDict, each keyed by
            // the KeyShort it updates.
            valNamesDict[KeyShort.ABS] = "dcABS";
            valNamesDict[KeyShort.BBias] = "dcBrakeBias";
            valNamesDict[KeyShort.EngineMode] = "dcEnginePower";
            valNamesDict[KeyShort.E_DeployMode] = "dcMGUKDeployMode";
            valNamesDict[KeyShort.E_HarvestMode] = "dcMGUKRegenGain";
            valNamesDict[KeyShort.Adj_F_Wing] = "dpWingFront";
            valNamesDict[KeyShort.FuelAdd] = "dpFuelAddKg";
            valNamesDict[KeyShort.FuelMap] = "dcFuelMixture";
            valNamesDict[KeyShort.Change_FL] = "dpLFTireChange";
            valNamesDict[KeyShort.Change_FR] = "dpRFTireChange";
            valNamesDict[KeyShort.Change_RL] = "dpLRTireChange";
            valNamesDict[KeyShort.Change_RR] = "dpRRTireChange";
            valNamesDict[KeyShort.TC] = "dcTractionControl";

            // Reset runs before any connection, so GlobalSimData starts clean; isReset then stays
            // true until ProcessData finishes its first full session-level pass.
            Reset();

            refreshLCD = false;
            CarName = "";
            TrackName = "";

            // In replay mode the recording is played into the shared map before the loop starts,
            // and recording is forced off so the replay is not recorded again.
            if (ReplayMode)
            {
                ReplayMMF = new Replay_MMF();
                ReplayMMF.Open(ReplayFolder, ReplayOffset);
                Recording = false;
            }
            else
            {
                GetRecordingConfig();
            }

            lastReceivedDate = DateTime.Now;

            GlobalData.SetConnectionState(ConnectionState.Initializing);

            DateTime lastUpdateTime = DateTime.Now;
            DateTime lastSessUpdateTime = DateTime.Now;
            // The loop aims at 10 ms per pass, up to 100 passes a second: a pass that took 3 ms
            // sleeps for 7 ms.
            float updateTime = 1000.0f / 100.0f;

            // Loop until we are detached
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                // Force update at a certain rate
                DateTime thisUpdateTime = DateTime.Now;
                double elapsedTime = (thisUpdateTime - lastUpdateTime).TotalMilliseconds;
                if (elapsedTime < updateTime)
                {
                    System.Threading.Thread.Sleep((int)(updateTime - elapsedTime));
                }
                lastUpdateTime = DateTime.Now;

                // The replay frame is pushed before reading, so this pass sees it; UpdateMMF
                // applies its own rate limit.
                if (ReplayMode)
                {
                    if (ReplayMMF.isOpen){
                        ReplayMMF.UpdateMMF(false);
                    }
                }

                if (IsConnected())
                {
                    int stat = Header.Status;

                    // If SessionState is missing from the variable table, or the status is below
                    // 1, or the state is Invalid, the map is reopened and state reset; Reset's
                    // guard keeps repeated attempts from clearing more than once.
                    if (GetData("SessionState") == null)
                    {
                        GlobalData.SetConnectionState(ConnectionState.Initializing);
                        Startup();
                        Reset();
                    }
                    else
                    {
                        S_state = (iRace.SessionState)GetData("SessionState");
                        if (stat < 1)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Initializing);
                            Startup();
                            Reset();
                        }
                        else if (S_state == iRace.SessionState.Invalid)
                        {
                            GlobalData.SetConnectionState(ConnectionState.Initializing);
                            Startup();
                            Reset();
                        }
                        else
                        {
                            if (stat != Last_State) // first time connection
                            {
                                Last_State = stat;
                            }
                            try
                            {
                                // ProcessData sets refreshLCD only after handling a new telemetry
                                // tick. Otherwise the pass counts as idle, and CheckPaused
                                // switches the state to Paused once pauseTimeOut has passed since
                                // the last fresh data.
                                ProcessData();
                                // Only refresh LCD when played moves
                                if (refreshLCD)
                                {
                                    lastReceivedDate = DateTime.Now;
                                    GlobalData.SetConnectionState(ConnectionState.Connected);
                                    GlobalSimData.OnSimDataUpdated();
                                    refreshLCD = false;
                                }
                                else
                                {
                                    CheckPaused();
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception in a pass is recorded and the loop carries on; the
                                // next pass starts from whatever state the failed pass left.
                                GlobalSimData.AddException(ex);
                                CheckPaused();
                            }
                        }
                    }
                }
                else
                {
                    // When not connected, clearing last_SessInfo_Update makes the first pass after
                    // reconnecting load the session info again.
                    GlobalData.SetConnectionState(ConnectionState.Initializing);
                    last_SessInfo_Update = -1;
                    Startup();
                    Reset();
                }
            }

            // Once the sim process is gone the replay map is closed and the connection state is
            // set to Off.
            if (ReplayMMF != null) {
                ReplayMMF.CloseMMF();
            }
            GlobalData.SetConnectionState(ConnectionState.Off);
        }

        /// <summary>
        /// Sets Paused once no fresh data has arrived for longer than GlobalData.pauseTimeOut. It
        /// does not set Connected again; the main loop does that.
        /// </summary>
        private void CheckPaused()
        {
            if (GlobalData.ConnectionInfo!=ConnectionState.Paused && DateTime.Now - lastReceivedDate > GlobalData.pauseTimeOut){
                GlobalData.SetConnectionState(ConnectionState.Paused);
            }
        }

        /// <summary>
        /// A non-zero ReasonOutId in the results marks the car finished and sets its displayed
        /// state: code 32 shows "DSC", and any other code shows ReasonOutStr. Cars without results
        /// are left as they are.
        /// </summary>
        private void GetFinishedState(int driverIndex)
        {
            if (Curr_Session_Info.resultsPositions_Dict == null) return;
            if (!Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex)) return;
            if (Curr_Session_Info.resultsPositions_Dict[driverIndex].ReasonOutId != 0)
            {
                if (AllCarsDictionary.ContainsKey(driverIndex))
                {
                    if (AllCarsDictionary[driverIndex].CalculatedData != null)
                    {
                        AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                    }
                }
                if (Curr_Session_Info.resultsPositions_Dict[driverIndex].ReasonOutId == 32)
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DriverState, "DSC");
                    return;
                }
                else
                {
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DriverState, Curr_Session_Info.resultsPositions_Dict[driverIndex].ReasonOutStr);
                }
            }
        }

        /// <summary>
        /// Clears per-car state, cached adjustment values and GlobalSimData. The isReset guard
        /// makes further calls do nothing until ProcessData clears the flag after its next full
        /// session-level update, so several triggers in one pass reset only once. When
        /// GlobalSimData's sector count differs from a non-empty Sectors array, it is cleared with
        /// that many sectors and default times of start distance / 5, so TrackSize 5000 and [0,
        /// 0.33, 0.66] give 0, 330 and 660; otherwise it is cleared with a single sector.
        /// </summary>
        private void Reset()
        {
            if (isReset)return;
            qualyAbsolutPosDict = null;
            Player_IncidentCount = 0;
            Elapsedtime = 0;


            AllCarsDictionary.Clear();
            lastValidCarData = new testCarData[64];
            lastValDict = new Dictionary<KeyShort, ValObject>();
            
            if (GlobalSimData.GetSectorCount() != Sectors.Length && Sectors.Length != 0)
            {
                int[] defTimes = new int[Sectors.Length];
                for (int i = 0; i < Sectors.Length; i++)
                {
                    double sectorMeters = TrackSize * Sectors[i];
                    defTimes[i] = Convert.ToInt32(sectorMeters / 5);
                }
                GlobalSimData.Clear(Sectors.Length, true, defTimes);

            }
            else
            {
                GlobalSimData.Clear(1, true);
            }
            // Forces the next ProcessData pass to run the session-level block even if the
            // session-info tick has not changed.
            isUpdateProcessed = false;
            isReset = true;
        }
        bool isUpdateProcessed = false;


        /// <summary>
        /// Runs one update pass. Driver inputs, setup values, temperatures, pressures, wear, LEDs,
        /// RPM, gear and speed are pushed on every call. Session info is reparsed when its tick
        /// changes. The session-level block (car, track, race length, laps from the results) runs
        /// after a reset or a YAML change. The per-car timing block runs only when the telemetry
        /// tick has moved on and SessionTime has advanced, and only its completion sets refreshLCD.
        /// </summary>
        private void ProcessData()
        {
            //Throttle Brake Clutch
            object obj = GetData("Throttle");
            if (obj != null)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, Convert.ToDouble(obj));

            obj = GetData("Brake");
            if (obj != null)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, Convert.ToDouble(obj));

            // The clutch value is inverted before it is stored, so a raw 0.2 becomes 0.8.
            obj = GetData("Clutch");
            if (obj != null)
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, (1.0-Convert.ToDouble(obj)));

            //Steering
            obj = GetData("SteeringWheelAngleMax");
            // The steering angle is divided by the wheel's maximum angle and its sign flipped, so
            // 1.5 against a maximum of 3.0 stores -0.5. Without SteeringWheelAngleMax a fixed
            // fallback divisor is used.
            float angleMax;
            if (obj != null)
                angleMax = Convert.ToSingle(obj);
            else
                angleMax = 6.28318548f;

            obj = GetData("SteeringWheelAngle");
            if (obj != null)
            {
                float val = Convert.ToSingle(obj) / angleMax;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, Convert.ToDouble(val * -1));
            }

            // Calvelin Ape2 Dash Text
            
            SetData("dcThrottleShape", KeyShort.ThrtlShap, typeof(CustomInt), false, 1);
            SetData("dcAntiRollFront", KeyShort.ARB_F, typeof(CustomInt), false, 1);
            SetData("dcAntiRollRear", KeyShort.ARB_R, typeof(CustomInt), false, 1);

            SetData("dcWeightJackerLeft", KeyShort.WJ_L, typeof(CustomInt), false, 1);
            SetData("dcWeightJackerRight", KeyShort.WJ_R, typeof(CustomInt), false, 1);

            SetData("dcDiffEntry", KeyShort.Diff_1, typeof(CustomInt), false, 1);
            SetData("dcDiffMiddle", KeyShort.Diff_2, typeof(CustomInt), false, 1);
            SetData("dcDiffExit", KeyShort.Diff_3, typeof(CustomInt), false, 1);

            //Temperatures
            SetPressureData("FuelPress", KeyShort.FuelPress);
            SetPressureData("OilPress", KeyShort.OilPress);
            SetPressureData("LFcoldPressure", KeyShort.FLTyrePress);
            SetPressureData("RFcoldPressure", KeyShort.FRTyrePress);
            SetPressureData("LRcoldPressure", KeyShort.RLTyrePress);
            SetPressureData("RRcoldPressure", KeyShort.RRTyrePress);

            SetTemperatureData("WaterTemp", KeyShort.WaterTemp);
            SetTemperatureData("OilTemp", KeyShort.OilTemp);
            SetTemperatureData("AirTemp", KeyShort.AirTemp);
            SetTemperatureData("TrackTempCrew", KeyShort.TrackTemp);

            SetTemperatureData("LFtempCL", KeyShort.FL_TyreTemp_Outside);
            SetTemperatureData("LFtempCM", KeyShort.FLTyretemp);
            SetTemperatureData("LFtempCR", KeyShort.FL_TyreTemp_Inside);

            SetTemperatureData("RFtempCL", KeyShort.FR_TyreTemp_Outside);
            SetTemperatureData("RFtempCM", KeyShort.FRTyretemp);
            SetTemperatureData("RFtempCR", KeyShort.FR_TyreTemp_Inside);

            SetTemperatureData("LRtempCL", KeyShort.RL_TyreTemp_Outside);
            SetTemperatureData("LRtempCM", KeyShort.RLTyretemp);
            SetTemperatureData("LRtempCR", KeyShort.RL_TyreTemp_Inside);

            SetTemperatureData("RRtempCL", KeyShort.RR_TyreTemp_Outside);
            SetTemperatureData("RRtempCM", KeyShort.RRTyretemp);
            SetTemperatureData("RRtempCR", KeyShort.RR_TyreTemp_Inside);


            
            // Each wear value is stored as a bar value first; only when that succeeds is it read
            // back and stored again times 100 with no decimals, so 0.87 gives 87.
            if(SetData("LFwearM", KeyShort.Wear_FL_Bar, typeof(CustomDouble), false, 1)){
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomDouble(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FL_Bar)).val * 100.0, false, 0));
            }
            if(SetData("RFwearM", KeyShort.Wear_FR_Bar, typeof(CustomDouble), false, 1)){
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomDouble(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_FR_Bar)).val * 100.0, false, 0));
            }
            if(SetData("LRwearM", KeyShort.Wear_RL_Bar, typeof(CustomDouble), false, 1)){
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomDouble(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RL_Bar)).val * 100.0, false, 0));
            }
            if(SetData("RRwearM", KeyShort.Wear_RR_Bar, typeof(CustomDouble), false, 1)){
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomDouble(((CustomDouble)GlobalSimData.GetValue_DataDictionary(KeyShort.Wear_RR_Bar)).val * 100.0, false, 0));
            }
            


            #region Leds left/right 
            obj = GetData("BrakeABSactive");
            if (obj != null)
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.ABS_Active, (bool)obj);

            obj = GetData("DRS_Status");
            if (obj != null){

                // DRS_Status steps: above 2 sets both active and allowed, 2 sets only allowed, 1
                // lights only the next-zone LED, and 0 clears all three.
                int sts = Convert.ToInt32(obj);
                if (sts > 2){
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, true);
                }else{
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, false);
                }

                if (sts > 1){
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, true);
                }else{
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, false);
                }

                if (sts == 1){
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, true);
                }else{
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, false);
                }
            }
            #endregion
            #region Speed RPM Gear
            obj = GetData("RPM");
            if (obj != null)
                GlobalSimData.UpdateRPM(Convert.ToDouble(obj), true);

            obj = GetData("Gear");
            if (obj != null)
                GlobalSimData.UpdateGear(Convert.ToInt32(obj));

            obj = GetData("Speed");
            if (obj != null)
                GlobalSimData.UpdateSpeedMeterPerSecond(Convert.ToDouble(obj));
            #endregion
            #region LeftRight
            obj = GetData("CarLeftRight");
            if (obj != null)
            {
                // The boxed int unboxes straight to the enum because the enum's underlying type is
                // int.
                irsdk_CarLeftRight CarLeftRight = (irsdk_CarLeftRight)obj;
                if (CarLeftRight == iRace.irsdk_CarLeftRight.Clear || CarLeftRight == iRace.irsdk_CarLeftRight.Off)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else if (CarLeftRight == iRace.irsdk_CarLeftRight.Left || CarLeftRight == iRace.irsdk_CarLeftRight.twoCarsLeft)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }else if (CarLeftRight == iRace.irsdk_CarLeftRight.Right || CarLeftRight == iRace.irsdk_CarLeftRight.twoCarsRight)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, true);
                }else if (CarLeftRight == iRace.irsdk_CarLeftRight.LeftRight){
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, true);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, true);
                }
            }
            #endregion
            #region Session Info
            // The header's session-info counter changes whenever the sim publishes new YAML; the
            // block below reparses only then.
            int SessionInfoTick = Header.SessionInfoUpdate;
            if (SessionInfoTick != last_SessInfo_Update)
            {
                isUpdateProcessed = false;

                // get session ID
                Weekend_Info.Info_Dict.TryGetValue("SessionID", out OBj);
                int sessID = Convert.ToInt32(OBj.Val);
                Weekend_Info.Info_Dict.TryGetValue("SubSessionID", out OBj);
                int subID = Convert.ToInt32(OBj.Val);
                
                if (SessionID != sessID || SubSessionID != subID)
                {
                    Reset();
                    SessionID = sessID;
                    SubSessionID = subID;
                    CreateRecSIDFolder();
                    last_SessInfo_Update = SessionInfoTick;
                }
                
                // A new session number within the same event resets timing and lets the recorder
                // write a fresh Offset.txt marker for it.
                SessionNum = Convert.ToInt16(GetData("SessionNum"));
                if (SessionNum != oldSessionNum)
                {
                    Reset();
                    oldSessionNum = SessionNum;
                    isWrittenSessionNumOffset = false;
                }

                // A counter that went backwards, or the first load after connecting, also resets
                // and starts a recording folder.
                if (SessionInfoTick < last_SessInfo_Update || last_SessInfo_Update == -1)
                {
                    Reset();
                    CreateRecSIDFolder();
                    oldSessionNum = SessionNum;
                }

                // Load new data into session info dict
                UpdateNum = SessionInfoTick;
                Update_WeekendInfo();

                last_SessInfo_Update = SessionInfoTick;

                Weekend_Info.Info_Dict.TryGetValue("TrackDisplayName", out OBj);
                TrackName = OBj.Val.ToString();

                if (TrackName == "")
                {
                    Weekend_Info.Info_Dict.TryGetValue("TrackDisplayShortName", out OBj);
                    TrackName = OBj.Val.ToString();
                }

                Weekend_Info.Info_Dict.TryGetValue("TrackLength", out OBj);
                // TrackLength arrives as text like "3.52 km"; its number times 1000 gives 3520.
                TrackSize = Convert.ToDouble(OBj.Val) * 1000;

                Weekend_Info.Info_Dict.TryGetValue("TrackID", out OBj);
                TrackID = Convert.ToInt32(OBj.Val);
                

                Weekend_Info.Options_Dict.TryGetValue("QualifyScoring", out OBj);


                Curr_Session_Info.Info_Dict.TryGetValue("SessionLaps", out OBj);
                // "unlimited" laps leave lapsTotal at 0 and turn off the finish-by-lap-count
                // check.
                if (OBj.Val.ToString() == "unlimited")
                {
                    Unlimited_Laps = true;
                    lapsTotal = 0; 
                }
                else
                {
                    Unlimited_Laps = false;
                    lapsTotal = Convert.ToInt32(OBj.Val);
                }

                Curr_Session_Info.Info_Dict.TryGetValue("SessionNumLapsToAvg", out OBj);
                N_LapsToAvg = Convert.ToInt16(OBj.Val);
                
                if (Curr_Session_Info.Info_Dict.TryGetValue("SessionType", out OBj))
                {
                    Session = (string)OBj.Val;
                }
                else
                {
                    Session = "Unknown";
                }
                // Race sessions use absolute positions. For any other session the qualifying grid
                // table is dropped, and ranking is by lap average when SessionNumLapsToAvg is set,
                // or by best lap otherwise.
                if (Session == "Race")
                {
                    ScoringType = scoringType.RacePos;
                }
                else if (N_LapsToAvg != 0)
                {
                    ScoringType = scoringType.LapsToAvg;
                    qualyAbsolutPosDict = null;
                }
                else
                {
                    ScoringType = scoringType.Best_Lap;
                    qualyAbsolutPosDict = null;
                }
                
            }
            #endregion

            obj = GetData("PlayerCarIdx");
            // Without a valid player index nothing below can run, so the pass ends without setting
            // refreshLCD.
            if (obj == null){GlobalSimData.AddIndexOutofRange("PlayerCarIdx=null", 0, 0, " @3304"); return;}
            MyCar_idx = Convert.ToInt32(obj);
            if (MyCar_idx < 0){GlobalSimData.AddIndexOutofRange("MyCar_idx < 0", MyCar_idx, MyCar_idx, " @3312"); return;}

            bool Changed_Driver_Positions = false;
            // Runs after a reset or new YAML. isUpdateProcessed stays false if the pass returns
            // early, so the block is tried again on the next call.
            if (isUpdateProcessed == false)
            {
                if (isReset)
                {
                    // Same sector sizing as in Reset, repeated here because Sectors may only now
                    // have been parsed from SplitTimeInfo.
                    if (GlobalSimData.GetSectorCount() != Sectors.Length && Sectors.Length != 0)
                    {
                        int[] defTimes = new int[Sectors.Length];
                        for (int i = 0; i < Sectors.Length; i++)
                        {
                            double sectorMeters = TrackSize * Sectors[i];
                            defTimes[i] = Convert.ToInt32(sectorMeters / 5);
                        }
                        GlobalSimData.Clear(Sectors.Length, true, defTimes);

                    }
                    else
                    {
                        GlobalSimData.Clear(1, true);
                    }

                    // If the player's car is not in the participant list yet, the pass stops at
                    // the else below; isReset and isUpdateProcessed are unchanged, so the whole
                    // block repeats next pass.
                    if (Curr_Session_Info.participants_Dict.ContainsKey(MyCar_idx))
                    {
                        CarID = Curr_Session_Info.participants_Dict[MyCar_idx].CarID;
                        CarClassID = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassID;

                        if (Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenName != "")
                        {
                            CarName = Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenName;
                        }
                        else
                        {
                            CarName = Curr_Session_Info.participants_Dict[MyCar_idx].CarScreenNameShort;
                        }
                        if (Curr_Session_Info.participants_Dict[MyCar_idx].CarClassShortName != "")
                        {
                            CarClass = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassShortName;
                        }
                        else
                        {
                            CarClass = Curr_Session_Info.participants_Dict[MyCar_idx].CarClassID.ToString();
                        }

                        // Car and track are identified by numeric IDs with CID_ and TID_ prefixes,
                        // so car 67 at track 123 gives CID_67 and TID_123.
                        GlobalSimData.CarTrackSessionChange(simID.ToString(), "CID_" + CarID.ToString(), "TID_" + TrackID.ToString(), Session);
                        GlobalSimData.SetCarName(CarName);
                        GlobalSimData.SetCarClassName(CarClass);
                        GlobalSimData.SetSessionName(Session);
                        GlobalSimData.SetTrackName(TrackName);
                    }
                    else { return; }

                    Curr_Session_Info.Info_Dict.TryGetValue("SessionLaps", out OBj);
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        Unlimited_Laps = true;
                        lapsTotal = 0;
                    }
                    else
                    {
                        Unlimited_Laps = false;
                        lapsTotal = Convert.ToInt32(OBj.Val);
                    }

                    // "unlimited" session time leaves sessionTime empty. The race length carries
                    // laps, time or both; when both are unlimited none is set.
                    Curr_Session_Info.Info_Dict.TryGetValue("SessionTime", out OBj);
                    CustomTimes sessionTime = new CustomTimes();
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        Unlimited_Time = true;
                    }
                    else
                    {
                        sessionTime = new CustomTimes(Convert.ToDouble(OBj.Val), false, 3);
                        Unlimited_Time = false;
                    }

                    if (!Unlimited_Laps && !Unlimited_Time)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(lapsTotal, sessionTime));
                    }else if (!Unlimited_Laps)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(lapsTotal));
                    }
                    else if (!Unlimited_Time)
                    {
                        GlobalSimData.SetRaceLength(new RaceLength(sessionTime));
                    }

                    // The shift point is the blink RPM when it lies below the red line, and
                    // otherwise midway between the last shift light and the red line, so 7500 and
                    // 8000 give 7750.
                    if (PlayerCarInfo.DriverCarSLBlinkRPM < PlayerCarInfo.DriverCarRedLine) { OSP_RPM = PlayerCarInfo.DriverCarSLBlinkRPM; }
                    else { OSP_RPM = PlayerCarInfo.DriverCarSLLastRPM + (PlayerCarInfo.DriverCarRedLine - PlayerCarInfo.DriverCarSLLastRPM) / 2; }

                    GlobalSimData.SetMaxGear(PlayerCarInfo.DriverCarGearNumForward);
                    GlobalSimData.SetMaxRPM(PlayerCarInfo.DriverCarRedLine);

                    // The fuel unit comes from the FuelLevel variable's declared unit; l, kg and
                    // gal are recognised, and anything else stays Unknown.
                    Unit_Fuel fuelUnit = Unit_Fuel.Unknown;
                    if (VarHeaders.ContainsKey("FuelLevel"))
                    {
                        if (VarHeaders["FuelLevel"].Unit == "l")
                        {
                            fuelUnit = Unit_Fuel.Liters;
                        }else if (VarHeaders["FuelLevel"].Unit == "kg")
                        {
                            fuelUnit = Unit_Fuel.Kilo;
                        }else if (VarHeaders["FuelLevel"].Unit == "gal")
                        {
                            fuelUnit = Unit_Fuel.Gallons;
                        }
                    }
                    // A missing or non-positive density falls back to 0.75.
                    if (PlayerCarInfo.DriverCarFuelKgPerLtr > 0)
                    {
                        GlobalSimData.SetOriginalFuelUnit(fuelUnit, PlayerCarInfo.DriverCarFuelKgPerLtr);
                    }
                    else
                    {
                        GlobalSimData.SetOriginalFuelUnit(fuelUnit, 0.75);
                    }

                    // "unlimited" becomes -1, which the incident display shows as --.
                    Weekend_Info.Options_Dict.TryGetValue("IncidentLimit", out OBj);
                    if (OBj.Val.ToString() == "unlimited")
                    {
                        incidentLimit = -1;
                    }
                    else
                    {
                        incidentLimit = Convert.ToInt32(OBj.Val);
                    }
                }



                // Strength of field is the mean iRating of cars with a positive rating, so ratings
                // 2000, 3000 and 0 give 2500; with none it is 0.
                double iRatingSum = 0;
                int iRatingCount = 0;
                foreach (int key in AllCarsDictionary.Keys)
                {
                    if ((AllCarsDictionary[key].staticData != null) && (AllCarsDictionary[key].staticData.IRating > 0))
                    {
                        iRatingSum += AllCarsDictionary[key].staticData.IRating;
                        iRatingCount++;
                    }

                }
                if ((iRatingSum > 0) && (iRatingCount > 0))
                { 
                    strengthOfField = Convert.ToInt32(iRatingSum / iRatingCount); 
                }
                else
                { 
                    strengthOfField = 0; 
                }

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SoF, new CustomInt(strengthOfField, false));


                // Only cars unknown to GlobalSimData are added, each starting at its completed lap
                // count from the results, or at 0 when it has no results.
                ICollection<int> driverIDs = GlobalSimData.GetDriverIDs();
                // Add all players and static info
                foreach (KeyValuePair<int, Participant_Data> entry in Curr_Session_Info.participants_Dict)
                {
                    if (!driverIDs.Contains(entry.Key))
                    {
                        var lapCount = 0;
                        if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(entry.Key))
                        {//relative does not have resultsPositions_Dict for timed session:(
                            lapCount = Curr_Session_Info.resultsPositions_Dict[entry.Key].LapsComplete;
                        }
                        GlobalSimData.AddDriver(entry.Key, lapCount, TrackSize, entry.Value.CarClassID.ToString());
                        // Car and class names use the full screen name and the class short name,
                        // falling back to the short screen name and the numeric class ID when
                        // those are empty.
                        if (entry.Value.CarScreenName != "")
                        {
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.Car, entry.Value.CarScreenName);
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.Car, entry.Value.CarScreenNameShort);
                        }
                        if (entry.Value.CarClassShortName != "")
                        {
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.CarClass, entry.Value.CarClassShortName);
                        }
                        else
                        {
                            GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.CarClass, entry.Value.CarClassID.ToString());
                        }
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.Name, entry.Value.UserName);
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(entry.Key, KeyShort.DriverState, "Run");
                    }
                }

                //actual player changed?
                if (GlobalSimData.GetPlayerID() != MyCar_idx)
                {
                    // Switching the player index also rebuilds the lap duration text for the new
                    // car.
                    GlobalSimData.SetPlayerID(MyCar_idx);
                    GlobalSimData.SetLapDurationString(MyCar_idx);
                }
                if (isReset)
                {
                    // set laptime to zero
                    GlobalSimData.AddorUpdate_Drivers_InfoDict(MyCar_idx, KeyShort.CurS1, new CustomTimes());
                    GlobalSimData.AddorUpdate_Drivers_ColorDictionary(MyCar_idx, KeyShort.CurS1, ColorStyleNamesDisplay.NORMAL_OFFWHITE);
                }

                // absolutPosDict collects fixed positions of finished cars for
                // UpdatePositionsRaceStyle; it stays null when no car is finished.
                absolutPosDict = null;
                Changed_Driver_Positions = false; // Reset Driver Positions flag
                                                  // loop through all drivers to check current data
                foreach (int driverIndex in GlobalSimData.GetDriverIDs())
                {
                    if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex) && AllCarsDictionary.ContainsKey(driverIndex))
                    {

                        // Finished is checked before and after GetFinishedState, so a car retired
                        // by the results in this pass is also given its fixed position.
                        if (!AllCarsDictionary[driverIndex].CalculatedData.Finished)
                        {
                             GetFinishedState(driverIndex);
                        }
                        if (AllCarsDictionary[driverIndex].CalculatedData.Finished)
                        {
                            if (absolutPosDict == null)
                            {
                                absolutPosDict = new Dictionary<int, int>();
                            }
                            absolutPosDict.Add(driverIndex, Curr_Session_Info.resultsPositions_Dict[driverIndex].Position);
                        }
                        // If we should process a change in laps
                        if (AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed < Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete)
                        {
                            // Check to see if any laps were missed for this driver before creating a lap [delta]
                        
                            AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = 0.0; // no longer considered just updated

                            // numLapsNeeded compares the results with GlobalSimData's lap count.
                            // LapsComplete 5 and a count of 4 give 2: empty laps fill up to lap 4
                            // and lap 5 is added. A value of 1 adds just the lap, 0 replaces the
                            // last lap's time, and a negative value does nothing, leaving
                            // LapsProcessed as it was.
                            int LapCompleted = GlobalSimData.GetDriversLapCount(driverIndex);
                            int numLapsNeeded = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete + 1 - LapCompleted;
                            if (numLapsNeeded > 0)
                            {
                                if (numLapsNeeded > 1)
                                {
                                    GlobalSimData.AddEmptyLapsCompleted(driverIndex, Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete -1);
                                    if ((Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime != Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime) ||
                                       (Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime != Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete))
                                    {
                                        Changed_Driver_Positions = true;
                                        GlobalSimData.iRacingReplaceLap(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime, false, 3), Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestLap);
                                    }
                                }

                                if (driverIndex != MyCar_idx)
                                {
                                    // In Lone Qualify, other cars also get their last lap written
                                    // as a sector 1 time.
                                    if (Session == "Lone Qualify")
                                        {
                                            GlobalSimData.AddCurrentSector(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime, false, 3), 1, false);
                                        }
                                }
                                Changed_Driver_Positions = true;
                                CustomTimes last_LapTime;
                                if (Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime <= 0)
                                {
                                    object lstLpt = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.LastLpt);
                                    if (lstLpt != null)
                                    { 
                                        last_LapTime = (CustomTimes)(lstLpt); 
                                    }
                                    else
                                    { 
                                        last_LapTime = new CustomTimes(); 
                                    }
                                    last_LapTime.dec = 3;
                                    last_LapTime.inValid = true;

                                    last_LapTime = new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime, false, 3);
                                   
                                }
                                else
                                {
                                    last_LapTime = new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime, false, 3);
                                }

                                Changed_Driver_Positions = true;
                                // Laps from the results are added as confirmed, and LapsProcessed
                                // records the count so the same laps are not added again.
                                GlobalSimData.AddLap(driverIndex, last_LapTime, Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete, Confirmed.LapAndFinalSectorConfirmed, true);
                                AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete;

                            }
                            else if (numLapsNeeded == 0)
                            {
                                Changed_Driver_Positions = true;
                                GlobalSimData.iRacingReplaceLap(driverIndex, new CustomTimes(Curr_Session_Info.resultsPositions_Dict[driverIndex].LastTime, false, 3), Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete);
                                AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = Curr_Session_Info.resultsPositions_Dict[driverIndex].LapsComplete;
                            }
                        }
                        else // not looking at laps pr missing laps so just check if new best lap
                        {
                            // With no new laps, a fastest time in the results that differs in
                            // whole milliseconds from the stored best replaces that car's best
                            // lap.
                            if (Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime > 0.0)
                            {
                                double resultsBestTime = Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestTime;

                                CustomTimes CBL = GlobalSimData.GetBestLaptime(driverIndex);
                                CustomTimes bestLap = new CustomTimes(resultsBestTime, false, 3);
                                if (CBL.totalTimeInMS != bestLap.totalTimeInMS)
                                {
                                    Changed_Driver_Positions = true;
                                    GlobalSimData.iRacingReplaceLap(driverIndex, bestLap, Curr_Session_Info.resultsPositions_Dict[driverIndex].FastestLap);
                                }
                            }
                        }
                    }
                }
                // Positions and gaps are recomputed after a reset or after any lap change from the
                // results.
                if (isReset || Changed_Driver_Positions)
                {                      
                    if (ScoringType == scoringType.Best_Lap)
                    {
                        GlobalSimData.UpdatePositionsQualyStyle();
                        GlobalSimData.UpdateGapsQualyStyle();
                    }
                    else if (ScoringType == scoringType.RacePos)
                    {
                        GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                        GlobalSimData.UpdateGapsRaceStyle(1);
                    }
                }

                // From here on only the per-tick block runs, until the next reset or YAML change.
                isReset = false;
                isUpdateProcessed = true;
            }

            #region Processed Data
            // The largest buffer tick count identifies the telemetry frame. An unchanged tick
            // means this frame was already handled, so the pass ends and the main loop treats it
            // as idle.
            int OffsetLatest = Header.GetLatestTicks;
            if (oldOffsetLatest == OffsetLatest)
            {
                return;
            }

            // Write Data to file
            if (Recording)
            {
                // The ratio of sim ticks to recorded frames is set until the header is written:
                // TickRate 60 and FPS 20 give 3. A TickRate below FPS lowers FPS to match, so 10
                // against 20 gives a ratio of 0 and an FPS of 10.
                if (!isWrittenRecHeader)
                {
                    RecTickRatio = (int)((double)(Header.TickRate) / (double)FPS);
                    if (Header.TickRate < FPS)
                    {
                        FPS = Header.TickRate;
                    }
                }

                // A frame is saved once the tick stored from the previous pass is more than
                // RecTickRatio past the last saved one; with a ratio of 3, a save at 100 is
                // followed by one at 104.
                if ((oldOffsetLatest - RecordTicks) > RecTickRatio)
                {
                    mmf_Safe_Var_Buffer();
                    RecordTicks = oldOffsetLatest;
                }
            }

            //actual player changed?
            if (GlobalSimData.GetPlayerID() != MyCar_idx)
            {
                GlobalSimData.SetPlayerID(MyCar_idx);
                GlobalSimData.SetLapDurationString(MyCar_idx);
            }
            //Elapsed Time
            oldElapsed = Elapsedtime;

            // SessionTime falling by more than 4 seconds means the session clock started over:
            // 120.0 then 115.5 resets, while a smaller step back such as 120.0 then 117.0 only
            // skips the rest of the pass.
            TimeLeft = Convert.ToDouble(GetData("SessionTimeRemain"));
            Elapsedtime = Convert.ToDouble(GetData("SessionTime"));
            if (oldElapsed > Elapsedtime+4){
                Reset();
                return;
            }

            // UpdateDelta is the time between processed frames. With no forward progress, such as
            // a paused sim or a repeated time, the pass ends without refreshing.
            if (oldElapsed < Elapsedtime)
                UpdateDelta = Elapsedtime - oldElapsed;
            else
            {
                UpdateDelta = 0.0;
                return;
            }

            // Time left is shown only for timed sessions.
            if (Unlimited_Time == false)
            {
                GlobalSimData.UpdateTimeLeft(new CustomTimes(TimeLeft, false));
            }
            #region EngineWarning
            // EngineWarnings is read as an int and reinterpreted as the flag enum; each LED is
            // written on every pass, so it also turns off again.
            EngineWarnings EngWarn = (EngineWarnings)Convert.ToInt32(GetData("EngineWarnings"));
            if (EngWarn.HasFlag(EngineWarnings.PitSpeedLimiter))
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, true);
            else
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, false);

            if (EngWarn.HasFlag(EngineWarnings.WaterTempWarning))
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.isOverheating, true);
            else
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.isOverheating, false);

            #endregion
            #region SessionFlags
            // Every FIA flag is written on each pass, so a flag the sim withdraws is cleared on
            // the display too.
            SessionFlags flags = (SessionFlags)Convert.ToInt32(GetData("SessionFlags"));

            if (flags.HasFlag(SessionFlags.yellow))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);

            if (flags.HasFlag(SessionFlags.yellowWaving))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);

            if (flags.HasFlag(SessionFlags.blue))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);

            if (flags.HasFlag(SessionFlags.red))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.RedFlag, false);

            if (flags.HasFlag(SessionFlags.black) || flags.HasFlag(SessionFlags.disqualify))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);

            if (flags.HasFlag(SessionFlags.green))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);

            if (flags.HasFlag(SessionFlags.white))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);

            if (flags.HasFlag(SessionFlags.checkered))
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
            else
                GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);

            #endregion
            //SessionState
            S_state = (SessionState)GetData("SessionState");
            #region RaceStart Processing on session state
            // Race start is the Warmup to Racing transition. Its time is placed between the two
            // samples, so 300.00 with a delta of 0.05 gives 299.975, and every known car starts
            // lap 1 from it with a clean lap.
            if (ScoringType == scoringType.RacePos)
            {
                if (S_state == SessionState.Racing && oldSessionState == SessionState.Warmup) // Start of race start time
                {
                    RaceStartET = Elapsedtime - (UpdateDelta / 2.0);
                    foreach (var driverIndex in AllCarsDictionary.Keys)
                    {
                        AllCarsDictionary[driverIndex].CalculatedData.LapStartET = RaceStartET;
                        AllCarsDictionary[driverIndex].CalculatedData.Lap = 1;
                        if (lastValidCarData[driverIndex] != null)
                            lastValidCarData[driverIndex].inValid = false;
                    }

                    GlobalSimData.RaceStart();
                }
            }
            #endregion            
            // Stored after the check so the next pass compares against this pass's state.
            oldSessionState = S_state;

            // Per-car arrays indexed by car index, read from the current buffer.
            // CarIdxTrackSurface is converted to TrackLocation once so later comparisons use the
            // enum.
            int[] CarIdxLapCompleted = GetData("CarIdxLapCompleted") as int[];
            float[] CarIdxLastLapTime = GetData("CarIdxLastLapTime") as float[];
            int[] CarIdxLap = GetData("CarIdxLap") as int[];
            float[] CarIdxLapDistPct = GetData("CarIdxLapDistPct") as float[];

            int[] CarIdxTrackSurface = GetData("CarIdxTrackSurface") as int[];
            TrackLocation[] CarIdxTrackSurfaceNE = new TrackLocation[CarIdxTrackSurface.Length];
            for (int i=0; i<CarIdxTrackSurface.Length; i++) {
                CarIdxTrackSurfaceNE[i] = (TrackLocation)CarIdxTrackSurface[i];
            }
            bool[] CarIdxOnPitRoad = GetData("CarIdxOnPitRoad") as bool[];
            int[] CarIdxPosition = GetData("CarIdxPosition") as int[];
            int[] CarIdxClassPosition = GetData("CarIdxClassPosition") as int[];
            double[] CarIdxF2Time = GetData("CarIdxF2Time") as double[];
            int[] CarIdxPaceLine = GetData("CarIdxPaceLine") as int[];
            int[] CarIdxPaceRow = GetData("CarIdxPaceRow") as int[];
            int[] CarIdxPaceFlags = GetData("CarIdxPaceFlags") as int[];
            bool[] CarIdxP2P_Status = GetData("CarIdxP2P_Status") as bool[];
            int[] CarIdxP2P_Count = GetData("CarIdxP2P_Count") as int[];
            float[] CarIdxRPM = GetData("CarIdxRPM") as float[];
            float[] CarIdxGear = GetData("CarIdxGear") as float[];

            // Adjustment values are compared and published only while the player's car is in the
            // world.
            if (CarIdxTrackSurfaceNE[MyCar_idx] != TrackLocation.NotInWorld)
            {
                CheckLastValDict();
            }

            #region E_Wear
            // Battery level is stored twice, as a 0 to 1 bar value and as a percentage with one
            // decimal, so 0.63 also gives 63.0.
            obj = GetData("EnergyERSBatteryPct");
            if (obj != null)
            {
                double test_val = Convert.ToDouble(obj);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, test_val);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(test_val*100.0, false, 1));
            }

            bool Wear_Data_ok = true;

            obj = GetData("EnergyBatteryToMGU_KLap");
            if (obj != null)
                K_used = Convert.ToDouble(obj);
            else
            {
                Wear_Data_ok = false;
                K_used = 0;
            }

            obj = GetData("EnergyMGU_KLapDeployPct");
            if (obj != null)
                K_percent = Convert.ToDouble(obj);
            else
            {
                Wear_Data_ok = false;
                K_percent = 0;
            }

            // Per-lap deployment budget: K_Max = K_used / K_percent, so 20000 used at 0.5 gives
            // 40000. After dividing by 10000 that shows 2.0 used and 2.0 left, with 0.5 used and
            // 0.5 left as fractions. When either input is zero K_Max keeps its previous value.
            if (Wear_Data_ok)
            {
                try
                {
                    if (K_used > 0 && K_percent > 0)
                    {
                        K_Max = K_used / K_percent;
                    }
                }catch { K_percent = 0; }

                E_LapUsed_Percent = K_percent;
                E_LapLeft_Percent = 1.0 - K_percent;
                E_LapUsed = K_used / 10000;
                E_LapLeft = ((K_Max - K_used) / 10000);

                Kers = E_LapLeft;

                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, new CustomDouble(E_LapUsed, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, new CustomDouble(E_LapUsed_Percent, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, new CustomDouble(E_LapLeft, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, new CustomDouble(E_LapLeft_Percent, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomDouble(Kers, false, 1));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, new CustomDouble(E_LapLeft, false, 1));
            }
            else
            {
                // Without both variables the counters are zeroed and nothing is published.
                K_used = 0;
                K_percent = 0;
                K_Max = 0;
            }
            #endregion
            #region Push2Pass

            // A negative count means there is no push-to-pass data. When it is active the display
            // shows "On", otherwise the remaining count.
            if (CarIdxP2P_Count[MyCar_idx] >= 0)
            {
                Push2Pass_Count = CarIdxP2P_Count[MyCar_idx];
                Push2Pass_Active = CarIdxP2P_Status[MyCar_idx];
                if (CarIdxP2P_Status[MyCar_idx])
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, "On");
                else
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Push2Pass, new CustomInt(CarIdxP2P_Count[MyCar_idx], false));
            }
            else
            {
                Push2Pass_Count = 0;
                Push2Pass_Active = false;
            }
            #endregion
            #region Fuel        
            int lapsCompleted = Convert.ToInt32(GetData("LapCompleted"));
            double fuelVal = Convert.ToDouble(GetData("FuelLevel"));
            double fuelPct = Convert.ToDouble(GetData("FuelLevelPct"));
            // Fuel is updated only when the level or the percentage is positive, which keeps an
            // empty reading from overwriting the tracked fuel.
            if (fuelVal > 0 || fuelPct > 0)
            {
                if (CarIdxLapCompleted[MyCar_idx] >= 0 && CarIdxLapDistPct[MyCar_idx] >= 0)
                {
                    GlobalSimData.UpdateFuel(fuelVal, lapsCompleted, (double)(CarIdxLapDistPct[MyCar_idx]), fuelPct, true);
                }
                else
                {
                    GlobalSimData.UpdateFuel(fuelVal, lapsCompleted, (double)(CarIdxLapCompleted[MyCar_idx] + CarIdxLapDistPct[MyCar_idx]), fuelPct, true);
                }
            }
            #endregion
            // Fresh position table and change flag for the car loop below.
            absolutPosDict = null;
            Changed_Driver_Positions = false;
            // Go through all drivers and update data for them
            foreach(var driverIndex in GlobalSimData.GetDriverIDs())
            {
                if (AllCarsDictionary.ContainsKey(driverIndex))
                {
                    // Check to see if last lap time was incorrect
                    // If last lap time arrives late, remove previous lap
                    if (lastValidCarData[driverIndex] != null)
                    {
                        // Late lap-time correction: if a car's snapshot shows exactly one more
                        // completed lap than processed, and its current lap began over 10 seconds
                        // ago, the sim's CarIdxLastLapTime replaces that lap (an empty time when
                        // it is not positive) and the lap counts as processed.
                        if (AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed + 1 == lastValidCarData[driverIndex].lapCompleted && AllCarsDictionary[driverIndex].CalculatedData.LapStartET + 10 < Elapsedtime)
                        {
                            AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = 0.0;
                            CustomTimes replaceLapTime;

                            if (CarIdxLastLapTime[driverIndex] > 0)
                                replaceLapTime = new CustomTimes((double)(CarIdxLastLapTime[driverIndex]), true, 3);
                            else
                                replaceLapTime = new CustomTimes();

                            Changed_Driver_Positions = true;
                            GlobalSimData.iRacingReplaceLap(driverIndex, replaceLapTime, lastValidCarData[driverIndex].lapCompleted);

                            AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed = lastValidCarData[driverIndex].lapCompleted;
                        }
                    }
                    // Finished cars keep a fixed position, from the results when present and from
                    // their current position otherwise.
                    if (AllCarsDictionary[driverIndex].CalculatedData.Finished)
                    {

                        int? pos;
                        if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex))
                        {
                            pos = Curr_Session_Info.resultsPositions_Dict[driverIndex].Position;
                        }
                        else
                        {
                            pos = GlobalSimData.GetPosByDriverId(driverIndex);
                        }
                        if (pos != null)
                        {
                            if (absolutPosDict == null)
                            {
                                absolutPosDict = new Dictionary<int, int>();
                            }
                            absolutPosDict.Add(driverIndex, (int)pos);
                        }
                    }
                    else{
                    bool isInvalid = false;


                    // Look at incident count of the player
                    if (driverIndex == MyCar_idx)
                    {
                        int IncidentCountInt = Convert.ToInt32(GetData("PlayerCarMyIncidentCount"));

                        if (IncidentCountInt > 0)
                        {
                            if (Player_IncidentCount != IncidentCountInt)
                            {
                                if (Player_IncidentCount < IncidentCountInt)
                                {
                                    if (Session == "Lone Qualify"){
                                            isInvalid = true;
                                            if (lastValidCarData[driverIndex] != null) { lastValidCarData[driverIndex].inValid = true; }
                                    }
                                }
                                Player_IncidentCount = IncidentCountInt;
                            }
                        }

                        string inc;
                        if (incidentLimit < 0)
                            inc = Player_IncidentCount.ToString() + "/--";
                        else
                            inc = Player_IncidentCount.ToString() + "/" + incidentLimit;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Incidents, inc);

                    }                    
                    

                    // Only cars placed in the world are timed; the else branch handles a car that
                    // is not.
                    if (CarIdxTrackSurfaceNE[driverIndex] != TrackLocation.NotInWorld)
                    {
                        // Car has been placed onto track                                               
                        // Get current laptime and update lastLaptme for this driver
                        double LapDistPct = CarIdxLapCompleted[driverIndex] + CarIdxLapDistPct[driverIndex];

                        // On first sighting the snapshot starts with -1 positions and the lap
                        // marked invalid, because the car's lap start was not observed.
                        if (lastValidCarData[driverIndex] == null)
                        {
                            lastValidCarData[driverIndex] = new testCarData();
                            lastValidCarData[driverIndex].trackLocation = (TrackLocation)CarIdxTrackSurfaceNE[driverIndex];
                            lastValidCarData[driverIndex].inValid = true;
                            lastValidCarData[driverIndex].lapCompleted = -1;
                            lastValidCarData[driverIndex].lap = -1;
                            lastValidCarData[driverIndex].lapDistPct = -1;
                            lastValidCarData[driverIndex].onPitRoad = false;
                            lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                        }

                        if (lastValidCarData[driverIndex] != null)
                        {
                            // Going off track in Lone Qualify, or in lap-average scoring,
                            // invalidates the lap.
                            if ((lastValidCarData[driverIndex].trackLocation != CarIdxTrackSurfaceNE[driverIndex]) && (CarIdxTrackSurfaceNE[driverIndex] == TrackLocation.OffTrack)){
                                if ((Session == "Lone Qualify") || (ScoringType == scoringType.LapsToAvg)){
                                    isInvalid = true;
                                    lastValidCarData[driverIndex].inValid = true;
                                }
                            }

                            // Implied speed from the change in distance: TrackSize 4000 and a
                            // change of 0.05 laps over 1.0 s give 200, outside the ±110 limit
                            // below, so the sample counts as implausible. A zero interval gives 0.
                            double LapDistPct_Old = lastValidCarData[driverIndex].lapCompleted + lastValidCarData[driverIndex].lapDistPct;
                            double LapDistPctDif = LapDistPct - LapDistPct_Old;
                            double sampleInterval = Elapsedtime - lastValidCarData[driverIndex].elapsedTime;
                            double dif = (sampleInterval != 0) ? (TrackSize * LapDistPctDif) / sampleInterval : 0;

                            // An implausible jump invalidates the lap. If the car reports more
                            // completed laps than processed, the local arrays are rolled back to
                            // the snapshot so no lap is counted from the jump; otherwise the
                            // snapshot moves to the new position so later samples compare against
                            // it.
                            if (dif > 110 || dif < -110){
                                isInvalid = true;
                                lastValidCarData[driverIndex].inValid = true;
                                
                                if (AllCarsDictionary[driverIndex].CalculatedData.LapsProcessed < CarIdxLapCompleted[driverIndex]){
                                    CarIdxLapCompleted[driverIndex] = lastValidCarData[driverIndex].lapCompleted;
                                    CarIdxLap[driverIndex] = lastValidCarData[driverIndex].lap;
                                }else{
                                    lastValidCarData[driverIndex].trackLocation = (TrackLocation)CarIdxTrackSurfaceNE[driverIndex];
                                    lastValidCarData[driverIndex].lapCompleted = CarIdxLapCompleted[driverIndex];
                                    lastValidCarData[driverIndex].lap = CarIdxLap[driverIndex];
                                    lastValidCarData[driverIndex].lapDistPct = CarIdxLapDistPct[driverIndex];
                                    lastValidCarData[driverIndex].onPitRoad = CarIdxOnPitRoad[driverIndex];
                                    lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                                }
                            }
                            else
                            {
                                lastValidCarData[driverIndex].trackLocation = (TrackLocation)CarIdxTrackSurfaceNE[driverIndex];
                                lastValidCarData[driverIndex].lapCompleted = CarIdxLapCompleted[driverIndex];
                                lastValidCarData[driverIndex].lap = CarIdxLap[driverIndex];
                                lastValidCarData[driverIndex].lapDistPct = CarIdxLapDistPct[driverIndex];
                                lastValidCarData[driverIndex].onPitRoad = CarIdxOnPitRoad[driverIndex];
                                lastValidCarData[driverIndex].elapsedTime = Elapsedtime;
                            }
                        }

                        // Before the race starts, race scoring orders cars by the previous
                        // qualifying results instead of timing them.
                        if (S_state < SessionState.Racing && ScoringType == scoringType.RacePos && qualyAbsolutPosDict != null && qualyAbsolutPosDict.ContainsKey(driverIndex))
                        {
                            if (absolutPosDict == null)
                            {
                                absolutPosDict = new Dictionary<int, int>();
                            }
                            absolutPosDict.Add(driverIndex, qualyAbsolutPosDict[driverIndex]);
                            Changed_Driver_Positions = true;
                        }
                        else
                        {
                            // Records when the sim last published a new positive last-lap time.
                            if (AllCarsDictionary[driverIndex].CalculatedData.lastLapTimeFromArray != CarIdxLastLapTime[driverIndex])
                            {
                                AllCarsDictionary[driverIndex].CalculatedData.lastLapTimeFromArray = CarIdxLastLapTime[driverIndex];
                                if (CarIdxLastLapTime[driverIndex] > 0)
                                    AllCarsDictionary[driverIndex].CalculatedData.lapTimeChangedAt = Elapsedtime;
                            }

                            int driversLapCount = GlobalSimData.GetDriversLapCount(driverIndex);

                            // A lap count below CarIdxLapCompleted + 1 means a lap ended that
                            // GlobalSimData has not recorded yet.
                            if (driversLapCount < CarIdxLapCompleted[driverIndex] + 1) //Lap Completed
                            {
                                Changed_Driver_Positions = true;
                                double lapTime;
                                // The lap time runs from the car's own start time, with the end
                                // placed midway between samples: 190.00 - 0.05 / 2 - 100.00 =
                                // 89.975. It is 0 when no start time is known.
                                if (AllCarsDictionary[driverIndex].CalculatedData.LapStartET > 0)
                                    lapTime = Elapsedtime - (UpdateDelta / 2) - AllCarsDictionary[driverIndex].CalculatedData.LapStartET;
                                else lapTime = 0;
                                
                                // Before the lap is added, the live deltas to best, class best and
                                // session best, plus last and personal best for the player, are
                                // copied into the delta dictionaries so they keep the values
                                // reached at the line.
                                CustomTimes LBest;
                                object valDisp = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DffBest);
                                if (valDisp != null)
                                {
                                    LBest = (CustomTimes)valDisp;
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.BestLpt, LBest);
                                }
                                valDisp = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DeltaClassBest);
                                if (valDisp != null)
                                {
                                    LBest = (CustomTimes)valDisp;
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.ClassBestLaptime, LBest);
                                }
                                valDisp = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.DffSB);
                                if (valDisp != null)
                                {
                                    LBest = (CustomTimes)valDisp;
                                    GlobalSimData.AddorUpdate_Drivers_DeltaDictionary(driverIndex, KeyShort.SBlpt, LBest);
                                }
                                if (driverIndex == MyCar_idx)
                                {
                                    valDisp = GlobalSimData.GetValue_DataDictionary(KeyShort.DffLast);
                                    if (valDisp != null)
                                    {
                                        LBest = (CustomTimes)valDisp;
                                        GlobalSimData.AddorUpdate_DeltaDictionary(KeyShort.LastLpt, LBest);
                                    }
                                    valDisp = GlobalSimData.GetValue_DataDictionary(KeyShort.DffPB);
                                    if (valDisp != null)
                                    {
                                        LBest = (CustomTimes)valDisp;
                                        GlobalSimData.AddorUpdate_DeltaDictionary(KeyShort.PBlpt, LBest);
                                    }
                                }
                                // The lap is added unconfirmed and flagged invalid if either the
                                // snapshot or this pass marked it; the next lap then starts clean.
                                GlobalSimData.AddLap(driverIndex, new CustomTimes(lapTime, (lastValidCarData[driverIndex].inValid || isInvalid), 3), CarIdxLapCompleted[driverIndex], Confirmed.Unconfirmed, true);
                                lastValidCarData[driverIndex].inValid = false;
                            }

                            // A higher lap number starts a new lap. The previous start is kept in
                            // Last_LapStartET for restarts, and the new start is the midpoint
                            // between samples.
                            if (CarIdxLap[driverIndex] > AllCarsDictionary[driverIndex].CalculatedData.Lap)//Start of new lap           
                            {
                                Changed_Driver_Positions = true;
                                AllCarsDictionary[driverIndex].CalculatedData.Last_LapStartET = AllCarsDictionary[driverIndex].CalculatedData.LapStartET;
                                AllCarsDictionary[driverIndex].CalculatedData.LapStartET = Elapsedtime - (UpdateDelta / 2.0);
                                AllCarsDictionary[driverIndex].CalculatedData.Lap = CarIdxLap[driverIndex];
                                lastValidCarData[driverIndex].inValid = false;
                                // With a lap limit, reaching lapsTotal completed laps finishes the
                                // car and skips the rest of its processing in this pass.
                                if ((Unlimited_Laps != true) && (CarIdxLapCompleted[driverIndex] >= lapsTotal))
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                                    continue;
                                }
                                else
                                {
                                    // Once the state is past Racing (Checkered or CoolDown), the
                                    // next lap start also finishes the car, placing it by its
                                    // results position or its current position.
                                    if (S_state > SessionState.Racing && !AllCarsDictionary[driverIndex].CalculatedData.Finished) {
                                        AllCarsDictionary[driverIndex].CalculatedData.Finished = true;
                                        int? pos;
                                        if (Curr_Session_Info.resultsPositions_Dict.ContainsKey(driverIndex))
                                        {
                                            pos = Curr_Session_Info.resultsPositions_Dict[driverIndex].Position;
                                        }
                                        else
                                        {
                                            pos = GlobalSimData.GetPosByDriverId(driverIndex);
                                            
                                        }
                                        if (pos != null)
                                        {
                                                if (absolutPosDict == null)
                                                {
                                                    absolutPosDict = new Dictionary<int, int>();
                                                }
                                                absolutPosDict.Add(driverIndex, (int)pos);
                                        }
                                        continue;
                                    }
                                }
                            }
                            else if (CarIdxLap[driverIndex] < AllCarsDictionary[driverIndex].CalculatedData.Lap)//Re-start
                            {
                                // A lower lap number means the car was restarted or reset, and the
                                // player's fuel tracking restarts. For a positive lap, RemoveLaps
                                // is called with the new lap number and the previous start time is
                                // restored; at lap 0 or below, the lap, its start and all its
                                // deltas are cleared.
                                if (driverIndex == MyCar_idx) GlobalSimData.ResetFuel();
                                if (CarIdxLap[driverIndex] > 0)
                                {
                                    GlobalSimData.RemoveLaps(driverIndex, CarIdxLap[driverIndex]);
                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = CarIdxLap[driverIndex];
                                    AllCarsDictionary[driverIndex].CalculatedData.LapStartET = AllCarsDictionary[driverIndex].CalculatedData.Last_LapStartET;
                                }
                                else
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = 0;
                                    AllCarsDictionary[driverIndex].CalculatedData.LapStartET = 0;

                                    AllCarsDictionary[driverIndex].CalculatedData.Lap = 0;
                                    GlobalSimData.SetLapDurationString(driverIndex);
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.CurLpt, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.CurS1, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffBest, new CustomTimes());
                                    GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffSB, new CustomTimes());
                                    if (driverIndex == MyCar_idx)
                                    {
                                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DffLast, new CustomTimes());
                                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DffPB, new CustomTimes());
                                    }
                                    else
                                    {
                                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffLast, new CustomTimes());
                                        GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.DffPB, new CustomTimes());
                                    }
                                }
                            }

                            // car is on track -> update player in motion
                            if (CarIdxTrackSurfaceNE[driverIndex] > TrackLocation.NotInWorld && CarIdxLapDistPct[driverIndex] <= 1)
                            {
                                // Cars in the world with a lap fraction of at most 1 get a sector,
                                // a pit state and a current lap time.
                                Changed_Driver_Positions = true;

                                // The sector search runs from the last boundary down: with [0,
                                // 0.33, 0.66] a fraction of 0.5 fails 0.66 and matches 0.33,
                                // giving sector 2. A negative fraction counts as sector 1.
                                if (CarIdxLapDistPct[driverIndex] < 0) 
                                {
                                    AllCarsDictionary[driverIndex].CalculatedData.Sector = 1;
                                }
                                else
                                {
                                    for (int i = Sectors.Length; i > 0; i--)
                                    {
                                        if (CarIdxLapDistPct[driverIndex] >= Sectors[i-1])
                                        {
                                            AllCarsDictionary[driverIndex].CalculatedData.Sector = i;
                                            break;
                                        }
                                    }
                                }
                                // On pit road the state is Box while in the stall and FastLane
                                // otherwise; off pit road it stays None.
                                PitState tmpPitState = PitState.None;
                                if (CarIdxOnPitRoad[driverIndex])
                                {
                                    if (CarIdxTrackSurfaceNE[driverIndex] == TrackLocation.InPitStall)
                                    {
                                        tmpPitState = PitState.Box;
                                    }
                                    else
                                    {
                                        tmpPitState = PitState.FastLane;
                                    }
                                }

                                // A negative total distance sends a zero, invalid time. A valid
                                // distance with a negative fraction sends the running time with
                                // position 0.
                                if (LapDistPct >= 0)
                                {
                                    double LapTime;
                                    if (AllCarsDictionary[driverIndex].CalculatedData.LapStartET > 0)
                                    {
                                        LapTime = Elapsedtime - (UpdateDelta / 2.0) - AllCarsDictionary[driverIndex].CalculatedData.LapStartET;
                                    }
                                    else LapTime = 0;

                                    if (CarIdxLapDistPct[driverIndex] < 0)
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(LapTime, (lastValidCarData[driverIndex].inValid || isInvalid)), AllCarsDictionary[driverIndex].CalculatedData.Sector, (double)(0), tmpPitState, true);
                                    }
                                    else
                                    {
                                        GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(LapTime, (lastValidCarData[driverIndex].inValid || isInvalid)), AllCarsDictionary[driverIndex].CalculatedData.Sector, (double)(CarIdxLapDistPct[driverIndex]), tmpPitState, true);
                                    }
                                }
                                else
                                {
                                    GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(0, true, 3), AllCarsDictionary[driverIndex].CalculatedData.Sector, 0, tmpPitState, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A car that has left the world since its last snapshot has its current
                        // lap flagged invalid.
                        if (lastValidCarData[driverIndex] != null && lastValidCarData[driverIndex].trackLocation != CarIdxTrackSurfaceNE[driverIndex])
                        {
                            lastValidCarData[driverIndex].inValid = true;
                        }
                    }
                  }
                }
            }


            // Positions and gaps are recomputed once per pass, after all cars, and only when
            // something changed.
            if (Changed_Driver_Positions)
            {
                if (ScoringType == scoringType.Best_Lap)
                {
                    GlobalSimData.UpdatePositionsQualyStyle();
                    GlobalSimData.UpdateGapsQualyStyle();
                }
                else if (ScoringType == scoringType.RacePos)
                {
                    GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                    GlobalSimData.UpdateGapsRaceStyle(1);
                }
            }

            // Marks the pass as fresh data for the main loop and records the tick so the same
            // frame is not processed twice.
            refreshLCD = true;
            oldOffsetLatest = OffsetLatest;
            #endregion
        }
     
        #endregion

    }
}
