/*
 * Builds three lookup tables that say, for one data source, which display values, LED events and
 * race flags it can supply, each mapped to an availableNew state. Each method creates and returns
 * a fresh Dictionary on every call, and no state is cached or shared, so the methods can be called
 * in any order and a caller can change its copy without affecting other callers. Only the listed
 * enum members become keys. Any other member is absent from the result rather than mapped to some
 * off state, so an indexer lookup for it throws KeyNotFoundException while TryGetValue returns
 * false. The states used here are On, CarDepending and SessionDepending.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static holder with no instances or fields; its three factory methods are independent and
    /// each builds its table entirely from the literal entries below.
    /// </summary>
    public static class F1_2021_Available
    {
        /// <summary>
        /// Returns the availability of each KeyShort display value. Most entries are On, covering
        /// timing, sectors, fuel, tyre, brake and temperature readings and input bars. The DRS and
        /// energy or battery group is CarDepending. Only the two fuel-target keys, FlTargDelt and
        /// FlTargD_D_Bar, are SessionDepending.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The initializer uses indexer assignment, not Add, so a key written twice does not
            // throw and the last write wins. For example, listing KeyShort.SPD first as On and
            // later as CarDepending would leave CarDepending and one fewer entry in Count. When
            // adding keys, check that they are not already present above.
            return new Dictionary<KeyShort, availableNew>()
            {
                [KeyShort.OrigRevPercent] = availableNew.On,
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Pos] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.ABS] = availableNew.On,
                [KeyShort.BBias] = availableNew.On,
                [KeyShort.TC] = availableNew.On,
                [KeyShort.FuelMap] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.Fuel] = availableNew.On,
                [KeyShort.FlConsAVG] = availableNew.On,
                [KeyShort.FlLpsLeft] = availableNew.On,
                [KeyShort.FlLpsDelt] = availableNew.On,
                [KeyShort.Fuel_Bar] = availableNew.On,
                [KeyShort.FlLpsD_D_Bar] = availableNew.On,
                [KeyShort.DffLast] = availableNew.On,
                [KeyShort.DffBest] = availableNew.On,
                [KeyShort.DffPB] = availableNew.On,
                [KeyShort.RTDLead] = availableNew.On,
                [KeyShort.RTDAhead] = availableNew.On,
                [KeyShort.RTDBehind] = availableNew.On,
                [KeyShort.RTDPlayer] = availableNew.On,
                [KeyShort.DffBest_D_Bar] = availableNew.On,
                [KeyShort.DffPB_D_Bar] = availableNew.On,
                [KeyShort.DffSB] = availableNew.On,
                [KeyShort.DffSB_D_Bar] = availableNew.On,
                [KeyShort.CurLpt] = availableNew.On,
                [KeyShort.LastLpt] = availableNew.On,
                [KeyShort.BestLpt] = availableNew.On,
                [KeyShort.SBlpt] = availableNew.On,
                [KeyShort.PBlpt] = availableNew.On,
                [KeyShort.CurS1] = availableNew.On,
                [KeyShort.CurS2] = availableNew.On,
                [KeyShort.CurS3] = availableNew.On,
                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.LastS2] = availableNew.On,
                [KeyShort.LastS3] = availableNew.On,
                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.BestS2] = availableNew.On,
                [KeyShort.BestS3] = availableNew.On,
                [KeyShort.SBS1] = availableNew.On,
                [KeyShort.SBS2] = availableNew.On,
                [KeyShort.SBS3] = availableNew.On,
                [KeyShort.PBS1] = availableNew.On,
                [KeyShort.PBS2] = availableNew.On,
                [KeyShort.PBS3] = availableNew.On,
                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.Elapsedtime] = availableNew.On,
                [KeyShort.TimeLeft] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.SC_Dlta] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Unit_Fuel] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.Car] = availableNew.On,
                [KeyShort.Name] = availableNew.On,
                [KeyShort.CarClass] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.Compound] = availableNew.On,
                [KeyShort.Wear_FL] = availableNew.On,
                [KeyShort.Wear_FR] = availableNew.On,
                [KeyShort.Wear_RL] = availableNew.On,
                [KeyShort.Wear_RR] = availableNew.On,
                [KeyShort.Wear_FL_Bar] = availableNew.On,
                [KeyShort.Wear_FR_Bar] = availableNew.On,
                [KeyShort.Wear_RL_Bar] = availableNew.On,
                [KeyShort.Wear_RR_Bar] = availableNew.On,
                [KeyShort.FLTyretemp] = availableNew.On,
                [KeyShort.FRTyretemp] = availableNew.On,
                [KeyShort.RLTyretemp] = availableNew.On,
                [KeyShort.RRTyretemp] = availableNew.On,
                [KeyShort.FLBrakeTemp] = availableNew.On,
                [KeyShort.FRBrakeTemp] = availableNew.On,
                [KeyShort.RLBrakeTemp] = availableNew.On,
                [KeyShort.RRBrakeTemp] = availableNew.On,
                [KeyShort.OilTemp] = availableNew.On,
                [KeyShort.AirTemp] = availableNew.On,
                [KeyShort.TrackTemp] = availableNew.On,
                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,
                [KeyShort.ARB_F] = availableNew.On,
                [KeyShort.ARB_R] = availableNew.On,
                [KeyShort.Diff_1] = availableNew.On,
                [KeyShort.Diff_2] = availableNew.On,
                [KeyShort.PenaltyTime] = availableNew.On,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,
                [KeyShort.InvalidCurrentLap] = availableNew.On,
                [KeyShort.InvalidCurrentS1] = availableNew.On,
                [KeyShort.InvalidCurrentS2] = availableNew.On,
                [KeyShort.InvalidCurrentS3] = availableNew.On,
                [KeyShort.InvalidLastLap] = availableNew.On,
                [KeyShort.InvalidLastS1] = availableNew.On,
                [KeyShort.InvalidLastS2] = availableNew.On,
                [KeyShort.InvalidLastS3] = availableNew.On,

                //Car Depending
                [KeyShort.DrsAllowed] = availableNew.CarDepending,
                [KeyShort.DRS] = availableNew.CarDepending,
                [KeyShort.E_DeployMode] = availableNew.CarDepending,
                [KeyShort.Kers] = availableNew.CarDepending,
                [KeyShort.Kers_Bar] = availableNew.CarDepending,
                [KeyShort.E_LapLeft] = availableNew.CarDepending,
                [KeyShort.E_LapUsed] = availableNew.CarDepending,
                [KeyShort.Bat_Lvl] = availableNew.CarDepending,
                [KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending,
                [KeyShort.E_LapLeft_Bar] = availableNew.CarDepending,
                [KeyShort.E_LapUsed_Bar] = availableNew.CarDepending,

                //Session Depending
                [KeyShort.FlTargDelt] = availableNew.SessionDepending,
                [KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending,
            };
        }

        /// <summary>
        /// Returns the availability of each LED_EventNew. The over-speed, pit limiter, per-wheel
        /// lock-up and car left or right events are On. The three DRS events are CarDepending,
        /// matching DrsAllowed and DRS in the data table, so both tables should be edited together
        /// when DRS support changes.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Eleven entries are listed, and LED_EventNew members outside them are absent from the
            // returned table. The same overwrite-on-duplicate rule as in the data table applies
            // here.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                [LED_EventNew.OSP] = availableNew.On,
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.DRS_NextZone] = availableNew.CarDepending,
                [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
                [LED_EventNew.DRS_Active] = availableNew.CarDepending,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On,

            };
        }

        /// <summary>
        /// Returns the availability of each FIA_Flags value. All nine listed flags are On, with
        /// none marked as depending on car or session, so every entry here has the same value.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A new dictionary is built on each call, so changes a caller makes to one result
            // never appear in later calls. FIA_Flags members not listed are missing rather than
            // set to another state.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                    [FIA_Flags.GreenFlag] = availableNew.On,
                    [FIA_Flags.BlueFlag] = availableNew.On,
                    [FIA_Flags.YellowFlag] = availableNew.On,
                    [FIA_Flags.DoubleYellow] = availableNew.On,
                    [FIA_Flags.SafetyCar] = availableNew.On,
                    [FIA_Flags.VSC] = availableNew.On,
                    [FIA_Flags.BlackFlag] = availableNew.On,
                    [FIA_Flags.WhiteFlag] = availableNew.On,
                    [FIA_Flags.ChequeredFlag] = availableNew.On,
            };
        }
    }
}
