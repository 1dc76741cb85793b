using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Assets.Race_Hub_Scripts.Services.SimData.GameClasses;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Watches for a game by its process names on a background thread. When one runs it becomes
    /// GlobalData.SimRunning, Receive listens for it when it is a UDP sim, and its class reads the
    /// data on a thread of its own; its constructor returns once SimRunning(names, id) turns
    /// false, that is when the game's process ends or Stop is called.
    /// </summary>
    public static class SimConnect
    {
        private const int PollInterval = 500;
        private const int StopTimeout = 3000;

        /// <summary>
        /// One line per game that has a class: its id, the class and the game's process names.
        /// Two classes of one id (ACEVO) are told apart by their process names.
        /// </summary>
        private static readonly SimGame[] games =
        {
            new SimGame(Sim_ID.Dirt4, names => new Dirt4(names), "dirt4"),
            new SimGame(Sim_ID.Grid2, names => new Grid2(names), "grid2", "grid2_avx"),
            new SimGame(Sim_ID.GridA, names => new GridA(names), "GridAutosport", "GridAutosport_avx"),
            new SimGame(Sim_ID.GRID19, names => new GRID_19(names), "Grid_dx12"),
            new SimGame(Sim_ID.GridL, names => new GRID_Legends(names), "gridlegends"),
            new SimGame(Sim_ID.KartK, names => new KartK(names), "KartKraft", "KartKraft-Win64-Shipping"),
            new SimGame(Sim_ID.PMR, names => new PMR(names), "ProjectMotorRacing"),
            new SimGame(Sim_ID.WF_2, names => new WF_2(names), "Wreckfest2"),
            new SimGame(Sim_ID.F1_2019, names => new F1_2019(names), "F1_2019", "F1_2019_dx12"),
            new SimGame(Sim_ID.F1_2020, names => new F1_2020(names), "F1_2020", "F1_2020_dx12"),
            new SimGame(Sim_ID.F1_2024, names => new F1_2024(names), "F1_24"),
            new SimGame(Sim_ID.AC, names => new AC(names), "acs", "acs_x86"),
            new SimGame(Sim_ID.ACC, names => new ACC(names), "AC2-Win64-Shipping"),
            new SimGame(Sim_ID.ACEVO, names => new ACEVO(names), "AssettoCorsaEVO"),
            new SimGame(Sim_ID.ACEVO, names => new ACEVO_EarlyAccess(names), "AssettoCorsaEVO_EarlyAccess"),
            new SimGame(Sim_ID.ACR, names => new ACR_EarlyAccess(names), "AssettoCorsaRally"),
            new SimGame(Sim_ID.pCARS_2, names => new pCARS_23_AMS_2(names, Sim_ID.pCARS_2), "pCARS2AVX", "pCARS2"),
            new SimGame(Sim_ID.pCARS_3, names => new pCARS_23_AMS_2(names, Sim_ID.pCARS_3), "pCARS3"),
            new SimGame(Sim_ID.AMS_2, names => new pCARS_23_AMS_2(names, Sim_ID.AMS_2), "AMS2AVX", "AMS2"),
            new SimGame(Sim_ID.R3E, names => new R3E(names), "RRRE64", "RRRE"),
            new SimGame(Sim_ID.iRace, names => new iRace(names), "iRacingSim64DX11", "iRacingSim64"),
        };

        /// <summary>
        /// Has no process: it runs while GlobalData.GenerateData is on.
        /// </summary>
        private static readonly SimGame testSim = new SimGame(Sim_ID.Test, names => GlobalData.GenerateTestData());

        private static readonly object sync = new object();
        private static Thread watcher;
        private static volatile bool stopRequested;
        private static volatile bool gameRunning;

        /// <summary>
        /// The folder of the running game's executable, where the game is installed; null while
        /// none runs or when it cannot be read.
        /// </summary>
        public static string GameFolder { get; private set; }

        public static void Start()
        {
            lock (sync)
            {
                if (watcher != null && watcher.IsAlive)
                {
                    if (!stopRequested)
                    {
                        return;
                    }
                    // A watcher still ending after the last Stop is waited for, so only one runs.
                    watcher.Join();
                }
                stopRequested = false;
                watcher = new Thread(Watch) { IsBackground = true, Name = "SimConnect" };
                watcher.Start();
            }
        }

        /// <summary>
        /// Ends the running game's class and the watching; returns once both have ended.
        /// </summary>
        public static void Stop()
        {
            Thread stopping;
            lock (sync)
            {
                stopRequested = true;
                stopping = watcher;
            }
            stopping?.Join(StopTimeout);
        }

        /// <summary>
        /// The loop condition of the game classes. They call it on every pass, so it reads what the
        /// watcher last saw rather than listing the processes itself.
        /// </summary>
        public static bool SimRunning(List<string> processNames, Sim_ID simID)
        {
            return !stopRequested && gameRunning && GlobalData.SimRunning == simID;
        }

        private static void Watch()
        {
            while (!stopRequested)
            {
                SimGame game = FindRunningGame();
                if (game == null)
                {
                    Thread.Sleep(PollInterval);
                    continue;
                }
                Run(game);
            }
        }

        private static SimGame FindRunningGame()
        {
            foreach (SimGame game in games)
            {
                if (IsRunning(game))
                {
                    return game;
                }
            }
            return IsRunning(testSim) ? testSim : null;
        }

        private static void Run(SimGame game)
        {
            gameRunning = true;
            GameFolder = FindFolder(game);
            GlobalData.SimRunning = game.Id;
            bool usesUDP = game.Id > Sim_ID.StartOfUDPRange && game.Id < Sim_ID.EndOfUDPRange;
            if (usesUDP)
            {
                Receive.Start();
            }

            Thread reader = new Thread(() => Read(game)) { IsBackground = true, Name = game.Id + " reader" };
            reader.Start();
            while (!reader.Join(PollInterval))
            {
                gameRunning = !stopRequested && IsRunning(game);
            }
            gameRunning = false;

            if (usesUDP)
            {
                Receive.Stop();
            }
            GlobalData.SimRunning = Sim_ID.None;
            GameFolder = null;
        }

        private static void Read(SimGame game)
        {
            try
            {
                game.Read(game.ProcessNames);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }
        }

        private static bool IsRunning(SimGame game)
        {
            if (game.Id == Sim_ID.Test)
            {
                return GlobalData.GenerateData;
            }
            foreach (string name in game.ProcessNames)
            {
                Process[] processes = Process.GetProcessesByName(name);
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
                if (processes.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static string FindFolder(SimGame game)
        {
            foreach (string name in game.ProcessNames)
            {
                foreach (Process process in Process.GetProcessesByName(name))
                {
                    using (process)
                    {
                        try
                        {
                            return Path.GetDirectoryName(process.MainModule.FileName);
                        }
                        catch (Exception)
                        {
                            // The process ended or its module cannot be read.
                        }
                    }
                }
            }
            return null;
        }

        private sealed class SimGame
        {
            public readonly Sim_ID Id;
            public readonly Action<List<string>> Read;
            public readonly List<string> ProcessNames;

            public SimGame(Sim_ID id, Action<List<string>> read, params string[] processNames)
            {
                Id = id;
                Read = read;
                ProcessNames = new List<string>(processNames);
            }
        }
    }
}
