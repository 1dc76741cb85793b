/*
 * Supplies fixed lookup tables that mark which KeyShort data items, LED_EventNew events and
 * FIA_Flags values are availableNew.On for this sim. Each of the three methods builds and returns
 * a new Dictionary on every call, so callers share no state and may call them in any order. Here
 * only the data table has entries; the LED and flag tables come back empty.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class RBR_Available
    {

        /// <summary>
        /// Every entry maps to availableNew.On, and unlisted items have no entry at all, so
        /// ContainsKey or TryGetValue tells them apart, while the indexer would throw
        /// KeyNotFoundException. Sector times are listed for S1 through S3 in each of the Cur,
        /// Last, Best and PB groups.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {

            // The collection initializer calls Add for each pair, so listing the same KeyShort
            // twice would throw ArgumentException when this method runs, not at compile time.
            Dictionary<KeyShort, availableNew> _Available = new Dictionary<KeyShort, availableNew>
            {
                {KeyShort.SPD,      availableNew.On},
                {KeyShort.Gear,     availableNew.On},
                {KeyShort.RPM,      availableNew.On},
                {KeyShort.Sect,     availableNew.On},
                {KeyShort.Laps,     availableNew.On},
                {KeyShort.RPM_Bar,  availableNew.On},
                {KeyShort.DffLast,  availableNew.On},
                {KeyShort.DffBest,  availableNew.On},
                {KeyShort.DffPB,    availableNew.On},
                {KeyShort.DffBest_D_Bar, availableNew.On},
                {KeyShort.DffPB_D_Bar,   availableNew.On},
                {KeyShort.CurLpt,    availableNew.On},
                {KeyShort.LastLpt,   availableNew.On},
                {KeyShort.BestLpt,   availableNew.On},
                {KeyShort.PBlpt,     availableNew.On},
                {KeyShort.CurS1,     availableNew.On},
                {KeyShort.CurS2,     availableNew.On},
                {KeyShort.CurS3,     availableNew.On},
                {KeyShort.LastS1,    availableNew.On},
                {KeyShort.LastS2,    availableNew.On},
                {KeyShort.LastS3,    availableNew.On},
                {KeyShort.BestS1,    availableNew.On},
                {KeyShort.BestS2,    availableNew.On},
                {KeyShort.BestS3,    availableNew.On},
                {KeyShort.PBS1,      availableNew.On},
                {KeyShort.PBS2,      availableNew.On},
                {KeyShort.PBS3,      availableNew.On},
                {KeyShort.RaceTime,  availableNew.On},
                {KeyShort.SysTime,   availableNew.On},
                {KeyShort.Unit_Temp, availableNew.On},
                {KeyShort.Unit_SPD,  availableNew.On},
                {KeyShort.Car,       availableNew.On},
                {KeyShort.Name,      availableNew.On},
                {KeyShort.Track,     availableNew.On},
                {KeyShort.LpsOnTrk,  availableNew.On},
                {KeyShort.LpsInGame, availableNew.On},
                {KeyShort.WaterTemp,     availableNew.On},
                {KeyShort.Throttle_Bar,     availableNew.On},
                {KeyShort.Brake_Bar,        availableNew.On},
                {KeyShort.Clutch_Bar,       availableNew.On},
                {KeyShort.Steering_D_Bar,   availableNew.On},
            };

            return _Available;
        }

        /// <summary>
        /// The initializer is empty, so the returned table has a Count of zero and no LED_EventNew
        /// lookup finds a key.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            Dictionary<LED_EventNew, availableNew> _Available = new Dictionary<LED_EventNew, availableNew>
            {
            };

            return _Available;

        }
        
        /// <summary>
        /// Also empty: no FIA_Flags value is listed, so every lookup in the returned table misses.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            Dictionary<FIA_Flags, availableNew> _Available = new Dictionary<FIA_Flags, availableNew>
            {
            };
            return _Available;
        }



    }

}
