/*
 * Builds three lookup tables that map KeyShort data values, LED_EventNew events and FIA_Flags to
 * an availableNew state (On, SessionDepending or CarDepending). The three static methods are
 * independent of each other. None of them shares state or needs to be called in any order. Each
 * call constructs and returns a fresh Dictionary, so a caller that edits its copy does not change
 * what later calls return. A key left out of a table has no entry at all, which a caller must
 * handle separately from an explicit state; an indexer lookup on a missing key throws
 * KeyNotFoundException, while TryGetValue returns false.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Collections.Generic;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields, so every result comes only from the literal initialisers below. Changing
    /// what is reported as available means editing those entries.
    /// </summary>
    public static class LMU_Available
    {
        /// <summary>
        /// Returns data-value availability in two groups: entries marked On, then entries marked
        /// SessionDepending. The SessionDepending group holds the two fuel-target items and every
        /// Class-prefixed value. The regions only organise the source; the dictionary keeps no
        /// grouping and is looked up by key alone.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initialiser calls Add for every entry, so listing the same KeyShort
            // twice compiles but throws ArgumentException when this method runs. Check for an
            // existing key before adding a new line. With 96 entries in the Clear region and 11 in
            // the Depending region, the returned dictionary holds 107 keys.
            return new Dictionary<KeyShort, availableNew>()
            {
                #region Clear

                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Pos, availableNew.On },
                { KeyShort.Sect, availableNew.On },
                { KeyShort.Laps, availableNew.On },
                { KeyShort.ABS, availableNew.On },
                { KeyShort.BBias, availableNew.On },
                { KeyShort.TC, availableNew.On },
                { KeyShort.StbltyAss, availableNew.On },
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.Fuel, availableNew.On },
                { KeyShort.FlConsAVG, availableNew.On },
                { KeyShort.FlLpsLeft, availableNew.On },
                { KeyShort.FlLpsDelt, availableNew.On },
                { KeyShort.Fuel_Bar, availableNew.On },
                { KeyShort.FlLpsD_D_Bar, availableNew.On },
                { KeyShort.DffLast, availableNew.On },
                { KeyShort.DffBest, availableNew.On },
                { KeyShort.DffPB, availableNew.On },
                { KeyShort.RTDLead, availableNew.On },
                { KeyShort.RTDAhead, availableNew.On },
                { KeyShort.RTDBehind, availableNew.On },
                { KeyShort.RTDPlayer, availableNew.On },
                { KeyShort.DffBest_D_Bar, availableNew.On },
                { KeyShort.DffPB_D_Bar, availableNew.On },
                { KeyShort.DffSB, availableNew.On },
                { KeyShort.DffSB_D_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.BestLpt, availableNew.On },
                { KeyShort.SBlpt, availableNew.On },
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
                { KeyShort.Car, availableNew.On },
                { KeyShort.Name, availableNew.On },
                { KeyShort.CarClass, availableNew.On },
                { KeyShort.Session, availableNew.On },
                { KeyShort.Track, availableNew.On },
                { KeyShort.LpsOnTrk, availableNew.On },
                { KeyShort.LpsInGame, availableNew.On },
                { KeyShort.Compound, availableNew.On },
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
                #endregion

                #region Depending
                { KeyShort.FlTargDelt, availableNew.SessionDepending },
                { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending },
                { KeyShort.ClassPos, availableNew.SessionDepending },
                { KeyShort.DeltaClassBest, availableNew.SessionDepending },
                { KeyShort.ClassBestLaptime, availableNew.SessionDepending },
                { KeyShort.ClassRTDLead, availableNew.SessionDepending },
                { KeyShort.ClassRTDAhead, availableNew.SessionDepending },
                { KeyShort.ClassRTDBehind, availableNew.SessionDepending },
                { KeyShort.ClassBestS1, availableNew.SessionDepending },
                { KeyShort.ClassBestS2, availableNew.SessionDepending },
                { KeyShort.ClassBestS3, availableNew.SessionDepending }
                #endregion
            };
        }

        /// <summary>
        /// Returns LED event availability. Seven events are marked On, while DRS_Allowed and
        /// DRS_Active are marked CarDepending instead of On.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The trailing comma after the last entry is legal in a C# collection initialiser, so
            // new events can be appended without touching existing lines. A repeated LED_EventNew
            // key would still throw ArgumentException at runtime, as in the data table.
            return new Dictionary<LED_EventNew, availableNew>()
            {
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.Car_Left, availableNew.On },
                { LED_EventNew.Car_Right, availableNew.On },
                { LED_EventNew.DRS_Allowed, availableNew.CarDepending },
                { LED_EventNew.DRS_Active,  availableNew.CarDepending },
            };
        }

        /// <summary>
        /// Returns flag availability with all five listed FIA_Flags marked On; none uses a
        /// conditional state. Any FIA_Flags member not listed here gets no entry rather than an Off
        /// value.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // The dictionary uses the default equality comparer for its enum key, so lookups match
            // on the underlying enum value. An integer cast to FIA_Flags that is not one of the
            // five listed members finds no entry.
            return new Dictionary<FIA_Flags, availableNew>()
            {
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.SafetyCar, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.GreenFlag, availableNew.On }
            };
        }
    }
}
