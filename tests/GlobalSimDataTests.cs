/*
 * Drives the static GlobalSimData store directly, without starting the program. The tests cover
 * laps and sectors, positions and gaps, fuel use and unit conversion. The store is shared by all
 * tests, so each test begins with Clear, and the unit test puts the default units back in a
 * finally block. Readings come back as objects and are cast to CustomTimes, CustomDouble or
 * CustomInt by small helpers; a cast throws if a key holds another type.
 */
using Assets.Race_Hub_Scripts.Services.SimData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules of the shared telemetry store that the game readers rest on.
    /// </summary>
    public class GlobalSimDataTests
    {
        private static int Ms(object time) => ((CustomTimes)time).totalTimeInMS;

        /// <summary>
        /// Reads a player timing value such as a last or best sector and returns its milliseconds.
        /// </summary>
        private static int PlayerMs(KeyShort key) => Ms(GlobalSimData.GetValue_Player_InfoDict(key));

        private static double Value(KeyShort key) => ((CustomDouble)GlobalSimData.GetValue_DataDictionary(key)).val;

        /// <summary>Drives one lap of driver 1: sectors 1 and 2 as given, the last one from the lap time.</summary>
        private static void DriveLap(int lap, int s1, int s2, int lapTime, bool invalid = false)
        {
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(lapTime / 2), 2, 0.5);
            GlobalSimData.AddCurrentSector(1, new CustomTimes(s1, invalid), 1, true);
            GlobalSimData.AddCurrentSector(1, new CustomTimes(s2, invalid), 2, true);
            // Sector 3 is whatever the lap time leaves: 90000 − 30000 − 31000 = 29000 on lap 1,
            // 31000 on lap 2 and 27000 on lap 3.
            GlobalSimData.AddLap(1, new CustomTimes(lapTime, invalid), lap);
        }

        [Fact]
        public void LapsKeepSectorsBestTimesAndDeltas()
        {
            // Every test starts from Clear because the store is static and keeps the previous
            // test's drivers and laps.
            GlobalSimData.Clear(3);
            GlobalSimData.AddDriver(1, 0, 1000);
            GlobalSimData.AddDriver(2, 0, 1000);
            GlobalSimData.SetPlayerID(1);
            GlobalSimData.CarTrackSessionChange("Test", "car", "track", "Race");

            DriveLap(1, 30000, 31000, 90000);
            DriveLap(2, 29000, 32000, 92000);
            // Lap 3 is the fastest at 85000 but invalid, so it becomes the last lap yet counts
            // toward no best: the best lap stays 90000.
            DriveLap(3, 28000, 30000, 85000, invalid: true);
            // Driver 2's 88000 beats the player's best lap, so it becomes the session best while
            // the personal best stays 90000.
            GlobalSimData.AddLap(2, new CustomTimes(88000), 1);

            // The count is one above the completed laps: 4 after three laps here, and 2 after the
            // rewind below.
            Assert.Equal(4, GlobalSimData.GetDriversLapCount(1));
            Assert.Equal(90000, GlobalSimData.GetBestLaptime(1).totalTimeInMS);
            // The last lap and its S3 of 27000 are shown even though that lap was invalid.
            Assert.Equal((85000, 27000), (PlayerMs(KeyShort.LastLpt), PlayerMs(KeyShort.LastS3)));
            // Best S1 is lap 2's 29000 and best S2 is lap 1's 31000, because lap 3's 28000 and
            // 30000 are invalid; best S3 is lap 1's 29000 over lap 2's 31000.
            Assert.Equal((29000, 31000, 29000), (PlayerMs(KeyShort.BestS1), PlayerMs(KeyShort.BestS2), PlayerMs(KeyShort.BestS3)));
            Assert.Equal(88000, Ms(GlobalSimData.GetValue_DataDictionary(KeyShort.SBlpt)));
            Assert.Equal(90000, Ms(GlobalSimData.GetValue_DataDictionary(KeyShort.PBlpt)));
            // Each delta compares with the value it replaced: 85000 − 92000 = −7000 for the last
            // lap, and 29000 − 30000 = −1000 for best S1.
            Assert.Equal(-7000, Ms(GlobalSimData.GetValue_DeltaDictionary(KeyShort.LastLpt)));
            Assert.Equal(-1000, Ms(GlobalSimData.GetValue_DeltaDictionary(KeyShort.BestS1)));

            // Halfway round lap 4, 1 s up on the best lap (45 s at that point).
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(44000), 2, 0.5);
            Assert.Equal(-1000, PlayerMs(KeyShort.DffBest));
            // Lap index 0 reads back the lap in progress, just updated to 44000.
            Assert.Equal(44000, GlobalSimData.GetDriversLapTime(1, 0).totalTimeInMS);

            // A rewind to lap 2 drops laps 2 and 3; lap 1 is the last completed lap again.
            GlobalSimData.RemoveLaps(1, 2, 1, true);
            Assert.Equal((2, 90000), (GlobalSimData.GetDriversLapCount(1), PlayerMs(KeyShort.LastLpt)));
            // With lap 2 gone, best S1 falls back to lap 1's 30000, and lap 2 has no sector time
            // left.
            Assert.Equal(30000, PlayerMs(KeyShort.BestS1));
            Assert.Equal(0, GlobalSimData.GetCombinedSectorTime(1, 2).totalTimeInMS);
        }

        [Fact]
        public void PositionsAndGapsFollowDistanceInRacesAndBestLapsInQualifying()
        {
            GlobalSimData.Clear(1);
            // Drivers 1, 2 and 3 finish lap 1 in 99000, 98000 and 97000 ms.
            for (int id = 1; id <= 3; id++)
            {
                GlobalSimData.AddDriver(id, 0, 1000);
                GlobalSimData.AddLap(id, new CustomTimes(100000 - id * 1000), 1);
            }

            GlobalSimData.SetPlayerID(2);
            GlobalSimData.UpdateCurrentLapTime(1, new CustomTimes(20000), 1, 0.2);
            GlobalSimData.UpdateCurrentLapTime(2, new CustomTimes(50000), 1, 0.5);
            // Driver 3 completes a second lap, so on distance it leads, with driver 2 at half a
            // lap and driver 1 at a fifth behind it.
            GlobalSimData.AddLap(3, new CustomTimes(90000), 2);
            GlobalSimData.UpdateCurrentLapTime(3, new CustomTimes(60000), 1, 0.6);

            GlobalSimData.UpdatePositionsRaceStyle();
            GlobalSimData.UpdateGapsRaceStyle(1);
            Assert.Equal(new int?[] { 3, 2, 1 }, new[] { GlobalSimData.GetPosByDriverId(1), GlobalSimData.GetPosByDriverId(2), GlobalSimData.GetPosByDriverId(3) });
            // A car a lap or more away shows a lap count string such as "+1L" in place of a time.
            Assert.Equal("+1L", GlobalSimData.GetValue_Drivers_InfoDict(2, KeyShort.RTDAhead));
            // Driver 1 is 0.5 − 0.2 = 0.3 of a lap behind driver 2, and 0.3 × its 99000 ms lap
            // gives 29700; the player is that car, so RTDPlayer matches.
            Assert.Equal(29700, Ms(GlobalSimData.GetValue_Drivers_InfoDict(1, KeyShort.RTDAhead)));
            Assert.Equal(29700, Ms(GlobalSimData.GetValue_Drivers_InfoDict(1, KeyShort.RTDPlayer)));
            Assert.Equal("-1L", GlobalSimData.GetValue_Drivers_InfoDict(3, KeyShort.RTDPlayer));

            // A finished car keeps the place the game gives it.
            GlobalSimData.UpdatePositionsRaceStyle(new System.Collections.Generic.Dictionary<int, int> { { 1, 1 } });
            Assert.Equal((1, 2, 3), (GlobalSimData.GetPosByDriverId(1), GlobalSimData.GetPosByDriverId(3), GlobalSimData.GetPosByDriverId(2)));

            // Qualifying order is by best lap: driver 3's 90000, then driver 2's 98000, then
            // driver 1's 99000.
            GlobalSimData.UpdatePositionsQualyStyle();
            GlobalSimData.UpdateGapsQualyStyle();
            Assert.Equal((1, 2, 3), (GlobalSimData.GetPosByDriverId(3), GlobalSimData.GetPosByDriverId(2), GlobalSimData.GetPosByDriverId(1)));
            // Driver 1 is 99000 − 90000 = 9000 off the lead and 99000 − 98000 = 1000 off the car
            // ahead; driver 3 is 90000 − 98000 = −8000 against the player.
            Assert.Equal(9000, Ms(GlobalSimData.GetValue_Drivers_InfoDict(1, KeyShort.RTDLead)));
            Assert.Equal(1000, Ms(GlobalSimData.GetValue_Drivers_InfoDict(1, KeyShort.RTDAhead)));
            Assert.Equal(-8000, Ms(GlobalSimData.GetValue_Drivers_InfoDict(3, KeyShort.RTDPlayer)));
        }

        [Fact]
        public void FuelPerLapCountsWholeLapsWithoutRefuelling()
        {
            GlobalSimData.Clear();
            GlobalSimData.SetRaceLength(new RaceLength(10));
            // The first reading is taken halfway round, so the drop from 50 to 48 covers only part
            // of a lap; laps 1 and 2 burn 3 each.
            GlobalSimData.UpdateFuel(50d, 100d, 0, 0.5, true);
            GlobalSimData.UpdateFuel(48d, 100d, 1, 0, true);
            GlobalSimData.UpdateFuel(45d, 100d, 2, 0, true);
            GlobalSimData.UpdateFuel(42d, 100d, 3, 0, true);

            // 42 litres at 3 per lap leaves 14 laps; FlLpsDelt is 7 laps and FlAmountDelt is 7 × 3
            // = 21 litres, and the bar shows 42 of 100.
            Assert.Equal(3, Value(KeyShort.FlConsAVG), 3);
            Assert.Equal(14, Value(KeyShort.FlLpsLeft), 3);
            Assert.Equal(7, Value(KeyShort.FlLpsDelt), 3);
            Assert.Equal(21, Value(KeyShort.FlAmountDelt), 3);
            Assert.Equal(0.42, (double)GlobalSimData.GetValue_DataDictionary(KeyShort.Fuel_Bar), 3);

            // A lap with a refuel and a lap not meant to count leave the average as it is.
            GlobalSimData.UpdateFuel(60d, 100d, 3, 0.5, true);
            GlobalSimData.UpdateFuel(57d, 100d, 4, 0, true);
            GlobalSimData.UpdateFuel(54d, 100d, 4, 0.5, false);
            GlobalSimData.UpdateFuel(50d, 100d, 5, 0, true);
            Assert.Equal(3, Value(KeyShort.FlConsAVG), 3);

            // With a factor of 0.75, 30 kg reads as 30 / 0.75 = 40 litres.
            GlobalSimData.SetOriginalFuelUnit(Unit_Fuel.Kilo, 0.75);
            GlobalSimData.UpdateFuel(30d, 0d, 5, 0.5, true);
            Assert.Equal(40, Value(KeyShort.Fuel), 3);
        }

        [Fact]
        public void ValuesAreShownInTheChosenUnits()
        {
            try
            {
                GlobalSimData.Clear();
                GlobalSimData.ChangeSpeedUnit(Unit_Speed.MPH);
                // 50 m/s is 180 km/h, or about 111.8 mph, which is shown as 112.
                GlobalSimData.UpdateSpeedMeterPerSecond(50);
                // 212 °F is stored as 100 °C, and 29.0075 psi as 2 bar.
                GlobalSimData.UpdateTemperatureFahrenheit(KeyShort.OilTemp, 212);
                GlobalSimData.UpdatePressure(KeyShort.FLTyrePress, Unit_Pressure.PSI, 29.0075);
                GlobalSimData.UpdateFuel(10d, 0d, 0, 0, true);
                Assert.Equal(112, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val);
                Assert.Equal("mph", GlobalSimData.GetValue_DataDictionary(KeyShort.Unit_SPD));
                Assert.Equal(100, Value(KeyShort.OilTemp), 3);
                Assert.Equal(2, Value(KeyShort.FLTyrePress), 3);

                GlobalSimData.ChangeSpeedUnit(Unit_Speed.KPH);
                GlobalSimData.ChangeTemperatureUnit(Unit_Temperature.Kelvin);
                GlobalSimData.ChangePressureUnit(Unit_Pressure.kPa);
                GlobalSimData.ChangeFuelDisplayUnit(Unit_Fuel.Gallons);
                // Changing a unit converts the stored values: 180 km/h, 373.15 K, 200 kPa, and 10
                // litres as about 2.642 US gallons.
                Assert.Equal(180, ((CustomInt)GlobalSimData.GetValue_DataDictionary(KeyShort.SPD)).val);
                Assert.Equal(373.15, Value(KeyShort.OilTemp), 3);
                Assert.Equal(200, Value(KeyShort.FLTyrePress), 1);
                Assert.Equal(2.642, Value(KeyShort.Fuel), 3);

                GlobalSimData.SetMaxRPM(8000);
                // 9000 RPM above the 8000 maximum caps the bar at 1.0, and gear −1 shows as "R".
                GlobalSimData.UpdateRPM(9000, true);
                GlobalSimData.UpdateGear(-1);
                Assert.Equal((1.0, "R"), ((double)GlobalSimData.GetValue_DataDictionary(KeyShort.RPM_Bar), (string)GlobalSimData.GetValue_DataDictionary(KeyShort.Gear)));
            }
            finally
            {
                // Puts the default units back so the static store does not carry MPH, Kelvin, kPa
                // or gallons into other tests.
                GlobalSimData.ChangeSpeedUnit(Unit_Speed.KPH);
                GlobalSimData.ChangeTemperatureUnit(Unit_Temperature.Celsius);
                GlobalSimData.ChangePressureUnit(Unit_Pressure.Bar);
                GlobalSimData.ChangeFuelDisplayUnit(Unit_Fuel.Liters);
                GlobalSimData.Clear();
            }
        }
    }
}
