/*
 * Builds three lookup tables, each mapping an enum key to an availableNew value: KeyShort data
 * fields, LED_EventNew events and FIA_Flags flags. Each table is built from scratch inside its own
 * method, every listed entry is set to On, and the flag table is empty. Its KeyShort set differs
 * most from the two FMS_ classes. It adds keys such as Sect, CurS1 through PBS3, Session, Track
 * and the four BrakeTemp keys. It drops Fuel_Bar, Car, CarClass and the Tyretemp and Wear_ keys.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// The class has no fields and no shared state, so the methods can be called in any order. A
    /// dictionary one caller changes is never seen by another.
    /// </summary>
    public static class GRID19_Available
    {
        /// <summary>
        /// Returns 45 KeyShort entries, all set to On. The list runs from SPD through PBlpt, then
        /// the twelve keys CurS1 through PBS3 (Cur, Last, Best and PB for S1, S2 and S3). It
        /// continues with the time and unit keys, Session, Track, the two Lps keys, the four
        /// BrakeTemp keys and the four input bars ending in Steering_D_Bar.
        /// </summary>
        public static Dictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetDataDictionary()
        {
            // The availableNew type needs its full namespace here because SimData.TemporaryObjects
            // is not imported. Because the collection initializer inserts each pair with Add,
            // adding a key that is already listed, such as a second CurS1, throws
            // ArgumentException when the method runs.
            var AvailableDataBySim = new Dictionary<KeyShort, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
                { KeyShort.SPD, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Gear, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RPM, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Pos, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Sect, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Laps, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RPM_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffLast, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffBest, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffPB, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffBest_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.DffPB_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CurLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LastLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.BestLpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.PBlpt, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CurS1, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CurS2, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.CurS3, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LastS1, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LastS2, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LastS3, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.BestS1, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.BestS2, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.BestS3, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.PBS1, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.PBS2, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.PBS3, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RaceTime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Elapsedtime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.SysTime, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Unit_Temp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Unit_SPD, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Session, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Track, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LpsOnTrk, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.LpsInGame, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.FLBrakeTemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.FRBrakeTemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RLBrakeTemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.RRBrakeTemp, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Throttle_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Brake_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Clutch_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { KeyShort.Steering_D_Bar, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            // Keys that are not listed, for example Fuel_Bar or FLTyretemp, are missing from this
            // dictionary. Reading one with the indexer throws KeyNotFoundException, while
            // TryGetValue returns false and leaves the default availableNew value in its out
            // parameter.
            return AvailableDataBySim;
        }

        /// <summary>
        /// Returns the four LockUp_ events for the suffixes FL, FR, RL and RR, each set to On. This
        /// is identical to the LED table in both FMS_ classes.
        /// </summary>
        public static Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetLEDDictionary()
        {
            // Each call makes a new dictionary, so changing a returned LED table does not affect
            // later calls.
            var AvailableLEDBySim = new Dictionary<LED_EventNew, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
                { LED_EventNew.LockUp_FL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_FR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RL, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
                { LED_EventNew.LockUp_RR, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew.On },
            };

            // Only these four LED_EventNew keys are present, and any other event misses on lookup.
            return AvailableLEDBySim;
        }

        /// <summary>
        /// Returns an empty FIA_Flags dictionary that is not null. Its Count is 0, so enumerating
        /// it yields nothing and every TryGetValue returns false.
        /// </summary>
        public static Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew> GetFlagDictionary()
        {
            // No pairs are listed between the braces, so the initializer adds nothing and the
            // result is a fresh, empty instance.
            var AvailableFlagBySim = new Dictionary<FIA_Flags, Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew>
            {
            };

            // A new empty dictionary is returned on each call, so flags a caller adds do not
            // persist into the next call.
            return AvailableFlagBySim;
        }
    }
}
