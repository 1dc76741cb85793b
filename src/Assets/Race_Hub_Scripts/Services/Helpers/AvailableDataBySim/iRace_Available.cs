/*
 * Builds lookup tables that mark, for one sim, which telemetry values, LED events and flags it can
 * supply, and whether each is always on or depends on the car, session or track. Each of the three
 * static methods builds and returns a fresh dictionary on every call, so callers never share an
 * instance and may change what they get. In the telemetry table, later assignments overwrite
 * earlier ones for the same key, so the order of the blocks decides the final state of a key.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no state; every result is rebuilt from literals, so repeated calls return equal but
    /// separate dictionaries.
    /// </summary>
    public static class iRace_Available
    {
        /// <summary>
        /// Fills a map from telemetry key to availability in four stages: unconditional keys, then
        /// car- and session-dependent keys, then a loop of numeric keys marked track-dependent. Any
        /// KeyShort never assigned here is absent, so the Dictionary indexer throws
        /// KeyNotFoundException for it, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {

            // Indexer assignment is used throughout rather than Add, so setting a key twice
            // replaces its value instead of throwing ArgumentException.
            Dictionary<KeyShort, availableNew> data = new Dictionary<KeyShort, availableNew>();

            // First stage marks every key set in this block as On; some of these are later
            // reassigned below, and those later values win.
            data[KeyShort.SPD] = availableNew.On;
            data[KeyShort.Gear] = availableNew.On;
            data[KeyShort.RPM] = availableNew.On;
            data[KeyShort.Pos] = availableNew.On;
            data[KeyShort.Sect] = availableNew.On;
            data[KeyShort.Laps] = availableNew.On;
            data[KeyShort.RPM_Bar] = availableNew.On;
            data[KeyShort.Fuel] = availableNew.On;
            data[KeyShort.FlConsAVG] = availableNew.On;
            data[KeyShort.FlLpsLeft] = availableNew.On;
            data[KeyShort.FlLpsDelt] = availableNew.On;
            data[KeyShort.Fuel_Bar] = availableNew.On;
            data[KeyShort.FlLpsD_D_Bar] = availableNew.On;
            data[KeyShort.DffLast] = availableNew.On;
            data[KeyShort.DffBest] = availableNew.On;
            data[KeyShort.DffPB] = availableNew.On;
            // DffSB is set to On here but reassigned to SessionDepending further down, so its
            // final value is SessionDepending.
            data[KeyShort.DffSB] = availableNew.On;
            data[KeyShort.RTDLead] = availableNew.On;
            data[KeyShort.RTDAhead] = availableNew.On;
            data[KeyShort.RTDBehind] = availableNew.On;
            data[KeyShort.RTDPlayer] = availableNew.On;
            data[KeyShort.DffBest_D_Bar] = availableNew.On;
            data[KeyShort.DffPB_D_Bar] = availableNew.On;
            // As with DffSB, this On value is overwritten by the SessionDepending assignment
            // below.
            data[KeyShort.DffSB_D_Bar] = availableNew.On;
            data[KeyShort.CurLpt] = availableNew.On;
            data[KeyShort.LastLpt] = availableNew.On;
            data[KeyShort.BestLpt] = availableNew.On;
            data[KeyShort.SBlpt] = availableNew.On;
            data[KeyShort.PBlpt] = availableNew.On;
            data[KeyShort.CurS1] = availableNew.On;
            data[KeyShort.CurS2] = availableNew.On;
            data[KeyShort.LastS1] = availableNew.On;
            data[KeyShort.LastS2] = availableNew.On;
            data[KeyShort.BestS1] = availableNew.On;
            data[KeyShort.BestS2] = availableNew.On;
            data[KeyShort.PBS1] = availableNew.On;
            data[KeyShort.PBS2] = availableNew.On;
            data[KeyShort.RaceTime] = availableNew.On;
            data[KeyShort.Elapsedtime] = availableNew.On;
            data[KeyShort.TimeLeft] = availableNew.On;
            data[KeyShort.SysTime] = availableNew.On;
            data[KeyShort.Session] = availableNew.On;
            data[KeyShort.Track] = availableNew.On;
            data[KeyShort.Car] = availableNew.On;
            data[KeyShort.Name] = availableNew.On;
            data[KeyShort.CarClass] = availableNew.On;
            data[KeyShort.LpsOnTrk] = availableNew.On;
            data[KeyShort.LpsInGame] = availableNew.On;
            data[KeyShort.Wear_FL] = availableNew.On;
            data[KeyShort.Wear_FR] = availableNew.On;
            data[KeyShort.Wear_RL] = availableNew.On;
            data[KeyShort.Wear_RR] = availableNew.On;
            data[KeyShort.Wear_FL_Bar] = availableNew.On;
            data[KeyShort.Wear_FR_Bar] = availableNew.On;
            data[KeyShort.Wear_RL_Bar] = availableNew.On;
            data[KeyShort.Wear_RR_Bar] = availableNew.On;
            data[KeyShort.FLTyretemp] = availableNew.On;
            data[KeyShort.FRTyretemp] = availableNew.On;
            data[KeyShort.RLTyretemp] = availableNew.On;
            data[KeyShort.RRTyretemp] = availableNew.On;
            data[KeyShort.FL_TyreTemp_Outside] = availableNew.On;
            data[KeyShort.FR_TyreTemp_Outside] = availableNew.On;
            data[KeyShort.RL_TyreTemp_Outside] = availableNew.On;
            data[KeyShort.RR_TyreTemp_Outside] = availableNew.On;
            data[KeyShort.FL_TyreTemp_Inside] = availableNew.On;
            data[KeyShort.FR_TyreTemp_Inside] = availableNew.On;
            data[KeyShort.RL_TyreTemp_Inside] = availableNew.On;
            data[KeyShort.RR_TyreTemp_Inside] = availableNew.On;
            data[KeyShort.WaterTemp] = availableNew.On;
            data[KeyShort.OilTemp] = availableNew.On;
            data[KeyShort.AirTemp] = availableNew.On;
            data[KeyShort.TrackTemp] = availableNew.On;
            data[KeyShort.Unit_Temp] = availableNew.On;
            data[KeyShort.Unit_SPD] = availableNew.On;
            data[KeyShort.Unit_Fuel] = availableNew.On;
            data[KeyShort.FLTyrePress] = availableNew.On;
            data[KeyShort.FRTyrePress] = availableNew.On;
            data[KeyShort.RLTyrePress] = availableNew.On;
            data[KeyShort.RRTyrePress] = availableNew.On;
            data[KeyShort.FuelPress] = availableNew.On;
            data[KeyShort.OilPress] = availableNew.On;
            data[KeyShort.FuelAdd] = availableNew.On;
            data[KeyShort.Change_FL] = availableNew.On;
            data[KeyShort.Change_FR] = availableNew.On;
            data[KeyShort.Change_RL] = availableNew.On;
            data[KeyShort.Change_RR] = availableNew.On;
            data[KeyShort.SoF] = availableNew.On;
            data[KeyShort.Incidents] = availableNew.On;
            data[KeyShort.DriverState] = availableNew.On;
            data[KeyShort.Throttle_Bar] = availableNew.On;
            data[KeyShort.Brake_Bar] = availableNew.On;
            data[KeyShort.Clutch_Bar] = availableNew.On;
            data[KeyShort.Steering_D_Bar] = availableNew.On;
            data[KeyShort.InvalidLastLap] = availableNew.On;


            // Car-dependent keys are ones whose availability is marked as varying with the car in
            // use rather than being constant for the sim.
            data[KeyShort.DRS] = availableNew.CarDepending;
            data[KeyShort.DrsAllowed] = availableNew.CarDepending;


            // Reassigns two keys first set to On above; because this runs later, a lookup of DffSB
            // or DffSB_D_Bar yields SessionDepending.
            data[KeyShort.DffSB] = availableNew.SessionDepending;
            data[KeyShort.DffSB_D_Bar] = availableNew.SessionDepending;


            // These two keys are set only here, so SessionDepending is their only value.
            data[KeyShort.FlTargDelt] = availableNew.SessionDepending;
            data[KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending;


            // Each car-dependent key in this block is assigned nowhere else in the visible code,
            // so its value stays CarDepending unless the numeric loop below hits the same
            // underlying value.
            data[KeyShort.ABS] = availableNew.CarDepending;
            data[KeyShort.BBias] = availableNew.CarDepending;
            data[KeyShort.TC] = availableNew.CarDepending;
            data[KeyShort.ThrtlShap] = availableNew.CarDepending;
            data[KeyShort.ARB_F] = availableNew.CarDepending;
            data[KeyShort.ARB_R] = availableNew.CarDepending;
            data[KeyShort.WJ_L] = availableNew.CarDepending;
            data[KeyShort.WJ_R] = availableNew.CarDepending;
            data[KeyShort.Diff_1] = availableNew.CarDepending;
            data[KeyShort.Diff_2] = availableNew.CarDepending;
            data[KeyShort.Diff_3] = availableNew.CarDepending;
            data[KeyShort.FuelMap] = availableNew.CarDepending;
            data[KeyShort.EngineMode] = availableNew.CarDepending;
            data[KeyShort.E_DeployMode] = availableNew.CarDepending;
            data[KeyShort.E_HarvestMode] = availableNew.CarDepending;
            data[KeyShort.Bat_Lvl] = availableNew.CarDepending;
            data[KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending;
            data[KeyShort.E_LapUsed] = availableNew.CarDepending;
            data[KeyShort.E_LapUsed_Bar] = availableNew.CarDepending;
            data[KeyShort.E_LapLeft] = availableNew.CarDepending;
            data[KeyShort.E_LapLeft_Bar] = availableNew.CarDepending;
            data[KeyShort.Kers] = availableNew.CarDepending;
            data[KeyShort.Kers_Bar] = availableNew.CarDepending;
            data[KeyShort.Push2Pass] = availableNew.CarDepending;
            data[KeyShort.Adj_F_Wing] = availableNew.CarDepending;

            // Class-related keys are marked as depending on the session; none of them appears in
            // the earlier On block.
            data[KeyShort.ClassPos] = availableNew.SessionDepending;
            data[KeyShort.DeltaClassBest] = availableNew.SessionDepending;
            data[KeyShort.ClassBestLaptime] = availableNew.SessionDepending;
            data[KeyShort.ClassRTDLead] = availableNew.SessionDepending;
            data[KeyShort.ClassRTDAhead] = availableNew.SessionDepending;
            data[KeyShort.ClassRTDBehind] = availableNew.SessionDepending;



            // Runs last, so for any key whose underlying value falls in these ranges,
            // TrackDepending replaces whatever was set above. Seven bases times 15 steps give 105
            // assignments: i = 0 writes 60, 76, 92, 218, 124, 108 and 371, and i = 14 writes 74,
            // 90, 106, 232, 138, 122 and 385.
            for (int i = 0; i < 15; i++)
            {
                // Casting an int to an enum does not check that a member with that value is
                // defined, so each number in these ranges becomes a key even without a named
                // member. The ranges covered are 60–74, 76–90, 92–106, 108–122, 124–138, 218–232
                // and 371–385; the values 75, 91, 107 and 123 between them are not touched by the
                // loop.
                data[(KeyShort)(60 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(76 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(92 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(218 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(124 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(108 + i)] = availableNew.TrackDepending;
                data[(KeyShort)(371 + i)] = availableNew.TrackDepending;
            }

            // Returns the newly built dictionary; nothing keeps a reference to it, so the caller
            // owns it.
            return data;
        }

        /// <summary>
        /// Maps LED events to availability: the first four are On, and ABS_Active and all three DRS
        /// events are CarDepending. Events not listed are absent from the result.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {

            // An index initializer calls the indexer, so a repeated key in this list would
            // silently keep the last value rather than throw as the {key, value} Add form would.
            var LEDData = new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.Car_Left] = availableNew.On,
                [LED_EventNew.Car_Right] = availableNew.On,
                [LED_EventNew.isOverheating] = availableNew.On,
                [LED_EventNew.ABS_Active] = availableNew.CarDepending,
                [LED_EventNew.DRS_Active] = availableNew.CarDepending,
                [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
                [LED_EventNew.DRS_NextZone] = availableNew.CarDepending
            };
            return LEDData;
        }

        /// <summary>
        /// Marks all eight listed FIA flags as On, with no car, session or track dependency; any
        /// FIA_Flags value not named here is absent from the map.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {


            // Builds and returns the dictionary in one expression, so each call gets its own
            // instance with the same eight entries.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                [FIA_Flags.BlueFlag] = availableNew.On,
                [FIA_Flags.YellowFlag] = availableNew.On,
                [FIA_Flags.DoubleYellow] = availableNew.On,
                [FIA_Flags.RedFlag] = availableNew.On,
                [FIA_Flags.BlackFlag] = availableNew.On,
                [FIA_Flags.WhiteFlag] = availableNew.On,
                [FIA_Flags.ChequeredFlag] = availableNew.On,
                [FIA_Flags.GreenFlag] = availableNew.On
            };
            
        }
    }
}
