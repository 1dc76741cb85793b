/*
 * Supplies three fixed lookup tables that tag enum keys with a TemporaryObjects.availableNew
 * state: one for KeyShort data keys, one for LED_EventNew events and one for FIA_Flags values. The
 * three static methods share no state and need no call order. Each call builds and returns a new
 * Dictionary from its initializer, so a caller that edits the result changes only its own copy. A
 * key not written in an initializer is absent: reading it through the indexer throws
 * KeyNotFoundException, while TryGetValue returns false.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using TemporaryObjects = Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Stateless static holder with no fields. Everything it exposes is one of the three table
    /// factories below, and the only values any table stores are On, CarDepending and
    /// SessionDepending.
    /// </summary>
    public static class pCARS_3_Available
    {
        /// <summary>
        /// Builds the data-key table with 118 entries: 98 marked On, 9 marked CarDepending and 11
        /// marked SessionDepending. The entries are grouped by state, but that grouping only helps
        /// readers. Lookups do not depend on the order, and enumerating a Dictionary is not
        /// guaranteed to follow the order of the initializer.
        /// </summary>
        public static Dictionary<KeyShort, TemporaryObjects.availableNew> GetDataDictionary()
        {
            // Each [key] = value line is an index initializer, so it calls the indexer setter
            // rather than Add. A repeated key therefore overwrites the earlier value silently
            // instead of throwing. For example, a second [KeyShort.SPD] = CarDepending line added
            // further down would leave SPD as CarDepending and keep the count at 118. Check for an
            // existing key before adding one here, because the compiler will not catch it.
            Dictionary<KeyShort, TemporaryObjects.availableNew> availableKeys = new Dictionary<KeyShort, TemporaryObjects.availableNew>()
            {
                [KeyShort.SPD] = TemporaryObjects.availableNew.On,
                [KeyShort.Gear] = TemporaryObjects.availableNew.On,
                [KeyShort.RPM] = TemporaryObjects.availableNew.On,
                [KeyShort.Pos] = TemporaryObjects.availableNew.On,
                [KeyShort.Sect] = TemporaryObjects.availableNew.On,
                [KeyShort.Laps] = TemporaryObjects.availableNew.On,
                [KeyShort.BBias] = TemporaryObjects.availableNew.On,
                [KeyShort.RPM_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Fuel] = TemporaryObjects.availableNew.On,
                [KeyShort.FlConsAVG] = TemporaryObjects.availableNew.On,
                [KeyShort.FlLpsLeft] = TemporaryObjects.availableNew.On,
                [KeyShort.FlLpsDelt] = TemporaryObjects.availableNew.On,
                [KeyShort.Fuel_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.FlLpsD_D_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.DffLast] = TemporaryObjects.availableNew.On,
                [KeyShort.DffBest] = TemporaryObjects.availableNew.On,
                [KeyShort.DffPB] = TemporaryObjects.availableNew.On,
                [KeyShort.RTDLead] = TemporaryObjects.availableNew.On,
                [KeyShort.RTDAhead] = TemporaryObjects.availableNew.On,
                [KeyShort.RTDBehind] = TemporaryObjects.availableNew.On,
                [KeyShort.RTDPlayer] = TemporaryObjects.availableNew.On,
                [KeyShort.DffBest_D_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.DffPB_D_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.DffSB] = TemporaryObjects.availableNew.On,
                [KeyShort.DffSB_D_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.CurLpt] = TemporaryObjects.availableNew.On,
                [KeyShort.LastLpt] = TemporaryObjects.availableNew.On,
                [KeyShort.BestLpt] = TemporaryObjects.availableNew.On,
                [KeyShort.SBlpt] = TemporaryObjects.availableNew.On,
                [KeyShort.PBlpt] = TemporaryObjects.availableNew.On,
                [KeyShort.CurS1] = TemporaryObjects.availableNew.On,
                [KeyShort.CurS2] = TemporaryObjects.availableNew.On,
                [KeyShort.CurS3] = TemporaryObjects.availableNew.On,
                [KeyShort.LastS1] = TemporaryObjects.availableNew.On,
                [KeyShort.LastS2] = TemporaryObjects.availableNew.On,
                [KeyShort.LastS3] = TemporaryObjects.availableNew.On,
                [KeyShort.BestS1] = TemporaryObjects.availableNew.On,
                [KeyShort.BestS2] = TemporaryObjects.availableNew.On,
                [KeyShort.BestS3] = TemporaryObjects.availableNew.On,
                [KeyShort.SBS1] = TemporaryObjects.availableNew.On,
                [KeyShort.SBS2] = TemporaryObjects.availableNew.On,
                [KeyShort.SBS3] = TemporaryObjects.availableNew.On,
                [KeyShort.PBS1] = TemporaryObjects.availableNew.On,
                [KeyShort.PBS2] = TemporaryObjects.availableNew.On,
                [KeyShort.PBS3] = TemporaryObjects.availableNew.On,
                [KeyShort.RaceTime] = TemporaryObjects.availableNew.On,
                [KeyShort.Elapsedtime] = TemporaryObjects.availableNew.On,
                [KeyShort.TimeLeft] = TemporaryObjects.availableNew.On,
                [KeyShort.SysTime] = TemporaryObjects.availableNew.On,
                [KeyShort.Unit_Temp] = TemporaryObjects.availableNew.On,
                [KeyShort.Unit_SPD] = TemporaryObjects.availableNew.On,
                [KeyShort.Car] = TemporaryObjects.availableNew.On,
                [KeyShort.Name] = TemporaryObjects.availableNew.On,
                [KeyShort.CarClass] = TemporaryObjects.availableNew.On,
                [KeyShort.Track] = TemporaryObjects.availableNew.On,
                [KeyShort.Session] = TemporaryObjects.availableNew.On,
                [KeyShort.LpsOnTrk] = TemporaryObjects.availableNew.On,
                [KeyShort.LpsInGame] = TemporaryObjects.availableNew.On,
                [KeyShort.Compound] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_FL] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_FR] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_RL] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_RR] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_FL_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_FR_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_RL_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Wear_RR_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.FLTyretemp] = TemporaryObjects.availableNew.On,
                [KeyShort.FRTyretemp] = TemporaryObjects.availableNew.On,
                [KeyShort.RLTyretemp] = TemporaryObjects.availableNew.On,
                [KeyShort.RRTyretemp] = TemporaryObjects.availableNew.On,
                [KeyShort.FLBrakeTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.FRBrakeTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.RLBrakeTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.RRBrakeTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.WaterTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.OilTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.AirTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.TrackTemp] = TemporaryObjects.availableNew.On,
                [KeyShort.FLTyrePress] = TemporaryObjects.availableNew.On,
                [KeyShort.FRTyrePress] = TemporaryObjects.availableNew.On,
                [KeyShort.RLTyrePress] = TemporaryObjects.availableNew.On,
                [KeyShort.RRTyrePress] = TemporaryObjects.availableNew.On,
                [KeyShort.FuelPress] = TemporaryObjects.availableNew.On,
                [KeyShort.OilPress] = TemporaryObjects.availableNew.On,
                [KeyShort.WaterPress] = TemporaryObjects.availableNew.On,
                [KeyShort.Throttle_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Brake_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Clutch_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.Steering_D_Bar] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidCurrentLap] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidCurrentS1] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidCurrentS2] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidCurrentS3] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidLastLap] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidLastS1] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidLastS2] = TemporaryObjects.availableNew.On,
                [KeyShort.InvalidLastS3] = TemporaryObjects.availableNew.On,
                [KeyShort.Kers] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.Kers_Bar] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.Push2Pass] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.E_LapLeft] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.E_LapUsed] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.Bat_Lvl] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.Bat_Lvl_Bar] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.E_LapLeft_Bar] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.E_LapUsed_Bar] = TemporaryObjects.availableNew.CarDepending,
                [KeyShort.FlTargDelt] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.FlTargD_D_Bar] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassPos] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.DeltaClassBest] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassBestLaptime] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassRTDLead] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassRTDAhead] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassRTDBehind] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassBestS1] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassBestS2] = TemporaryObjects.availableNew.SessionDepending,
                [KeyShort.ClassBestS3] = TemporaryObjects.availableNew.SessionDepending,

            };

            // Hands back the instance built just above, and nothing is cached. Calling the method
            // again yields a separate dictionary with the same contents, so mutating one result
            // never leaks into later calls.
            return availableKeys;
        }


    /// <summary>
    /// Builds the LED event table with 7 entries, all marked On: the four per-wheel LockUp events,
    /// ABS_Active, Car_Left and Car_Right. No LED entry uses CarDepending or SessionDepending. Any
    /// other LED_EventNew member is missing from the result, not marked with some other state.
    /// </summary>
    public static Dictionary<LED_EventNew, TemporaryObjects.availableNew> GetLEDDictionary()
        {
            // This uses the same index-initializer form as the data table, so a duplicated event
            // key would also overwrite silently. The last entry has no trailing comma, which C#
            // accepts either way. Add one when appending so the new line does not fail to compile.
            Dictionary<LED_EventNew, TemporaryObjects.availableNew> availableKeys = new Dictionary<LED_EventNew, TemporaryObjects.availableNew>()
            {
                [LED_EventNew.LockUp_FL] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_FR] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_RL] = TemporaryObjects.availableNew.On,
                [LED_EventNew.LockUp_RR] = TemporaryObjects.availableNew.On,
                [LED_EventNew.ABS_Active] = TemporaryObjects.availableNew.On,
                [LED_EventNew.Car_Left] = TemporaryObjects.availableNew.On,
                [LED_EventNew.Car_Right] = TemporaryObjects.availableNew.On

            };

            // Returns a new LED dictionary on every call. A caller that stores it and changes an
            // entry affects only that stored copy.
            return availableKeys;
        }


        /// <summary>
        /// Builds the flag table with 8 entries, all marked On. The same rule applies here: any
        /// FIA_Flags member not listed is absent rather than stored as off, so lookups for it need
        /// TryGetValue or ContainsKey to avoid an exception.
        /// </summary>
        public static Dictionary<FIA_Flags, TemporaryObjects.availableNew> GetFlagDictionary()
        {
            // The trailing comma after the final ChequeredFlag entry is legal in a C# object
            // initializer. New flags can be appended below it without touching that line, but
            // duplicate keys still replace earlier values instead of raising an error.
            Dictionary<FIA_Flags, TemporaryObjects.availableNew> availableKeys = new Dictionary<FIA_Flags, TemporaryObjects.availableNew>()
            {
                [FIA_Flags.GreenFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.BlueFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.YellowFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.DoubleYellow] = TemporaryObjects.availableNew.On,
                [FIA_Flags.RedFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.BlackFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.WhiteFlag] = TemporaryObjects.availableNew.On,
                [FIA_Flags.ChequeredFlag] = TemporaryObjects.availableNew.On,
            };

            // Returns the freshly built flag table. With all three factories rebuilding on each
            // call, repeated callers pay a small allocation every time, and a caller that needs
            // stable identity should keep its own reference.
            return availableKeys;
        }
    }
}
