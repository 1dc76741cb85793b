/*
 * Turns binary Frame messages from a UDP receiver into updates of the shared GlobalSimData store.
 * The constructor loops while SimConnect reports the sim as running and passes each received
 * message to DoStuff. DoStuff tracks the timestamp, track, session and vehicle settings, and calls
 * Reset when a value goes backwards or a setting changes. Dashboard data reaches ProcessDashboard
 * only after track, session and vehicle settings have all been accepted since the last reset.
 * ProcessDashboard rebuilds driver and race setup once per reset, using the isReset flag it shares
 * with Reset, and then pushes live values on every dash frame.
 */
using System.Collections.Generic;
using Google.FlatBuffers;
using System.Threading;
using KartKraft;
using System.Globalization;
using Assets.Race_Hub_Scripts.Services.Helpers;
using Assets.Race_Hub_Scripts.Services.SimData.UDP;

namespace Assets.Race_Hub_Scripts.Services.SimData.GameClasses
{
    /// <summary>
    /// Constructing an instance blocks the calling thread, because all polling happens inside the
    /// constructor until SimRunning returns false.
    /// </summary>
    public class KartK
    {
        /// <summary>
        /// The single driver's index, used both when adding the driver and as the player ID.
        /// </summary>
        int driverIndex = 1;
        bool refreshLCD = false;
        bool isReset = false;
        /// <summary>
        /// Timestamp of the last frame; a smaller value in a later frame is treated as a restart.
        /// </summary>
        float timesTamp = 0f;
        float elapsedTime = 0f;
        bool isOkTrackConfig = false;
        string trackName;
        float trackSize = 0f;
        byte sectorCount = 0;
        bool isOkSessionConfig = false;
        uint lapsTotal = 0;
        /// <summary>
        /// Stored in seconds, as TimeLimit multiplied by 60.
        /// </summary>
        uint sessionLength = 0;
        string sessionType;
        bool isOkVehicleConfig = false;
        sbyte maxGear = 0;
        float maxRPM = 0f;
        /// <summary>
        /// Only compared for changes and stored; it is not passed on to GlobalSimData.
        /// </summary>
        float ospRPM = 0f;

        Sim_ID simID = Sim_ID.KartK;


        public KartK(List<string> ProcessNames)
        {
            Reset();

            while (SimConnect.SimRunning(ProcessNames, simID)) // InGame & SessionChange // Checking for CloseRequest Flag
            {
                var receivedMessages = Receive.GetData();

                // A null result means no data arrived, so the thread sleeps 5 ms instead of
                // spinning.
                if (receivedMessages == null)
                {
                    Thread.Sleep(5);
                    continue;
                }

                foreach (byte[] m in receivedMessages)
                {
                    DoStuff(m);
                }
            }
        }

        private void DoStuff(byte[] receiveBytes)
        {
            if (receiveBytes == null)
                return;

            var fb = new ByteBuffer(receiveBytes);

            // Buffers without the Frame identifier are ignored.
            if (Frame.FrameBufferHasIdentifier(fb))
            {
                Frame root = Frame.GetRootAsFrame(fb);

                if (timesTamp > root.Timestamp)
                    Reset();

                timesTamp = root.Timestamp;

                if (root.TrackConfig != null)
                {
                    // Builds a combined track key and skips empty parts: CountryCode "A", Address
                    // "B", Name "C" gives "A_B_C", while only Name "C" gives "C".
                    string country = "";
                    if (root.TrackConfig.Value.CountryCode != null)
                    {
                        if (root.TrackConfig.Value.CountryCode != "")
                        {
                            country = root.TrackConfig.Value.CountryCode + "_";
                        }
                    }

                    if (root.TrackConfig.Value.Address != null)
                    {
                        if (root.TrackConfig.Value.Address != "")
                        {
                            country = country + root.TrackConfig.Value.Address + "_";
                        }
                    }

                    country += root.TrackConfig.Value.Name;

                    // A change in name, length or sector count starts a fresh setup with the new
                    // values.
                    if (trackName != country || trackSize != root.TrackConfig.Value.TrackLengthMetres || sectorCount != root.TrackConfig.Value.NumSectors)
                    {
                        Reset();

                        trackName = country;
                        trackSize = root.TrackConfig.Value.TrackLengthMetres;
                        sectorCount = root.TrackConfig.Value.NumSectors;
                    }

                    isOkTrackConfig = true;
                }

                if (root.Session != null)
                {
                    // Negative elapsed times are ignored; a drop in elapsed time means a new
                    // session.
                    if(root.Session.Value.TimeElapsed >= 0f)
                    {
                        if (elapsedTime > root.Session.Value.TimeElapsed)
                            Reset();

                        elapsedTime = root.Session.Value.TimeElapsed;
                    }
                }

                if (root.SessionConfig != null)
                {
                    // Frames with neither a lap nor a time limit do not count as session settings
                    // here; a non-empty name below can still count.
                    if (root.SessionConfig.Value.LapLimit != 0 || root.SessionConfig.Value.TimeLimit != 0)
                    {
                        // Because the stored length is in seconds, it is divided by 60 to compare:
                        // TimeLimit 10 is stored as 600, and 600/60 = 10, so no reset.
                        if (lapsTotal != root.SessionConfig.Value.LapLimit || sessionLength / 60 != root.SessionConfig.Value.TimeLimit)
                        {
                            Reset();
                            lapsTotal = root.SessionConfig.Value.LapLimit;
                            sessionLength = root.SessionConfig.Value.TimeLimit * 60;
                        }

                        isOkSessionConfig = true;
                    }

                    if (root.SessionConfig.Value.Name != null && root.SessionConfig.Value.Name != "")
                    {
                        if (sessionType != root.SessionConfig.Value.Name)
                        {
                            Reset();
                            sessionType = root.SessionConfig.Value.Name;
                        }

                        isOkSessionConfig = true;
                    }
                    else
                        sessionType = "Unknown";
                }

                if (root.VehicleConfig != null)
                {
                    // A vehicle change does not reset; the new values are only used in the car
                    // name at the next reset.
                    if(maxGear != root.VehicleConfig.Value.GearMax || maxRPM != root.VehicleConfig.Value.RpmMax || ospRPM != root.VehicleConfig.Value.RpmLimit)
                    {
                        maxGear = root.VehicleConfig.Value.GearMax;
                        maxRPM = root.VehicleConfig.Value.RpmMax;
                        ospRPM = root.VehicleConfig.Value.RpmLimit;
                    }

                    isOkVehicleConfig = true;
                }

                // Until all three settings have been seen since the last reset, dash data is
                // dropped.
                if (!isOkTrackConfig || !isOkSessionConfig || !isOkVehicleConfig)
                    return;

                if (root.Dash != null)
                {
                    ProcessDashboard(root.Dash.Value);

                    // ProcessDashboard always sets refreshLCD, so listeners are notified after
                    // every dash frame.
                    if (refreshLCD)
                    {
                        GlobalSimData.OnSimDataUpdated();
                        refreshLCD = false;
                    }
                }
            }
        }

        void ProcessDashboard(Dashboard dashboard)
        {
            // Runs once after each Reset, because the flag is cleared at the end of this block.
            if (isReset)
            {
                var track = Misc.CustomReplaceCharacter(trackName, false, "", true, false);

                // Builds a car name from the limits, e.g. gear 6 and rpm 14000 give "6_14000"; the
                // invariant culture keeps a dot as the decimal mark.
                var carName = maxGear.ToString() + "_" + maxRPM.ToString(CultureInfo.InvariantCulture);

                GlobalSimData.Clear(sectorCount);

                GlobalSimData.CarTrackSessionChange(simID.ToString(), carName, track, sessionType, "", false);

                // LapCount includes the lap in progress, so LapCount 3 registers the driver with 2
                // completed laps.
                if (dashboard.LapCount > 1)
                    GlobalSimData.AddDriver(driverIndex, dashboard.LapCount - 1, trackSize, PersonalBestData.Unit.Meters);
                else
                    GlobalSimData.AddDriver(driverIndex, 0, trackSize, PersonalBestData.Unit.Meters);

                GlobalSimData.SetPlayerID(driverIndex);

                RaceLength rl;
                // Chooses lap-based, time-based, combined or default race length from whichever
                // limits are positive.
                if (lapsTotal > 0 && sessionLength > 0)
                {
                    rl = new RaceLength((int)lapsTotal, new CustomTimes(sessionLength, false, 3));
                }
                else if (lapsTotal > 0)
                {
                    rl = new RaceLength((int)lapsTotal);
                }
                else if (sessionLength > 0)
                {
                    rl = new RaceLength(new CustomTimes(sessionLength, false, 3));
                }
                else
                {
                    rl = new RaceLength();
                }
                GlobalSimData.SetRaceLength(rl);

                GlobalSimData.SetMaxGear(maxGear);
                GlobalSimData.SetMaxRPM(maxRPM);
                GlobalSimData.SetSessionName(sessionType);
                GlobalSimData.SetTrackName(trackName);

                isReset = false;
            }

            GlobalSimData.UpdateGear(dashboard.Gear);
            GlobalSimData.UpdateRPM(dashboard.Rpm, true);
            GlobalSimData.UpdateSpeedMeterPerSecond(dashboard.Speed);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Throttle_Bar, dashboard.Throttle);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Brake_Bar, dashboard.Brake);
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Steering_D_Bar, dashboard.Steer);

            // Time left is clamped at zero, e.g. 600 s length with 450.5 s elapsed gives 149.5 s,
            // and 610 s elapsed gives 0.
            if (elapsedTime > 0)
            {
                GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Elapsedtime, new CustomTimes(elapsedTime));
                if(sessionLength > 0)
                {
                    if(sessionLength > elapsedTime)
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TimeLeft, new CustomTimes(sessionLength - elapsedTime));
                    else
                        GlobalSimData.AddorUpdate_DataDictionary(KeyShort.TimeLeft, new CustomTimes(0));
                }
            }
                

            int playerLapCount = GlobalSimData.GetDriversLapCount(driverIndex);


            // Adds the last lap time only when the stored lap count is below the dashboard count,
            // numbering it LapCount minus 1, e.g. LapCount 4 records lap 3.
            if (dashboard.LapCount > 1)
            {
                if (playerLapCount < dashboard.LapCount)
                    GlobalSimData.AddLap(driverIndex, new CustomTimes(dashboard.LastLap, false, 3), System.Convert.ToInt32(dashboard.LapCount - 1));
            }

            GlobalSimData.UpdateCurrentLapTime(driverIndex, new CustomTimes(dashboard.CurrentLap, false, 1), dashboard.SectorCount);

            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.Pos, new CustomInt((int)dashboard.Pos, false));

            refreshLCD = true;
        }

        void Reset()
        {
            // Repeated resets before the next dash frame collapse into one, since only
            // ProcessDashboard's setup clears the flag.
            if (isReset)
                return;

            // This clear uses 1; the setup block clears again with the real sector count once the
            // settings are known.
            GlobalSimData.Clear(1);
            isOkTrackConfig = false;
            isOkSessionConfig = false;
            isOkVehicleConfig = false;
            isReset = true;
        }
    }
}
