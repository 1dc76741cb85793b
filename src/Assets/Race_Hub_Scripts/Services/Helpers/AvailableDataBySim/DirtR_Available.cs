/*
 * Reports which telemetry values, LED events and race flags this sim supports, using the same
 * three tables and the same entries as DR2_Available, all set to On. Each method is an expression
 * body that constructs a fresh dictionary per call. As a result, nothing is shared between calls
 * or between callers, and the methods can run in any order. Callers read the availableNew value
 * for a key, and a key that is not listed simply has no entry.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    public static class DirtR_Available
    {
        /// <summary>
        /// Covers speed, gear, RPM, position, sector and lap counters, and delta values and bars.
        /// It also covers current, last, best and PB lap times with four sectors each, race and
        /// system clocks, unit settings, car, class, session and track details, four brake
        /// temperatures and the input bars. Because Add runs inside the initializer, a duplicated
        /// key makes the call throw ArgumentException rather than failing to compile.
        /// </summary>
        public static Dictionary<KeyShort, availableNew>
            GetDataDictionary() =>
            new Dictionary<KeyShort, availableNew>
            {
                {KeyShort.SPD, availableNew.On},
                {KeyShort.Gear, availableNew.On},
                {KeyShort.RPM, availableNew.On},
                {KeyShort.Pos, availableNew.On},
                {KeyShort.Sect, availableNew.On},
                {KeyShort.Laps, availableNew.On},

                {KeyShort.RPM_Bar, availableNew.On},
                {KeyShort.DffLast, availableNew.On},
                {KeyShort.DffBest, availableNew.On},
                {KeyShort.DffPB, availableNew.On},
                {KeyShort.DffBest_D_Bar, availableNew.On},
                {KeyShort.DffPB_D_Bar, availableNew.On},

                {KeyShort.CurLpt, availableNew.On},
                {KeyShort.LastLpt, availableNew.On},
                {KeyShort.BestLpt, availableNew.On},
                {KeyShort.PBlpt, availableNew.On},

                {KeyShort.CurS1, availableNew.On},
                {KeyShort.CurS2, availableNew.On},
                {KeyShort.CurS3, availableNew.On},
                {KeyShort.CurS4, availableNew.On},

                {KeyShort.LastS1, availableNew.On},
                {KeyShort.LastS2, availableNew.On},
                {KeyShort.LastS3, availableNew.On},
                {KeyShort.LastS4, availableNew.On},

                {KeyShort.BestS1, availableNew.On},
                {KeyShort.BestS2, availableNew.On},
                {KeyShort.BestS3, availableNew.On},
                {KeyShort.BestS4, availableNew.On},

                {KeyShort.PBS1, availableNew.On},
                {KeyShort.PBS2, availableNew.On},
                {KeyShort.PBS3, availableNew.On},
                {KeyShort.PBS4, availableNew.On},

                {KeyShort.RaceTime, availableNew.On},
                {KeyShort.Elapsedtime, availableNew.On},
                {KeyShort.SysTime, availableNew.On},

                {KeyShort.Unit_Temp, availableNew.On},
                {KeyShort.Unit_SPD, availableNew.On},

                {KeyShort.Car, availableNew.On},
                {KeyShort.CarClass, availableNew.On},
                {KeyShort.Session, availableNew.On},
                {KeyShort.Track, availableNew.On},
                {KeyShort.LpsOnTrk, availableNew.On},
                {KeyShort.LpsInGame, availableNew.On},

                {KeyShort.FLBrakeTemp, availableNew.On},
                {KeyShort.FRBrakeTemp, availableNew.On},
                {KeyShort.RLBrakeTemp, availableNew.On},
                {KeyShort.RRBrakeTemp, availableNew.On},

                {KeyShort.Throttle_Bar, availableNew.On},
                {KeyShort.Brake_Bar, availableNew.On},
                {KeyShort.Clutch_Bar, availableNew.On},
                {KeyShort.Steering_D_Bar, availableNew.On},
            };

        /// <summary>
        /// Lock-up detection is offered for each of the four wheels, and no other LED event is
        /// included.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew>
            GetLEDDictionary() =>
            new Dictionary<LED_EventNew, availableNew>
            {
                {LED_EventNew.LockUp_FL, availableNew.On}, // LockUp Front Left
                {LED_EventNew.LockUp_FR, availableNew.On}, // LockUp Front Right
                {LED_EventNew.LockUp_RL, availableNew.On}, // LockUp Rear Left
                {LED_EventNew.LockUp_RR, availableNew.On}, // LockUp Rear Right
            };

        /// <summary>
        /// No flag is available for this sim, so the method yields an empty, non-null dictionary.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary() => new Dictionary<FIA_Flags, availableNew>
        {
        };
    }
}
