/// <summary>
/// Unit choices for distance, fuel, pressure, temperature and time on display settings.
/// </summary>
public enum DisplaySettingDistanceUnits { METRIC, IMPERIAL} // 0-m/kph, 1-mi/mph
public enum DisplaySettingFuelUnits { LITERS, GALLONS, KILOGRAMS }
public enum DisplaySettingPressureUnits { BAR, PSI, PASCAL }
public enum DisplaySettingTemperatureUnits { CELSIUS, FAHRENHEIT, KELVIN }
public enum DisplaySettingTimeUnits { SYSTEM, H24, H12 }
