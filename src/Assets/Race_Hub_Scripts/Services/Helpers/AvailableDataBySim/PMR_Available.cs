/*
 * Builds lookup tables that give each telemetry data key, LED event and flag an availableNew state
 * for this sim. Each method returns a newly built Dictionary, so a caller can change its copy
 * without affecting later calls or other callers. The static using of availableNew lets the bare
 * names On, SessionDepending, TrackDepending and CarDepending refer to that type's members. The
 * three methods share no state and can be called in any order.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields, and every table is rebuilt from literals on each call. Repeated calls
    /// therefore allocate a new dictionary each time, and any caching is left to the caller.
    /// </summary>
    public static class PMR_Available
    {
        /// <summary>
        /// Keys not listed here are simply absent. A lookup through the indexer throws
        /// KeyNotFoundException, while TryGetValue returns false, so callers must decide what a
        /// missing key means.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so listing the same key twice
            // would throw ArgumentException when this method runs, not at compile time. Entries
            // are grouped by state: On items first, then SessionDepending, TrackDepending and
            // CarDepending. For example, the sector 1 timings CurS1, LastS1 and BestS1 are On,
            // while the matching sector 2 and 3 keys are TrackDepending and ClassBestS1 is
            // SessionDepending. The first entry spells out availableNew.On, but the bare On used
            // elsewhere is the same value.
            return new Dictionary<KeyShort, availableNew>
            {
                { KeyShort.OrigRevPercent, availableNew.On},
                { KeyShort.SPD, On },
                { KeyShort.Gear, On },
                { KeyShort.RPM, On },
                { KeyShort.Pos, On },
                { KeyShort.Sect, On },
                { KeyShort.Laps, On },
                { KeyShort.RPM_Bar, On },
                { KeyShort.Fuel, On },
                { KeyShort.FlConsAVG, On },
                { KeyShort.FlLpsLeft, On },
                { KeyShort.FlLpsDelt, On },
                { KeyShort.Fuel_Bar, On },
                { KeyShort.FlLpsD_D_Bar, On },
                { KeyShort.DffLast, On },
                { KeyShort.DffBest, On },
                { KeyShort.DffPB, On },
                { KeyShort.RTDLead, On },
                { KeyShort.RTDAhead, On },
                { KeyShort.RTDBehind, On },
                { KeyShort.RTDPlayer, On },
                { KeyShort.DffBest_D_Bar, On },
                { KeyShort.DffPB_D_Bar, On },
                { KeyShort.DffSB, On },
                { KeyShort.DffSB_D_Bar, On },
                { KeyShort.CurLpt, On },
                { KeyShort.LastLpt, On },
                { KeyShort.BestLpt, On },
                { KeyShort.SBlpt, On },
                { KeyShort.PBlpt, On },
                { KeyShort.CurS1, On },
                { KeyShort.LastS1, On },
                { KeyShort.BestS1, On },
                { KeyShort.SBS1, On },
                { KeyShort.PBS1, On },
                { KeyShort.RaceTime, On },
                { KeyShort.SysTime, On },
                { KeyShort.Unit_Temp, On },
                { KeyShort.Unit_SPD, On },
                { KeyShort.Unit_Press, On },
                { KeyShort.Unit_Fuel, On },
                { KeyShort.Session, On },
                { KeyShort.Track, On },
                { KeyShort.Car, On },
                { KeyShort.Name, On },
                { KeyShort.CarClass, On },
                { KeyShort.LpsOnTrk, On },
                { KeyShort.LpsInGame, On },
                { KeyShort.FLTyretemp, On },
                { KeyShort.FRTyretemp, On },
                { KeyShort.RLTyretemp, On },
                { KeyShort.RRTyretemp, On },
                { KeyShort.FLBrakeTemp, On },
                { KeyShort.FRBrakeTemp, On },
                { KeyShort.RLBrakeTemp, On },
                { KeyShort.RRBrakeTemp, On },
                { KeyShort.WaterTemp, On },
                { KeyShort.OilTemp, On },
                { KeyShort.AirTemp, On },
                { KeyShort.TrackTemp, On },
                { KeyShort.FLTyrePress, On },
                { KeyShort.FRTyrePress, On },
                { KeyShort.RLTyrePress, On },
                { KeyShort.RRTyrePress, On },
                { KeyShort.Throttle_Bar, On },
                { KeyShort.Brake_Bar, On },
                { KeyShort.Clutch_Bar, On },
                { KeyShort.Steering_D_Bar, On },
                { KeyShort.InvalidLastLap, On },

                { KeyShort.FlTargDelt, SessionDepending },
                { KeyShort.FlTargD_D_Bar, SessionDepending },
                { KeyShort.ClassPos, SessionDepending },
                { KeyShort.DeltaClassBest, SessionDepending },
                { KeyShort.ClassBestLaptime, SessionDepending },
                { KeyShort.ClassRTDLead, SessionDepending },
                { KeyShort.ClassRTDAhead, SessionDepending },
                { KeyShort.ClassRTDBehind, SessionDepending },
                { KeyShort.ClassBestS1, SessionDepending },

                { KeyShort.CurS2, TrackDepending },
                { KeyShort.LastS2, TrackDepending },
                { KeyShort.BestS2, TrackDepending },
                { KeyShort.ClassBestS2, TrackDepending },
                { KeyShort.SBS2, TrackDepending },
                { KeyShort.PBS2, TrackDepending },
                { KeyShort.CurS3, TrackDepending },
                { KeyShort.LastS3, TrackDepending },
                { KeyShort.BestS3, TrackDepending },
                { KeyShort.ClassBestS3, TrackDepending },
                { KeyShort.SBS3, TrackDepending },
                { KeyShort.PBS3, TrackDepending },

                { KeyShort.OilPress, CarDepending},
                { KeyShort.Bat_Lvl, CarDepending},
                { KeyShort.Bat_Lvl_Bar, CarDepending},
                { KeyShort.E_DeployMode, CarDepending },
                { KeyShort.E_HarvestMode, CarDepending}
            };
        }

        /// <summary>
        /// Every LED event listed here is marked On. Values of LED_EventNew missing from this table
        /// have no entry at all rather than an explicit state.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The same duplicate-key rule applies here: a repeated LED_EventNew entry would make
            // Add throw when the method is called.
            return new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.OSP, availableNew.On },
                { LED_EventNew.PitLimiter, On },
                { LED_EventNew.ABS_Active, On },
                { LED_EventNew.TC_Active, On },
                { LED_EventNew.LockUp_FL, On },
                { LED_EventNew.LockUp_FR, On },
                { LED_EventNew.LockUp_RL, On },
                { LED_EventNew.LockUp_RR, On },
                { LED_EventNew.Car_Left, On },
                { LED_EventNew.Car_Right, On },
            };
        }

        /// <summary>
        /// Three flags are listed, all marked On. Any other FIA_Flags value is absent from the
        /// returned table, so indexer lookups for it throw.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // A new dictionary is returned on each call, as with the other two tables, so callers
            // cannot affect one another through it.
            return new Dictionary<FIA_Flags, availableNew>
            {
                { FIA_Flags.YellowFlag, On },
                { FIA_Flags.BlueFlag, On },
                { FIA_Flags.WhiteFlag, On }
            };
        }
    }
}
