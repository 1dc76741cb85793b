/*
 * Builds three lookup tables, each mapping an enum key to an availableNew value: KeyShort data
 * fields, LED_EventNew events and FIA_Flags flags. Every entry that is listed is set to
 * availableNew.On, and the flag table has no entries at all. Each method allocates a fresh
 * Dictionary on every call and the class keeps no static state. The three methods therefore do not
 * depend on each other and may be called in any order or any number of times.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// The class is stateless because it has no fields, so nothing carries over between calls. A
    /// caller that edits a returned dictionary changes only that instance, never what later calls
    /// return.
    /// </summary>
    public static class FMS_7_Available
    {
        /// <summary>
        /// Returns 33 KeyShort entries, all set to On. They are the same 33 keys, in the same
        /// order, as FMS_Available.GetDataDictionary, which also has the eight Wear_ keys that this
        /// table omits.
        /// </summary>
        public static Dictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetDataDictionary()
        {
            // The value type is written with its full namespace because SimData.TemporaryObjects
            // is not among the using directives. The collection initializer calls Add once per
            // pair, so a key listed twice still compiles but throws ArgumentException as soon as
            // this method runs.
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
                { KeyShort.Throttle_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Brake_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Clutch_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Steering_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            // A KeyShort member missing from the list is absent, not mapped to some other
            // availableNew value. Reading it through the indexer throws KeyNotFoundException,
            // while TryGetValue and ContainsKey report false.
            return AvailableDataBySim;
        }

        /// <summary>
        /// Returns four entries, the LockUp_ events for the suffixes FL, FR, RL and RR, each set to
        /// On. All three classes in this folder return this same table.
        /// </summary>
        public static Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetLEDDictionary()
        {
            var AvailableLEDBySim = new Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
                { LED_EventNew.LockUp_FL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_FR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            return AvailableLEDBySim;
        }

        /// <summary>
        /// Returns an empty dictionary that is not null, because the initializer braces list no
        /// FIA_Flags pairs. Its Count is 0 and every lookup misses.
        /// </summary>
        public static Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetFlagDictionary()
        {
            var AvailableFlagBySim = new Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
            };

            // Each call returns a new empty instance, so a caller that adds flags to it does not
            // change what the next call returns.
            return AvailableFlagBySim;
        }
    }
}
