/*
 * Builds fresh lookup tables marking which KeyShort data values, LED_EventNew events and FIA_Flags
 * entries this source supplies. Only nine data keys are listed, with no lap, sector or position
 * keys. The four LockUp LEDs are On, and the flag table is empty.
 */
using System.Collections.Generic;

using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class Grid2_Available
    {
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Index-initializer syntax assigns through the indexer, so a key written twice keeps
            // its last value instead of throwing. A key left out is absent rather than given any
            // availableNew value.
            var aDic = new Dictionary<KeyShort, availableNew>()
            {
                [KeyShort.SPD] = availableNew.On,
                [KeyShort.Gear] = availableNew.On,
                [KeyShort.RPM] = availableNew.On,
                [KeyShort.RPM_Bar] = availableNew.On,
                [KeyShort.SysTime] = availableNew.On,
                [KeyShort.Throttle_Bar] = availableNew.On,
                [KeyShort.Brake_Bar] = availableNew.On,
                [KeyShort.Clutch_Bar] = availableNew.On,
                [KeyShort.Steering_D_Bar] = availableNew.On,
            };
            return aDic;
        }
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary() => new Dictionary<LED_EventNew, availableNew>()
        {
            [LED_EventNew.LockUp_FL] = availableNew.On,
            [LED_EventNew.LockUp_FR] = availableNew.On,
            [LED_EventNew.LockUp_RL] = availableNew.On,
            [LED_EventNew.LockUp_RR] = availableNew.On,
        };
        /// <summary>
        /// Always empty, so every FIA_Flags lookup misses.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>()
        {
        };
    }
}
