/*
 * Reports which KeyShort data values, LED_EventNew events and FIA_Flags entries this source
 * supplies, building a new dictionary on each call. Every listed data key is On. Sectors one to
 * three are covered for current, last, best and PB timing, and no sector four, Session or Track
 * key appears. LED support is the four LockUp events, and the flag table is empty.
 */
using System.Collections.Generic;

using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

using KeyShort = Assets.Race_Hub_Scripts.Services.SimData.KeyShort;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class GridL_Available
    {
        /// <summary>
        /// The KeyShort alias pins the name to the SimData type, so it cannot become ambiguous with
        /// a same-named type from the other imported namespace.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Unlisted keys, such as any S4 timing entry, are absent, so indexer reads of them
            // throw KeyNotFoundException. Index initializers assign rather than Add, so a
            // duplicated key would overwrite silently.
            var aDic = new Dictionary<KeyShort, availableNew>()
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.Pos] = availableNew.On,
                [KeyShort.Sect] = availableNew.On,
                [KeyShort.Laps] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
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
                [KeyShort.CurS3] = availableNew.On,

                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.LastS2] = availableNew.On,
                [KeyShort.LastS3] = availableNew.On,

                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.BestS2] = availableNew.On,
                [KeyShort.BestS3] = availableNew.On,

                [KeyShort.PBS1] = availableNew.On,
                [KeyShort.PBS2] = availableNew.On,
                [KeyShort.PBS3] = availableNew.On,

                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.Elapsedtime] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.FLBrakeTemp] = availableNew.On,
                [KeyShort.FRBrakeTemp] = availableNew.On,
                [KeyShort.RLBrakeTemp] = availableNew.On,
                [KeyShort.RRBrakeTemp] = availableNew.On,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,
            };
            // A fresh instance per call, so callers may add or remove entries without affecting
            // the next result.
            return aDic;
        }
        /// <summary>
        /// The four LockUp events are On; other LED_EventNew values are missing.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary() => new Dictionary<LED_EventNew, availableNew>()
        {
            [LED_EventNew.LockUp_FL] = availableNew.On,
            [LED_EventNew.LockUp_FR] = availableNew.On,
            [LED_EventNew.LockUp_RL] = availableNew.On,
            [LED_EventNew.LockUp_RR] = availableNew.On,
        };
        /// <summary>
        /// Empty by construction: Count is zero and every FIA_Flags lookup misses.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>()
        {
        };
    }
}
