/*
 * Builds three lookup tables that report, for one sim, which dashboard data keys, LED events and
 * race flags it can supply, each mapped to an availableNew value. The methods are independent and
 * share no state, so they can be called in any order. Each call builds and returns a fresh
 * dictionary, so a caller may change its copy without affecting later calls or other callers. Only
 * what is listed here is marked; an unlisted key is simply absent from the result, not present
 * with some default value.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields and no state; its only members are the three factory methods below, so it
    /// needs no setup before use.
    /// </summary>
    public static class AMS_2_Available
    {

        /// <summary>
        /// Maps each supported KeyShort to how available it is: most keys are On, nine are
        /// CarDepending and eleven are SessionDepending. For example, looking up KeyShort.Kers
        /// returns CarDepending, while a KeyShort not listed here makes the indexer throw
        /// KeyNotFoundException and TryGetValue return false.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Uses indexer-style initializers, which assign rather than add, so if one key were
            // written twice the later value would silently replace the earlier one instead of
            // throwing. The bare names On, CarDepending and SessionDepending come from the using
            // static import of availableNew. The entries run in groups: On first, then
            // CarDepending, then SessionDepending. Dictionary enumeration order is not guaranteed,
            // so callers should look keys up rather than rely on this order.
            return new Dictionary<KeyShort, availableNew>
            {
                [KeyShort.SPD] = On,
                [KeyShort.Gear] = On,
                [KeyShort.RPM] = On,
                [KeyShort.Pos] = On,
                [KeyShort.Sect] = On,
                [KeyShort.Laps] = On,
                [KeyShort.BBias] = On,
                [KeyShort.RPM_Bar] = On,
                [KeyShort.Fuel] = On,
                [KeyShort.FlConsAVG] = On,
                [KeyShort.FlLpsLeft] = On,
                [KeyShort.FlLpsDelt] = On,
                [KeyShort.Fuel_Bar] = On,
                [KeyShort.FlLpsD_D_Bar] = On,
                [KeyShort.DffLast] = On,
                [KeyShort.DffBest] = On,
                [KeyShort.DffPB] = On,
                [KeyShort.RTDLead] = On,
                [KeyShort.RTDAhead] = On,
                [KeyShort.RTDBehind] = On,
                [KeyShort.RTDPlayer] = On,
                [KeyShort.DffBest_D_Bar] = On,
                [KeyShort.DffPB_D_Bar] = On,
                [KeyShort.DffSB] = On,
                [KeyShort.DffSB_D_Bar] = On,
                [KeyShort.CurLpt] = On,
                [KeyShort.LastLpt] = On,
                [KeyShort.BestLpt] = On,
                [KeyShort.SBlpt] = On,
                [KeyShort.PBlpt] = On,
                [KeyShort.CurS1] = On,
                [KeyShort.CurS2] = On,
                [KeyShort.CurS3] = On,
                [KeyShort.LastS1] = On,
                [KeyShort.LastS2] = On,
                [KeyShort.LastS3] = On,
                [KeyShort.BestS1] = On,
                [KeyShort.BestS2] = On,
                [KeyShort.BestS3] = On,
                [KeyShort.SBS1] = On,
                [KeyShort.SBS2] = On,
                [KeyShort.SBS3] = On,
                [KeyShort.PBS1] = On,
                [KeyShort.PBS2] = On,
                [KeyShort.PBS3] = On,

                [KeyShort.RaceTime] = On,
                [KeyShort.Elapsedtime] = On,
                [KeyShort.TimeLeft] = On,
                [KeyShort.SysTime] = On,
                [KeyShort.Unit_Temp] = On,
                [KeyShort.Unit_SPD] = On,

                [KeyShort.Car] = On,
                [KeyShort.Name] = On,
                [KeyShort.CarClass] = On,

                [KeyShort.Track] = On,
                [KeyShort.Session] = On,
                [KeyShort.LpsOnTrk] = On,
                [KeyShort.LpsInGame] = On,

                [KeyShort.Compound] = On,
                [KeyShort.Wear_FL] = On,
                [KeyShort.Wear_FR] = On,
                [KeyShort.Wear_RL] = On,
                [KeyShort.Wear_RR] = On,
                [KeyShort.Wear_FL_Bar] = On,
                [KeyShort.Wear_FR_Bar] = On,
                [KeyShort.Wear_RL_Bar] = On,
                [KeyShort.Wear_RR_Bar] = On,

                [KeyShort.FLTyretemp] = On,
                [KeyShort.FRTyretemp] = On,
                [KeyShort.RLTyretemp] = On,
                [KeyShort.RRTyretemp] = On,
                [KeyShort.FLBrakeTemp] = On,
                [KeyShort.FRBrakeTemp] = On,
                [KeyShort.RLBrakeTemp] = On,
                [KeyShort.RRBrakeTemp] = On,
                [KeyShort.WaterTemp] = On,
                [KeyShort.OilTemp] = On,

                [KeyShort.AirTemp] = On,
                [KeyShort.TrackTemp] = On,

                [KeyShort.FLTyrePress] = On,
                [KeyShort.FRTyrePress] = On,
                [KeyShort.RLTyrePress] = On,
                [KeyShort.RRTyrePress] = On,
                [KeyShort.FuelPress] = On,
                [KeyShort.OilPress] = On,
                [KeyShort.WaterPress] = On,

                [KeyShort.Throttle_Bar] = On,
                [KeyShort.Brake_Bar] = On,
                [KeyShort.Clutch_Bar] = On,
                [KeyShort.Steering_D_Bar] = On,

                [KeyShort.InvalidCurrentLap] = On,
                [KeyShort.InvalidCurrentS1] = On,
                [KeyShort.InvalidCurrentS2] = On,
                [KeyShort.InvalidCurrentS3] = On,
                [KeyShort.InvalidLastLap] = On,
                [KeyShort.InvalidLastS1] = On,
                [KeyShort.InvalidLastS2] = On,
                [KeyShort.InvalidLastS3] = On,

                [KeyShort.Kers] = CarDepending,
                [KeyShort.Kers_Bar] = CarDepending,
                [KeyShort.Push2Pass] = CarDepending,
                [KeyShort.E_LapLeft] = CarDepending,
                [KeyShort.E_LapUsed] = CarDepending,
                [KeyShort.Bat_Lvl] = CarDepending,
                [KeyShort.Bat_Lvl_Bar] = CarDepending,
                [KeyShort.E_LapLeft_Bar] = CarDepending,
                [KeyShort.E_LapUsed_Bar] = CarDepending,

                [KeyShort.FlTargDelt] = SessionDepending,
                [KeyShort.FlTargD_D_Bar] = SessionDepending,
                [KeyShort.ClassPos] = SessionDepending,
                [KeyShort.DeltaClassBest] = SessionDepending,
                [KeyShort.ClassBestLaptime] = SessionDepending,
                [KeyShort.ClassRTDLead] = SessionDepending,
                [KeyShort.ClassRTDAhead] = SessionDepending,
                [KeyShort.ClassRTDBehind] = SessionDepending,
                [KeyShort.ClassBestS1] = SessionDepending,
                [KeyShort.ClassBestS2] = SessionDepending,
                [KeyShort.ClassBestS3] = SessionDepending,
            };
        }

        /// <summary>
        /// Maps the LED events this sim supports to their availability. All eight listed events are
        /// On, and any LED_EventNew value not listed is absent from the result.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Uses the same assign-style initializer as the data table, so a repeated event key
            // would keep only its last value.
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = On,
                [LED_EventNew.LockUp_FL] = On,
                [LED_EventNew.LockUp_FR] = On,
                [LED_EventNew.LockUp_RL] = On,
                [LED_EventNew.LockUp_RR] = On,
                [LED_EventNew.ABS_Active] = On,
                [LED_EventNew.Car_Left] = On,
                [LED_EventNew.Car_Right] = On,
            };
        }

        /// <summary>
        /// Maps the FIA_Flags this sim can report to their availability. All eight listed flags are
        /// On, so a caller using this table alone never sees a conditional flag; a flag missing
        /// from the list is absent rather than marked off.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Follows the same fresh-instance, assign-style pattern as the other two tables, so
            // each call returns its own dictionary and a duplicated flag key would overwrite
            // rather than throw.
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.GreenFlag] = On,
                [FIA_Flags.BlueFlag] = On,
                [FIA_Flags.YellowFlag] = On,
                [FIA_Flags.DoubleYellow] = On,
                [FIA_Flags.RedFlag] = On,
                [FIA_Flags.BlackFlag] = On,
                [FIA_Flags.WhiteFlag] = On,
                [FIA_Flags.ChequeredFlag] = On,
            };
        }
    }
}
