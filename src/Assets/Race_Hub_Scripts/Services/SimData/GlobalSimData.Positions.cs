using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Positions (overall and in class, from 1) and the gaps to the leader, the cars ahead and
    /// behind and the player, written to each driver's values.
    /// </summary>
    public static partial class GlobalSimData
    {
        /// <summary>
        /// Orders the cars by distance covered: completed laps, then how far into the lap.
        /// </summary>
        /// <param name="fixedPositions">Positions the game has settled (e.g. of finished cars) by
        /// driver; the others fill the remaining places.</param>
        public static void UpdatePositionsRaceStyle(Dictionary<int, int> fixedPositions = null) =>
            Locked(() => AssignPositions(fixedPositions, Drivers.OrderByDescending(p => Progress(p.Value)).ThenBy(p => p.Key)));

        /// <summary>
        /// Orders the cars by best lap; cars without one come last.
        /// </summary>
        public static void UpdatePositionsQualyStyle() =>
            Locked(() => AssignPositions(null, Drivers.OrderBy(p => p.Value.Best.Lap.isSet ? p.Value.Best.Lap.totalTimeInMS : int.MaxValue).ThenBy(p => p.Key)));

        /// <summary>
        /// Takes the order as the game gives it: driver to place, counted from 0.
        /// </summary>
        public static void UpdatePositionsOverallAbsolut(IDictionary<int, int> order) =>
            Locked(() => AssignPositions(order.ToDictionary(p => p.Key, p => p.Value + 1), Drivers.OrderBy(p => p.Key)));

        public static int GetPosCount() => Locked(() => Drivers.Values.Count(d => d.Position.HasValue));

        public static int? GetPosByDriverId(int driverId) => Locked(() => Drivers.TryGetValue(driverId, out Driver driver) ? driver.Position : null);

        /// <summary>
        /// Race gaps: a car a lap or more down shows the laps ("+1L"), otherwise the distance
        /// between the cars at the lap time of the car behind.
        /// </summary>
        public static void UpdateGapsRaceStyle(int decimals = 3) => Locked(() =>
        {
            UpdateGaps((front, back, sign) =>
            {
                double laps = Progress(front) - Progress(back);
                if (laps >= 1)
                {
                    return (sign < 0 ? "-" : "+") + (int)laps + "L";
                }

                CustomTimes lap = ReferenceLap(back, front);
                return lap.isSet ? new CustomTimes((long)Math.Round(sign * laps * lap.totalTimeInMS), false, decimals, true) : default;
            });
        });

        /// <summary>
        /// Qualifying gaps: the difference of the best laps.
        /// </summary>
        public static void UpdateGapsQualyStyle() => Locked(() =>
        {
            UpdateGaps((front, back, sign) => front.Best.Lap.isSet && back.Best.Lap.isSet
                ? new CustomTimes((long)sign * (back.Best.Lap.totalTimeInMS - front.Best.Lap.totalTimeInMS), false, 3, true)
                : (object)default(CustomTimes));
        });

        private static double Progress(Driver driver) => driver.Laps.Count - 1 + Math.Max(0, Math.Min(1, driver.LapDistance));

        /// <summary>
        /// The last valid lap of the car behind, else its best, else the best of the car ahead.
        /// </summary>
        private static CustomTimes ReferenceLap(Driver back, Driver front)
        {
            CustomTimes last = back.LastCompleted?.lapTime ?? default;
            return IsValid(last) ? last : back.Best.Lap.isSet ? back.Best.Lap : front.Best.Lap;
        }

        private static void AssignPositions(IDictionary<int, int> fixedPositions, IEnumerable<KeyValuePair<int, Driver>> order)
        {
            var taken = new HashSet<int>();
            foreach (KeyValuePair<int, Driver> pair in Drivers)
            {
                pair.Value.Position = fixedPositions != null && fixedPositions.TryGetValue(pair.Key, out int position) ? position : (int?)null;
                if (pair.Value.Position.HasValue)
                {
                    taken.Add(pair.Value.Position.Value);
                }
            }

            int next = 1;
            foreach (Driver driver in order.Select(p => p.Value).Where(d => !d.Position.HasValue).ToList())
            {
                while (taken.Contains(next))
                {
                    next++;
                }

                driver.Position = next++;
            }

            foreach (IGrouping<string, Driver> carClass in Drivers.Values.GroupBy(d => d.CarClass))
            {
                int classPosition = 1;
                foreach (Driver driver in carClass.OrderBy(d => d.Position))
                {
                    driver.Info[KeyShort.Pos] = new CustomInt(driver.Position.Value);
                    driver.Info[KeyShort.ClassPos] = new CustomInt(classPosition++);
                }
            }
        }

        /// <summary>
        /// Writes the gaps in the order of the positions; gap(front, back, sign) gives the gap of
        /// the car behind to the car in front, negated for sign -1.
        /// </summary>
        private static void UpdateGaps(Func<Driver, Driver, int, object> gap)
        {
            List<Driver> order = Drivers.Values.Where(d => d.Position.HasValue).OrderBy(d => d.Position).ToList();
            WriteGaps(order, KeyShort.RTDLead, KeyShort.RTDAhead, KeyShort.RTDBehind, gap);
            foreach (IGrouping<string, Driver> carClass in order.GroupBy(d => d.CarClass))
            {
                WriteGaps(carClass.ToList(), KeyShort.ClassRTDLead, KeyShort.ClassRTDAhead, KeyShort.ClassRTDBehind, gap);
            }

            Driver player = Player;
            if (player?.Position == null)
            {
                return;
            }

            foreach (Driver driver in order)
            {
                driver.Info[KeyShort.RTDPlayer] = driver == player ? default(CustomTimes)
                    : driver.Position > player.Position ? gap(player, driver, 1) : gap(driver, player, -1);
            }
        }

        private static void WriteGaps(List<Driver> order, KeyShort lead, KeyShort ahead, KeyShort behind, Func<Driver, Driver, int, object> gap)
        {
            for (int i = 0; i < order.Count; i++)
            {
                Driver driver = order[i];
                SetOrRemove(driver.Info, lead, i > 0 ? gap(order[0], driver, 1) : null);
                SetOrRemove(driver.Info, ahead, i > 0 ? gap(order[i - 1], driver, 1) : null);
                SetOrRemove(driver.Info, behind, i < order.Count - 1 ? gap(driver, order[i + 1], 1) : null);
            }
        }

        private static void SetOrRemove(Dictionary<KeyShort, object> table, KeyShort key, object value)
        {
            if (value != null)
            {
                table[key] = value;
            }
            else
            {
                table.Remove(key);
            }
        }
    }
}
