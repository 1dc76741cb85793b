/*
 * Supplies three fixed availability tables for F1_2020_Available: telemetry keys, LED events and
 * FIA flags, each mapped to an availableNew value. Every method builds and returns a new
 * dictionary on each call, so no state is shared between calls and the order of calls does not
 * matter. A caller that edits one returned dictionary leaves later results unchanged.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class F1_2020_Available
    {
        /// <summary>
        /// Only the two DRS keys are CarDepending, and every other listed key is On. Keys that are
        /// not listed are absent, so reading one with the indexer throws KeyNotFoundException,
        /// while TryGetValue returns false.
        /// </summary>
        public static Dictionary<Race_Hub_Scripts.Services.SimData.KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each entry, so listing the same key twice
            // would throw ArgumentException when this method runs, not when it compiles.
            return new Dictionary<Services.SimData.KeyShort, availableNew>()
            {
                { Services.SimData.KeyShort.OrigRevPercent, availableNew.On },
                { Services.SimData.KeyShort.SPD, availableNew.On },
                { Services.SimData.KeyShort.Gear, availableNew.On },
                { Services.SimData.KeyShort.RPM, availableNew.On },
                { Services.SimData.KeyShort.RPM_Bar, availableNew.On },
                { Services.SimData.KeyShort.SysTime, availableNew.On },
                { Services.SimData.KeyShort.Throttle_Bar, availableNew.On },
                { Services.SimData.KeyShort.Brake_Bar, availableNew.On },
                { Services.SimData.KeyShort.Clutch_Bar, availableNew.On },
                { Services.SimData.KeyShort.Steering_D_Bar, availableNew.On },
                { Services.SimData.KeyShort.DrsAllowed, availableNew.CarDepending },
                { Services.SimData.KeyShort.DRS, availableNew.CarDepending }
            };
        }

        /// <summary>
        /// This table follows the same pattern as GetDataDictionary: the DRS_Allowed and DRS_Active
        /// events are CarDepending, and the other eight events are On.
        /// </summary>
        public static Dictionary<Race_Hub_Scripts.Services.SimData.LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<Services.SimData.LED_EventNew, availableNew>()
            {
                { Services.SimData.LED_EventNew.OSP, availableNew.On },
                { Services.SimData.LED_EventNew.PitLimiter, availableNew.On },
                { Services.SimData.LED_EventNew.LockUp_FL, availableNew.On },
                { Services.SimData.LED_EventNew.LockUp_FR, availableNew.On },
                { Services.SimData.LED_EventNew.LockUp_RL, availableNew.On },
                { Services.SimData.LED_EventNew.LockUp_RR, availableNew.On },
                { Services.SimData.LED_EventNew.DRS_Allowed, availableNew.CarDepending },
                { Services.SimData.LED_EventNew.DRS_Active, availableNew.CarDepending },
                { Services.SimData.LED_EventNew.Car_Left, availableNew.On },
                { Services.SimData.LED_EventNew.Car_Right, availableNew.On }
            };
        }

        /// <summary>
        /// All nine listed flags are On, and no flag in this table is CarDepending.
        /// </summary>
        public static Dictionary<Race_Hub_Scripts.Services.SimData.FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<Services.SimData.FIA_Flags, availableNew>()
            {
                { Services.SimData.FIA_Flags.GreenFlag, availableNew.On },
                { Services.SimData.FIA_Flags.BlackFlag, availableNew.On },
                { Services.SimData.FIA_Flags.BlueFlag, availableNew.On },
                { Services.SimData.FIA_Flags.YellowFlag, availableNew.On },
                { Services.SimData.FIA_Flags.DoubleYellow, availableNew.On },
                { Services.SimData.FIA_Flags.SafetyCar, availableNew.On },
                { Services.SimData.FIA_Flags.VSC, availableNew.On },
                { Services.SimData.FIA_Flags.WhiteFlag, availableNew.On },
                { Services.SimData.FIA_Flags.ChequeredFlag, availableNew.On }
            };
        }
    }
}
