/*
 * Declares which KeyShort data values, LED_EventNew events and FIA_Flags entries this source
 * supplies. Each method builds and returns a new dictionary, so a caller can edit its copy without
 * changing later results. The data table adds Session and Track. It marks sector one On and
 * sectors two to four TrackDepending. LED support covers the four LockUp events, and the flag
 * table holds no entries.
 */
using System.Collections.Generic;

using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields or state, so its three methods can be called in any order and any number of
    /// times with the same result.
    /// </summary>
    public static class GridA_Available
    {
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Sector one entries are On, but the twelve S2 to S4 entries for current, last, best
            // and PB timing are TrackDepending, the only non-On values here. Any KeyShort not
            // listed is absent: indexer reads of it throw KeyNotFoundException, while TryGetValue
            // returns false. A repeated key would silently overwrite the earlier value.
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
                [KeyShort.LastS1] = availableNew.On,
                [KeyShort.BestS1] = availableNew.On,
                [KeyShort.PBS1] = availableNew.On,
                [KeyShort.RaceTime] = availableNew.On,
                [KeyShort.Elapsedtime] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Unit_Temp] = availableNew.On,
                [KeyShort.Unit_SPD] = availableNew.On,
                [KeyShort.Session] = availableNew.On,
                [KeyShort.Track] = availableNew.On,
                [KeyShort.LpsOnTrk] = availableNew.On,
                [KeyShort.LpsInGame] = availableNew.On,
                [KeyShort.FLBrakeTemp] = availableNew.On,
                [KeyShort.FRBrakeTemp] = availableNew.On,
                [KeyShort.RLBrakeTemp] = availableNew.On,
                [KeyShort.RRBrakeTemp] = availableNew.On,
                [KeyShort.CurS2] = availableNew.TrackDepending,
                [KeyShort.CurS3] = availableNew.TrackDepending,
                [KeyShort.CurS4] = availableNew.TrackDepending,
                [KeyShort.LastS2] = availableNew.TrackDepending,
                [KeyShort.LastS3] = availableNew.TrackDepending,
                [KeyShort.LastS4] = availableNew.TrackDepending,
                [KeyShort.BestS2] = availableNew.TrackDepending,
                [KeyShort.BestS3] = availableNew.TrackDepending,
                [KeyShort.BestS4] = availableNew.TrackDepending,
                [KeyShort.PBS2] = availableNew.TrackDepending,
                [KeyShort.PBS3] = availableNew.TrackDepending,
                [KeyShort.PBS4] = availableNew.TrackDepending,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,
            };
            // Returns the local just built; no other reference to it is kept, so changes a caller
            // makes stay in its own copy.
            return aDic;
        }

        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Marks the four LockUp events On; any other LED_EventNew value is absent from the
            // result.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                [LED_EventNew.LockUp_FL] = availableNew.On,
                [LED_EventNew.LockUp_FR] = availableNew.On,
                [LED_EventNew.LockUp_RL] = availableNew.On,
                [LED_EventNew.LockUp_RR] = availableNew.On,
            };
        }
        /// <summary>
        /// Returns an empty dictionary, so Count is zero and every FIA_Flags lookup misses.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>()
        {
        };
    }
}
