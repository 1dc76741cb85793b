/*
 * Declares which display data keys, LED events and FIA flags this simulator can supply, through
 * three static factories. Each factory maps an item to an availableNew state. Every call builds a
 * new dictionary, so a caller can edit its copy without changing what later calls return. The
 * class keeps no shared state and needs no setup or call order. Almost every data key is marked
 * On. Only FlTargDelt and FlTargD_D_Bar are marked SessionDepending.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;
namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields, so its methods are static factories that can be called in any order.
    /// </summary>
    public static class AMS_Available
    {
        /// <summary>
        /// Returns the data keys available for this simulator. It has 91 entries, 89 of them On and
        /// 2 SessionDepending. A KeyShort value that is not listed is absent from the result rather
        /// than marked off. Reading an absent key with the indexer throws KeyNotFoundException,
        /// while TryGetValue returns false.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add once for each pair. If the same KeyShort is
            // listed twice, ArgumentException is thrown every time this method runs, not at
            // compile time, so keep each key unique when editing the list. The order of the
            // entries has no effect on lookups.
            return new Dictionary<KeyShort, availableNew>()
            {
                { KeyShort.SPD, availableNew.On},    
                { KeyShort.Gear, availableNew.On},       
                { KeyShort.RPM, availableNew.On},
                { KeyShort.Pos, availableNew.On },     
                { KeyShort.Sect, availableNew.On },    
                { KeyShort.Laps, availableNew.On },    
                { KeyShort.RPM_Bar, availableNew.On}, 
                { KeyShort.Fuel, availableNew.On }, 
                { KeyShort.FlConsAVG, availableNew.On },  
                { KeyShort.FlLpsLeft, availableNew.On },  
                { KeyShort.FlLpsDelt, availableNew.On },    
                { KeyShort.FlLpsD_D_Bar, availableNew.On }, 
                { KeyShort.DffLast, availableNew.On },   
                { KeyShort.DffBest, availableNew.On }, 
                { KeyShort.DffPB, availableNew.On }, 
                { KeyShort.RTDLead, availableNew.On },  
                { KeyShort.RTDAhead, availableNew.On }, 
                { KeyShort.RTDBehind, availableNew.On},  
                { KeyShort.RTDPlayer, availableNew.On},  
                { KeyShort.DffBest_D_Bar, availableNew.On },
                { KeyShort.DffPB_D_Bar, availableNew.On },  
                { KeyShort.DffSB, availableNew.On },  
                { KeyShort.DffSB_D_Bar, availableNew.On },    
                { KeyShort.CurLpt, availableNew.On },   
                { KeyShort.LastLpt, availableNew.On },   
                { KeyShort.BestLpt, availableNew.On },  
                { KeyShort.SBlpt, availableNew.On},     
                { KeyShort.PBlpt, availableNew.On },
                { KeyShort.CurS1, availableNew.On },    
                { KeyShort.CurS2, availableNew.On },    
                { KeyShort.CurS3, availableNew.On },   
                { KeyShort.LastS1, availableNew.On },   
                { KeyShort.LastS2, availableNew.On },   
                { KeyShort.LastS3, availableNew.On },   
                { KeyShort.BestS1, availableNew.On },   
                { KeyShort.BestS2, availableNew.On },   
                { KeyShort.BestS3, availableNew.On },    
                { KeyShort.SBS1, availableNew.On },    
                { KeyShort.SBS2, availableNew.On },    
                { KeyShort.SBS3, availableNew.On },    
                { KeyShort.PBS1, availableNew.On },    
                { KeyShort.PBS2, availableNew.On },     
                { KeyShort.PBS3, availableNew.On },
                { KeyShort.RaceTime, availableNew.On }, 
                { KeyShort.Elapsedtime, availableNew.On },   
                { KeyShort.TimeLeft, availableNew.On },  
                { KeyShort.SysTime, availableNew.On },   
                { KeyShort.Unit_Temp, availableNew.On },   
                { KeyShort.Unit_SPD, availableNew.On },     
                { KeyShort.Session, availableNew.On },  
                { KeyShort.Track, availableNew.On },   
                { KeyShort.Car, availableNew.On },   
                { KeyShort.Name , availableNew.On},  
                { KeyShort.CarClass, availableNew.On },   
                { KeyShort.LpsOnTrk, availableNew.On},    
                { KeyShort.LpsInGame, availableNew.On}, 
                { KeyShort.Wear_FL, availableNew.On },  
                { KeyShort.Wear_FR, availableNew.On },  
                { KeyShort.Wear_RL, availableNew.On },   
                { KeyShort.Wear_RR, availableNew.On },     
                { KeyShort.Wear_FL_Bar, availableNew.On },  
                { KeyShort.Wear_FR_Bar, availableNew.On },  
                { KeyShort.Wear_RL_Bar, availableNew.On },   
                { KeyShort.Wear_RR_Bar, availableNew.On },    
                { KeyShort.FLTyretemp, availableNew.On },   
                { KeyShort.FRTyretemp, availableNew.On },  
                { KeyShort.RLTyretemp, availableNew.On },   
                { KeyShort.RRTyretemp, availableNew.On },    
                { KeyShort.FL_TyreTemp_Outside, availableNew.On },  
                { KeyShort.FR_TyreTemp_Outside, availableNew.On },   
                { KeyShort.RL_TyreTemp_Outside, availableNew.On },   
                { KeyShort.RR_TyreTemp_Outside, availableNew.On },    
                { KeyShort.FL_TyreTemp_Inside, availableNew.On },   
                { KeyShort.FR_TyreTemp_Inside, availableNew.On },  
                { KeyShort.RL_TyreTemp_Inside, availableNew.On },  
                { KeyShort.RR_TyreTemp_Inside, availableNew.On },    
                { KeyShort.FLBrakeTemp, availableNew.On },   
                { KeyShort.FRBrakeTemp, availableNew.On },  
                { KeyShort.RLBrakeTemp, availableNew.On }, 
                { KeyShort.RRBrakeTemp, availableNew.On },     
                { KeyShort.WaterTemp, availableNew.On },  
                { KeyShort.OilTemp, availableNew.On },  
                { KeyShort.FLTyrePress, availableNew.On },  
                { KeyShort.FRTyrePress, availableNew.On },  
                { KeyShort.RLTyrePress, availableNew.On },  
                { KeyShort.RRTyrePress, availableNew.On },      
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },   
                { KeyShort.Clutch_Bar, availableNew.On },   
                { KeyShort.Steering_D_Bar, availableNew.On }, 
                { KeyShort.FlTargDelt, availableNew.SessionDepending},
                { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending},
            };
        }

        /// <summary>
        /// Returns the six LED events this simulator reports, all marked On: Car_Left, Car_Right
        /// and one LockUp event for each of FL, FR, RL and RR.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Like the data map, this is a new instance on each call. A repeated LED_EventNew key
            // would make Add throw.
            return new Dictionary<LED_EventNew, availableNew>
            {
                {LED_EventNew.Car_Left, availableNew.On},
                {LED_EventNew.Car_Right, availableNew.On},
                {LED_EventNew.LockUp_FL,availableNew.On},
                {LED_EventNew.LockUp_FR,availableNew.On},
                {LED_EventNew.LockUp_RL,availableNew.On},
                {LED_EventNew.LockUp_RR,availableNew.On}
            };
        }
        /// <summary>
        /// Returns the three flags marked On: YellowFlag, SafetyCar and WhiteFlag. Any other
        /// FIA_Flags value is absent from the map.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A new dictionary is built on each call, so callers may add or remove flags locally
            // without changing the next result.
            return new Dictionary<FIA_Flags, availableNew>
            {
                {FIA_Flags.YellowFlag, availableNew.On},
                {FIA_Flags.SafetyCar, availableNew.On},
                {FIA_Flags.WhiteFlag, availableNew.On}
            };
        }
    }
}
