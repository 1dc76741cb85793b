/*
 * Supplies availability tables for one simulator. Three static methods each build and return a new
 * dictionary that maps a data key, an LED event or a flag to an availableNew value. No state is
 * shared between calls, so they can run in any order and as often as needed. A value missing from
 * a table has no key at all, so reading one with the indexer throws KeyNotFoundException;
 * TryGetValue or ContainsKey avoids that. Nearly every entry is availableNew.On, and only
 * FlTargDelt and FlTargD_D_Bar use SessionDepending.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Being static with no fields, the class caches nothing, and every call allocates a fresh
    /// dictionary.
    /// </summary>
    public static class rFactor_Available
    {
        /// <summary>
        /// Builds the data-key table from a collection initializer, which calls Add once per pair.
        /// Listing the same KeyShort twice would compile, but this method would then throw
        /// ArgumentException each time it runs. Each call returns a new instance, so a caller that
        /// edits the result does not change what later calls return.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // All listed keys map to On except the final two, FlTargDelt and FlTargD_D_Bar, which
            // map to SessionDepending. The order of the pairs does not affect lookups. KeyShort
            // values left out of this list are absent rather than marked off.
            return new Dictionary<KeyShort, availableNew>
            {
                {KeyShort.SPD, availableNew.On},
                {KeyShort.Gear, availableNew.On},
                {KeyShort.RPM, availableNew.On},
                {KeyShort.Pos, availableNew.On},
                {KeyShort.Sect, availableNew.On},
                {KeyShort.Laps, availableNew.On},
                {KeyShort.RPM_Bar, availableNew.On},
                {KeyShort.Fuel, availableNew.On},
                {KeyShort.FlConsAVG, availableNew.On},
                {KeyShort.FlLpsLeft, availableNew.On},
                {KeyShort.FlLpsDelt, availableNew.On},
                {KeyShort.FlLpsD_D_Bar, availableNew.On},
                {KeyShort.DffLast, availableNew.On},
                {KeyShort.DffBest, availableNew.On},
                {KeyShort.DffPB, availableNew.On},
                {KeyShort.RTDLead, availableNew.On},
                {KeyShort.RTDAhead, availableNew.On},
                {KeyShort.RTDBehind, availableNew.On},
                {KeyShort.RTDPlayer, availableNew.On},
                {KeyShort.DffBest_D_Bar, availableNew.On},
                {KeyShort.DffPB_D_Bar, availableNew.On},
                {KeyShort.DffSB, availableNew.On},
                {KeyShort.DffSB_D_Bar, availableNew.On},
                {KeyShort.CurLpt, availableNew.On},
                {KeyShort.LastLpt, availableNew.On},
                {KeyShort.BestLpt, availableNew.On},
                {KeyShort.SBlpt, availableNew.On},
                {KeyShort.PBlpt, availableNew.On},
                {KeyShort.CurS1, availableNew.On},
                {KeyShort.CurS2, availableNew.On},
                {KeyShort.CurS3, availableNew.On},
                {KeyShort.LastS1, availableNew.On},
                {KeyShort.LastS2, availableNew.On},
                {KeyShort.LastS3, availableNew.On},
                {KeyShort.BestS1, availableNew.On},
                {KeyShort.BestS2, availableNew.On},
                {KeyShort.BestS3, availableNew.On},
                {KeyShort.SBS1, availableNew.On},
                {KeyShort.SBS2, availableNew.On},
                {KeyShort.SBS3, availableNew.On},
                {KeyShort.PBS1, availableNew.On},
                {KeyShort.PBS2, availableNew.On},
                {KeyShort.PBS3, availableNew.On},
                {KeyShort.RaceTime, availableNew.On},
                {KeyShort.Elapsedtime, availableNew.On},
                {KeyShort.TimeLeft, availableNew.On},
                {KeyShort.SysTime, availableNew.On},
                {KeyShort.Unit_Temp, availableNew.On},
                {KeyShort.Unit_SPD, availableNew.On},
                {KeyShort.Session, availableNew.On},
                {KeyShort.Track, availableNew.On},
                {KeyShort.Car, availableNew.On},
                {KeyShort.Name, availableNew.On},
                {KeyShort.CarClass, availableNew.On},
                {KeyShort.LpsOnTrk, availableNew.On},
                {KeyShort.LpsInGame, availableNew.On},
                {KeyShort.Wear_FL, availableNew.On},
                {KeyShort.Wear_FR, availableNew.On},
                {KeyShort.Wear_RL, availableNew.On},
                {KeyShort.Wear_RR, availableNew.On},
                {KeyShort.Wear_FL_Bar, availableNew.On},
                {KeyShort.Wear_FR_Bar, availableNew.On},
                {KeyShort.Wear_RL_Bar, availableNew.On},
                {KeyShort.Wear_RR_Bar, availableNew.On},
                {KeyShort.FLTyretemp, availableNew.On},
                {KeyShort.FRTyretemp, availableNew.On},
                {KeyShort.RLTyretemp, availableNew.On},
                {KeyShort.RRTyretemp, availableNew.On},
                {KeyShort.FL_TyreTemp_Outside, availableNew.On},
                {KeyShort.FR_TyreTemp_Outside, availableNew.On},
                {KeyShort.RL_TyreTemp_Outside, availableNew.On},
                {KeyShort.RR_TyreTemp_Outside, availableNew.On},
                {KeyShort.FL_TyreTemp_Inside, availableNew.On},
                {KeyShort.FR_TyreTemp_Inside, availableNew.On},
                {KeyShort.RL_TyreTemp_Inside, availableNew.On},
                {KeyShort.RR_TyreTemp_Inside, availableNew.On},
                {KeyShort.FLBrakeTemp, availableNew.On},
                {KeyShort.FRBrakeTemp, availableNew.On},
                {KeyShort.RLBrakeTemp, availableNew.On},
                {KeyShort.RRBrakeTemp, availableNew.On},
                {KeyShort.WaterTemp, availableNew.On},
                {KeyShort.OilTemp, availableNew.On},
                {KeyShort.FLTyrePress, availableNew.On},
                {KeyShort.FRTyrePress, availableNew.On},
                {KeyShort.RLTyrePress, availableNew.On},
                {KeyShort.RRTyrePress, availableNew.On},
                {KeyShort.Throttle_Bar, availableNew.On},
                {KeyShort.Brake_Bar, availableNew.On},
                {KeyShort.Clutch_Bar, availableNew.On},
                {KeyShort.Steering_D_Bar, availableNew.On},
                {KeyShort.FlTargDelt, availableNew.SessionDepending},
                {KeyShort.FlTargD_D_Bar, availableNew.SessionDepending}
            };
            
        }
        /// <summary>
        /// Builds the LED event table on its own, separate from the data keys. The same
        /// fresh-instance and duplicate-key rules as GetDataDictionary apply here.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Six entries, all On: the four LockUp_ values for FL, FR, RL and RR, plus Car_Left
            // and Car_Right. Any other LED_EventNew value has no entry.
            return new Dictionary<LED_EventNew, availableNew>
            {
                {LED_EventNew.LockUp_FL, availableNew.On},
                {LED_EventNew.LockUp_FR, availableNew.On},
                {LED_EventNew.LockUp_RL, availableNew.On},
                {LED_EventNew.LockUp_RR, availableNew.On},
                {LED_EventNew.Car_Left, availableNew.On},
                {LED_EventNew.Car_Right, availableNew.On}
            };
        }
        /// <summary>
        /// Builds the flag table as a separate dictionary, keyed by FIA_Flags. The same
        /// fresh-instance and duplicate-key rules as the other two methods apply.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Only YellowFlag and SafetyCar are listed, both On. Every other FIA_Flags value is
            // absent, so a lookup for it needs a missing-key check.
            return new Dictionary<FIA_Flags, availableNew>
            {
                {FIA_Flags.YellowFlag, availableNew.On},
                {FIA_Flags.SafetyCar, availableNew.On}
            };
        }
    }
}
