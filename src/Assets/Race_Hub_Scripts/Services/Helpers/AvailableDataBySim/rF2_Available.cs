/*
 * Builds lookup tables that say, for each rF2 telemetry value, LED event and flag, whether it is
 * available: plainly On, or only depending on the session or the car. Each of the three static
 * methods builds and returns a new dictionary on every call, so calls share no state and a caller
 * can change its own copy without affecting others. No call order is needed. The static imports of
 * availableNew and KeyShort let entries be written as bare names such as On or SPD, and
 * availableNew.On and On are the same value.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using System.Numerics;
using static Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects.availableNew;
using Assets.Race_Hub_Scripts.Services.SimData;
using static Assets.Race_Hub_Scripts.Services.SimData.KeyShort;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Holds no fields, so every result comes from the literals written inside its methods.
    /// </summary>
    public static class rF2_Available 
    {
        /// <summary>
        /// A key not listed here is simply absent from the result, so reading it with the indexer
        /// throws KeyNotFoundException, while TryGetValue returns false. The last eleven entries,
        /// FlTargDelt through ClassBestS3, are SessionDepending, and every entry before them is On.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so a key listed twice still
            // compiles but throws ArgumentException each time this method runs. Check that a key
            // is not already present before adding a new line.
            return new Dictionary<KeyShort, availableNew>  ()
            {
                {SPD, availableNew.On },
                {Gear , availableNew.On },
                {RPM, availableNew.On},
                {Pos, availableNew.On},
                {Sect, availableNew.On },
                {Laps, availableNew.On},
                {ABS, On },
                {BBias, On },
                {TC , On },
                {StbltyAss, On },
                {RPM_Bar, On },
                {Fuel, On},
                {FlConsAVG, On },
                {FlLpsLeft, On },
                {FlLpsDelt, On },
                {Fuel_Bar, On },
                {FlLpsD_D_Bar, On },
                {DffLast, On },
                {DffBest, On },
                {DffPB, On},
                {RTDLead, On },
                {RTDAhead, On },
                {RTDBehind , On },
                {RTDPlayer, On },
                {DffBest_D_Bar, On },
                {DffPB_D_Bar, On },
                {DffSB, On },
                {DffSB_D_Bar, On },
                { CurLpt, On },
                { LastLpt , On },
                {BestLpt , On },
                {SBlpt , On },
                {PBlpt, On },
                {CurS1, On },
                {CurS2 , On },
                {CurS3 , On},
                {LastS1 , On },
                {LastS2 , On },
                {LastS3 , On },
                {BestS1 , On },
                {BestS2 , On },
                {BestS3 , On },
                {SBS1 , On},
                {SBS2 , On},
                {SBS3, On },
                {PBS1 , On},
                {PBS2 , On},
                {PBS3 , On},
                {RaceTime , On},
                {Elapsedtime , On},
                {TimeLeft , On},
                {SysTime, On },
                {Unit_Temp , On},
                {Unit_SPD , On},
                {Car , On },
                {Name , On },
                {CarClass , On },
                {Session , On },
                {Track , On },
                {LpsOnTrk , On },
                {LpsInGame , On},
                {Compound , On},
                {Wear_FL, On },
                {Wear_FR, On },
                {Wear_RL, On },
                {Wear_RR, On },
                {Wear_FL_Bar, On},
                {Wear_FR_Bar, On},
                {Wear_RL_Bar, On},
                {Wear_RR_Bar, On},
                {FLTyretemp , On},
                {FRTyretemp , On},
                {RLTyretemp , On},
                {RRTyretemp , On},
                {FL_TyreTemp_Outside , On},
                {FR_TyreTemp_Outside , On},
                {RL_TyreTemp_Outside , On},
                {RR_TyreTemp_Outside , On},
                {FL_TyreTemp_Inside , On},
                {FR_TyreTemp_Inside , On},
                {RL_TyreTemp_Inside , On},
                {RR_TyreTemp_Inside , On},
                {FLBrakeTemp , On},
                {FRBrakeTemp , On},
                {RLBrakeTemp , On},
                {RRBrakeTemp , On},
                {WaterTemp , On},
                {OilTemp , On},
                {FLTyrePress , On},
                {FRTyrePress, On},
                {RLTyrePress , On},
                {RRTyrePress , On},
                {Throttle_Bar , On},
                {Brake_Bar , On},
                {Clutch_Bar , On},
                {Steering_D_Bar , On},
                {FlTargDelt , SessionDepending},
                {FlTargD_D_Bar , SessionDepending},
                {ClassPos , SessionDepending},
                {DeltaClassBest , SessionDepending},
                {ClassBestLaptime , SessionDepending},
                {ClassRTDLead , SessionDepending},
                {ClassRTDAhead , SessionDepending},
                {ClassRTDBehind , SessionDepending},
                {ClassBestS1 , SessionDepending},
                {ClassBestS2 , SessionDepending},
                {ClassBestS3 , SessionDepending},
            };
        }

        /// <summary>
        /// Seven LED events are On, and only the two DRS events are CarDepending. As with the data
        /// table, an event left out is missing from the dictionary rather than mapped to an off
        /// value.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // The qualified availableNew.On and the bare CarDepending both resolve to members of
            // the same enum through the static import, so either form can be used when adding
            // entries.
            return new Dictionary<LED_EventNew, availableNew>  ()
            {
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.Car_Left, availableNew.On },
                { LED_EventNew.Car_Right, availableNew.On },
                { LED_EventNew.DRS_Allowed , CarDepending },
                { LED_EventNew.DRS_Active , CarDepending }
            };
        }

        /// <summary>
        /// All five listed flags are On. Any other FIA_Flags member is not present in the result,
        /// so callers need TryGetValue or ContainsKey to tell an unlisted flag from a listed one.
        /// </summary>
        public static  Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
        // This is also a fresh instance per call built with Add, so a duplicate flag key would
        // throw ArgumentException at runtime, not at compile time.
        return new Dictionary<FIA_Flags, availableNew>  ()
        {
            { FIA_Flags.BlueFlag, On },
            {FIA_Flags.YellowFlag, On },
            {FIA_Flags.SafetyCar, On },
            {FIA_Flags.WhiteFlag, On },
            {FIA_Flags.GreenFlag, On}
        };
        }
    }
}
