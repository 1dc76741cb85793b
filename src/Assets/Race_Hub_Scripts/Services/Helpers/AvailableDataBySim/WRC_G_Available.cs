/*
 * Gives the same three availability tables as WRC_Available, with matching key sets. The data
 * table holds the same On entries, including four brake temperatures and the pedal and steering
 * bars; the LED table lists only per-wheel lock-ups; and the flag table is empty. Each method
 * builds a new dictionary on every call, so changes a caller makes to one result never reach
 * another.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    
    public static class WRC_G_Available
    {
        /// <summary>
        /// Generations: WRC+Rally1,2,3.
        /// </summary>
        public static Dictionary<KeyShort,availableNew > GetDataDictionary()=> new Dictionary<KeyShort,availableNew >
        {
            //Main Data        
            { KeyShort.SPD, availableNew.On }, //KpH
            { KeyShort.Gear,availableNew.On },
            { KeyShort.RPM,availableNew.On },
            { KeyShort.Laps,availableNew.On},

            //RPM Bar 
            {KeyShort.RPM_Bar,availableNew.On},

            //DFF
            { KeyShort.DffPB, availableNew.On },
            
            // DFF Round Total Delta 
            { KeyShort.DffBest_D_Bar, availableNew.On},
            { KeyShort.DffPB_D_Bar, availableNew.On },

            //Lpt
            { KeyShort.CurLpt, availableNew.On },
            { KeyShort.LastLpt, availableNew.On },
            { KeyShort.BestLpt, availableNew.On },
            { KeyShort.PBlpt, availableNew.On },

            
            //System Time
            { KeyShort.SysTime, availableNew.On },

            // Unit Things
            { KeyShort.Unit_Temp,availableNew.On},
            { KeyShort.Unit_SPD, availableNew.On },
            
            {KeyShort.CarClass, availableNew.On },
            {KeyShort.Session,availableNew.On },
            {KeyShort.Track,availableNew.On },

            //Opp - Lp
            {KeyShort.LpsOnTrk,availableNew.On },
            {KeyShort.LpsInGame,availableNew.On },
            
            {KeyShort.FLBrakeTemp,availableNew.On },
            {KeyShort.FRBrakeTemp,availableNew.On },
            {KeyShort.RLBrakeTemp,availableNew.On },
            {KeyShort.RRBrakeTemp,availableNew.On },
            { KeyShort.Throttle_Bar, availableNew.On },
            { KeyShort.Brake_Bar, availableNew.On },
            { KeyShort.Clutch_Bar, availableNew.On },
            { KeyShort.Steering_D_Bar, availableNew.On },
        };

        
        /// <summary>
        /// Lists the four per-wheel LockUp events, each On. A change here is not mirrored in
        /// WRC_Available, which builds its own copy of the same table.
        /// </summary>
        public static Dictionary<LED_EventNew,availableNew > GetLEDDictionary()=> new Dictionary<LED_EventNew,availableNew>
        {

            {LED_EventNew.LockUp_FL,availableNew.On},
            {LED_EventNew.LockUp_FR,availableNew.On},
            {LED_EventNew.LockUp_RL,availableNew.On},
            {LED_EventNew.LockUp_RR,availableNew.On}
            
        };

        /// <summary>
        /// No flag has an entry, but the method still returns a new empty dictionary on each call,
        /// never null.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>
        {
        };

    }
}
