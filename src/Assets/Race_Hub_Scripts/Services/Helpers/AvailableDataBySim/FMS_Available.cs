/*
 * Builds three lookup tables, each mapping an enum key to an availableNew value: KeyShort data
 * fields, LED_EventNew events and FIA_Flags flags. Every listed entry is set to availableNew.On,
 * and the flag table is empty. Nothing is cached: each method builds a new Dictionary whenever it
 * is called, and no method reads another's result, so the call order does not matter. Of the three
 * classes in this folder, this one has the largest KeyShort table that includes the Wear_ keys.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// The class is stateless because it has no fields. Callers get their own dictionaries and can
    /// change them without affecting other callers or later calls.
    /// </summary>
    public static class FMS_Available
    {
        /// <summary>
        /// Returns 41 KeyShort entries, all set to On. These are the 33 keys of
        /// FMS_7_Available.GetDataDictionary in the same order, plus the four Wear_ keys and the
        /// four Wear_..._Bar keys for the suffixes FL, FR, RL and RR.
        /// </summary>
        public static Dictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetDataDictionary()
        {
            // The availableNew type is fully qualified because its namespace is not imported
            // above. The initializer adds pairs one by one through Add, so a duplicated key throws
            // ArgumentException at run time, not at compile time, when the next entry is inserted.
            var AvailableDataBySim = new Dictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
                { KeyShort.SPD, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Gear, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RPM, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Pos, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Laps, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RPM_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffLast, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffBest, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffPB, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffBest_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffPB_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Fuel_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CurLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LastLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.BestLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.PBlpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RaceTime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Elapsedtime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.SysTime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Unit_Temp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Unit_SPD, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Car, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CarClass, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LpsOnTrk, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LpsInGame, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.FLTyretemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.FRTyretemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RLTyretemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RRTyretemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_FL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_FR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_RL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_RR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_FL_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_FR_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_RL_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Wear_RR_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Throttle_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Brake_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Clutch_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Steering_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            // Only the 41 listed keys are present. Any other KeyShort value makes the indexer
            // throw KeyNotFoundException, so a reader of this table has to tell a missing key
            // apart from a present one, for example with TryGetValue.
            return AvailableDataBySim;
        }

        /// <summary>
        /// Returns the four LockUp_ events for the suffixes FL, FR, RL and RR, each set to On. This
        /// is the same table as in FMS_7_Available and GRID19_Available.
        /// </summary>
        public static Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetLEDDictionary()
        {
            // This initializer follows the same Add rule as the data table, so repeating one of
            // the four LockUp_ keys throws ArgumentException when the method runs.
            var AvailableLEDBySim = new Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
                { LED_EventNew.LockUp_FL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_FR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            // The dictionary returned is a new object on every call, so two calls never return the
            // same instance.
            return AvailableLEDBySim;
        }

        /// <summary>
        /// Returns a dictionary with no FIA_Flags entries, so Count is 0 and every flag lookup
        /// misses.
        /// </summary>
        public static Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetFlagDictionary()
        {
            // The empty braces still produce a real Dictionary instance, so callers can enumerate
            // it or call TryGetValue without a null check.
            var AvailableFlagBySim = new Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
            };

            // The empty table is new on every call, so anything a caller adds to it is gone on the
            // next call.
            return AvailableFlagBySim;
        }
    }
}
