/*
 * Builds lookup tables that say which dashboard values, LED events and flags this sim supplies,
 * each entry mapping a key to an availableNew state. Three static factory methods each build a new
 * dictionary on every call, so a caller may add, remove or change entries without affecting what
 * the next call returns. No state is shared, and the methods may be called in any order. Within
 * these tables only On and SessionDepending appear, so a key is excluded only by being absent.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    
    /// <summary>
    /// Holds no fields, so a caller can change a table only through its own copy, never through a
    /// shared instance.
    /// </summary>
    public static class WF_2_Available
    {
        /// <summary>
        /// Lists live car and session readings as On, and every delta, lap time and sector time
        /// entry as SessionDepending, which marks those timing values as tied to the session type
        /// rather than always present. The collection initializer calls Add for each pair, so
        /// repeating a KeyShort here would throw ArgumentException when the method runs, not at
        /// compile time. Throttle_Bar, Brake_Bar, Clutch_Bar and Steering_D_Bar sit under the Opp -
        /// Lp heading but are plain On entries like the readings above them.
        /// </summary>
        public static Dictionary<KeyShort,availableNew > GetDataDictionary()=> new Dictionary<KeyShort,availableNew >
            {
                //Bottom Left
                {KeyShort.Bat_Lvl,availableNew.On},//BatVal
                {KeyShort.Bat_Lvl_Bar,availableNew.On},

                //Main Data        
                { KeyShort.SPD, availableNew.On }, //KpH
                { KeyShort.Gear,availableNew.On },
                { KeyShort.RPM,availableNew.On },
                { KeyShort.Pos,availableNew.On}, 
                { KeyShort.Sect, availableNew.On},
                { KeyShort.Laps,availableNew.On},
                
                //RPM Bar 
                {KeyShort.RPM_Bar,availableNew.On},
                { KeyShort.ABS, availableNew.On },
                { KeyShort.TC, availableNew.On },
                { KeyShort.StbltyAss, availableNew.On },
                
                //Race Time
                { KeyShort.RaceTime, availableNew.On },
                { KeyShort.Elapsedtime, availableNew.On },
                { KeyShort.TimeLeft, availableNew.On },
                
                //System Time
                { KeyShort.SysTime, availableNew.On },

                // Unit Things
                { KeyShort.Unit_Temp,availableNew.On},
                { KeyShort.Unit_SPD, availableNew.On },

                { KeyShort.WaterTemp,availableNew.On },
                { KeyShort.OilPress,availableNew.On },

                {KeyShort.Session,availableNew.On },
                {KeyShort.Track,availableNew.On },
                {KeyShort.Car,availableNew.On },

                //Opp - Lp
                {KeyShort.LpsOnTrk,availableNew.On },
                {KeyShort.LpsInGame,availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Clutch_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On },
                
                //Dff
                { KeyShort.DffBest, availableNew.SessionDepending },
                { KeyShort.DffPB, availableNew.SessionDepending },
                
                { KeyShort.RTDLead, availableNew.SessionDepending },
                { KeyShort.RTDAhead, availableNew.SessionDepending },
                { KeyShort.RTDBehind, availableNew.SessionDepending },
                
                // DFF Round Total Delta 
                { KeyShort.DffBest_D_Bar, availableNew.SessionDepending},
                { KeyShort.DffPB_D_Bar, availableNew.SessionDepending },
                { KeyShort.DffSB, availableNew.SessionDepending },
                { KeyShort.DffSB_D_Bar, availableNew.SessionDepending },
                
                //Lpt
                { KeyShort.CurLpt, availableNew.SessionDepending },
                { KeyShort.LastLpt, availableNew.SessionDepending },
                { KeyShort.BestLpt, availableNew.SessionDepending },
                { KeyShort.SBlpt, availableNew.SessionDepending },
                { KeyShort.PBlpt, availableNew.SessionDepending },
 
                //Sctor ims1,is2,s3
                {KeyShort.CurS1,availableNew.SessionDepending},//ims1
                {KeyShort.CurS2,availableNew.SessionDepending},//is2
                {KeyShort.CurS3,availableNew.SessionDepending},//s3
                
                {KeyShort.LastS1,availableNew.SessionDepending},//ims1
                {KeyShort.LastS2,availableNew.SessionDepending},//is2
                {KeyShort.LastS3,availableNew.SessionDepending},//s3
                
                {KeyShort.BestS1,availableNew.SessionDepending},//ims1
                {KeyShort.BestS2,availableNew.SessionDepending},//is2
                {KeyShort.BestS3,availableNew.SessionDepending},//s3
                
                {KeyShort.SBS1,availableNew.SessionDepending},//ims1
                {KeyShort.SBS2,availableNew.SessionDepending},//is2
                {KeyShort.SBS3,availableNew.SessionDepending},//s3
                
                {KeyShort.PBS1,availableNew.SessionDepending},//ims1
                {KeyShort.PBS2,availableNew.SessionDepending},//is2
                {KeyShort.PBS3,availableNew.SessionDepending},//s3
            };

        
        
        
        
        /// <summary>
        /// Eight LED events, all On: OSP, the three assist events (ABS, TC, ESP) and one LockUp per
        /// wheel (FL, FR, RL, RR). An event not listed has no entry, so a lookup through the
        /// indexer would throw KeyNotFoundException, while TryGetValue would return false.
        /// </summary>
        public static Dictionary<LED_EventNew,availableNew > GetLEDDictionary()=> new Dictionary<LED_EventNew,availableNew>
        {
            {LED_EventNew.OSP,availableNew.On},
            {LED_EventNew.ABS_Active,availableNew.On},
            {LED_EventNew.TC_Active,availableNew.On},
            {LED_EventNew.ESP_Active,availableNew.On},
            {LED_EventNew.LockUp_FL,availableNew.On},
            {LED_EventNew.LockUp_FR,availableNew.On},
            {LED_EventNew.LockUp_RL,availableNew.On},
            {LED_EventNew.LockUp_RR,availableNew.On}
            
        };

        /// <summary>
        /// Only three flags are listed, each On; any other FIA_Flags value has no entry in the
        /// returned dictionary.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>
        {
            {FIA_Flags.GreenFlag,availableNew.On},
            {FIA_Flags.WhiteFlag,availableNew.On},
            {FIA_Flags.ChequeredFlag,availableNew.On}
            
        };

    }
}
