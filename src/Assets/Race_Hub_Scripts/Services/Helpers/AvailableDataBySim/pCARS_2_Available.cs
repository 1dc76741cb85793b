/*
 * Builds three lookup tables that say which display data keys, LED events and flags are offered,
 * and under what condition. Each entry maps to an availableNew value of On, CarDepending or
 * SessionDepending. The three static methods share no state, so they can be called in any order
 * and any number of times. A key that is not listed has no entry at all: a plain indexer lookup on
 * it throws KeyNotFoundException, while TryGetValue and ContainsKey return false.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields and has no constructor logic, so it acts only as a factory for the tables
    /// below. Nothing here depends on runtime input; the same call always yields the same contents.
    /// </summary>
    public static class pCARS_2_Available
    {
        
        /// <summary>
        /// Returns a new Dictionary on every call, so the caller owns it and may change entries
        /// without affecting later calls or other callers. Most keys map to On. Nine map to
        /// CarDepending: the Kers, Push2Pass, E_Lap and Bat_Lvl keys and their _Bar variants.
        /// Eleven map to SessionDepending: the two FlTarg keys and the nine Class-prefixed keys.
        /// For example, GetDataDictionary()[KeyShort.Kers] gives CarDepending, while [KeyShort.SPD]
        /// gives On.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Each [key] = value line is an indexer assignment, not an Add call. If the same key
            // were listed twice, the later value would silently replace the earlier one instead of
            // throwing ArgumentException. The blank lines only group related keys and have no
            // effect on the result; enum keys use the default equality comparer.
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Pos] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.BBias] = availableNew.On,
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


                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,


                [KeyShort.Car] = availableNew.On,
                [KeyShort.Name] = availableNew.On,
                [KeyShort.CarClass] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.Session] = availableNew.On,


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

                [KeyShort.WaterTemp] = availableNew.On,
                [KeyShort.OilTemp] = availableNew.On,
                [KeyShort.AirTemp] = availableNew.On,
                [KeyShort.TrackTemp] = availableNew.On,

                [KeyShort.FLTyrePress] = availableNew.On,
                [KeyShort.FRTyrePress] = availableNew.On,
                [KeyShort.RLTyrePress] = availableNew.On,
                [KeyShort.RRTyrePress] = availableNew.On,

                [KeyShort.FuelPress] = availableNew.On,
                [KeyShort.OilPress] = availableNew.On,
                [KeyShort.WaterPress] = availableNew.On,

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

                [KeyShort.Kers] = availableNew.CarDepending,
                [KeyShort.Kers_Bar] = availableNew.CarDepending,
                [KeyShort.Push2Pass] = availableNew.CarDepending,

                [KeyShort.E_LapLeft] = availableNew.CarDepending,
                [KeyShort.E_LapUsed] = availableNew.CarDepending,
                [KeyShort.Bat_Lvl] = availableNew.CarDepending,

                [KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending,
                [KeyShort.E_LapLeft_Bar] = availableNew.CarDepending,
                [KeyShort.E_LapUsed_Bar] = availableNew.CarDepending,

                [KeyShort.FlTargDelt] = availableNew.SessionDepending,
                [KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending,

                [KeyShort.ClassPos] = availableNew.SessionDepending,
                [KeyShort.DeltaClassBest] = availableNew.SessionDepending,
                [KeyShort.ClassBestLaptime] = availableNew.SessionDepending,

                [KeyShort.ClassRTDLead] = availableNew.SessionDepending,
                [KeyShort.ClassRTDAhead] = availableNew.SessionDepending,
                [KeyShort.ClassRTDBehind] = availableNew.SessionDepending,

                [KeyShort.ClassBestS1] = availableNew.SessionDepending,
                [KeyShort.ClassBestS2] = availableNew.SessionDepending,
                [KeyShort.ClassBestS3] = availableNew.SessionDepending,
            };
        }
        
        /// <summary>
        /// Returns a fresh table of seven LED events on each call, and every one maps to On. This
        /// table therefore never yields CarDepending or SessionDepending. Any LED_EventNew value
        /// not listed here is simply absent rather than marked off.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The order of entries has no meaning for lookups. Dictionary does not promise any
            // enumeration order, so code that needs a fixed display order should not rely on
            // iterating this table.
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On
            };
        }
  
        /// <summary>
        /// Returns a fresh table of eight flags on each call, all mapped to On, with no conditional
        /// availability. Any FIA_Flags value not listed has no entry and must be handled as a
        /// missing key.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Because every value in this table is On, a check against it only tells a listed flag
            // from an unlisted one. Adding a flag with a different availableNew value would be the
            // first case where the value itself matters.
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.GreenFlag] = availableNew.On,
                [FIA_Flags.BlueFlag] = availableNew.On,
                [FIA_Flags.YellowFlag] = availableNew.On,
                [FIA_Flags.DoubleYellow] = availableNew.On,
                [FIA_Flags.RedFlag] = availableNew.On,
                [FIA_Flags.BlackFlag] = availableNew.On,
                [FIA_Flags.WhiteFlag] = availableNew.On,
                [FIA_Flags.ChequeredFlag] = availableNew.On
            };
        }
    }
}
