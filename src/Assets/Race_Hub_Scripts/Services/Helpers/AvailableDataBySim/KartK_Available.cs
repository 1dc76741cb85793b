/*
 * Reports which telemetry values, LED events and flags this sim source can supply, each mapped to
 * an availability status. All three methods build and return a new dictionary on every call, so
 * callers can edit the result without affecting later calls. Data keys are On, SessionDepending or
 * TrackDepending. The LED and flag maps come back empty.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Assets.Race_Hub_Scripts.Services.SimData.TemporaryObjects;

namespace Assets.Race_Hub_Scripts.Services.Helpers.AvailableDataBySim
{
    /// <summary>
    /// Stateless: nothing is cached between calls, and the maps are rebuilt from literals each
    /// time.
    /// </summary>
    public static class KartK_Available
    {
        public static Dictionary<KeyShort, availableNew> GetDataDictionary()
        {
            // Any key not listed here is absent, so the indexer throws KeyNotFoundException for it
            // and TryGetValue returns false. Adding a key twice would make the initializer throw
            // ArgumentException on every call. Sector 1 values are always On, while sectors 2 to 4
            // are TrackDepending, because a track may have fewer sectors.
            return new Dictionary<KeyShort, availableNew>
            {
               
                // NEW Keys
                { KeyShort.SPD, availableNew.On },
                { KeyShort.Gear, availableNew.On },
                { KeyShort.RPM, availableNew.On },
                { KeyShort.Pos, availableNew.On },
                { KeyShort.Sect, availableNew.On },
                { KeyShort.Laps, availableNew.On },               
                { KeyShort.RPM_Bar, availableNew.On },
                { KeyShort.CurLpt, availableNew.On },
                { KeyShort.LastLpt, availableNew.On },
                { KeyShort.BestLpt, availableNew.On },
                { KeyShort.PBlpt, availableNew.On },
                { KeyShort.CurS1, availableNew.On },
                { KeyShort.LastS1, availableNew.On },
                { KeyShort.BestS1, availableNew.On },
                { KeyShort.PBS1, availableNew.On },
                { KeyShort.RaceTime, availableNew.On },
                { KeyShort.Elapsedtime, availableNew.On },
                { KeyShort.SysTime, availableNew.On },
                { KeyShort.Unit_SPD, availableNew.On },
                { KeyShort.Session, availableNew.On },
                { KeyShort.Track, availableNew.On },
                { KeyShort.LpsOnTrk, availableNew.On },
                { KeyShort.LpsInGame, availableNew.On },
                { KeyShort.Throttle_Bar, availableNew.On },
                { KeyShort.Brake_Bar, availableNew.On },
                { KeyShort.Steering_D_Bar, availableNew.On },
                { KeyShort.TimeLeft, availableNew.SessionDepending },


                { KeyShort.CurS2, availableNew.TrackDepending },
                { KeyShort.CurS3, availableNew.TrackDepending },
                { KeyShort.CurS4, availableNew.TrackDepending },
                { KeyShort.LastS2, availableNew.TrackDepending },
                { KeyShort.LastS3,availableNew.TrackDepending },
                { KeyShort.LastS4, availableNew.TrackDepending },
                { KeyShort.BestS2,availableNew.TrackDepending },
                { KeyShort.BestS3, availableNew.TrackDepending },
                { KeyShort.BestS4, availableNew.TrackDepending },
                { KeyShort.PBS2,availableNew.TrackDepending },
                { KeyShort.PBS3,availableNew.TrackDepending },
                { KeyShort.PBS4, availableNew.TrackDepending },
            };
        }
        
        
        /// <summary>
        /// No LED events are listed, so Count is zero and every lookup misses.
        /// </summary>
        public static Dictionary<LED_EventNew, availableNew> GetLEDDictionary()
        {
            return new Dictionary<LED_EventNew, availableNew>();
        }

        /// <summary>
        /// No flags are listed, so the map is empty, just like the LED map.
        /// </summary>
        public static Dictionary<FIA_Flags, availableNew> GetFlagDictionary()
        {
            return new Dictionary<FIA_Flags, availableNew>();
        }
    }
}
