// Stand-in for the shared memory of iRacing (map "Local\IRSDKMemMapFileName"): a header, the
// headers of the variables, the session info as YAML and one buffer of the variables' values;
// one car, the player's, in practice.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace StandInGames
{
    /// <summary>
    /// Each frame advances the game's tick and session time; the session info, which carries the
    /// completed laps and the last lap's time, is counted as updated whenever it changes.
    /// </summary>
    public sealed class IRacingFrame : SharedMemoryFrame
    {
        private const int Cars = 64;
        private const int VarHeaderSize = 144;
        private const int VarHeaderOffset = 112;
        private const int TickRate = 60;

        private readonly List<Variable> variables = new List<Variable>();
        private int tick;
        private int sessionInfoUpdate;
        private string sessionInfo;

        public override string MapName => "Local\\IRSDKMemMapFileName";

        public override byte[] ToBytes()
        {
            tick++;
            variables.Clear();
            // Only these variables are written, a small part of what iRacing publishes, so a
            // reader that looks up any other variable name finds nothing in this stub.
            Add("SessionState", 2, "", 4); // racing
            Add("SessionNum", 2, "", 0);
            Add("SessionTime", 5, "s", (double)tick / TickRate);
            Add("SessionTimeRemain", 5, "s", 600 - (double)tick / TickRate);
            Add("SessionFlags", 3, "irsdk_Flags", 0);
            Add("EngineWarnings", 3, "irsdk_EngineWarnings", 0);
            Add("PlayerCarIdx", 2, "", 0);
            Add("Speed", 4, "m/s", Speed);
            Add("RPM", 4, "revs/min", Rpm);
            Add("Gear", 2, "", Gear);
            Add("FuelLevel", 4, "l", Fuel);
            Add("FuelLevelPct", 4, "%", Fuel / FuelCapacity);
            Add("LapCompleted", 2, "", LapsCompleted);
            Add("CarIdxLapCompleted", 2, "", PlayerAndOthers(LapsCompleted, -1));
            Add("CarIdxLap", 2, "", PlayerAndOthers(LapsCompleted + 1, -1));
            Add("CarIdxLapDistPct", 4, "%", PlayerAndOthers(0.5f, -1f));
            Add("CarIdxLastLapTime", 4, "s", PlayerAndOthers(LastLapTime, -1f));
            Add("CarIdxTrackSurface", 2, "irsdk_TrkLoc", PlayerAndOthers(3, -1)); // on track
            Add("CarIdxOnPitRoad", 1, "", new bool[Cars]);
            Add("CarIdxP2P_Status", 1, "", new bool[Cars]);
            Add("CarIdxP2P_Count", 2, "", PlayerAndOthers(-1, -1)); // no push-to-pass

            string info = SessionInfo();
            if (info != sessionInfo)
            {
                sessionInfo = info;
                sessionInfoUpdate++;
            }
            byte[] infoBytes = System.Text.Encoding.UTF8.GetBytes(info + "\0");
            int infoOffset = VarHeaderOffset + variables.Count * VarHeaderSize;
            int bufferOffset = infoOffset + infoBytes.Length;
            int bufferLength = 0;
            foreach (Variable variable in variables)
            {
                bufferLength += variable.Bytes.Length;
            }

            byte[] bytes = new byte[bufferOffset + bufferLength];
            Put(bytes, 0, 2); // version
            Put(bytes, 4, 1); // connected
            Put(bytes, 8, TickRate);
            Put(bytes, 12, sessionInfoUpdate);
            Put(bytes, 16, infoBytes.Length);
            Put(bytes, 20, infoOffset);
            Put(bytes, 24, variables.Count);
            Put(bytes, 28, VarHeaderOffset);
            // iRacing rotates the variable values through several buffers and marks the newest
            // with its tick count; this stub writes a single buffer, so the tick at 48 and the
            // offset at 52 always describe the only copy of the values.
            Put(bytes, 32, 1); // buffers
            Put(bytes, 36, bufferLength);
            Put(bytes, 48, tick);
            Put(bytes, 52, bufferOffset);
            int valueOffset = 0;
            for (int i = 0; i < variables.Count; i++)
            {
                Variable variable = variables[i];
                int header = VarHeaderOffset + i * VarHeaderSize;
                Put(bytes, header, variable.Type);
                Put(bytes, header + 4, valueOffset);
                Put(bytes, header + 8, variable.Count);
                // This stub writes only the type, offset, count, name and unit of each variable.
                // It leaves the description field between the name and the unit empty, while
                // iRacing gives each variable a description there.
                Put(bytes, header + 16, variable.Name);
                Put(bytes, header + 112, variable.Unit);
                variable.Bytes.CopyTo(bytes, bufferOffset + valueOffset);
                valueOffset += variable.Bytes.Length;
            }
            infoBytes.CopyTo(bytes, infoOffset);
            return bytes;
        }

        private string SessionInfo()
        {
            string lastLap = LastLapTime.ToString("0.0000", CultureInfo.InvariantCulture);
            return "---\n"
                   + "WeekendInfo:\n"
                   + " TrackID: 1\n"
                   + " TrackLength: 3.00 km\n"
                   + " TrackDisplayName: Stand-in Raceway\n"
                   + " SessionID: 1\n"
                   + " SubSessionID: 1\n"
                   + " WeekendOptions:\n"
                   + "  IncidentLimit: unlimited\n"
                   + "SessionInfo:\n"
                   + " Sessions:\n"
                   + " - SessionNum: 0\n"
                   + "   SessionLaps: unlimited\n"
                   + "   SessionTime: 600.0000 sec\n"
                   + "   SessionNumLapsToAvg: 0\n"
                   + "   SessionType: Practice\n"
                   + "   SessionName: PRACTICE\n"
                   + "   ResultsPositions:\n"
                   + "   - Position: 1\n"
                   + "     CarIdx: 0\n"
                   + "     FastestLap: " + LapsCompleted + "\n"
                   + "     FastestTime: " + lastLap + "\n"
                   + "     LastTime: " + lastLap + "\n"
                   + "     LapsComplete: " + LapsCompleted + "\n"
                   + "     ReasonOutId: 0\n"
                   + "DriverInfo:\n"
                   + " DriverCarIdx: 0\n"
                   + " DriverCarRedLine: 8000.000\n"
                   + " DriverCarGearNumForward: 6\n"
                   + " DriverCarFuelKgPerLtr: 0.750\n"
                   + " Drivers:\n"
                   + " - CarIdx: 0\n"
                   + "   UserName: Stand-in Driver\n"
                   + "   CarID: 1\n"
                   + "   CarClassID: 1\n"
                   + "   CarScreenName: Stand-in Car\n"
                   + "   CarClassShortName: GT\n"
                   + "   CarIsPaceCar: 0\n"
                   + "SplitTimeInfo:\n"
                   + " Sectors:\n"
                   + " - SectorNum: 0\n"
                   + "   SectorStartPct: 0.000000\n"
                   + " - SectorNum: 1\n"
                   + "   SectorStartPct: 0.500000\n"
                   + "...\n";
        }

        private static T[] PlayerAndOthers<T>(T player, T others)
        {
            T[] values = new T[Cars];
            for (int i = 0; i < Cars; i++)
            {
                values[i] = i == 0 ? player : others;
            }
            return values;
        }

        private void Add(string name, int type, string unit, object value)
        {
            Array values = value as Array ?? CreateSingle(value);
            int size = Buffer.ByteLength(values);
            byte[] valueBytes = new byte[size];
            Buffer.BlockCopy(values, 0, valueBytes, 0, size);
            variables.Add(new Variable { Name = name, Type = type, Unit = unit, Count = values.Length, Bytes = valueBytes });
        }

        private static Array CreateSingle(object value)
        {
            Array single = Array.CreateInstance(value.GetType(), 1);
            single.SetValue(value, 0);
            return single;
        }

        private sealed class Variable
        {
            public string Name;
            public int Type;
            public string Unit;
            public int Count;
            public byte[] Bytes;
        }
    }
}
