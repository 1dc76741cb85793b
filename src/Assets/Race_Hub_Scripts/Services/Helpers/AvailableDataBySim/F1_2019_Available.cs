/*
 * Declares the data keys, LED events and FIA flags this sim provides, each tagged with an
 * availableNew state. Most entries are On, but the DRS-related entries in the data and LED tables
 * are CarDepending instead. Each call returns a newly built dictionary.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class F1_2019_Available
    {
        /// <summary>
        /// A narrower set than DR2_Available, with no lap, sector or session values, though it does
        /// include OrigRevPercent. Only DrsAllowed and DRS are CarDepending.
        /// </summary>
        public static Dictionary<KeyShort, availableNew>
            GetDataDictionary() =>
            new Dictionary<KeyShort, availableNew>
            {
                {KeyShort.OrigRevPercent, availableNew.On},
                {KeyShort.SPD, availableNew.On},
                {KeyShort.Gear, availableNew.On},
                {KeyShort.RPM, availableNew.On},
                {KeyShort.RPM_Bar, availableNew.On},

                {KeyShort.SysTime, availableNew.On},

                {KeyShort.Throttle_Bar, availableNew.On},
                {KeyShort.Brake_Bar, availableNew.On},
                {KeyShort.Clutch_Bar, availableNew.On},
                {KeyShort.Steering_D_Bar, availableNew.On},

                {KeyShort.DrsAllowed, availableNew.CarDepending},
                {KeyShort.DRS, availableNew.CarDepending},
            };

        /// <summary>
        /// Beyond the four lock-up events, lists OSP, the pit limiter, car-left and car-right
        /// events, and both DRS states as CarDepending.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew>
            GetLEDDictionary() =>
            new Dictionary<LED_EventNew, availableNew>
            {
                {LED_EventNew.OSP, availableNew.On},
                {LED_EventNew.PitLimiter, availableNew.On},
                {LED_EventNew.LockUp_FL, availableNew.On}, // LockUp Front Left
                {LED_EventNew.LockUp_FR, availableNew.On}, // LockUp Front Right
                {LED_EventNew.LockUp_RL, availableNew.On}, // LockUp Rear Left
                {LED_EventNew.LockUp_RR, availableNew.On}, // LockUp Rear Right
                {LED_EventNew.DRS_Allowed, availableNew.CarDepending},
                {LED_EventNew.DRS_Active, availableNew.CarDepending},
                {LED_EventNew.Car_Left, availableNew.On},
                {LED_EventNew.Car_Right, availableNew.On},
            };

        /// <summary>
        /// Every listed flag is On, and flags missing from this table have no entry.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>
        {
            {FIA_Flags.GreenFlag, availableNew.On},
            {FIA_Flags.BlackFlag, availableNew.On},
            {FIA_Flags.BlueFlag, availableNew.On},
            {FIA_Flags.YellowFlag, availableNew.On},
            {FIA_Flags.DoubleYellow, availableNew.On},
            {FIA_Flags.SafetyCar, availableNew.On},
            {FIA_Flags.VSC, availableNew.On},
            {FIA_Flags.WhiteFlag, availableNew.On},
            {FIA_Flags.ChequeredFlag, availableNew.On},
        };
    }
}
