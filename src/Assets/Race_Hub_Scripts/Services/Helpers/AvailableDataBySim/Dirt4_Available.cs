/*
 * Supplies the same three availability maps for a second simulator, each built new on every call,
 * but with far fewer entries. It lists nine data keys, the four lock-up LED events and no flags,
 * and marks every entry On.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class Dirt4_Available
    {
        /// <summary>
        /// Lists nine keys. Lap, fuel, tyre, session and timing keys are left out, so lookups for
        /// them behave as for any missing key.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            return new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.SPD, availableNew.On },        
                { KeyShort.Gear, availableNew.On },       
                { KeyShort.RPM, availableNew.On },     
                { KeyShort.RPM_Bar, availableNew.On }, 
                { KeyShort.SysTime, availableNew.On },  
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },   
                { KeyShort.Clutch_Bar, availableNew.On },   
                { KeyShort.Steering_D_Bar, availableNew.On }  
            };
        }

        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>
            {
                {LED_EventNew.LockUp_FL,availableNew.On},
                {LED_EventNew.LockUp_FR,availableNew.On},
                {LED_EventNew.LockUp_RL,availableNew.On},
                {LED_EventNew.LockUp_RR,availableNew.On}
            };
        }
        /// <summary>
        /// Returns an empty dictionary that is not null, so it can be enumerated safely and Count
        /// is zero. Indexer lookups on it would throw.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>
            {

            };
        }
    }
}
