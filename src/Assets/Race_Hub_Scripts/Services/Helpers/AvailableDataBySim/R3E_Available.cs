/*
 * Builds fixed availability tables for R3E that tag display data keys, LED events and flag types
 * each with an availableNew value. Each of the three static methods constructs a new Dictionary on
 * every call and returns it, so no state is shared between callers and no call order is needed. A
 * caller that edits the dictionary it receives does not change what the next call returns. Any
 * enum member left out of a table is simply absent, so lookups must handle the missing case: the
 * indexer throws KeyNotFoundException, while TryGetValue returns false.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields or cached state, and all availability data lives in the literal initializers
    /// below. Changing what is reported for R3E means editing those entries directly; nothing is
    /// computed or read at run time.
    /// </summary>
    public static class R3E_Available
    {
        /// <summary>
        /// Returns the table keyed by KeyShort. Eight entries are CarDepending (ABS, TC, StbltyAss,
        /// EngineMode, Push2Pass, Bat_Lvl, Bat_Lvl_Bar and DRS). Eleven are SessionDepending
        /// (FlTargDelt, FlTargD_D_Bar, ClassPos, DeltaClassBest, ClassBestLaptime, the three
        /// ClassRTD keys and ClassBestS1 to S3). Every other listed key is On. A KeyShort member
        /// that should be available must be added here, or lookups for it will find nothing.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add once per entry, so a key written twice throws
            // ArgumentException each time this method runs, not at compile time. The blank lines
            // between groups only separate related keys visually and have no effect on the
            // dictionary. Entry order has no bearing on lookups, so new keys can go in any group.
            return new Dictionary<KeyShort, availableNew>
            {
                { KeyShort.BBias, availableNew.On},
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Pos, availableNew.On },
                { KeyShort.Sect, availableNew.On },
                { KeyShort.Laps, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.Fuel, availableNew.On },
                { KeyShort.FlConsAVG, availableNew.On },
                { KeyShort.FlLpsLeft, availableNew.On },
                { KeyShort.FlLpsDelt, availableNew.On },
                { KeyShort.Fuel_Bar, availableNew.On },
                { KeyShort.FlLpsD_D_Bar, availableNew.On },

                { KeyShort.DffLast, availableNew.On },
                { KeyShort.DffBest, availableNew.On },
                { KeyShort.DffPB, availableNew.On },
                { KeyShort.RTDLead, availableNew.On },
                { KeyShort.RTDAhead, availableNew.On },
                { KeyShort.RTDBehind, availableNew.On },
                { KeyShort.RTDPlayer, availableNew.On },
                { KeyShort.DffBest_D_Bar, availableNew.On },
                { KeyShort.DffPB_D_Bar, availableNew.On },
                { KeyShort.DffSB, availableNew.On },
                { KeyShort.DffSB_D_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.BestLpt, availableNew.On },
                { KeyShort.SBlpt, availableNew.On },
                { KeyShort.PBlpt, availableNew.On },
                { KeyShort.CurS1, availableNew.On },
                { KeyShort.CurS2, availableNew.On },
                { KeyShort.CurS3, availableNew.On },
                { KeyShort.LastS1, availableNew.On },
                { KeyShort.LastS2, availableNew.On },
                { KeyShort.LastS3, availableNew.On },
                { KeyShort.BestS1, availableNew.On },
                { KeyShort.BestS2, availableNew.On },
                { KeyShort.BestS3, availableNew.On },
                { KeyShort.SBS1, availableNew.On },
                { KeyShort.SBS2, availableNew.On },
                { KeyShort.SBS3, availableNew.On },
                { KeyShort.PBS1, availableNew.On },
                { KeyShort.PBS2, availableNew.On },
                { KeyShort.PBS3, availableNew.On },
                { KeyShort.RaceTime, availableNew.On },
                { KeyShort.Elapsedtime, availableNew.On },
                { KeyShort.TimeLeft, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Unit_Temp, availableNew.On },
                { KeyShort.Unit_SPD, availableNew.On },

                { KeyShort.Car, availableNew.On },
                { KeyShort.Name, availableNew.On },
                { KeyShort.CarClass, availableNew.On },
                { KeyShort.Track, availableNew.On },
                { KeyShort.Session, availableNew.On },
                { KeyShort.LpsOnTrk, availableNew.On },
                { KeyShort.LpsInGame, availableNew.On },

                { KeyShort.Compound, availableNew.On },

                { KeyShort.Wear_FL, availableNew.On },
                { KeyShort.Wear_FR, availableNew.On },
                { KeyShort.Wear_RL, availableNew.On },
                { KeyShort.Wear_RR, availableNew.On },
                { KeyShort.Wear_FL_Bar, availableNew.On },
                { KeyShort.Wear_FR_Bar, availableNew.On },
                { KeyShort.Wear_RL_Bar, availableNew.On },
                { KeyShort.Wear_RR_Bar, availableNew.On },
                { KeyShort.FLTyretemp, availableNew.On },
                { KeyShort.FRTyretemp, availableNew.On },
                { KeyShort.RLTyretemp, availableNew.On },
                { KeyShort.RRTyretemp, availableNew.On },
                { KeyShort.FL_TyreTemp_Outside, availableNew.On },
                { KeyShort.FR_TyreTemp_Outside, availableNew.On },
                { KeyShort.RL_TyreTemp_Outside, availableNew.On },
                { KeyShort.RR_TyreTemp_Outside, availableNew.On },
                { KeyShort.FL_TyreTemp_Inside, availableNew.On },
                { KeyShort.FR_TyreTemp_Inside, availableNew.On },
                { KeyShort.RL_TyreTemp_Inside, availableNew.On },
                { KeyShort.RR_TyreTemp_Inside, availableNew.On },
                { KeyShort.FLNormalizedTyretemp, availableNew.On },
                { KeyShort.FRNormalizedTyretemp, availableNew.On },
                { KeyShort.RLNormalizedTyretemp, availableNew.On },
                { KeyShort.RRNormalizedTyretemp, availableNew.On },
                { KeyShort.FLBrakeTemp, availableNew.On },
                { KeyShort.FRBrakeTemp, availableNew.On },
                { KeyShort.RLBrakeTemp, availableNew.On },
                { KeyShort.RRBrakeTemp, availableNew.On },
                { KeyShort.FLNormalizedBraketemp, availableNew.On },
                { KeyShort.FRNormalizedBraketemp, availableNew.On },
                { KeyShort.RLNormalizedBraketemp, availableNew.On },
                { KeyShort.RRNormalizedBraketemp, availableNew.On },

                { KeyShort.WaterTemp, availableNew.On },
                { KeyShort.OilTemp, availableNew.On },
                { KeyShort.OilPress, availableNew.On },
                { KeyShort.FuelPress, availableNew.On },
                { KeyShort.FLTyrePress, availableNew.On },
                { KeyShort.FRTyrePress, availableNew.On },
                { KeyShort.RLTyrePress, availableNew.On },
                { KeyShort.RRTyrePress, availableNew.On },

                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On },

                { KeyShort.InvalidCurrentLap, availableNew.On },
                { KeyShort.InvalidCurrentS1, availableNew.On },
                { KeyShort.InvalidCurrentS2, availableNew.On },
                { KeyShort.InvalidCurrentS3, availableNew.On },
                { KeyShort.InvalidLastLap, availableNew.On },
                { KeyShort.InvalidLastS1, availableNew.On },
                { KeyShort.InvalidLastS2, availableNew.On },
                { KeyShort.InvalidLastS3, availableNew.On },

                { KeyShort.ABS, availableNew.CarDepending },
                { KeyShort.TC, availableNew.CarDepending },
                { KeyShort.StbltyAss, availableNew.CarDepending },
                { KeyShort.EngineMode, availableNew.CarDepending },

                { KeyShort.Push2Pass, availableNew.CarDepending },
                { KeyShort.Bat_Lvl, availableNew.CarDepending },
                { KeyShort.Bat_Lvl_Bar, availableNew.CarDepending },
                { KeyShort.DRS, availableNew.CarDepending },

                { KeyShort.FlTargDelt, availableNew.SessionDepending },
                { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending },
                { KeyShort.ClassPos, availableNew.SessionDepending },
                { KeyShort.DeltaClassBest, availableNew.SessionDepending },

                { KeyShort.ClassBestLaptime, availableNew.SessionDepending },
                { KeyShort.ClassRTDLead, availableNew.SessionDepending },
                { KeyShort.ClassRTDAhead, availableNew.SessionDepending },
                { KeyShort.ClassRTDBehind, availableNew.SessionDepending },
                { KeyShort.ClassBestS1, availableNew.SessionDepending },
                { KeyShort.ClassBestS2, availableNew.SessionDepending },
                { KeyShort.ClassBestS3, availableNew.SessionDepending },
            };

        }

        /// <summary>
        /// Returns the table for LED events, with twelve entries. Only DRS_Active is CarDepending
        /// and the other eleven are On. This mirrors KeyShort.DRS being CarDepending in
        /// GetDataDictionary, but the two tables are independent, so changing one leaves the other
        /// as it is.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // A fresh dictionary is created per call, so callers may modify the result freely
            // without affecting later calls. As with the data table, a duplicated LED_EventNew key
            // would throw ArgumentException when this runs.
            return new Dictionary<LED_EventNew, availableNew>
                {
                    { LED_EventNew.PitLimiter, availableNew.On },
                    { LED_EventNew.OSP, availableNew.On },
                    { LED_EventNew.LockUp_FL, availableNew.On },
                    { LED_EventNew.LockUp_FR, availableNew.On },
                    { LED_EventNew.LockUp_RL, availableNew.On },
                    { LED_EventNew.LockUp_RR, availableNew.On },
                    { LED_EventNew.ABS_Active, availableNew.On },
                    { LED_EventNew.ESP_Active, availableNew.On },
                    { LED_EventNew.TC_Active, availableNew.On },
                    { LED_EventNew.DRS_Active, availableNew.CarDepending },
                    { LED_EventNew.Car_Left, availableNew.On },
                    { LED_EventNew.Car_Right, availableNew.On },
                };
        }

        /// <summary>
        /// Returns the table for flags, with six entries (green, blue, yellow, black, white and
        /// chequered), all On. Any FIA_Flags member not listed here is absent from the result
        /// rather than mapped to some other availableNew value.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Built anew per call like the other two tables. Adding a flag entry is the only way
            // to make another FIA_Flags member found by lookups on this result.
            return new Dictionary<FIA_Flags, availableNew>
                {
                    { FIA_Flags.GreenFlag, availableNew.On },
                    { FIA_Flags.BlueFlag, availableNew.On },
                    { FIA_Flags.YellowFlag, availableNew.On },
                    { FIA_Flags.BlackFlag, availableNew.On },
                    { FIA_Flags.WhiteFlag, availableNew.On },
                    { FIA_Flags.ChequeredFlag, availableNew.On },
                };
        }
    }
}
