/*
 * Builds fixed availability tables for the pCARS simulator: each of the three static methods
 * allocates and returns a new dictionary that maps a display data key, an LED event or an FIA flag
 * to an availableNew status. The methods share no state and need no call order, because every call
 * builds its table from scratch out of literal entries. Most entries are marked On. In the data
 * table, the Kers, Push2Pass, E_Lap and Bat_Lvl keys are CarDepending, and the two FlTarg keys are
 * SessionDepending, so a caller can tell plain support from support tied to the car or the
 * session.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Static holder with no fields or instances, so the tables it returns can only change by
    /// editing the literal entries below.
    /// </summary>
    public static class pCARS_Available
    {
        /// <summary>
        /// A KeyShort that is not listed here is simply absent, and reading it with the Dictionary
        /// indexer throws KeyNotFoundException, so lookups for keys that may be missing should go
        /// through TryGetValue or ContainsKey. Bar and _D_Bar variants are separate keys with their
        /// own entries. For example, FlLpsDelt and FlLpsD_D_Bar each appear once, and listing only
        /// the plain key does not make its bar form available.
        /// </summary>
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // The collection initializer calls Add for each pair, so a key written twice compiles
            // but throws ArgumentException every time this method runs. Lookups do not depend on
            // the order of the entries, and the grouping below (timing, tyres, temperatures,
            // pressures, pedal bars, invalid-lap flags, then car- and session-dependent items)
            // only serves readability.
            var pCARSDictionary = new Dictionary<KeyShort, availableNew>
                {
                    { KeyShort.SPD, availableNew.On },
                    { KeyShort.Gear, availableNew.On },
                    { KeyShort.RPM, availableNew.On },
                    { KeyShort.Pos, availableNew.On },
                    { KeyShort.Sect, availableNew.On },
                    { KeyShort.Laps, availableNew.On },
                    { KeyShort.RPM_Bar, availableNew.On },
                    { KeyShort.Fuel, availableNew.On },
                    { KeyShort.FlConsAVG, availableNew.On },
                    { KeyShort.FlLpsLeft, availableNew.On },
                    { KeyShort.FlLpsDelt,  availableNew.On }, //fuel_delta
                    { KeyShort.Fuel_Bar,  availableNew.On },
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
                    { KeyShort.CurLpt, availableNew.On },               // Time of lap, gets set to 0 when lap is done
                    { KeyShort.LastLpt, availableNew.On },              // Time for last lap
                    { KeyShort.BestLpt, availableNew.On },
                    { KeyShort.SBlpt, availableNew.On },                // Session Best Laptime
                    { KeyShort.PBlpt, availableNew.On },
                    { KeyShort.CurS1, availableNew.On },                // Time for current sector1
                    { KeyShort.CurS2, availableNew.On },                // Time for current sector2
                    { KeyShort.CurS3, availableNew.On },                // Time for current sector3
                    { KeyShort.LastS1, availableNew.On },               // Time of last sector1
                    { KeyShort.LastS2, availableNew.On },               // Time of last sector2
                    { KeyShort.LastS3, availableNew.On },               // Time of last sector3
                    { KeyShort.BestS1, availableNew.On },               // Best sector1
                    { KeyShort.BestS2, availableNew.On },               // Best sector2
                    { KeyShort.BestS3, availableNew.On },               // Best sector3
                    { KeyShort.SBS1, availableNew.On },                 // Session Best sector1
                    { KeyShort.SBS2, availableNew.On },                 // Session Best sector2
                    { KeyShort.SBS3, availableNew.On },                 // Session Best sector3
                    { KeyShort.PBS1, availableNew.On },                 // PersonalBest sector1
                    { KeyShort.PBS2, availableNew.On },                 // PersonalBest sector2
                    { KeyShort.PBS3, availableNew.On },                 // PersonalBest sector3
                    { KeyShort.RaceTime, availableNew.On },             // Racetime of race session
                    { KeyShort.Elapsedtime, availableNew.On },          // Elapsed time of race session
                    { KeyShort.TimeLeft, availableNew.On },             // Time left of race session
                    { KeyShort.SysTime, availableNew.On },  		            // normal gametime
                    { KeyShort.Unit_Temp, availableNew.On },
                    { KeyShort.Unit_SPD, availableNew.On },
                    { KeyShort.Session, availableNew.On },
                    { KeyShort.Track, availableNew.On },
                    { KeyShort.Car, availableNew.On },
                    { KeyShort.Name, availableNew.On },
                    { KeyShort.CarClass, availableNew.On },
                    { KeyShort.LpsOnTrk, availableNew.On },			    // Total Laps on track
                    { KeyShort.LpsInGame, availableNew.On },		  // Laps driven
                    { KeyShort.Wear_FL, availableNew.On },		  	    // Tyrewear Front Left
                    { KeyShort.Wear_FR, availableNew.On },		  	    // Tyrewear Front Right
                    { KeyShort.Wear_RL, availableNew.On },		  	    // Tyrewear Rear Left
                    { KeyShort.Wear_RR, availableNew.On },		  	    // Tyrewear Rear Right
                    { KeyShort.Wear_FL_Bar, availableNew.On },	        // Tyrewear Front Left
                    { KeyShort.Wear_FR_Bar, availableNew.On },	        // Tyrewear Front Right
                    { KeyShort.Wear_RL_Bar, availableNew.On },	        // Tyrewear Rear Left
                    { KeyShort.Wear_RR_Bar, availableNew.On },	        // Tyrewear Rear Right
                    { KeyShort.FLTyretemp, availableNew.On },		        // Tyretemperature Front Left
                    { KeyShort.FRTyretemp, availableNew.On },		        // Tyretemperature Front Right
                    { KeyShort.RLTyretemp, availableNew.On },		        // Tyretemperature Rear Left
                    { KeyShort.RRTyretemp, availableNew.On },		        // Tyretemperature Rear Right
                    { KeyShort.FLBrakeTemp, availableNew.On },	        // Braketemperatur Front Left
                    { KeyShort.FRBrakeTemp, availableNew.On },	        // Braketemperatur Front Right
                    { KeyShort.RLBrakeTemp, availableNew.On },	        // Braketemperatur Rear Left
                    { KeyShort.RRBrakeTemp, availableNew.On },	        // Braketemperatur Rear Right
                    { KeyShort.WaterTemp, availableNew.On },			    // Watertemperatur
                    { KeyShort.OilTemp, availableNew.On },			      // Oiltemperature
                    { KeyShort.AirTemp, availableNew.On },			      // Airtemperature
                    { KeyShort.TrackTemp, availableNew.On },			    // Tracktemperature
                    { KeyShort.FLTyrePress, availableNew.On },		      // Tyrepressure Front Left
                    { KeyShort.FRTyrePress, availableNew.On },		      // Tyrepressure Front Right
                    { KeyShort.RLTyrePress, availableNew.On },		      // Tyrepressure Rear Left
                    { KeyShort.RRTyrePress, availableNew.On },		      // Tyrepressure Rear Right
                    { KeyShort.FuelPress, availableNew.On },		        // Fuelpressure
                    { KeyShort.OilPress, availableNew.On },			        // Oilpressure
                    { KeyShort.WaterPress, availableNew.On },		        // Waterpressure
                    { KeyShort.Throttle_Bar, availableNew.On },		      // Throttleposition
                    { KeyShort.Brake_Bar, availableNew.On },  	         // Brakeposition
                    { KeyShort.Clutch_Bar, availableNew.On },	  	      // Clutchposition
                    { KeyShort.Steering_D_Bar, availableNew.On },        // Steeringposition
                    { KeyShort.InvalidCurrentLap, availableNew.On },
                    { KeyShort.InvalidCurrentS1, availableNew.On },
                    { KeyShort.InvalidCurrentS2, availableNew.On },
                    { KeyShort.InvalidCurrentS3, availableNew.On },
                    { KeyShort.InvalidLastLap, availableNew.On },
                    { KeyShort.InvalidLastS1, availableNew.On },
                    { KeyShort.InvalidLastS2, availableNew.On },
                    { KeyShort.InvalidLastS3, availableNew.On },
                    { KeyShort.Kers, availableNew.CarDepending },
                    { KeyShort.Kers_Bar, availableNew.CarDepending },
                    { KeyShort.Push2Pass, availableNew.CarDepending },
                    { KeyShort.E_LapLeft, availableNew.CarDepending },
                    { KeyShort.E_LapUsed, availableNew.CarDepending },
                    { KeyShort.Bat_Lvl, availableNew.CarDepending },
                    { KeyShort.Bat_Lvl_Bar, availableNew.CarDepending },
                    { KeyShort.E_LapLeft_Bar, availableNew.CarDepending },
                    { KeyShort.E_LapUsed_Bar, availableNew.CarDepending },
                    { KeyShort.FlTargDelt, availableNew.SessionDepending },
                    { KeyShort.FlTargD_D_Bar, availableNew.SessionDepending }
                };

            // Each call hands back a newly built dictionary, so a caller that edits or adds
            // entries changes only its own copy, and later calls still get the full literal table.
            return pCARSDictionary;
        }

        /// <summary>
        /// Maps LED events to their availability for this simulator. All eight listed events are
        /// On: the pit limiter, the four wheel lock-ups, ABS and the left and right car-proximity
        /// events. Any other LED_EventNew value has no entry and must be treated as missing by the
        /// caller, not read through the indexer.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            // Built with Add through the initializer like the data table, so repeating an event
            // key here would throw ArgumentException at runtime.
            Dictionary<LED_EventNew, availableNew> pCARSDictionary = new Dictionary<LED_EventNew, availableNew>
            {
                { LED_EventNew.PitLimiter, availableNew.On },
                { LED_EventNew.LockUp_FL, availableNew.On },
                { LED_EventNew.LockUp_FR, availableNew.On },
                { LED_EventNew.LockUp_RL, availableNew.On },
                { LED_EventNew.LockUp_RR, availableNew.On },
                { LED_EventNew.ABS_Active, availableNew.On },
                { LED_EventNew.Car_Left, availableNew.On },
                { LED_EventNew.Car_Right, availableNew.On }
            };

            // Returns a fresh instance per call, with no caching or shared state between callers.
            return pCARSDictionary;
        }

        /// <summary>
        /// Maps FIA flags to their availability for this simulator. All seven listed flags are On:
        /// black, blue, yellow, double yellow, green, white and chequered. A flag value not listed
        /// here is absent from the result, so callers cannot tell it apart from an unsupported flag
        /// except by its missing key.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            // Same pattern as the other two tables. Keys are FIA_Flags values, and adding a
            // duplicate flag would make this initializer throw when the method is called.
            Dictionary<FIA_Flags, availableNew> pCARSDictionary = new Dictionary<FIA_Flags, availableNew>
            {
                { FIA_Flags.BlackFlag, availableNew.On },
                { FIA_Flags.BlueFlag, availableNew.On },
                { FIA_Flags.YellowFlag, availableNew.On },
                { FIA_Flags.DoubleYellow, availableNew.On },
                { FIA_Flags.GreenFlag, availableNew.On },
                { FIA_Flags.WhiteFlag, availableNew.On },
                { FIA_Flags.ChequeredFlag, availableNew.On }
            };

            // The returned dictionary is new on each call, so changes a caller makes to it do not
            // affect later calls.
            return pCARSDictionary;
        }
    }
}
