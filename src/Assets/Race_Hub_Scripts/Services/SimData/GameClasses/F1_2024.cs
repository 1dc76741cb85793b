/*
 * Turns the racing game's UDP telemetry into the shared GlobalSimData store that drives displays
 * and LEDs. The constructor fills fixed lookup tables and resets state. It then stays in a receive
 * loop for as long as the sim process runs, handing each datagram to DoStuff. DoStuff checks the
 * header, detects session changes and rewinds, stores the packet in its typed field with a
 * matching ok flag, and calls that packet's processor. The processors read each other's latest
 * packets through these shared fields, so most per-frame output waits until session, lap,
 * telemetry and status data are all present, while history, classification, damage, setup and
 * participant packets correct or enrich what the per-frame path built.
 */
using QuavaVex.Services;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.SimClasses;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using System;
using System.Collections.Generic;
using System.Threading;
using static Assets.Race_Hub_Scripts.Services.Helpers.CoordinateSystem;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12021UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12023UDPFormat;
using static Assets.Race_Hub_Scripts.Services.SimData.SimClasses.F12024UDPFormat;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance runs the whole receive loop on the calling thread, so the
    /// constructor returns only after the sim process stops. Every other member is called from that
    /// loop, and they share the packet fields, ok flags and trackers below without any locking.
    /// </summary>
    public class F1_2024
    {
        /// <summary>
        /// Cache of the player's last published ABS, brake bias, fuel mix and traction control
        /// values. ProcessPackageEveryFrame compares each complete frame against it so change
        /// events fire only when a value actually moves. A null instance means nothing has been
        /// published since the last reset.
        /// </summary>
        private class LastValues
        {
            public byte ABS;
            public byte BBias;
            public byte FuelMix;
            public byte TC;
        }
        /// <summary>
        /// Members take the implicit values 0 to 8 in declaration order, and
        /// ProcessPackageEveryFrame casts them to sbyte to compare them with the car's flag byte.
        /// Inserting or reordering members therefore changes which incoming value each flag output
        /// matches.
        /// </summary>
        internal enum FlagColours
        {
            NONE,
            GREEN,
            BLUE,
            YELLOW,
            SafetyCar,
            WHITE,
            CHEQUERED,
            Double_YELLOW,
            BLACK
        }
        /// <summary>
        /// Maps the session's formula byte to the car class label passed to CarTrackSessionChange
        /// and SetCarClassName. Several bytes share one label. Any byte not listed, such as 5 or 7,
        /// yields Unknown, which then selects the Unknown class folder.
        /// </summary>
        private string GetCarClass(byte formulaID)
        {
            switch (formulaID)
            {
                case 0: return "F1 Modern";
                case 1: return "F1 Classic";
                case 2: return "F2";
                case 3: return "F1 Modern";
                case 4: return "Beta";
                case 6: return "Esports";
                case 8: return "F1 Modern";
                case 9: return "F1 Modern";
                default: return "Unknown";
            }
        }
        /// <summary>
        /// Buckets the session type by its numeric value: 0 is Unknown, 1 to 4 Practice, 5 to 14
        /// Qualy and 15 to 17 Race. Only values of 18 and above are then compared with TT, and any
        /// other high value is Unknown. For example, a type of 10 gives Qualy and 16 gives Race.
        /// The race range 15 to 17 is repeated as literal comparisons throughout this class, so
        /// these bounds must move together with them.
        /// </summary>
        private string GetSession(SessionType24 m_sessionType)
        {
            string session;
            if ((byte)m_sessionType < 1) session = "Unknown";
            else if ((byte)m_sessionType < 5) session = "Practice";
            else if ((byte)m_sessionType < 15) session = "Qualy";
            else if ((byte)m_sessionType < 18) session = "Race";
            else if (m_sessionType == SessionType24.TT) session = "TimeTrial";
            else session = "Unknown";
            return session;
        }
        /// <summary>
        /// Only a network value of exactly 1 selects Online; 0 and every other value fall back to
        /// Offline.
        /// </summary>
        private string GetSubFolder(byte m_networkGame)
        {
            string subfolder = "Offline";
            if (m_networkGame == 1) subfolder = "Online";
            return subfolder;
        }

        public string Game = "F1_2024";


        /// <summary>
        /// Latest decoded copy of each packet type. DoStuff overwrites each one whole, and its ok
        /// flag says whether the copy came from the game since the last full reset rather than
        /// being a default struct. Processors read these across packet types, so while one packet
        /// is being handled, another field may still hold data from an older frame.
        /// </summary>
        PacketSessionData24 packetSessionDataNew;
        bool okSessionData;
        PacketLapData24 packetLapDataNew;
        bool okLapData;
        F12023UDPFormat.PacketFinalClassificationData23 packetFinalClassificationDataNew;
        bool okFinalClassificationData;
        F12023UDPFormat.PacketCarDamageData23 packetCarDamageDataNew;
        bool okDamageData;
        /// <summary>
        /// Previous session packet, stored at the end of ProcessPacketSessionDataNew. While
        /// okLastSessionData is false, the next session packet announces car, track and session to
        /// GlobalSimData anew.
        /// </summary>
        PacketSessionData24 lastPacketSessionDataNew;
        bool okLastSessionData;
        /// <summary>
        /// Lap packet from the previous complete frame. During a rewind, each car's current sector
        /// is compared against it to decide what to remove.
        /// </summary>
        PacketLapData24 lastPacketLapDataNew;
        bool okLastLapData;
        PacketMotionData23 packetMotionDataNew;
        bool okMotionData;
        PacketMotionExData24 packetMotionExData;
        PacketParticipantsData24 packetParticipantDataNew;
        PacketCarSetupData24 packetCarSetupDataNew;
        bool okCarSetups;
        F12023UDPFormat.PacketCarTelemetryData23 packetCarTelemetryDataNew;
        bool okTelemData;
        F12023UDPFormat.PacketCarStatusData23 packetCarStatusDataNew;
        bool okStatusData;
        PacketLobbyInfoData24 packetLobbyInfoDataNew;
        F12023UDPFormat.PacketSessionHistoryData23 packetSessionHistoryDataNew;
        F12023UDPFormat.PacketTyreSetsData23 packetTyreSetsData;
        PacketTimeTrialData packetTimeTrialData;


        /// <summary>
        /// Header of the datagram being handled. It is overwritten for every datagram, including
        /// event packets and formats that are then rejected.
        /// </summary>
        PacketHeader24 header;
        /// <summary>
        /// Last non-zero session id, session time and frame id seen. Zero means none seen yet, so
        /// the first value after a reset is accepted without being treated as a session change or a
        /// rewind.
        /// </summary>
        ulong OldsessionUID = 0;
        float OldSessionTime = 0;
        uint OldFrameIdentifier = 0;
        /// <summary>
        /// Maps car index to official position for cars whose result is final. It is rebuilt every
        /// complete frame and left null when no car has finished; the race-style position update
        /// receives it in that state.
        /// </summary>
        Dictionary<int, int> absolutPosDict;
        /// <summary>
        /// Per car index, with 22 slots, the next lap number to read from session history packets.
        /// It starts at 1 when AddDriver registers the car, and rewinds can lower it so laps are
        /// fetched again.
        /// </summary>
        int[] lapHistoryReceived;
        /// <summary>
        /// Per car index, the current lap number at the moment the car was registered. History laps
        /// below it overwrite the empty laps GlobalSimData created for the car at that point.
        /// </summary>
        int[] emptyLapsAdded;
        /// <summary>
        /// Team id to display name. Used as each car's team label and, for hidden online players,
        /// as the driver name. Ids not present leave the stored name or team unchanged. Several ids
        /// share one display name.
        /// </summary>
        Dictionary<int, string> teamsDict;

        string sessionTypeLocal;
        string carClassIDLocal;

        private SessionType24 OldSessionType;
        /// <summary>
        /// Set once the race-start signal has been sent from lap data, so that path fires it at
        /// most once per reset. The lights-out event checks this flag but does not set it.
        /// </summary>
        bool started;
        /// <summary>
        /// Raised when a rewind is seen: a flashback event, a frame id going backwards or session
        /// time going backwards. It is cleared at the end of the next complete frame or by a
        /// session, track or formula change, so the lap and sector removal logic runs for one frame
        /// per rewind.
        /// </summary>
        bool flashback;
        LastValues lastValues;
        /// <summary>
        /// -1 means no deploy mode has been published since the last reset. The first value read is
        /// published without a change event.
        /// </summary>
        public int ERSDeployMode = -1;



        TemporaryObjects.Col16Bit[] TireCol = new TemporaryObjects.Col16Bit[22];
        string[] TiresList = new string[22];
        /// <summary>
        /// Indexed directly by the session's track id, so entries cannot be reordered.
        /// ProcessPacketSessionDataNew uses the final slot for any id outside the 34 entries.
        /// </summary>
        TemporaryObjects.Track[] TrackList23 = new TemporaryObjects.Track[34];
        string[] Driver_Names = new string[160];
        string[] Nationalities = new string[91];
        /// <summary>
        /// Set by processors once they have published something. DoStuff raises the update
        /// notification and clears the flag only after its gating checks pass, so a pending refresh
        /// can carry over to a later datagram.
        /// </summary>
        bool refreshLCD = false;

        Sim_ID simID = Sim_ID.F1_2024;
        /// <summary>
        /// Paces the receive loop through NewTickSleep before each poll.
        /// </summary>
        SimTickUtil simTickUtil = new SimTickUtil();

        /// <summary>
        /// Together these delay SetLapDurationString until a first session packet has been handled
        /// and at least one driver exists. The session handler sets setLaps while no driver is
        /// known, AddDriver sets isDriversAdded, and a later session packet then makes the call
        /// once and clears setLaps.
        /// </summary>
        bool isDriversAdded;
        bool setLaps;

        /// <summary>
        /// OSP is raised when the rev-light value passes the top threshold. OSPCount counts
        /// consecutive complete frames with a value of zero, and the flag only drops after more
        /// than four such frames, so brief zero readings at the limit do not make it flicker.
        /// </summary>
        int OSPCount = 0;
        bool OSP = false;
        /// <summary>
        /// Sixteen ascending thresholds compared with the telemetry rev-light percentage. Index 15
        /// is the over-limit threshold, and indexes 0 to 14 map the value to display steps.
        /// </summary>
        byte[] revPercentLED;
        /// <summary>
        /// Cleared by every reset, so the thresholds are set again once per reset on the first
        /// participants packet that arrives after session data.
        /// </summary>
        bool isRevBytesSet = false;
        /// <summary>
        /// Builds the lookup tables, performs a full reset, then polls received datagrams until
        /// SimConnect reports that the sim process has gone.
        /// </summary>
        public F1_2024(List<string> ProcessNames)
        {
            refreshLCD = false;

            // Each entry carries a name plus PlEnt, PlExit and length values. The slot number must
            // equal the game's track id.
            TrackList23[0].Name = "Melbourne";
            TrackList23[0].PlEnt = 4740; TrackList23[0].PlExit = 370; TrackList23[0].length = 5301;

            TrackList23[1].Name = "Paul Ricard";
            TrackList23[1].PlEnt = 5580; TrackList23[1].PlExit = 510; TrackList23[1].length = 5815;

            TrackList23[2].Name = "Shanghai";
            TrackList23[2].PlEnt = 5150; TrackList23[2].PlExit = 520; TrackList23[2].length = 5441;

            TrackList23[3].Name = "Sakhir";
            TrackList23[3].PlEnt = 5200; TrackList23[3].PlExit = 690; TrackList23[3].length = 5409;

            TrackList23[4].Name = "Catalunya";
            TrackList23[4].PlEnt = 4240; TrackList23[4].PlExit = 775; TrackList23[4].length = 4651;

            TrackList23[5].Name = "Monaco";
            TrackList23[5].PlEnt = 2960; TrackList23[5].PlExit = 270; TrackList23[5].length = 3322;

            TrackList23[6].Name = "Montreal";
            TrackList23[6].PlEnt = 3910; TrackList23[6].PlExit = 380; TrackList23[6].length = 4370;

            TrackList23[7].Name = "Silverstone";
            TrackList23[7].PlEnt = 5340; TrackList23[7].PlExit = 655; TrackList23[7].length = 5896;

            TrackList23[8].Name = "Hockenheim";
            TrackList23[8].PlEnt = 4200; TrackList23[8].PlExit = 570; TrackList23[8].length = 4572;

            TrackList23[9].Name = "Hungaroring";
            TrackList23[9].PlEnt = 3940; TrackList23[9].PlExit = 610; TrackList23[9].length = 4378;

            TrackList23[10].Name = "Spa";
            TrackList23[10].PlEnt = 6760; TrackList23[10].PlExit = 520; TrackList23[10].length = 7003;

            TrackList23[11].Name = "Monza";
            TrackList23[11].PlEnt = 5620; TrackList23[11].PlExit = 880; TrackList23[11].length = 5797;

            TrackList23[12].Name = "Singapore";
            TrackList23[12].PlEnt = 4750; TrackList23[12].PlExit = 530; TrackList23[12].length = 5059;

            TrackList23[13].Name = "Suzuka";
            TrackList23[13].PlEnt = 5570; TrackList23[13].PlExit = 620; TrackList23[13].length = 5817;

            TrackList23[14].Name = "Abu Dhabi";
            TrackList23[14].PlEnt = 4976; TrackList23[14].PlExit = 830; TrackList23[14].length = 5278;

            TrackList23[15].Name = "Texas";
            TrackList23[15].PlEnt = 5220; TrackList23[15].PlExit = 600; TrackList23[15].length = 5515;

            TrackList23[16].Name = "Brazil";
            TrackList23[16].PlEnt = 3890; TrackList23[16].PlExit = 970; TrackList23[16].length = 4293;

            TrackList23[17].Name = "Austria";
            TrackList23[17].PlEnt = 3680; TrackList23[17].PlExit = 540; TrackList23[17].length = 4320;

            TrackList23[18].Name = "Sochi";
            TrackList23[18].PlEnt = 5370; TrackList23[18].PlExit = 840; TrackList23[18].length = 5822;

            TrackList23[19].Name = "Mexico";
            TrackList23[19].PlEnt = 4200; TrackList23[19].PlExit = 840; TrackList23[19].length = 4519;

            TrackList23[20].Name = "Baku";
            TrackList23[20].PlEnt = 5620; TrackList23[20].PlExit = 620; TrackList23[20].length = 5994;

            TrackList23[21].Name = "Sakhir Short";
            TrackList23[21].PlEnt = 3560; TrackList23[21].PlExit = 690; TrackList23[21].length = 3826;

            TrackList23[22].Name = "Silverstone Short";
            TrackList23[22].PlEnt = 1900; TrackList23[22].PlExit = 840; TrackList23[22].length = 2100;

            TrackList23[23].Name = "Texas Short";
            TrackList23[23].PlEnt = 2000; TrackList23[23].PlExit = 840; TrackList23[23].length = 2200;

            TrackList23[24].Name = "Suzuka Short";
            TrackList23[24].PlEnt = 2000; TrackList23[24].PlExit = 840; TrackList23[24].length = 2300;

            TrackList23[25].Name = "Hanoi";
            TrackList23[25].PlEnt = 5606; TrackList23[25].PlExit = 620; TrackList23[25].length = 5400;

            TrackList23[26].Name = "Zandvoort";
            TrackList23[26].PlEnt = 4257; TrackList23[26].PlExit = 620; TrackList23[26].length = 3800;

            TrackList23[27].Name = "Imola";
            TrackList23[27].PlEnt = 4910; TrackList23[27].PlExit = 690; TrackList23[27].length = 4620;

            TrackList23[28].Name = "Portimao";
            TrackList23[28].PlEnt = 4257; TrackList23[28].PlExit = 620; TrackList23[28].length = 3800;

            TrackList23[29].Name = "Jeddah";
            TrackList23[29].PlEnt = 5500; TrackList23[29].PlExit = 620; TrackList23[29].length = 6176;

            TrackList23[30].Name = "Miami";
            TrackList23[30].PlEnt = 4900; TrackList23[30].PlExit = 620; TrackList23[30].length = 5412;

            TrackList23[31].Name = "Las Vegas";
            TrackList23[31].PlEnt = 4900; TrackList23[31].PlExit = 620; TrackList23[31].length = 5412;

            TrackList23[32].Name = "Losail";
            TrackList23[32].PlEnt = 4900; TrackList23[32].PlExit = 620; TrackList23[32].length = 5412;

            // Fallback slot used when the session reports a track id outside this table; its name
            // is what SetTrackName then shows.
            TrackList23[33].Name = "Unknown";
            TrackList23[33].PlEnt = 4900; TrackList23[33].PlExit = 620; TrackList23[33].length = 5412;

            Driver_Names[0] = "Carlos Sainz";
            Driver_Names[1] = "Daniil Kvyat";
            Driver_Names[2] = "Daniel Ricciardo";
            Driver_Names[3] = "Fernando Alonso";
            Driver_Names[4] = "Felippe Masse";

            Driver_Names[6] = "Kimi Raikkonen";
            Driver_Names[7] = "Lewis Hamilton";

            Driver_Names[9] = "Max Verstappen";
            Driver_Names[10] = "Nico Hulkenberg";
            Driver_Names[11] = "Kevin Magnussen";
            Driver_Names[12] = "Romain Grosjean";
            Driver_Names[13] = "Sebastian Vettel";
            Driver_Names[14] = "Sergio Perez";
            Driver_Names[15] = "Valtteri Bottas";
            Driver_Names[17] = "Esteban Ocon";

            Driver_Names[19] = "Lance Stroll";
            Driver_Names[20] = "Arron Barnes";
            Driver_Names[21] = "Martin Giles";
            Driver_Names[22] = "Alex Murray";
            Driver_Names[23] = "Lucas Roth";
            Driver_Names[24] = "Igor Correia";
            Driver_Names[25] = "Sophie Levasseur";
            Driver_Names[26] = "Jonas Schiffer";
            Driver_Names[27] = "Alain Forest";
            Driver_Names[28] = "Jay Letourneau";
            Driver_Names[29] = "Esto Saari";
            Driver_Names[30] = "Yasar Atiyeh";
            Driver_Names[31] = "Callisto Calabresi";
            Driver_Names[32] = "Naota Izum";
            Driver_Names[33] = "Howard Clarke";
            Driver_Names[34] = "Wilheim Kaufmann";
            Driver_Names[35] = "Marie Laursen";
            Driver_Names[36] = "Flavio Nieves";
            Driver_Names[37] = "Peter Belousov";
            Driver_Names[38] = "Klimek Michalski";
            Driver_Names[39] = "Santiago Moreno";
            Driver_Names[40] = "Benjamin Coppens";
            Driver_Names[41] = "Noah Visser";
            Driver_Names[42] = "Gert Waldmuller";
            Driver_Names[43] = "Julian Quesada";
            Driver_Names[44] = "Daniel Jones";
            Driver_Names[45] = "Artem Markelov";
            Driver_Names[46] = "Tadasuke Makino";
            Driver_Names[47] = "Sean Gelael";
            Driver_Names[48] = "Nyck De Vries";
            Driver_Names[49] = "Jack Aitken";
            Driver_Names[50] = "George Russell";
            Driver_Names[51] = "Maximilian Gunther";
            Driver_Names[52] = "Nirei Fukuzumi";
            Driver_Names[53] = "Luca Ghiotto";
            Driver_Names[54] = "Lando Norris";
            Driver_Names[55] = "Sergio Sette Camara";
            Driver_Names[56] = "Louis Deletraz";
            Driver_Names[57] = "Antonio Fuoco";
            Driver_Names[58] = "Charles Leclerc";
            Driver_Names[59] = "Pierre Gasly";

            Driver_Names[62] = "Alexander Albon";

            Driver_Names[63] = "Nicholas Latifi";
            Driver_Names[64] = "Dorian Boccolacci";
            Driver_Names[65] = "Niko Kari";
            Driver_Names[66] = "Roberto Merhi";
            Driver_Names[67] = "Arjun Maini";
            Driver_Names[68] = "Alessio Lorandi";
            Driver_Names[69] = "Ruben Meijer";
            Driver_Names[70] = "Rashid Nair";
            Driver_Names[71] = "Jack Tremblay";

            Driver_Names[74] = "Antonio Giovinazzi";
            Driver_Names[75] = "Robert Kubica";
            Driver_Names[76] = "Alain Prost";
            Driver_Names[77] = "Ayrton Senna";
            Driver_Names[78] = "Nobuharu Matsushita";
            Driver_Names[79] = "Nikita Mazepin";
            Driver_Names[80] = "Guanya Zhou";
            Driver_Names[81] = "Mick Schumacher";
            Driver_Names[82] = "Callum Ilott";
            Driver_Names[83] = "Juan Manuel Correa";
            Driver_Names[84] = "Jordan King";
            Driver_Names[85] = "Mahaveer Raghunathan";
            Driver_Names[86] = "Tatiana Calderon";
            Driver_Names[87] = "Anthoine Hubert";
            Driver_Names[88] = "Guiliano Alesi";
            Driver_Names[89] = "Ralph Boschung";
            Driver_Names[90] = "Michael Schumacher";
            Driver_Names[91] = "Dan Ticktum";
            Driver_Names[92] = "Marcus Armstrong";
            Driver_Names[93] = "Christian Lundgaard";
            Driver_Names[94] = "Yuki Tsunoda";
            Driver_Names[95] = "Jehan Daruvala";
            Driver_Names[96] = "Gulherme Samaia";
            Driver_Names[97] = "Pedro Piquet";
            Driver_Names[98] = "Felipe Drugovich";
            Driver_Names[99] = "Robert Schwartzman";
            Driver_Names[100] = "Roy Nissany";
            Driver_Names[101] = "Marino Sato";
            Driver_Names[102] = "Aidan Jackson";
            Driver_Names[103] = "Casper Akkerman";
            Driver_Names[109] = "Jenson Button";
            Driver_Names[110] = "David Coulthard";
            Driver_Names[111] = "Nico Rosberg";
            Driver_Names[112] = "Oscar Piastri";
            Driver_Names[113] = "Liam Lawson";
            Driver_Names[114] = "Juri Vips";
            Driver_Names[115] = "Theo Pourchaire";
            Driver_Names[116] = "Richard Verschoor";
            Driver_Names[117] = "Lirim Zendeli";
            Driver_Names[118] = "David Beckmann";
            Driver_Names[119] = "Gianluca Petecof";
            Driver_Names[120] = "Matteo Nannini";
            Driver_Names[121] = "Alessio Deledda";
            Driver_Names[122] = "Bent Viscaal";
            Driver_Names[123] = "Enzo Fittipaldi";

            Driver_Names[125] = "Mark Webber";
            Driver_Names[126] = "Jacques Villeneuve";
            Driver_Names[127] = "Callie Mayer";
            Driver_Names[128] = "Noah Bell";
            Driver_Names[129] = "Jake Hughes";
            Driver_Names[130] = "Frederik Vesti";
            Driver_Names[131] = "Olli Caldwell";
            Driver_Names[132] = "Logan Sargeant";
            Driver_Names[133] = "Cem Bolukbasi";
            Driver_Names[134] = "Ayumu Iwasa";
            Driver_Names[135] = "Clement Novalak";
            Driver_Names[136] = "Jack Doohan";
            Driver_Names[137] = "Amaury Cordeel";
            Driver_Names[138] = "Dennis Hauger";
            Driver_Names[139] = "Calan Williams";
            Driver_Names[140] = "Jamie Chadwick";
            Driver_Names[141] = "Kamui Kobayashi";
            Driver_Names[142] = "Pastor Maldonado";
            Driver_Names[143] = "Mika Hakkinen";
            Driver_Names[144] = "Nigel Mansell";
            Driver_Names[145] = "Zane Maloney";
            Driver_Names[146] = "Victor Martins";
            Driver_Names[147] = "Oliver Bearman";
            Driver_Names[148] = "Jak Crawford";
            Driver_Names[149] = "Isack Hadjar";
            Driver_Names[150] = "Arthur Leclerc";
            Driver_Names[151] = "Brad Benavides";
            Driver_Names[152] = "Roman Stanek";
            Driver_Names[153] = "Kush Maini";
            Driver_Names[154] = "James Hunt";
            Driver_Names[155] = "Juan Pablo Montoya";
            Driver_Names[156] = "Brendon Leigh";
            Driver_Names[157] = "David Tonizza";
            Driver_Names[158] = "Jarno Opmeer";
            Driver_Names[159] = "Lucas Blakeley";

            // Dictionary.Add throws on a duplicate key, so each id may appear only once even
            // though several ids map to the same name.
            teamsDict = new Dictionary<int, string>();
            teamsDict.Add(0, "Mercedes");
            teamsDict.Add(1, "Ferrari");
            teamsDict.Add(2, "Red Bull");
            teamsDict.Add(3, "Williams");
            teamsDict.Add(4, "Aston Martin");
            teamsDict.Add(5, "Alpine");
            teamsDict.Add(6, "Racing Bull");
            teamsDict.Add(7, "Haas");
            teamsDict.Add(8, "McLaren");
            teamsDict.Add(9, "Sauber");
            teamsDict.Add(41, "Formula Generic");
            teamsDict.Add(85, "Mercedes 2020");
            teamsDict.Add(86, "Ferrari 2020");
            teamsDict.Add(87, "Red Bull 2020");
            teamsDict.Add(88, "Williams 2020");
            teamsDict.Add(89, "Racing Point 2020");
            teamsDict.Add(90, "Renault 2020");
            teamsDict.Add(91, "Alpha Tauri 2020");
            teamsDict.Add(92, "Haas 2020");
            teamsDict.Add(93, "McLaren 2020");
            teamsDict.Add(94, "Alfa Romeo 2020");
            teamsDict.Add(95, "Aston Martin DB11 V12");
            teamsDict.Add(96, "Aston Martin Vantage F1 Edition");
            teamsDict.Add(97, "Asten Martin Vantage Safetycar");
            teamsDict.Add(98, "Ferrari F8 Tributo");
            teamsDict.Add(99, "Ferrari Roma");
            teamsDict.Add(100, "McLaren 720S");
            teamsDict.Add(101, "McLaren Artura");
            teamsDict.Add(102, "Mercedes-AMG GT Black Series Safety Car");
            teamsDict.Add(103, "Mercedes-AMG GT R Pro");
            teamsDict.Add(104, "F1 Custom Team");
            teamsDict.Add(106, "PREMA Racing");
            teamsDict.Add(107, "UNI-Virtuosi Racing");
            teamsDict.Add(108, "Carlin");
            teamsDict.Add(109, "Hitech Grand Prix");
            teamsDict.Add(110, "ART Grand Prix");
            teamsDict.Add(111, "MP Motorsport");
            teamsDict.Add(112, "Charouz Racing System");
            teamsDict.Add(113, "DAMS");
            teamsDict.Add(114, "Campos Racing");
            teamsDict.Add(115, "BWT");
            teamsDict.Add(116, "Trident");
            teamsDict.Add(117, "Mercedes AMG GT Black Series");
            teamsDict.Add(118, "Mercedes");
            teamsDict.Add(119, "Ferrari");
            teamsDict.Add(120, "Red Bull Racing");
            teamsDict.Add(121, "Williams");
            teamsDict.Add(122, "Aston Martin");
            teamsDict.Add(123, "Alpine");
            teamsDict.Add(124, "Alpha Tauri");
            teamsDict.Add(125, "Haas");
            teamsDict.Add(126, "McLaren");
            teamsDict.Add(127, "Alfa Romeo");
            teamsDict.Add(128, "Konnersport");
            teamsDict.Add(129, "Konnersport");
            teamsDict.Add(130, "Prema");
            teamsDict.Add(131, "Virtuosi");
            teamsDict.Add(132, "Carlin");
            teamsDict.Add(133, "MP Motorsport");
            teamsDict.Add(134, "Charouz");
            teamsDict.Add(135, "Dams");
            teamsDict.Add(136, "Campos");
            teamsDict.Add(137, "Van Amersfoort Racing");
            teamsDict.Add(138, "Trident");
            teamsDict.Add(139, "Hitech");
            teamsDict.Add(140, "ART GP");
            teamsDict.Add(143, "Art GP 23");
            teamsDict.Add(144, "Campos 23");
            teamsDict.Add(145, "Carlin 23");
            teamsDict.Add(146, "PHM 23");
            teamsDict.Add(147, "Dams 23");
            teamsDict.Add(148, "Hitech 23");
            teamsDict.Add(149, "MP Motorsport 23");
            teamsDict.Add(150, "Prema 23");
            teamsDict.Add(151, "Trident 23");
            teamsDict.Add(152, "Van Amersfoort Racing 23");
            teamsDict.Add(153, "Virtuosi 23");

            Nationalities[0] = "other";
            Nationalities[1] = "American";
            Nationalities[2] = "Argentinean";
            Nationalities[3] = "Australian";
            Nationalities[4] = "Austrian";
            Nationalities[5] = "Azerbaijani";
            Nationalities[6] = "Bahraini";
            Nationalities[7] = "Belgian";
            Nationalities[8] = "Bolivian";
            Nationalities[9] = "Brazilian";
            Nationalities[10] = "British";
            Nationalities[11] = "Bulgarian";
            Nationalities[12] = "Cameroonian";
            Nationalities[13] = "Canadian";
            Nationalities[14] = "Chilean";
            Nationalities[15] = "Chinese";
            Nationalities[16] = "Colombian";
            Nationalities[17] = "Costa Rican";
            Nationalities[18] = "Croatian";
            Nationalities[19] = "Cypriot";
            Nationalities[20] = "Czech";
            Nationalities[21] = "Danish";
            Nationalities[22] = "Dutch";
            Nationalities[23] = "Ecuadorian";
            Nationalities[24] = "English";
            Nationalities[25] = "Emirian";
            Nationalities[26] = "Estonian";
            Nationalities[27] = "Finnish";
            Nationalities[28] = "French";
            Nationalities[29] = "German";
            Nationalities[30] = "Ghanaian";
            Nationalities[31] = "Greek";
            Nationalities[32] = "Guatemalan";
            Nationalities[33] = "Honduran";
            Nationalities[34] = "Hong Konger";
            Nationalities[35] = "Hungarian";
            Nationalities[36] = "Icelander";
            Nationalities[37] = "Indian";
            Nationalities[38] = "Indonesian";
            Nationalities[39] = "Irish";
            Nationalities[40] = "Israeli";
            Nationalities[41] = "Italian";
            Nationalities[42] = "Jamaican";
            Nationalities[43] = "Japanese";
            Nationalities[44] = "Jordanian";
            Nationalities[45] = "Kuwaiti";
            Nationalities[46] = "Latvian";
            Nationalities[47] = "Lebanese";
            Nationalities[48] = "Lithuanian";
            Nationalities[49] = "Luxembourger";
            Nationalities[50] = "Malaysian";
            Nationalities[51] = "Maltese";
            Nationalities[52] = "Mexican";
            Nationalities[53] = "Monegasque";
            Nationalities[54] = "New Zealander";
            Nationalities[55] = "Nicaraguan";
            Nationalities[56] = "Northern Irish";
            Nationalities[57] = "Norwegian";
            Nationalities[58] = "Omani";
            Nationalities[59] = "Pakistani";
            Nationalities[60] = "Panamanian";
            Nationalities[61] = "Paraguayan";
            Nationalities[62] = "Peruvian";
            Nationalities[63] = "Polish";
            Nationalities[64] = "Portuguese";
            Nationalities[65] = "Qatari";
            Nationalities[66] = "Romanian";
            Nationalities[67] = "Russian";
            Nationalities[68] = "Salvadoran";
            Nationalities[69] = "Saudi";
            Nationalities[70] = "Scottish";
            Nationalities[71] = "Serbian";
            Nationalities[72] = "Singaporean";
            Nationalities[73] = "Slovakian";
            Nationalities[74] = "Slovenian";
            Nationalities[75] = "South Korean";
            Nationalities[76] = "South African";
            Nationalities[77] = "Spanish";
            Nationalities[78] = "Swedish";
            Nationalities[79] = "Swiss";
            Nationalities[80] = "Thai";
            Nationalities[81] = "Turkish";
            Nationalities[82] = "Uruguayan";
            Nationalities[83] = "Ukrainian";
            Nationalities[84] = "Venezuelan";
            Nationalities[85] = "Barbadian";
            Nationalities[86] = "Welsh";
            Nationalities[87] = "Vietnamese";
            Nationalities[88] = "Algerian";
            Nationalities[89] = "Bosnian";
            Nationalities[90] = "Filipino";


            // Indexed directly by compound bytes. Slots 0 to 6 stay null: a null entry
            // concatenates as an empty string in the bracketed compound text, and it is stored as
            // null in the plain compound case.
            TiresList[7] = "Inter";
            TiresList[8] = "Wet";
            TiresList[9] = "Dry";
            TiresList[10] = "Wet";
            TiresList[11] = "Super Soft";
            TiresList[12] = "Soft";
            TiresList[13] = "Medium";
            TiresList[14] = "Hard";
            TiresList[15] = "Wet";
            TiresList[16] = "C5";
            TiresList[17] = "C4";
            TiresList[18] = "C3";
            TiresList[19] = "C2";
            TiresList[20] = "C1";
            TiresList[21] = "Medium";


            for (int i = 0; i < 7; ++i) TireCol[i] = new TemporaryObjects.Col16Bit(255, 53);
            TireCol[7] = new TemporaryObjects.Col16Bit(15, 0);
            TireCol[8] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[9] = new TemporaryObjects.Col16Bit(255, 53);
            TireCol[10] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[11] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[12] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[13] = new TemporaryObjects.Col16Bit(255, 0);
            TireCol[14] = new TemporaryObjects.Col16Bit(251, 160);
            TireCol[15] = new TemporaryObjects.Col16Bit(58, 191);
            TireCol[16] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[17] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[18] = new TemporaryObjects.Col16Bit(249, 0);
            TireCol[19] = new TemporaryObjects.Col16Bit(255, 0);
            TireCol[20] = new TemporaryObjects.Col16Bit(255, 53);
            TireCol[21] = new TemporaryObjects.Col16Bit(255, 0);

            // Starts from a full reset so every ok flag is false and GlobalSimData is cleared
            // before the first datagram.
            Reset_All_Data();
            // Tracks whether more than two seconds have passed without data. lastTickSleeped is
            // refreshed after every processed datagram.
            bool sleeped = true;
            int lastTickSleeped = Environment.TickCount;

            // Runs until SimConnect reports that the game process is no longer running for this
            // sim id; the constructor does not return before that.
            while (SimConnect.SimRunning(ProcessNames, simID))
            {
                simTickUtil.NewTickSleep();
                // Each non-null result is a batch of datagrams, processed in list order; null
                // means nothing is waiting.
                List<byte[]> rb = Receive.GetData();
                if (rb == null)
                {
                    // Environment.TickCount is in milliseconds, so this marks the idle state once
                    // 2000 ms pass without a batch. It switches at most once per gap, because
                    // sleeped stays true until data arrives again.
                    if (!sleeped && lastTickSleeped + 2000 < Environment.TickCount)//more than 2 seconds no game data
                    {
                        sleeped = true;
                    }
                    // The short sleep keeps an empty poll from spinning the CPU.
                    Thread.Sleep(1);
                    continue;
                }
                // DoStuff catches its own exceptions. An exception escaping here skips the rest of
                // the batch, is logged, and the loop continues with the next poll.
                try
                {

                    foreach (byte[] receiveBytes in rb)
                    {
                        DoStuff(receiveBytes);

                        lastTickSleeped = Environment.TickCount;
                        sleeped = false;
                    }
                }
                catch (Exception e)
                {
                    ErrorInformer.AddMessageWithTrace("Exception: " + e.Message, "F1_2023 Line 931");
                }


            }
        }

        /// <summary>
        /// Handles one datagram. It decodes the header and rejects other packet formats. Events are
        /// dealt with at once; for other packets it tracks session changes and rewinds, stores the
        /// packet and runs its processor. It then raises the display update if the basic data set
        /// is complete.
        /// </summary>
        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null) return;

            try
            {
                // Every packet struct starts with this header, so it is read from the start of the
                // datagram before the packet type is known.
                header = ByteCaster.GetStructure<F12024UDPFormat.PacketHeader24>(receiveBytes);
                // Datagrams whose packet format field is not the expected value are ignored, so a
                // game set to another format produces no output at all.
                if (header.m_packetFormat != 2024)
                {
                    return;
                }
                // Event packets are handled fully here and return early, so they never update the
                // session, frame or time trackers below, and never trigger a display update.
                if (header.m_packetId == F12024UDPFormat.PacketType24.Event)
                {
                    // The raw event layout is decoded with the older event struct and then
                    // converted to the newer event object, whose type selects the handling below.
                    F12024UDPFormat.EventDataNew24 eventData = F12024UDPFormat.ToEventDataNew(ByteCaster.GetStructure<F12023UDPFormat.EventData23>(receiveBytes));
                    if (eventData.eventType == F12024UDPFormat.EventDataDetails24.EventTypeEnum.Flashback)
                    {
                        F12024UDPFormat.EventDataDetails24.Flashback details = (F12024UDPFormat.EventDataDetails24.Flashback)eventData.m_eventObject;
                        // A flashback event marks a rewind; the lap and sector logic in
                        // ProcessPackageEveryFrame reacts on the next complete frame.
                        flashback = true;
                    }
                    else if (eventData.eventType == F12024UDPFormat.EventDataDetails24.EventTypeEnum.LightsOut)
                    {
                        // Lights out sends the race-start signal only when session data exists,
                        // its type is 15 to 17, and the lap-data path has not already fired it.
                        if (okSessionData)
                        {
                            if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                            {
                                if (!started) GlobalSimData.RaceStart();
                            }
                        }
                    }
                    return;
                }

                // A new non-zero session id after a previous one means a different session, so
                // everything is reset. A zero id is ignored and does not overwrite the stored one.
                if (header.m_sessionUID != 0)
                {
                    if (OldsessionUID != 0 && OldsessionUID != header.m_sessionUID)
                    {
                        Reset_All_Data();
                    }
                    OldsessionUID = header.m_sessionUID;
                }
                if (header.m_frameIdentifier != 0)
                {
                    // A frame id lower than the last one, for example 1200 after 1500, means the
                    // game jumped back in time. This counts as a rewind even without a flashback
                    // event.
                    if (OldFrameIdentifier != 0 && OldFrameIdentifier > header.m_frameIdentifier)
                    {
                        flashback = true;
                    }
                    OldFrameIdentifier = header.m_frameIdentifier;
                }
                if (header.m_sessionTime != 0)
                {
                    // The same rewind test on session time catches jumps back that the frame id
                    // comparison did not show.
                    if (OldSessionTime != 0 && OldSessionTime > header.m_sessionTime)
                    {
                        flashback = true;
                    }
                    OldSessionTime = header.m_sessionTime;
                }



                // Most cases store the packet in its typed field and check that the header's
                // player index fits the packet's car array before setting the ok flag, because
                // every processor indexes arrays with it. A bad index is logged; the packet
                // content stays stored, but it is not processed.
                switch (header.m_packetId)
                {
                    case F12024UDPFormat.PacketType24.Motion:
                        // Motion data is only stored here; CarLeftRightTestNew reads it during the
                        // per-frame update.
                        packetMotionDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketMotionData23>(receiveBytes);
                        if (packetMotionDataNew.m_header.m_playerCarIndex < 0 || packetMotionDataNew.m_header.m_playerCarIndex >= packetMotionDataNew.m_carMotionData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetMotionDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1122");
                        }
                        else
                        {
                            okMotionData = true;
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session:
                        packetSessionDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketSessionData24>(receiveBytes);
                        // Session data has no car array, so the player index is checked against
                        // the fixed limit of 22 cars instead.
                        if (packetSessionDataNew.m_header.m_playerCarIndex < 0 || packetSessionDataNew.m_header.m_playerCarIndex >= 22)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetSessionDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1136");
                        }
                        else
                        {
                            okSessionData = true;

                            // A change of session type within one session id resets everything.
                            // The reset replaces packetSessionDataNew with an empty struct, so the
                            // datagram is decoded again and okSessionData restored before
                            // processing.
                            if (okLastSessionData)
                            {
                                if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType)
                                {
                                    Reset_All_Data();
                                    packetSessionDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketSessionData24>(receiveBytes);
                                    okSessionData = true;
                                }
                            }
                            OldSessionType = packetSessionDataNew.m_sessionType;
                            // When the reset above has run, okLastSessionData is false, so this
                            // call announces the new car, track and session.
                            ProcessPacketSessionDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Lap_Data:
                        packetLapDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketLapData24>(receiveBytes);
                        if (packetLapDataNew.m_header.m_playerCarIndex < 0 || packetLapDataNew.m_header.m_playerCarIndex >= packetLapDataNew.m_lapData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1166");
                        }
                        else
                        {
                            // Lap, telemetry and status packets each attempt the per-frame update.
                            // It only completes when all three carry the same frame id.
                            okLapData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Event:
                        return;
                    case F12024UDPFormat.PacketType24.Participants:
                        packetParticipantDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketParticipantsData24>(receiveBytes);
                        if (packetParticipantDataNew.m_header.m_playerCarIndex < 0 || packetParticipantDataNew.m_header.m_playerCarIndex >= packetParticipantDataNew.m_participants.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetParticipantDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1199");
                        }
                        else
                        {
                            // Participant packets refresh names and teams, and set the rev
                            // thresholds once per reset.
                            ProcessPackageParticipantsEveryFiveSeconds();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Setups:
                        packetCarSetupDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketCarSetupData24>(receiveBytes);
                        okCarSetups = true;
                        if (packetCarSetupDataNew.m_header.m_playerCarIndex < 0 || packetCarSetupDataNew.m_header.m_playerCarIndex >= packetCarSetupDataNew.m_carSetups.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarSetupDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1215");
                        }
                        else
                        {
                            okCarSetups = true;
                            ProcessPacketCarSetupDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Telemetry:
                        packetCarTelemetryDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarTelemetryData23>(receiveBytes);
                        if (packetCarTelemetryDataNew.m_header.m_playerCarIndex < 0 || packetCarTelemetryDataNew.m_header.m_playerCarIndex >= packetCarTelemetryDataNew.m_carTelemetryData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarTelemetryDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1234");
                        }
                        else
                        {
                            okTelemData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Car_Status:
                        packetCarStatusDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarStatusData23>(receiveBytes);
                        if (packetCarStatusDataNew.m_header.m_playerCarIndex < 0 || packetCarStatusDataNew.m_header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarStatusDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1250");
                        }
                        else
                        {
                            okStatusData = true;
                            ProcessPackageEveryFrame();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Final_Classification:
                        packetFinalClassificationDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketFinalClassificationData23>(receiveBytes);
                        if (packetFinalClassificationDataNew.m_header.m_playerCarIndex < 0 || packetFinalClassificationDataNew.m_header.m_playerCarIndex >= packetFinalClassificationDataNew.m_classificationData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetFinalClassificationDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1267");
                        }
                        else
                        {
                            okFinalClassificationData = true;
                            ProcessPackageFinalClassification();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Lobby_Info:
                        packetLobbyInfoDataNew = ByteCaster.GetStructure<F12024UDPFormat.PacketLobbyInfoData24>(receiveBytes);
                        ProcessPackageInLobbyTwicePerSecond();
                        break;
                    case F12024UDPFormat.PacketType24.Car_Damage:
                        packetCarDamageDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketCarDamageData23>(receiveBytes);
                        if (packetCarDamageDataNew.m_header.m_playerCarIndex < 0 || packetCarDamageDataNew.m_header.m_playerCarIndex >= packetCarDamageDataNew.m_carDamageData.Length)
                        {
                            ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetCarDamageDataNew.m_header.m_playerCarIndex, "F1_2024 Line 1297");
                        }
                        else
                        {
                            okDamageData = true;
                            ProcessPacketCarDamageDataNew();
                        }
                        break;
                    case F12024UDPFormat.PacketType24.Session_History:
                        // History packets describe one car given by m_carIdx, so the range checks
                        // are done inside the processor rather than against the player index.
                        packetSessionHistoryDataNew = ByteCaster.GetStructure<F12023UDPFormat.PacketSessionHistoryData23>(receiveBytes);
                        ProcessPacketSessionHistory();
                        break;
                    case F12024UDPFormat.PacketType24.TyreSets:
                        packetTyreSetsData = ByteCaster.GetStructure<F12023UDPFormat.PacketTyreSetsData23>(receiveBytes);
                        ProcessPacketTyreSetsData();
                        break;
                    case F12024UDPFormat.PacketType24.MotionEx:
                        // Extended motion is combined with the latest stored telemetry to evaluate
                        // wheel lockups.
                        packetMotionExData = ByteCaster.GetStructure<F12024UDPFormat.PacketMotionExData24>(receiveBytes);
                        ProcessPackageExMotionData();
                        break;
                    case F12024UDPFormat.PacketType24.TimeTrial:
                        packetTimeTrialData = ByteCaster.GetStructure<F12024UDPFormat.PacketTimeTrialData>(receiveBytes);
                        break;
                    default:
                        break;
                }

                // Gate for the display update. It requires session data with a type other than
                // NONE, status data, and a player index inside the status array. Otherwise
                // refreshLCD stays as it was and is picked up by a later datagram.
                if (!okSessionData) return;
                if (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.NONE) return;
                if (!okStatusData) return;
                if (header.m_playerCarIndex >= packetCarStatusDataNew.m_carStatusData.Length) return;
                // A change of session type, track or formula against the stored previous session
                // resets tracking state and GlobalSimData is not cleared: Reset_All_Data(false)
                // keeps the packets and their ok flags. Any pending rewind is cancelled first.
                if (okLastSessionData)
                {
                    if (packetSessionDataNew.m_sessionType != lastPacketSessionDataNew.m_sessionType
                        || packetSessionDataNew.m_trackId != lastPacketSessionDataNew.m_trackId
                        || packetSessionDataNew.m_formula != lastPacketSessionDataNew.m_formula)
                    {
                        flashback = false;
                        Reset_All_Data(false);
                    }
                }


                // The update notification fires at most once per datagram, after all processing
                // for it is done.
                if (refreshLCD)
                {
                    GlobalSimData.OnSimDataUpdated();
                }
                refreshLCD = false;
            }
            catch (Exception e)
            {
                ErrorInformer.AddMessageWithTrace("Exception: " + e.Message, "F1_2024 Line 1400");
            }

        }

        /// <summary>
        /// Publishes the player car's live values and advances lap, sector and position tracking
        /// for every registered car. It needs session and lap data to register cars through
        /// AddDriver, and additionally telemetry and status data for everything after that.
        /// </summary>
        private void ProcessPackageEveryFrame()
        {
            if (!okSessionData) return;
            if (packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.NONE) return;
            if (!okLapData) return;
            AddDriver();
            if (!okTelemData || !okStatusData) return;

            // Telemetry, status and lap packets arrive separately. The body runs only when all
            // three share one frame id, so it runs once per frame on whichever of them arrives
            // last, and not at all while any one of them lags behind.
            if (packetLapDataNew.m_header.m_frameIdentifier == packetCarTelemetryDataNew.m_header.m_frameIdentifier && packetLapDataNew.m_header.m_frameIdentifier == packetCarStatusDataNew.m_header.m_frameIdentifier)
            {

                // Session time from the lap header becomes the elapsed time.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(packetLapDataNew.m_header.m_sessionTime, false, 1, false, 0));

                // The player's safety car delta is published with three decimals, and a colour is
                // derived from the same value.
                var tempSC = new CustomTimes((double)packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_safetyCarDelta, false, 3, true);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.SC_Dlta, tempSC);
                GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.SC_Dlta, GlobalSimData.GetSafetyCarDeltaColor(tempSC));

                // The flag byte is compared with FlagColours. At most one flag output becomes
                // true: values such as NONE, SafetyCar or unknown leave all of them false. Safety
                // car state comes from the session packet below instead.
                sbyte tempFiaFlag = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_vehicleFiaFlags;
                if (tempFiaFlag == (sbyte)FlagColours.BLACK) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlackFlag, false);
                if (tempFiaFlag == (sbyte)FlagColours.BLUE) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.BlueFlag, false);
                if (tempFiaFlag == (sbyte)FlagColours.CHEQUERED) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.ChequeredFlag, false);
                if (tempFiaFlag == (sbyte)FlagColours.Double_YELLOW) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.DoubleYellow, false);
                if (tempFiaFlag == (sbyte)FlagColours.GREEN) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.GreenFlag, false);
                if (tempFiaFlag == (sbyte)FlagColours.WHITE) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.WhiteFlag, false);
                if (tempFiaFlag == (sbyte)FlagColours.YELLOW) GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, true);
                else GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.YellowFlag, false);

                // Full and virtual safety car are mutually exclusive outputs, and any other status
                // clears both.
                if (packetSessionDataNew.m_safetyCarStatus == F12024UDPFormat.SafetyCarType.FullSafetyCar)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, true);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }
                else if (packetSessionDataNew.m_safetyCarStatus == F12024UDPFormat.SafetyCarType.VirtualSafetyCar)
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, true);
                }
                else
                {
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.SafetyCar, false);
                    GlobalSimData.AddorUpdate_FlagDictionary(FIA_Flags.VSC, false);
                }

                // The maximum gear stored is the status gear count minus one, so 8 gears give 7.
                // Both setters are called only when the value changed.
                if (GlobalSimData.GetMaxGear() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1)
                {
                    GlobalSimData.SetMaxGear(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxGears - 1);
                }
                if (GlobalSimData.GetMaxRPM() != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM)
                {
                    GlobalSimData.SetMaxRPM(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_maxRPM);
                }

                // Convert.ToBoolean turns any non-zero byte into true, so a limiter status of 1
                // lights the LED.
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.PitLimiter, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_pitLimiterStatus));
                // DRS outputs are written only for formula values 0, 2, 3, 6, 7 and 8. For other
                // formulas, whatever DRS values were stored before stay untouched.
                if (packetSessionDataNew.m_formula == 0 || packetSessionDataNew.m_formula == 2 || packetSessionDataNew.m_formula == 3 || packetSessionDataNew.m_formula == 6 || packetSessionDataNew.m_formula == 7 || packetSessionDataNew.m_formula == 8)
                {
                    // Any non-zero activation distance lights the next-zone LED.
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_NextZone, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsActivationDistance));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Allowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.DRS_Active, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DrsAllowed, Convert.ToBoolean(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_drsAllowed));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.DRS, Convert.ToBoolean(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_drs));
                }
                //settings
                if (lastValues != null)
                {
                    if (lastValues.ABS != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes)
                    {
                        lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                        GlobalSimData.ABSChange();
                    }
                    if (lastValues.BBias != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias)
                    {
                        lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias, false));
                        GlobalSimData.BrakeBiasChange();
                    }
                    if (lastValues.FuelMix != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix)
                    {
                        lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix, false));
                        GlobalSimData.FuelModeChange();
                    }
                    if (lastValues.TC != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl)
                    {
                        lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                        GlobalSimData.TCChange();
                    }

                }

                else
                {
                    lastValues = new LastValues();
                    lastValues.ABS = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_antiLockBrakes;
                    lastValues.BBias = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_frontBrakeBias;
                    lastValues.FuelMix = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelMix;
                    lastValues.TC = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_tractionControl;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ABS, new CustomInt(lastValues.ABS, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.BBias, new CustomInt(lastValues.BBias, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.FuelMap, new CustomInt(lastValues.FuelMix, false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TC, new CustomInt(lastValues.TC, false));
                }

                //Data
                if (packetSessionDataNew.m_formula == 3 || packetSessionDataNew.m_formula == 0 || packetSessionDataNew.m_formula == 8)
                {
                    // Stored energy divided by 4,000,000 gives a fraction. For example, 2,000,000
                    // gives 0.5, which is published as 50 for the level and 0.5 for both bars.
                    double battery = (double)packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersStoreEnergy / 4_000_000.0;
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl, new CustomDouble(battery * 100, false, 2));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Bat_Lvl_Bar, battery);

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers_Bar, battery);
                    // Energy deployed this lap is scaled by 1/10,000 and taken from a budget of
                    // 400. For example, 1,500,000 deployed gives 150 used, 250 left, a left
                    // fraction of 0.625 and a used fraction of 0.375. Deploying more than the
                    // budget makes the left value negative.
                    CustomDouble usedEnergy = new CustomDouble(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployedThisLap / 10000.0, false, 2);
                    CustomDouble leftEnergy = new CustomDouble(400 - usedEnergy.val, false, 2);
                    double leftEnergyPerc = leftEnergy.val / 400.0;
                    double usedEnergyPerc = 1.0 - leftEnergyPerc;

                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Kers, new CustomInt(Convert.ToInt32(leftEnergy.val), false));
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed, usedEnergy);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft, leftEnergy);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapUsed_Bar, usedEnergyPerc);
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_LapLeft_Bar, leftEnergyPerc);

                    // The deploy mode is published plus one, so mode 0 shows as 1. The first
                    // sighting after a reset is published without the change event.
                    if (ERSDeployMode == -1)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1, false));
                    }
                    else if (ERSDeployMode != packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode)
                    {
                        ERSDeployMode = packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_ersDeployMode;
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.E_DeployMode, new CustomInt(ERSDeployMode + 1, false));
                        GlobalSimData.ERSDeployModeChange();
                    }
                }

                // The default lap index for fuel is the player's current lap number minus one; the
                // car loop below may raise it.
                int lapnum = packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_currentLapNum - 1;

                // Side-proximity LEDs are forced off in time trial and the one-shot sessions, and
                // while the player is in the pits with zero speed. Otherwise CarLeftRightTestNew
                // computes them from motion data.
                if ((packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.TT || packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotQ || packetSessionDataNew.m_sessionType == F12024UDPFormat.SessionType24.OneShotSprintShootout)
                    || packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_pitStatus > 0 && packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed <= 0)
                {
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                    GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                }
                else
                {
                    CarLeftRightTestNew();
                }

                // Reset to null each frame, so only cars with a final result in this frame's lap
                // data end up in the dictionary.
                absolutPosDict = null;
                bool posChanged = false;
                // Iterates only cars already registered by AddDriver. Indexes outside the lap
                // array are logged and skipped.
                foreach (int driverIndex in GlobalSimData.GetDriverIDs())
                {
                    if (driverIndex < 0 || driverIndex >= packetLapDataNew.m_lapData.Length)
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 1633");
                        continue;
                    }


                    // Cars with a result status below 2 are ignored entirely.
                    if (packetLapDataNew.m_lapData[driverIndex].m_resultStatus >= 2)
                    {
                        int laps = GlobalSimData.GetDriversLapCount(driverIndex);
                        float distance;
                        // Total distance is negative before the car first crosses the line, and
                        // adding one track length maps it into the first lap. On a 5000 m track,
                        // -200 gives 0.96 and possiblelaps 0, while 12,600 gives 2.52 and
                        // possiblelaps 2.
                        if (packetLapDataNew.m_lapData[driverIndex].m_totalDistance < 0)
                        {
                            distance = (packetLapDataNew.m_lapData[driverIndex].m_totalDistance + packetSessionDataNew.m_trackLength) / packetSessionDataNew.m_trackLength;
                        }
                        else
                        {
                            distance = packetLapDataNew.m_lapData[driverIndex].m_totalDistance / packetSessionDataNew.m_trackLength;
                        }


                        int possiblelaps = (int)distance;
                        float lapdistance;
                        // sec is the 1-based sector; the packet's sector is 0-based.
                        int sec = packetLapDataNew.m_lapData[driverIndex].m_sector + 1;

                        // Negative lap distance is wrapped the same way. For example, -150 on a
                        // 5000 m track gives 4850, so lapprozent is 0.97.
                        if (packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0)
                        {
                            lapdistance = packetSessionDataNew.m_trackLength + packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                        }
                        else
                        {
                            lapdistance = packetLapDataNew.m_lapData[driverIndex].m_lapDistance;
                        }

                        float lapprozent = lapdistance / packetSessionDataNew.m_trackLength;

                        // For the player, the fuel lap index becomes the largest of the
                        // distance-based count, the stored count minus one and the current lap
                        // number minus one. For example, possiblelaps 3, laps 5 and current lap 4
                        // give max(3, 4, 3) = 4.
                        if (driverIndex == packetLapDataNew.m_header.m_playerCarIndex)
                        {
                            lapnum = Math.Max(Math.Max(possiblelaps, laps - 1), packetLapDataNew.m_lapData[driverIndex].m_currentLapNum - 1);
                        }



                        byte state = packetLapDataNew.m_lapData[driverIndex].m_resultStatus;
                        // A result status above 2 is final. The finish label is set once per car
                        // (3 is Fin, 5 is DSQ, anything else DNF), while the car's official
                        // position is added to absolutPosDict on every frame.
                        if (state > 2)
                        {
                            if (absolutPosDict == null) absolutPosDict = new Dictionary<int, int>();

                            if (!GlobalSimData.GetDriversFinishedState(driverIndex))
                            {
                                posChanged = true;

                                string finState;
                                if (state == 3) finState = "Fin";
                                else if (state == 5) finState = "DSQ";
                                else finState = "DNF";
                                GlobalSimData.SetDriversFinishedState(driverIndex, finState);
                            }

                            absolutPosDict.Add(driverIndex, packetLapDataNew.m_lapData[driverIndex].m_carPosition);
                        }
                        else
                        {
                            // Penalties arrive in seconds and are stored in milliseconds, written
                            // only when the value differs: 5 becomes 5000.
                            if (packetLapDataNew.m_lapData[driverIndex].m_penalties > 0)
                            {
                                CustomTimes PenTime = GlobalSimData.GetDriverTimePenaltiesList(driverIndex);
                                if (PenTime.totalTimeInMS != packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000)
                                {
                                    GlobalSimData.SetDriverTimePenalty(driverIndex, new CustomTimes((int)packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000, false, 0));
                                }
                            }

                            // The stored lap count is behind the distance count. A lap is added
                            // only in a frame where the car is in sector 1 within the first 1000
                            // m, with a non-zero last lap time and status 2. Every other frame
                            // ends this car's work via continue, skipping sector and current-lap
                            // updates, until that condition is met.
                            if (laps < possiblelaps + 1)
                            {
                                if (sec == 1)
                                {
                                    if (packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS == 0 || packetLapDataNew.m_lapData[driverIndex].m_resultStatus != 2 || packetLapDataNew.m_lapData[driverIndex].m_sector != 0 || packetLapDataNew.m_lapData[driverIndex].m_lapDistance > 1000 || packetLapDataNew.m_lapData[driverIndex].m_lapDistance < 0)
                                    {
                                        continue;
                                    }


                                    posChanged = true;
                                    // The completed lap is added with its last lap time and marked
                                    // lap-time confirmed. History packets later replace it with
                                    // full sector detail.
                                    GlobalSimData.AddLap(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_lastLapTimeInMS, false, 3), possiblelaps, Confirmed.LapTimeConfirmed);
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else if (laps != possiblelaps + 1 && flashback)
                            {
                                posChanged = true;
                                if (okLastLapData)
                                {
                                    if (packetLapDataNew.m_lapData[driverIndex].m_sector > lastPacketLapDataNew.m_lapData[driverIndex].m_sector)
                                    {
                                        if (packetLapDataNew.m_lapData[driverIndex].m_driverStatus != 3)
                                        {
                                            GlobalSimData.RemoveLaps(driverIndex, laps - 1, packetLapDataNew.m_lapData[driverIndex].m_sector + 1);
                                            if (lapHistoryReceived[driverIndex] > laps - 1) lapHistoryReceived[driverIndex] = laps - 1;
                                        }
                                        else
                                        {
                                            GlobalSimData.RemoveSector(driverIndex, 1);
                                        }
                                    }
                                }
                            }

                            // The stored sector is 1-based, so it is compared with the packet's
                            // 0-based sector plus one.
                            int setSec = GlobalSimData.GetDriversInSector(driverIndex);
                            if (setSec != packetLapDataNew.m_lapData[driverIndex].m_sector + 1)
                            {
                                posChanged = true;

                                // After a rewind, sectors are removed down to the lower of the
                                // previous and current 1-based sector. For example, previous 3 and
                                // current 2 removes down to 2; without a previous frame the
                                // current sector is used.
                                if (flashback)
                                {
                                    int tempSectorToRemoveUntil;
                                    if (okLastLapData)
                                    {
                                        tempSectorToRemoveUntil = Math.Min(lastPacketLapDataNew.m_lapData[driverIndex].m_sector + 1, packetLapDataNew.m_lapData[driverIndex].m_sector + 1);
                                    }
                                    else
                                    {
                                        tempSectorToRemoveUntil = packetLapDataNew.m_lapData[driverIndex].m_sector + 1;
                                    }
                                    GlobalSimData.RemoveSector(driverIndex, tempSectorToRemoveUntil, 0);
                                }
                                else
                                {
                                    // Entering sector 2 records sector 1's time, and entering
                                    // sector 3 records sector 2's. Before that, sector 1 is filled
                                    // in if the car jumped straight from sector 1 or has no
                                    // positive sector 1 stored. Entering sector 1, value 0,
                                    // records nothing here; the end of that lap comes from lap and
                                    // history data.
                                    int sectorToGet = packetLapDataNew.m_lapData[driverIndex].m_sector;
                                    if (sectorToGet > 0)
                                    {
                                        CustomTimes time;
                                        if (sectorToGet == 1)
                                        {
                                            // Times come as milliseconds plus whole minutes:
                                            // 25,300 ms with 1 minute gives 85,300 ms. The invalid
                                            // mark comes from the current-lap-invalid byte.
                                            time = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), 3);
                                        }
                                        else
                                        {
                                            if (setSec == 1)
                                            {
                                                CustomTimes Sec1Times = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(driverIndex, Sec1Times, 1, true);
                                            }
                                            else if (GlobalSimData.GetSectortime(driverIndex, 0, 1).totalTimeInMS <= 0)
                                            {
                                                CustomTimes Sec1Times = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector1TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector1TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), 3);
                                                GlobalSimData.AddCurrentSector(driverIndex, Sec1Times, 1, false);
                                            }
                                            time = new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_sector2TimeInMS + packetLapDataNew.m_lapData[driverIndex].m_sector2TimeMinutes * 60000, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), 3);
                                        }
                                        GlobalSimData.AddCurrentSector(driverIndex, time, sectorToGet, true);

                                    }
                                }
                            }
                            // The race-start signal fires once per reset, on the first car with a
                            // running lap time in a race session of type 15 to 17.
                            if (!started && packetLapDataNew.m_lapData[driverIndex].m_currentLapTimeInMS > 0)
                            {
                                if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                                {
                                    GlobalSimData.RaceStart();
                                    started = true;
                                }
                            }

                            // UpdateCurrentLapTime reports whether the order may have changed,
                            // which schedules a position update.
                            if (GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(packetLapDataNew.m_lapData[driverIndex].m_currentLapTimeInMS, Convert.ToBoolean(packetLapDataNew.m_lapData[driverIndex].m_currentLapInvalid), 1), packetLapDataNew.m_lapData[driverIndex].m_sector + 1, lapprozent, (PitState)packetLapDataNew.m_lapData[driverIndex].m_pitStatus)) posChanged = true;

                        }

                    }

                }

                // Positions are recalculated when fewer positions exist than active cars in the
                // participants packet, or when any car changed. Race sessions use absolutPosDict
                // and race gaps; other sessions are ordered qualifying style. Before the first
                // participants packet the active count is 0, so only changes trigger it.
                if (GlobalSimData.GetPosCount() < packetParticipantDataNew.m_numActiveCars || posChanged)
                {
                    if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                    {
                        GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                        GlobalSimData.UpdateGapsRaceStyle(1);
                    }
                    else
                    {
                        GlobalSimData.UpdatePositionsQualyStyle();
                        GlobalSimData.UpdateGapsQualyStyle();
                    }
                }

                // Fuel is updated with the lap index from above and the player's lap fraction, for
                // example 2500 m of 5000 m giving 0.5. The rewind flag is passed along, and fuel
                // is converted using the kilogram unit set by Reset_All_Data.
                GlobalSimData.UpdateFuel(packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelInTank, packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_fuelCapacity, lapnum, packetLapDataNew.m_lapData[packetLapDataNew.m_header.m_playerCarIndex].m_lapDistance / (double)packetSessionDataNew.m_trackLength, true, flashback);
                GlobalSimData.UpdateSpeedKPH(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed);
                GlobalSimData.UpdateRPM(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineRPM, true);
                // A rev-light value above the top threshold raises OSP and publishes a rev
                // fraction of 1. OSPCount restarts at 0 so the drop-out delay begins fresh each
                // time.
                if (revPercentLED[15] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                {
                    OSPCount = 0;
                    if (!OSP)
                    {
                        OSP = true;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(1, false, 0));
                    }
                }
                else if (packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent == 0)
                {
                    if (OSP)
                    {
                        OSPCount++;
                        if (OSPCount > 4)
                        {
                            OSP = false;
                            GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0, false, 0));
                        }
                    }
                    else GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0, false, 0));
                }
                else
                {
                    // Any value in between clears OSP immediately and is mapped to the highest
                    // threshold below it. With the table as set, 40 first exceeds index 6 (37), so
                    // posRev is 7 and the fraction is 7 × 0.0667 ≈ 0.467. A value of 6 or less
                    // gives 0.
                    if (OSP)
                    {
                        OSP = false;
                        GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                    }
                    int posRev = 0;

                    for (int i = 14; i >= 0; i--)
                    {
                        if (revPercentLED[i] < packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_revLightsPercent)
                        {
                            posRev = i + 1;
                            break;
                        }
                    }
                    double prozent = ((double)posRev * 0.0667);//15 = 1
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(prozent, false, 0));
                }
                GlobalSimData.UpdateGear(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_gear);
                // Throttle, brake and steering are passed on unscaled, while clutch is divided by
                // 100, so 50 becomes 0.5.
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_throttle);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brake);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Clutch_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_clutch / 100.0);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_steer);

                // The wheel arrays are ordered rear-left, rear-right, front-left, front-right, so
                // index 2 feeds FL and index 0 feeds RL. The pressure and wear mappings below
                // follow the same order.
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[2]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[3]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[0]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRTyretemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresInnerTemperature[1]);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[2]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.FRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[3]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RLBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[0]);
                GlobalSimData.UpdateTemperatureCelsius(KeyShort.RRBrakeTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_brakesTemperature[1]);

                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[2]);
                GlobalSimData.UpdatePressure(KeyShort.FRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[3]);
                GlobalSimData.UpdatePressure(KeyShort.RLTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[0]);
                GlobalSimData.UpdatePressure(KeyShort.RRTyrePress, Unit_Pressure.PSI, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_tyresPressure[1]);

                GlobalSimData.UpdateTemperatureCelsius(KeyShort.OilTemp, packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_engineTemperature);

                // Visual compounds 16, 17 and 18 show a fixed name with the actual compound in
                // brackets and a matching colour; for example, visual 16 with actual 18 gives Soft
                // (C3) in red. Other visual values inside the list show the actual compound name,
                // coloured green for 7, blue for 8 and white otherwise. Anything else shows
                // Unknown in orange.
                if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 16)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Soft (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Red);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 17)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Medium (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Yellow);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 18)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Hard (" + TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound] + ")");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                }
                else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound >= 0 && packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound < TiresList.Length)
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, TiresList[packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_actualTyreCompound]);
                    if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 7)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Green);
                    }
                    else if (packetCarStatusDataNew.m_carStatusData[packetCarStatusDataNew.m_header.m_playerCarIndex].m_visualTyreCompound == 8)
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Blue);
                    }
                    else
                    {
                        GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.White);
                    }
                }
                else
                {
                    GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Compound, "Unknown");
                    GlobalSimData.AddorUpdate_ColorDictionary(KeyShort.Compound, DynamicColors.Orange);
                }
                // End of a complete frame: the rewind flag is consumed, a display update is
                // requested, and this lap packet becomes the previous frame for the next rewind
                // comparison.
                flashback = false;

                refreshLCD = true;
                lastPacketLapDataNew = packetLapDataNew;

                okLastLapData = true;
            }
        }

        private void ProcessPacketTyreSetsData()
        {
        }
        /// <summary>
        /// Feeds wheel-lockup detection with the car speed from telemetry, converted from km/h to
        /// m/s by dividing by 3.6 (180 becomes 50), and with the four wheel speeds in FL, FR, RL,
        /// RR order. The telemetry used is the latest stored one and may belong to another frame.
        /// </summary>
        private void ProcessPackageExMotionData()
        {
            if (!okTelemData) return;
            if (packetCarTelemetryDataNew.m_header.m_playerCarIndex < 0 || packetCarTelemetryDataNew.m_header.m_playerCarIndex >= packetCarTelemetryDataNew.m_carTelemetryData.Length)
            {
                ErrorInformer.AddMessageWithTrace("m_playerCarIndex: " + packetLapDataNew.m_header.m_playerCarIndex, "F1_2024 Line 2154");
                return;
            }
            GlobalSimData.WheelLockups(packetCarTelemetryDataNew.m_carTelemetryData[packetCarTelemetryDataNew.m_header.m_playerCarIndex].m_speed / 3.6, packetMotionExData.m_wheelSpeed[2], packetMotionExData.m_wheelSpeed[3], packetMotionExData.m_wheelSpeed[0], packetMotionExData.m_wheelSpeed[1]);
            refreshLCD = true;
        }
        /// <summary>
        /// Refreshes each registered car's name and team. Both are written only when they differ
        /// from the stored text, so repeated identical packets cause no updates.
        /// </summary>
        private void ProcessPackageParticipantsEveryFiveSeconds()
        {
            // Rev thresholds are set once per reset, and only after session data is known.
            if (!isRevBytesSet && okSessionData)
            {
                SetRevArray(packetParticipantDataNew.m_participants[packetParticipantDataNew.m_header.m_playerCarIndex].m_teamId, packetSessionDataNew.m_formula);
                isRevBytesSet = true;
            }

            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {
                object temp = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.Name);
                bool changed = false;
                if (driverIndex < 0 || driverIndex >= packetParticipantDataNew.m_participants.Length)
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2184");
                    continue;
                }
                string name;
                // The name bytes are decoded as UTF-8 over the whole fixed-size field.
                name = name = Misc.UTF8_Array_2_String(packetParticipantDataNew.m_participants[driverIndex].m_name, 0, packetParticipantDataNew.m_participants[driverIndex].m_name.Length);
                // In online sessions, a car with driver id 255 and online names hidden shows its
                // team name instead. An unknown team keeps the decoded name.
                if (packetParticipantDataNew.m_participants[driverIndex].m_driverId == 255 && packetParticipantDataNew.m_participants[driverIndex].m_showOnlineNames == 0 && packetSessionDataNew.m_networkGame > 0)
                {
                    if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverIndex].m_teamId)) name = teamsDict[packetParticipantDataNew.m_participants[driverIndex].m_teamId];
                }
                if (temp == null)
                {
                    changed = true;
                }
                else if (temp.ToString() != name)
                {
                    changed = true;
                }
                if (changed) GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Name, name);

                if (teamsDict.ContainsKey(packetParticipantDataNew.m_participants[driverIndex].m_teamId))
                {
                    string team = teamsDict[packetParticipantDataNew.m_participants[driverIndex].m_teamId];
                    temp = GlobalSimData.GetValue_Drivers_InfoDict(driverIndex, KeyShort.Car);
                    changed = false;
                    if (temp == null)
                    {
                        changed = true;
                    }
                    else if (temp.ToString() != team)
                    {
                        changed = true;
                    }
                    if (changed) GlobalSimData.AddorUpdate_Drivers_InfoDict(driverIndex, KeyShort.Car, team);
                }

            }

        }

        /// <summary>
        /// Registers every car with a result status of 2 or more that GlobalSimData does not know
        /// yet, starting its lap count at the current lap minus one. It also keeps the player id in
        /// step with the session header.
        /// </summary>
        private void AddDriver()
        {
            if (!okSessionData) return;
            if (!okLapData) return;
            // The per-car arrays are created lazily after a reset and sized for 22 cars.
            // ProcessPacketSessionHistory does nothing until they exist.
            if (lapHistoryReceived == null || emptyLapsAdded == null)
            {
                lapHistoryReceived = new int[22];
                emptyLapsAdded = new int[22];
            }
            ICollection<int> driverIDs = GlobalSimData.GetDriverIDs();
            int i = 0;
            for (; i < packetLapDataNew.m_lapData.Length; ++i)
            {
                if (packetLapDataNew.m_lapData[i].m_resultStatus >= 2)
                {
                    if (!driverIDs.Contains(i))
                    {
                        GlobalSimData.AddDriver(i, packetLapDataNew.m_lapData[i].m_currentLapNum - 1, packetSessionDataNew.m_trackLength, PersonalBestData.Unit.Meter, 5);
                        // Records the lap the car joined on and starts history at lap 1. History
                        // laps below the joining lap then replace the empty laps created here
                        // instead of being added again.
                        emptyLapsAdded[i] = packetLapDataNew.m_lapData[i].m_currentLapNum;
                        lapHistoryReceived[i] = 1;
                        // Placeholder name and team shown until the next participants packet fills
                        // them in.
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(i, KeyShort.Name, "-----");
                        GlobalSimData.AddorUpdate_Drivers_InfoDict(i, KeyShort.Car, "-----");
                        isDriversAdded = true;
                    }
                }
            }
            // The player id follows the session header and is set only when it changes.
            if (GlobalSimData.GetPlayerID() != packetSessionDataNew.m_header.m_playerCarIndex)
            {
                GlobalSimData.SetPlayerID(packetSessionDataNew.m_header.m_playerCarIndex);
            }

        }

        /// <summary>
        /// The first session packet after a full reset announces car class, track, session type and
        /// online or offline folder, and sets race length and names. Every session packet updates
        /// the air and track temperatures and the time left.
        /// </summary>
        private void ProcessPacketSessionDataNew()
        {

            if (!okLastSessionData)
            {

                string carClassID = GetCarClass(packetSessionDataNew.m_formula);
                string sessionType = GetSession(packetSessionDataNew.m_sessionType);
                int tempID;
                // A track id outside the table falls back to the last slot; for example, id 40
                // becomes 33, giving TID_33 and the Unknown name.
                if (packetSessionDataNew.m_trackId >= 0 && packetSessionDataNew.m_trackId < TrackList23.Length)
                {
                    tempID = packetSessionDataNew.m_trackId;
                }
                else
                {
                    tempID = TrackList23.Length - 1;
                }
                string trackID = "TID_" + tempID;
                string subFolder = GetSubFolder(packetSessionDataNew.m_networkGame);
                sessionTypeLocal = sessionType;
                carClassIDLocal = carClassID;
                GlobalSimData.CarTrackSessionChange(simID.ToString(), carClassID, trackID, sessionType, subFolder);

                // Race sessions of type 15 to 17 are measured in laps. Others are measured by
                // time, with the duration in seconds converted to milliseconds, so 3600 gives
                // 3,600,000.
                if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
                {
                    GlobalSimData.SetRaceLength(new RaceLength((int)packetSessionDataNew.m_totalLaps));
                }
                else
                {
                    GlobalSimData.SetRaceLength(new RaceLength(new CustomTimes(packetSessionDataNew.m_sessionDuration * 1000, false, 3)));
                }
                // If no driver exists yet, the lap duration text is deferred until a later session
                // packet, once AddDriver has run.
                if (!isDriversAdded)
                {
                    setLaps = true;
                }
                GlobalSimData.SetSessionName(sessionType);
                GlobalSimData.SetTrackName(TrackList23[tempID].Name);
                GlobalSimData.SetCarClassName(carClassID);
            }
            if (isDriversAdded && setLaps)
            {
                GlobalSimData.SetLapDurationString(packetSessionDataNew.m_header.m_playerCarIndex);
                setLaps = false;
            }
            lastPacketSessionDataNew = packetSessionDataNew;
            okLastSessionData = true;
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.AirTemp, packetSessionDataNew.m_airTemperature);
            GlobalSimData.UpdateTemperatureCelsius(KeyShort.TrackTemp, packetSessionDataNew.m_trackTemperature);
            // Time left arrives in seconds and is stored in milliseconds.
            GlobalSimData.UpdateTimeLeft(new CustomTimes(packetSessionDataNew.m_sessionTimeLeft * 1000, false, 1));
        }

        /// <summary>
        /// Wear is inverted to remaining tread. For example, 23.4 worn gives 76.6, published as 77
        /// (Convert.ToInt32 rounds to nearest) and as 0.766 for the bar. The player index comes
        /// from the session header, which DoStuff checked against 22.
        /// </summary>
        private void ProcessPacketCarDamageDataNew()
        {
            if (!okSessionData) return;
            if (!okDamageData) return;

            double wearFL = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[2];
            double wearFR = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[3];
            double wearRL = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[0];
            double wearRR = 100.0 - packetCarDamageDataNew.m_carDamageData[packetSessionDataNew.m_header.m_playerCarIndex].m_tyresWear[1];

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL, new CustomInt(Convert.ToInt32(wearFL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR, new CustomInt(Convert.ToInt32(wearFR), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL, new CustomInt(Convert.ToInt32(wearRL), false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR, new CustomInt(Convert.ToInt32(wearRR), false));

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FL_Bar, new CustomDouble(wearFL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_FR_Bar, new CustomDouble(wearFR / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RL_Bar, new CustomDouble(wearRL / 100, false, 0));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Wear_RR_Bar, new CustomDouble(wearRR / 100, false, 0));
        }

        /// <summary>
        /// Publishes the player's two differential values and the front and rear anti-roll bar
        /// settings from the setup packet.
        /// </summary>
        private void ProcessPacketCarSetupDataNew()
        {
            if (!okSessionData) return;
            if (!okCarSetups) return;

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_1, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_onThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Diff_2, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_offThrottle, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_F, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_frontAntiRollBar, false));
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.ARB_R, new CustomInt(packetCarSetupDataNew.m_carSetups[packetCarSetupDataNew.m_header.m_playerCarIndex].m_rearAntiRollBar, false));

        }

        /// <summary>
        /// Applies the game's per-car lap history to the stored laps. It fills in laps added
        /// without detail, confirms new laps, and trims laps after a rewind, moving
        /// lapHistoryReceived as it goes.
        /// </summary>
        private void ProcessPacketSessionHistory()
        {
            // Cars not registered are ignored, and nothing runs before AddDriver has created the
            // per-car arrays. The two range checks guard the array indexing below.
            if (!GlobalSimData.GetDriverIDs().Contains(packetSessionHistoryDataNew.m_carIdx)) return;
            if (lapHistoryReceived == null || emptyLapsAdded == null) return;
            if (packetSessionHistoryDataNew.m_carIdx < 0 || packetSessionHistoryDataNew.m_carIdx >= lapHistoryReceived.Length)
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2024 Line 2457");
                return;
            }
            if (packetSessionHistoryDataNew.m_carIdx < 0 || packetSessionHistoryDataNew.m_carIdx >= emptyLapsAdded.Length)
            {
                ErrorInformer.AddMessageWithTrace("m_carIdx: " + packetSessionHistoryDataNew.m_carIdx, "F1_2024 Line 2463");
                return;
            }
            int currLapCount = GlobalSimData.GetDriversLapCount(packetSessionHistoryDataNew.m_carIdx);
            // lapHistoryReceived is the next lap number to take. When the packet holds more laps,
            // laps from there up to m_numLaps - 1 are applied, with lap i read from entry i - 1.
            // For example, a cursor of 1 with numLaps 4 applies laps 1, 2 and 3 and leaves the
            // cursor at 4.
            if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] < packetSessionHistoryDataNew.m_numLaps)
            {
                for (int i = lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx]; i < packetSessionHistoryDataNew.m_numLaps; i++)
                {
                    bool replace = false;
                    bool isCurrent = false;
                    // The tests run in order: laps below the joining lap are replaced first, then
                    // the lap just before the stored count gets only its sector 3, then other
                    // stored laps are replaced, and anything beyond is added as new.
                    if (i < emptyLapsAdded[packetSessionHistoryDataNew.m_carIdx])//found a new leap, that very early got added as empty cause of packetsessionHistoryData comming late
                    {
                        replace = true;
                    }
                    else if (i == currLapCount - 1) isCurrent = true;
                    else if (i < currLapCount)
                    {
                        replace = true;
                    }
                    // A lap number of 0, or one beyond the history array, is logged and ends this
                    // packet. The cursor keeps the last lap applied.
                    if (i < 1 || i >= packetSessionHistoryDataNew.m_lapHistoryData.Length)
                    {
                        ErrorInformer.AddMessageWithTrace("m_carIdx | lapNumber = " + packetSessionHistoryDataNew.m_carIdx + " : " + i, "F1_2024 Line 2500");
                        return;
                    }
                    // For the open lap only sector 3 is supplied, replacing an unconfirmed value.
                    // A cleared validity bit in ValidFlag marks the time invalid.
                    if (isCurrent)
                    {
                        F12021UDPFormat.ValidFlag validFlag = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        CustomTimes time = new CustomTimes((int)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000, !validFlag.HasFlag(F12021UDPFormat.ValidFlag.Sector_3),4);
                        GlobalSimData.ReplaceUnconfirmedSector(packetSessionHistoryDataNew.m_carIdx, time, i);
                    }
                    else
                    {
                        // A full lap is built from lap time and three sector times, each split
                        // into milliseconds plus minutes, and each with its own validity bit.
                        F12021UDPFormat.ValidFlag validFlag = (F12021UDPFormat.ValidFlag)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapValidBitFlags;
                        CustomTimes lapTime = new CustomTimes((int)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_lapTimeInMS, !validFlag.HasFlag(F12021UDPFormat.ValidFlag.Lap),4);
                        CustomTimes[] sector = new CustomTimes[3];
                        sector[0] = new CustomTimes((int)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeInMS + packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector1TimeMinutes * 60000, !validFlag.HasFlag(F12021UDPFormat.ValidFlag.Sector_1), 4);
                        sector[1] = new CustomTimes((int)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeInMS + packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector2TimeMinutes * 60000, !validFlag.HasFlag(F12021UDPFormat.ValidFlag.Sector_2), 4);
                        sector[2] = new CustomTimes((int)packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeInMS + packetSessionHistoryDataNew.m_lapHistoryData[i - 1].m_sector3TimeMinutes * 60000, !validFlag.HasFlag(F12021UDPFormat.ValidFlag.Sector_3), 4);
                        Lap lap = new Lap(lapTime, sector);
                        // Replaced laps keep their place. Newly added laps are confirmed with
                        // their final sector, and their sectors 1 and 2 are checked for bests.
                        if (replace)
                        {
                            GlobalSimData.ReplaceLap(packetSessionHistoryDataNew.m_carIdx, lap, i);
                        }
                        else
                        {
                            GlobalSimData.AddLap(packetSessionHistoryDataNew.m_carIdx, lap, i, Confirmed.LapAndFinalSectorConfirmed);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 1);
                            GlobalSimData.CheckBestSector(packetSessionHistoryDataNew.m_carIdx, i, 2);
                        }
                    }

                    lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = i + 1;
                }
            }
            else if (lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] > packetSessionHistoryDataNew.m_numLaps)
            {
                // The history shrank, for example after a rewind. Stored laps beyond its count are
                // removed, and the cursor drops to that count so later laps are taken again.
                if (currLapCount > packetSessionHistoryDataNew.m_numLaps)//HistoryPacket has fewer laps
                {
                    GlobalSimData.RemoveLaps(packetSessionHistoryDataNew.m_carIdx, packetSessionHistoryDataNew.m_numLaps);
                }
                lapHistoryReceived[packetSessionHistoryDataNew.m_carIdx] = packetSessionHistoryDataNew.m_numLaps;
            }
        }

        /// <summary>
        /// Applies the final classification: cars without a finish state get Fin, DSQ or DNF from
        /// its result status, penalties are synced, and every car's final position goes into a
        /// fresh absolutPosDict before positions and gaps are recalculated.
        /// </summary>
        private void ProcessPackageFinalClassification()
        {
            absolutPosDict = new Dictionary<int, int>();
            foreach (int driverIndex in GlobalSimData.GetDriverIDs())
            {
                // The finish state is set only for cars that have none. The classification index
                // check sits inside this branch, while the lap-data index check below covers every
                // car.
                if (!GlobalSimData.GetDriversFinishedState(driverIndex))
                {

                    if (driverIndex < 0 || driverIndex >= packetFinalClassificationDataNew.m_classificationData.Length)
                    {
                        ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2548");
                        continue;
                    }
                    byte state = packetFinalClassificationDataNew.m_classificationData[driverIndex].m_resultStatus;
                    string finState;
                    if (state == 3) finState = "Fin";
                    else if (state == 5) finState = "DSQ";
                    else finState = "DNF";
                    GlobalSimData.SetDriversFinishedState(driverIndex, finState);
                }



                if (driverIndex < 0 || driverIndex >= packetLapDataNew.m_lapData.Length)
                {
                    ErrorInformer.AddMessageWithTrace("driverIndex: " + driverIndex, "F1_2024 Line 2573");
                    continue;
                }
                if (packetLapDataNew.m_lapData[driverIndex].m_penalties > 0)
                {
                    CustomTimes PenTime = GlobalSimData.GetDriverTimePenaltiesList(driverIndex);
                    if (PenTime.totalTimeInMS != packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000)
                    {
                        GlobalSimData.SetDriverTimePenalty(driverIndex, new CustomTimes((int)packetLapDataNew.m_lapData[driverIndex].m_penalties * 1000, false, 0));
                    }
                }

                // The official position comes from the classification, not from lap data.
                absolutPosDict.Add(driverIndex, packetFinalClassificationDataNew.m_classificationData[driverIndex].m_position);
            }
            // Without session data the session type is unknown, so only a display refresh is
            // requested.
            if (!okSessionData)
            {
                refreshLCD = true;
                return;
            }
            if ((byte)packetSessionDataNew.m_sessionType >= 15 && (byte)packetSessionDataNew.m_sessionType <= 17)
            {
                GlobalSimData.UpdatePositionsRaceStyle(absolutPosDict);
                GlobalSimData.UpdateGapsRaceStyle(1);
            }
            else
            {
                GlobalSimData.UpdatePositionsQualyStyle();
                GlobalSimData.UpdateGapsQualyStyle();
            }

            refreshLCD = true;
        }

        private void ProcessPackageInLobbyTwicePerSecond()
        {
        }



        /// <summary>
        /// Builds heading-aware coordinates for the player and every present car from motion data,
        /// and lets CoordinateSystem set the left and right proximity LEDs. Without motion data
        /// both LEDs are turned off.
        /// </summary>
        private void CarLeftRightTestNew()
        {
            if (!okMotionData)
            {
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Left, false);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.Car_Right, false);
                return;
            }

            // X and Z form the horizontal plane, with Y passed third. The heading comes from a
            // point one step along the forward vector, whose packed components are divided by
            // 32767 to scale them to about -1 to 1; 90 is then added to the angle
            // GetAngleOfLineBetweenTwoPoints returns.
            CarCoordinates playerCoordinates = new CarCoordinates(packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionX, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionZ, packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldPositionY);
            playerCoordinates.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(playerCoordinates.X, playerCoordinates.Y, playerCoordinates.X + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirX / 32767.0f), playerCoordinates.Y + (packetMotionDataNew.m_carMotionData[packetMotionDataNew.m_header.m_playerCarIndex].m_worldForwardDirZ / 32767.0f)) + 90.0f;
            List<CarCoordinates> otherCars = new List<CarCoordinates>();
            for (int i = 0; i < packetMotionDataNew.m_carMotionData.Length; i++)
            {
                if (i != packetMotionDataNew.m_header.m_playerCarIndex)
                {
                    // Cars whose position and direction values are all zero are treated as absent
                    // and skipped.
                    if (packetMotionDataNew.m_carMotionData[i].m_worldPositionX != 0.0f || packetMotionDataNew.m_carMotionData[i].m_worldPositionZ != 0.0f || packetMotionDataNew.m_carMotionData[i].m_worldPositionY != 0.0f || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX != 0.0f || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ != 0.0f || packetMotionDataNew.m_carMotionData[i].m_worldForwardDirY != 0.0f)
                    {
                        CarCoordinates tempOtherCar = new CarCoordinates(packetMotionDataNew.m_carMotionData[i].m_worldPositionX, packetMotionDataNew.m_carMotionData[i].m_worldPositionZ, packetMotionDataNew.m_carMotionData[i].m_worldPositionY);
                        tempOtherCar.Angle = CoordinateSystem.GetAngleOfLineBetweenTwoPoints(tempOtherCar.X, tempOtherCar.Y, tempOtherCar.X + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirX / 32767.0f), tempOtherCar.Y + (packetMotionDataNew.m_carMotionData[i].m_worldForwardDirZ / 32767.0f)) + 90.0f;
                        otherCars.Add(tempOtherCar);
                    }
                }
            }
            CoordinateSystem.CheckCarLeftAndRight(playerCoordinates, otherCars);
        }
        /// <summary>
        /// Returns tracking state to its empty form. With clearPacketdata true, it also replaces
        /// every stored packet with a default struct, clears the ok flags and clears GlobalSimData.
        /// With false, packets and ok flags survive for the session, track or formula change path.
        /// lastPacketLapDataNew and okLastLapData are not touched in either mode.
        /// </summary>
        public void Reset_All_Data(bool clearPacketdata = true)
        {
            // Sets the fixed car dimensions used by the left and right proximity check.
            CoordinateSystem.SetCarDimensions(2.000f, 4.400f);
            isDriversAdded = false;
            setLaps = false;
            // Rev thresholds are rebuilt, and isRevBytesSet is cleared so the next participants
            // packet sets them again.
            SetRevArray(-1, 0);
            isRevBytesSet = false;
            started = false;
            flashback = false;
            OSP = false;
            OSPCount = 0;
            OldsessionUID = 0;
            OldSessionTime = 0;
            OldFrameIdentifier = 0;
            lapHistoryReceived = null;
            emptyLapsAdded = null;
            lastValues = null;
            // Restores the sentinel so the next deploy mode is published without a change event.
            ERSDeployMode = -1;

            if (clearPacketdata)
            {
                packetMotionDataNew = new PacketMotionData23();
                okMotionData = false;
                packetSessionDataNew = new PacketSessionData24();
                okSessionData = false;
                okLastSessionData = false;
                packetLapDataNew = new PacketLapData24();
                okLapData = false;
                packetParticipantDataNew = new PacketParticipantsData24();
                packetCarSetupDataNew = new PacketCarSetupData24();
                okCarSetups = false;
                packetCarTelemetryDataNew = new PacketCarTelemetryData23();
                okTelemData = false;
                packetCarStatusDataNew = new PacketCarStatusData23();
                okStatusData = false;
                packetFinalClassificationDataNew = new PacketFinalClassificationData23();
                okFinalClassificationData = false;
                packetLobbyInfoDataNew = new PacketLobbyInfoData24();
                packetCarDamageDataNew = new PacketCarDamageData23();
                okDamageData = false;
                packetSessionHistoryDataNew = new PacketSessionHistoryData23();
                packetTyreSetsData = new PacketTyreSetsData23();
                lastPacketSessionDataNew = new PacketSessionData24();
                // Clears the shared data, sets the original fuel unit to kilograms with a factor
                // of 0.75, and publishes OSP off and a rev fraction of 0 so displays start blank.
                GlobalSimData.Clear(3);
                GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);
                GlobalSimData.AddorUpdate_LedDictionary(LED_EventNew.OSP, OSP);
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(0, false, 0));
            }

        }

        /// <summary>
        /// Fills revPercentLED with the 16 ascending thresholds that ProcessPackageEveryFrame
        /// compares against the rev-light value. Index 15 is the over-limit threshold, and indexes
        /// 0 to 14 give the display steps.
        /// </summary>
        private void SetRevArray(int teamId, byte formula)
        {
            revPercentLED = new byte[] { 6, 12, 18, 25, 31, 37, 43, 50, 56, 62, 68, 75, 81, 87, 93, 98 };
        }
    }
}
