using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// Car telemetry in the units the user chose for the display, and the fuel use per lap. Each
    /// value is kept in one base unit (km/h, °C, kPa, litres), so a change of display unit shows
    /// the values already known in the new unit at once.
    /// </summary>
    public static partial class GlobalSimData
    {
        private const double KmPerMile = 1.609344;
        private const double KPaPerPsi = 6.894757;
        private const double LitresPerGallon = 3.785411784;
        private const double LockUpMinimumSpeed = 5;
        private const double LockUpWheelRatio = 0.5;

        private static readonly Dictionary<KeyShort, double> Temperatures = new Dictionary<KeyShort, double>();
        private static readonly Dictionary<KeyShort, double> Pressures = new Dictionary<KeyShort, double>();
        private static readonly List<double> FuelPerLap = new List<double>();

        private static Unit_Speed speedUnit = Unit_Speed.KPH;
        private static Unit_Temperature temperatureUnit = Unit_Temperature.Celsius;
        private static Unit_Pressure pressureUnit = Unit_Pressure.Bar;
        private static Unit_Fuel fuelDisplayUnit = Unit_Fuel.Liters;
        private static Unit_Fuel gameFuelUnit = Unit_Fuel.Liters;
        private static double kilosPerLitre = 0.75;
        private static double? speedKph;
        private static double? fuelLitres;
        private static double fuelMaxLitres;
        private static double fuelLapDistance;
        private static int fuelCompletedLaps = -1;
        private static double? fuelAtLapStart;
        private static bool fuelLapCounts;
        private static RaceLength raceLength;
        private static CustomTimes timeLeft;

        public static void ChangeSpeedUnit(Unit_Speed unit) => Locked(() =>
        {
            speedUnit = unit;
            PublishUnitValues();
        });

        public static void ChangeTemperatureUnit(Unit_Temperature unit) => Locked(() =>
        {
            temperatureUnit = unit;
            PublishUnitValues();
        });

        public static void ChangePressureUnit(Unit_Pressure unit) => Locked(() =>
        {
            pressureUnit = unit;
            PublishUnitValues();
        });

        public static void ChangeFuelDisplayUnit(Unit_Fuel unit) => Locked(() =>
        {
            fuelDisplayUnit = unit;
            PublishUnitValues();
        });

        /// <summary>
        /// The unit the game gives fuel in, with the fuel's density for kilograms.
        /// </summary>
        public static void SetOriginalFuelUnit(Unit_Fuel unit, double kilogramsPerLitre) => Locked(() =>
        {
            gameFuelUnit = unit;
            kilosPerLitre = kilogramsPerLitre > 0 ? kilogramsPerLitre : 0.75;
        });

        public static void UpdateSpeedKPH(double kph) => Locked(() =>
        {
            speedKph = kph;
            PublishSpeed();
        });

        public static void UpdateSpeedMeterPerSecond(double metersPerSecond) => UpdateSpeedKPH(metersPerSecond * 3.6);

        /// <summary>
        /// RPM and its share of the maximum (RPM_Bar).
        /// </summary>
        /// <param name="limitToMax">Keeps the share at 1 when the engine runs above the maximum.</param>
        public static void UpdateRPM(double rpm, bool limitToMax = false) => Locked(() =>
        {
            DataDictionary[KeyShort.RPM] = new CustomInt((int)Math.Round(rpm));
            double share = maxRpm > 0 ? rpm / maxRpm : 0;
            DataDictionary[KeyShort.RPM_Bar] = limitToMax ? Math.Min(1, share) : share;
        });

        /// <summary>
        /// Gears as shown: R (R2, ... for further reverse gears), N, then the number.
        /// </summary>
        public static void UpdateGear(int gear)
        {
            AddorUpdate_DataDictionary(KeyShort.Gear, gear == 0 ? "N" : gear == -1 ? "R" : gear < 0 ? "R" + -gear : gear.ToString());
        }

        public static bool UpdateTemperatureCelsius(KeyShort key, double celsius) => StoreUnitValue(Temperatures, key, celsius, PublishTemperature);

        public static bool UpdateTemperatureFahrenheit(KeyShort key, double fahrenheit) => UpdateTemperatureCelsius(key, (fahrenheit - 32) * 5 / 9);

        public static bool UpdateTemperatureKelvin(KeyShort key, double kelvin) => UpdateTemperatureCelsius(key, kelvin - 273.15);

        public static bool UpdatePressure(KeyShort key, Unit_Pressure unit, double pressure) =>
            StoreUnitValue(Pressures, key, unit == Unit_Pressure.Bar ? pressure * 100 : unit == Unit_Pressure.PSI ? pressure * KPaPerPsi : pressure, PublishPressure);

        public static void UpdateTimeLeft(CustomTimes time) => Locked(() =>
        {
            timeLeft = time;
            DataDictionary[KeyShort.TimeLeft] = time;
        });

        public static void SetRaceLength(RaceLength length) => Locked(() =>
        {
            raceLength = length;
            if (length?.laps > 0)
            {
                DataDictionary[KeyShort.LpsInGame] = new CustomInt(length.laps);
            }
        });

        /// <summary>
        /// Lights the lock-up LED of each wheel turning at less than half the car's speed. Wheel
        /// speeds may be given as surface speed or as turn rate; a locked wheel is near 0 in both.
        /// </summary>
        public static void WheelLockups(double speed, double frontLeft, double frontRight, double rearLeft, double rearRight)
        {
            double[] wheels = { frontLeft, frontRight, rearLeft, rearRight };
            Locked(() =>
            {
                for (int i = 0; i < wheels.Length; i++)
                {
                    LedDictionary[LED_EventNew.LockUp_FL + i] = Math.Abs(speed) > LockUpMinimumSpeed && Math.Abs(wheels[i]) < Math.Abs(speed) * LockUpWheelRatio;
                }
            });
        }

        /// <summary>
        /// Red when the car is faster than the safety car allows (a negative delta), else green.
        /// </summary>
        public static DynamicColors GetSafetyCarDeltaColor(CustomTimes delta)
        {
            return !delta.isSet ? DynamicColors.White : delta.totalTimeInMS < 0 ? DynamicColors.Red : DynamicColors.Green;
        }

        /// <summary>
        /// The player's fuel, in the game's unit. A lap's use counts towards the average when the
        /// whole lap was driven with countLap set and without refuelling or a rewind; the first lap
        /// seen counts only from a race start.
        /// </summary>
        /// <param name="lapDistance">Where on the lap the car is, 0 to 1.</param>
        public static void UpdateFuel(double fuel, double maxFuel, int completedLaps, double lapDistance, bool countLap, bool flashback = false) => Locked(() =>
        {
            double litres = ToLitres(fuel);
            if (flashback || completedLaps < fuelCompletedLaps || fuelLitres.HasValue && litres > fuelLitres.Value)
            {
                fuelLapCounts = false;
            }

            if (completedLaps != fuelCompletedLaps)
            {
                if (completedLaps == fuelCompletedLaps + 1 && fuelLapCounts && fuelAtLapStart > litres)
                {
                    FuelPerLap.Add(fuelAtLapStart.Value - litres);
                }

                fuelAtLapStart = litres;
                fuelLapCounts = fuelCompletedLaps >= 0;
                fuelCompletedLaps = completedLaps;
            }

            fuelLapCounts &= countLap;
            fuelLitres = litres;
            fuelMaxLitres = ToLitres(maxFuel);
            fuelLapDistance = lapDistance;
            PublishFuel();
        });

        /// <param name="fuelShare">Fuel as a share of the tank, 0 to 1.</param>
        public static void UpdateFuel(double fuel, int completedLaps, double lapDistance, double fuelShare, bool countLap)
        {
            UpdateFuel(fuel, fuelShare > 0 ? fuel / fuelShare : 0, completedLaps, lapDistance, countLap);
        }

        public static void UpdateFuel(double fuel, int completedLaps, double lapDistance, bool countLap)
        {
            UpdateFuel(fuel, 0, completedLaps, lapDistance, countLap);
        }

        /// <summary>
        /// Forgets the fuel used so far, e.g. after the car was reset to the pits.
        /// </summary>
        public static void ResetFuel() => Locked(() =>
        {
            FuelPerLap.Clear();
            RestartFuelLap();
        });

        /// <summary>
        /// Keeps a value in its base unit and shows it; values that are no number are refused.
        /// </summary>
        private static bool StoreUnitValue(Dictionary<KeyShort, double> table, KeyShort key, double value, Action<KeyShort, double> publish)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return false;
            }

            Locked(() =>
            {
                table[key] = value;
                publish(key, value);
            });
            return true;
        }

        private static void ClearUnits(bool resetFuel)
        {
            Temperatures.Clear();
            Pressures.Clear();
            speedKph = null;
            gameFuelUnit = Unit_Fuel.Liters;
            kilosPerLitre = 0.75;
            raceLength = null;
            timeLeft = default;
            fuelLitres = null;
            fuelMaxLitres = 0;
            fuelCompletedLaps = -1;
            fuelAtLapStart = null;
            fuelLapCounts = false;
            if (resetFuel)
            {
                FuelPerLap.Clear();
            }

            PublishUnitValues();
        }

        /// <summary>
        /// The lap being driven counts for the fuel average from here on.
        /// </summary>
        private static void RestartFuelLap()
        {
            fuelAtLapStart = fuelLitres;
            fuelLapCounts = fuelLitres.HasValue;
        }

        private static void PublishUnitValues()
        {
            DataDictionary[KeyShort.Unit_SPD] = speedUnit == Unit_Speed.MPH ? "mph" : "km/h";
            DataDictionary[KeyShort.Unit_Temp] = temperatureUnit == Unit_Temperature.Fahrenheit ? "°F" : temperatureUnit == Unit_Temperature.Kelvin ? "K" : "°C";
            DataDictionary[KeyShort.Unit_Press] = pressureUnit == Unit_Pressure.PSI ? "psi" : pressureUnit == Unit_Pressure.kPa ? "kPa" : "bar";
            DataDictionary[KeyShort.Unit_Fuel] = fuelDisplayUnit == Unit_Fuel.Gallons ? "gal" : fuelDisplayUnit == Unit_Fuel.Kilo ? "kg" : "L";
            PublishSpeed();
            foreach (KeyValuePair<KeyShort, double> temperature in Temperatures)
            {
                PublishTemperature(temperature.Key, temperature.Value);
            }

            foreach (KeyValuePair<KeyShort, double> pressure in Pressures)
            {
                PublishPressure(pressure.Key, pressure.Value);
            }

            PublishFuel();
        }

        private static void PublishSpeed()
        {
            if (speedKph.HasValue)
            {
                double speed = speedUnit == Unit_Speed.MPH ? speedKph.Value / KmPerMile : speedKph.Value;
                DataDictionary[KeyShort.SPD] = new CustomInt((int)Math.Round(speed));
            }
        }

        private static void PublishTemperature(KeyShort key, double celsius)
        {
            double value = temperatureUnit == Unit_Temperature.Fahrenheit ? celsius * 9 / 5 + 32
                : temperatureUnit == Unit_Temperature.Kelvin ? celsius + 273.15
                : celsius;
            DataDictionary[key] = new CustomDouble(value, false, 1);
        }

        private static void PublishPressure(KeyShort key, double kPa)
        {
            DataDictionary[key] = pressureUnit == Unit_Pressure.PSI ? new CustomDouble(kPa / KPaPerPsi, false, 1)
                : pressureUnit == Unit_Pressure.kPa ? new CustomDouble(kPa, false, 0)
                : new CustomDouble(kPa / 100, false, 2);
        }

        private static double ToLitres(double fuel)
        {
            return gameFuelUnit == Unit_Fuel.Gallons ? fuel * LitresPerGallon : gameFuelUnit == Unit_Fuel.Kilo ? fuel / kilosPerLitre : fuel;
        }

        private static double ToDisplayFuel(double litres)
        {
            return fuelDisplayUnit == Unit_Fuel.Gallons ? litres / LitresPerGallon : fuelDisplayUnit == Unit_Fuel.Kilo ? litres * kilosPerLitre : litres;
        }

        /// <summary>
        /// Fuel, average use per lap and the laps it lasts; with a known race length also how many
        /// laps and how much fuel are spare (negative: short) and how much more than the average
        /// may be used per lap to finish.
        /// </summary>
        private static void PublishFuel()
        {
            if (!fuelLitres.HasValue)
            {
                return;
            }

            double fuel = fuelLitres.Value;
            DataDictionary[KeyShort.Fuel] = new CustomDouble(ToDisplayFuel(fuel), false, 2);
            if (fuelMaxLitres > 0)
            {
                DataDictionary[KeyShort.Fuel_Bar] = fuel / fuelMaxLitres;
            }

            if (FuelPerLap.Count == 0)
            {
                return;
            }

            double average = FuelPerLap.Average();
            double lapsLeft = fuel / average;
            DataDictionary[KeyShort.FlConsAVG] = new CustomDouble(ToDisplayFuel(average), false, 2);
            DataDictionary[KeyShort.FlLpsLeft] = new CustomDouble(lapsLeft, false, 1);
            double? lapsToGo = LapsToGo();
            if (!lapsToGo.HasValue || lapsToGo <= 0)
            {
                return;
            }

            double target = fuel / lapsToGo.Value - average;
            DataDictionary[KeyShort.FlLpsDelt] = new CustomDouble(lapsLeft - lapsToGo.Value, true, 1);
            DataDictionary[KeyShort.FlLpsD_D_Bar] = Math.Max(-1, Math.Min(1, lapsLeft - lapsToGo.Value));
            DataDictionary[KeyShort.FlAmountDelt] = new CustomDouble(ToDisplayFuel(fuel - average * lapsToGo.Value), true, 2);
            DataDictionary[KeyShort.FlTargDelt] = new CustomDouble(ToDisplayFuel(target), true, 2);
            DataDictionary[KeyShort.FlTargD_D_Bar] = Math.Max(-1, Math.Min(1, target / average));
        }

        /// <summary>
        /// Laps the player still has to drive: by lap count, or for a timed race the laps that fit
        /// into the time left at the player's best (else last) lap time, plus finishing the lap
        /// being driven.
        /// </summary>
        private static double? LapsToGo()
        {
            if (raceLength?.laps > 0)
            {
                return raceLength.laps - fuelCompletedLaps - fuelLapDistance;
            }

            Driver player = Player;
            CustomTimes reference = player == null ? default : IsValid(player.Best.Lap) ? player.Best.Lap : player.LastCompleted?.lapTime ?? default;
            if (!timeLeft.isSet || !IsValid(reference))
            {
                return null;
            }

            double restOfLap = 1 - fuelLapDistance;
            double afterLap = Math.Max(0, timeLeft.totalTimeInMS - restOfLap * reference.totalTimeInMS);
            return restOfLap + Math.Ceiling(afterLap / reference.totalTimeInMS);
        }
    }
}
