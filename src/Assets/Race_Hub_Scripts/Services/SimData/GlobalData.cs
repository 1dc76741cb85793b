using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.Tools;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using EndPoint = Assets.Race_Hub_Scripts.Services.SimData.UDP.EndPoint;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Program-wide telemetry state: which sim runs, the state of its connection, the UDP ports of
    /// each UDP sim and their forwarding targets (saved through UDPConfig), and the Test sim's
    /// generated data.
    /// </summary>
    public static partial class GlobalData
    {
        /// <summary>
        /// Silence after which a connected sim counts as paused; the game classes use the same two
        /// seconds.
        /// </summary>
        public static readonly TimeSpan pauseTimeOut = TimeSpan.FromSeconds(2);

        public static readonly TimeSpan errorTimeOut = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The port each UDP sim sends to unless its settings say otherwise: 20777 for the
        /// Codemasters and EA titles (their documented default), 5000 for KartKraft, 7576 for PMR
        /// (on the multicast group Receive joins) and 5606 for Wreckfest. Sims missing here have no
        /// UDP info.
        /// </summary>
        private static readonly Dictionary<Sim_ID, int> standardUDPPorts = new Dictionary<Sim_ID, int>
        {
            { Sim_ID.F12019, 20777 },
            { Sim_ID.F1_2019, 20777 },
            { Sim_ID.F1_2020, 20777 },
            { Sim_ID.F1_2021, 20777 },
            { Sim_ID.F1_2022, 20777 },
            { Sim_ID.F1_2023, 20777 },
            { Sim_ID.F1_2024, 20777 },
            { Sim_ID.F1_2025, 20777 },
            { Sim_ID.Dirt4, 20777 },
            { Sim_ID.DirtR, 20777 },
            { Sim_ID.DR2, 20777 },
            { Sim_ID.GRID19, 20777 },
            { Sim_ID.GridL, 20777 },
            { Sim_ID.Grid2, 20777 },
            { Sim_ID.GridA, 20777 },
            { Sim_ID.WRC, 20777 },
            { Sim_ID.WRC_G, 20777 },
            { Sim_ID.KartK, 5000 },
            { Sim_ID.WF_2, 5606 },
            { Sim_ID.PMR, 7576 },
        };

        private static readonly Dictionary<Sim_ID, UDPInfo> udpInfos = new Dictionary<Sim_ID, UDPInfo>();
        private static Sim_ID simRunning = Sim_ID.None;

        /// <summary>
        /// Known only here, so UDPConfig changes the saved UDP settings for GlobalData alone.
        /// </summary>
        private static readonly int identifyer = new Random().Next(1, int.MaxValue);
        private static bool initialized;

        /// <summary>
        /// Raised with the new sim whenever SimRunning changes, including the change back to None.
        /// </summary>
        public static event EventHandler<Sim_ID> SimRunningChangedEvent;

        /// <summary>
        /// The sim SimConnect has detected, or None.
        /// </summary>
        public static Sim_ID SimRunning
        {
            get => simRunning;
            internal set
            {
                if (simRunning == value)
                {
                    return;
                }
                simRunning = value;
                SimRunningChangedEvent?.Invoke(null, value);
            }
        }

        public static bool IsASimRunning => SimRunning != Sim_ID.None;

        public static ConnectionState ConnectionInfo { get; private set; } = ConnectionState.Off;

        /// <summary>
        /// While on and no game runs, SimConnect runs the Test sim, which fills the telemetry
        /// tables with generated data.
        /// </summary>
        public static bool GenerateData { get; set; }

        /// <summary>
        /// Sets every UDP sim to its saved port, or its standard port when none is saved, takes
        /// its saved forwarding targets and empties the receive buffers.
        /// </summary>
        public static void Initialize()
        {
            initialized = false;
            ForgetSteamLibraries();
            Dictionary<Sim_ID, int> savedPorts = UDPConfig.GetUDPReceiveConfig(identifyer);
            lock (udpInfos)
            {
                udpInfos.Clear();
                foreach (KeyValuePair<Sim_ID, int> port in standardUDPPorts)
                {
                    int udpPort = savedPorts.TryGetValue(port.Key, out int saved) ? saved : port.Value;
                    UDPInfo info = new UDPInfo { Standard_UDP_Port = port.Value, UDP_Port = udpPort, receiveDataFormat = port.Key.ToString() };
                    udpInfos[port.Key] = info;
                    Forward.Set(port.Key, UDPConfig.GetSimUDPForwardConfig(port.Key, info));
                }
            }
            Receive.Initialize();
            initialized = true;
        }

        /// <summary>
        /// True for GlobalData's own identifyer once it is initialized; reading the saved ports
        /// (whileInitializing) is allowed during Initialize too.
        /// </summary>
        internal static bool CompareIdentifyer(int controlNum, bool whileInitializing)
        {
            return controlNum == identifyer && (initialized || whileInitializing);
        }

        public static void SetConnectionState(ConnectionState state)
        {
            ConnectionInfo = state;
        }

        /// <summary>
        /// Null for a sim that does not send UDP.
        /// </summary>
        public static UDPInfo GetUDPinfo(Sim_ID id)
        {
            lock (udpInfos)
            {
                udpInfos.TryGetValue(id, out UDPInfo info);
                return info;
            }
        }

        /// <summary>
        /// Saves the port the sim is received on, which it is received on from its next start.
        /// </summary>
        public static PortResult SetUDPReceivePort(Sim_ID id, int port)
        {
            PortResult result = UDPConfig.SetUDPReceivePort(identifyer, id, port);
            if (result == PortResult.Success)
            {
                GetUDPinfo(id).UDP_Port = port;
            }
            return result;
        }

        /// <summary>
        /// Adds and saves a target that every packet of the sim is re-sent to; the result is set
        /// on the returned forwarding.
        /// </summary>
        public static UDPForwarding AddUDPForwarding(Sim_ID id, UDPForwarding forwarding)
        {
            IPAddress address = Network.GetValid_IP(forwarding.IP_Str);
            if (GetUDPinfo(id) == null)
            {
                forwarding.result = PortResult.NotUsingUDP;
            }
            else if (address == null)
            {
                forwarding.result = PortResult.UnknownError;
            }
            else if (forwarding.port < IPEndPoint.MinPort || forwarding.port > IPEndPoint.MaxPort)
            {
                forwarding.result = PortResult.OutOfRange;
            }
            else
            {
                EndPoint endPoint = new EndPoint { IpEndPoint = new IPEndPoint(address, forwarding.port), Active = forwarding.active, Format = forwarding.format };
                forwarding.result = Forward.Add(id, endPoint) ? PortResult.Success : PortResult.AlreadySet;
                if (forwarding.result == PortResult.Success)
                {
                    UDPConfig.AddSimUDPForward(identifyer, id, forwarding);
                }
            }
            return forwarding;
        }

        /// <summary>
        /// Stops re-sending the sim's packets to the forwarding's address and port, and removes
        /// that target from the saved settings.
        /// </summary>
        public static void RemoveUDPForwarding(Sim_ID id, UDPForwarding forwarding)
        {
            UDPConfig.RemoveSimUDPForward(identifyer, id, forwarding);
            IPAddress address = Network.GetValid_IP(forwarding?.IP_Str);
            if (address != null && forwarding.port >= IPEndPoint.MinPort && forwarding.port <= IPEndPoint.MaxPort)
            {
                Forward.Remove(id, new IPEndPoint(address, forwarding.port));
            }
        }

        /// <summary>
        /// Ends the replay of a recorded session; PlaybackUDP calls it when its replay ends.
        /// </summary>
        public static void StopUDPPlayBack()
        {
            PlaybackUDP.Stop();
        }

        /// <summary>
        /// The Test sim, run by SimConnect while GenerateData is on: a car that revs up through
        /// its six gears, one gear every three seconds, written about 60 times a second.
        /// </summary>
        internal static void GenerateTestData()
        {
            const int maxGear = 6;
            const double idleRpm = 900;
            const double maxRpm = 8000;
            const double gearSeconds = 3;

            GlobalSimData.Clear(1);
            GlobalSimData.SetMaxGear(maxGear);
            GlobalSimData.SetMaxRPM(maxRpm);
            SetConnectionState(ConnectionState.Connected);
            Stopwatch clock = Stopwatch.StartNew();
            while (SimConnect.SimRunning(null, Sim_ID.Test))
            {
                double seconds = clock.Elapsed.TotalSeconds;
                double sweep = seconds % gearSeconds / gearSeconds;
                int gear = 1 + (int)(seconds / gearSeconds) % maxGear;
                GlobalSimData.UpdateGear(gear);
                GlobalSimData.UpdateRPM(idleRpm + sweep * (maxRpm - idleRpm), true);
                GlobalSimData.UpdateSpeedKPH(gear * 40 * (0.5 + sweep / 2));
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, (float)sweep);
                GlobalSimData.OnSimDataUpdated();
                Thread.Sleep(16);
            }
            SetConnectionState(ConnectionState.Off);
            GlobalSimData.Clear(1);
        }
    }
}
