/*
 * Builds the capability tables for a second sim source in the same shape as the sibling class.
 * Three independent static methods each return a newly allocated dictionary from telemetry keys,
 * LED events or flags to availableNew values. Unlike the sibling, these entries mix On with
 * TrackDepending, CarDepending and SessionDepending, so consumers get more than a plain yes or no
 * for a key. No state is shared and calls may come in any order. A key absent from a table has no
 * entry, which callers must handle with TryGetValue or ContainsKey.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class AC_Available
    {
        /// <summary>
        /// This key set differs from the sibling class. It lists lap, sector, fuel, wear and
        /// inside/outside tyre temperature keys, but it has no brake temperature or WaterTemp
        /// entry, so a lookup of FLBrakeTemp here finds nothing.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Entries are grouped by value. The unconditional On keys come first, then the S3
            // sector keys marked TrackDepending, then the DRS, Kers, Bat_Lvl and E_ keys marked
            // CarDepending, and last the two FlTarg keys marked SessionDepending. The S1 and S2
            // sector keys are On while their S3 counterparts are not, so checking CurS3 yields
            // TrackDepending rather than On. The initializer assigns through the indexer, so
            // re-adding a key that already appears above replaces its earlier value without error
            // and the later line decides the result.
            return new Dictionary<KeyShort, availableNew>
            {
                    [KeyShort.SPD] = availableNew.On,
                    [KeyShort.Gear] = availableNew.On,
                    [KeyShort.RPM] = availableNew.On,
                    [KeyShort.Pos] = availableNew.On,
                    [KeyShort.Sect] = availableNew.On,
                    [KeyShort.Laps] = availableNew.On,
                    [KeyShort.ABS] = availableNew.On,
                    [KeyShort.BBias] = availableNew.On,
                    [KeyShort.TC] = availableNew.On,
                    [KeyShort.StbltyAss] = availableNew.On,
                    [KeyShort.RPM_Bar] = availableNew.On,
                    [KeyShort.Fuel] = availableNew.On,
                    [KeyShort.FlConsAVG] = availableNew.On,
                    [KeyShort.FlLpsLeft] = availableNew.On,
                    [KeyShort.FlLpsDelt] = availableNew.On,
                    [KeyShort.Fuel_Bar] = availableNew.On,
                    [KeyShort.FlLpsD_D_Bar] = availableNew.On,
                    [KeyShort.FlAmountDelt] = availableNew.On,
                    [KeyShort.DffLast] = availableNew.On,
                    [KeyShort.DffBest] = availableNew.On,
                    [KeyShort.DffPB] = availableNew.On,
                    [KeyShort.DffBest_D_Bar] = availableNew.On,
                    [KeyShort.DffPB_D_Bar] = availableNew.On,
                    [KeyShort.CurLpt] = availableNew.On,
                    [KeyShort.LastLpt] = availableNew.On,
                    [KeyShort.BestLpt] = availableNew.On,
                    [KeyShort.PBlpt] = availableNew.On,
                    [KeyShort.CurS1] = availableNew.On,
                    [KeyShort.CurS2] = availableNew.On,
                    [KeyShort.LastS1] = availableNew.On,
                    [KeyShort.LastS2] = availableNew.On,
                    [KeyShort.BestS1] = availableNew.On,
                    [KeyShort.BestS2] = availableNew.On,
                    [KeyShort.PBS1] = availableNew.On,
                    [KeyShort.PBS2] = availableNew.On,
                    [KeyShort.RaceTime] = availableNew.On,
                    [KeyShort.Elapsedtime] = availableNew.On,
                    [KeyShort.TimeLeft] = availableNew.On,
                    [KeyShort.SysTime] = availableNew.On,
                    [KeyShort.Unit_Temp] = availableNew.On,
                    [KeyShort.Unit_SPD] = availableNew.On,
                    [KeyShort.Unit_Press] = availableNew.On,
                    [KeyShort.Session] = availableNew.On,
                    [KeyShort.Track] = availableNew.On,
                    [KeyShort.Car] = availableNew.On,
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
                    [KeyShort.FL_TyreTemp_Outside] = availableNew.On,
                    [KeyShort.FR_TyreTemp_Outside] = availableNew.On,
                    [KeyShort.RL_TyreTemp_Outside] = availableNew.On,
                    [KeyShort.RR_TyreTemp_Outside] = availableNew.On,
                    [KeyShort.FL_TyreTemp_Inside] = availableNew.On,
                    [KeyShort.FR_TyreTemp_Inside] = availableNew.On,
                    [KeyShort.RL_TyreTemp_Inside] = availableNew.On,
                    [KeyShort.RR_TyreTemp_Inside] = availableNew.On,
                    [KeyShort.FLNormalizedTyretemp] = availableNew.On,
                    [KeyShort.FRNormalizedTyretemp] = availableNew.On,
                    [KeyShort.RLNormalizedTyretemp] = availableNew.On,
                    [KeyShort.RRNormalizedTyretemp] = availableNew.On,
                    [KeyShort.AirTemp] = availableNew.On,
                    [KeyShort.TrackTemp] = availableNew.On,
                    [KeyShort.FLTyrePress] = availableNew.On,
                    [KeyShort.FRTyrePress] = availableNew.On,
                    [KeyShort.RLTyrePress] = availableNew.On,
                    [KeyShort.RRTyrePress] = availableNew.On,

                    [KeyShort.Throttle_Bar] = availableNew.On,
                    [KeyShort.Brake_Bar] = availableNew.On,
                    [KeyShort.Clutch_Bar] = availableNew.On,
                    [KeyShort.Steering_D_Bar] = availableNew.On,

                    [KeyShort.CurS3] = availableNew.TrackDepending,
                    [KeyShort.LastS3] = availableNew.TrackDepending,
                    [KeyShort.BestS3] = availableNew.TrackDepending,
                    [KeyShort.PBS3] = availableNew.TrackDepending,

                    [KeyShort.DRS] = availableNew.CarDepending,
                    [KeyShort.DrsAllowed] = availableNew.CarDepending,
                    [KeyShort.Kers] = availableNew.CarDepending,
                    [KeyShort.Kers_Bar] = availableNew.CarDepending,
                    [KeyShort.E_LapLeft] = availableNew.CarDepending,
                    [KeyShort.E_LapUsed] = availableNew.CarDepending,
                    [KeyShort.Bat_Lvl] = availableNew.CarDepending,
                    [KeyShort.Bat_Lvl_Bar] = availableNew.CarDepending,
                    [KeyShort.E_LapLeft_Bar] = availableNew.CarDepending,
                    [KeyShort.E_LapUsed_Bar] = availableNew.CarDepending,
                    [KeyShort.E_DeployMode] = availableNew.CarDepending,
                    [KeyShort.E_HarvestMode] = availableNew.CarDepending,

                    [KeyShort.FlTargDelt] = availableNew.SessionDepending,
                    [KeyShort.FlTargD_D_Bar] = availableNew.SessionDepending
            };
        }

        /// <summary>
        /// Compared with the sibling class, this table adds PitLimiter and the two DRS events, so
        /// those events have entries only for this source.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // PitLimiter, the four LockUp entries, ABS_Active and TC_Active are On. DRS_Allowed
            // and DRS_Active are CarDepending, which matches the CarDepending DRS and DrsAllowed
            // keys in the data table.
            return new Dictionary<LED_EventNew, availableNew>
            {
                [LED_EventNew.DRS_Allowed] = availableNew.CarDepending,
                [LED_EventNew.DRS_Active] = availableNew.CarDepending,
                [LED_EventNew.PitLimiter] = availableNew.On,
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,

                [LED_EventNew.ABS_Active] = availableNew.On,
                [LED_EventNew.TC_Active] = availableNew.On
            };
        }

        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Five FIA_Flags members are listed, each marked On. The result has Count 5, and a
            // lookup of a flag not listed here returns false from TryGetValue.
            return new Dictionary<FIA_Flags, availableNew>
            {
                [FIA_Flags.BlueFlag] = availableNew.On,
                [FIA_Flags.YellowFlag] = availableNew.On,
                [FIA_Flags.BlackFlag] = availableNew.On,
                [FIA_Flags.WhiteFlag] = availableNew.On,
                [FIA_Flags.ChequeredFlag] = availableNew.On
            };
        }
    }
}
