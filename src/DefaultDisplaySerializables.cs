/*
 * Plain serializable container for display settings; its field initializers give a fresh instance
 * full brightness, backlight on, rotational elements and both notification kinds enabled, and an
 * empty layout name.
 */
using System;

[Serializable] public class DefaultDisplaySerializables //sets the default data to serialize and deserialize
{
    public int layoutIndex;
    public string layoutName = string.Empty;
    public bool rotationalElements = true;
    public bool flagNotifications = true;
    public bool carAssistNotifications = true;
    public DisplaySettingDistanceUnits DistanceUnit;
    public DisplaySettingFuelUnits FuelUnit;
    public DisplaySettingPressureUnits PressureUnit;
    public DisplaySettingTemperatureUnits TemperatureUnit;
    public DisplaySettingTimeUnits TimeUnit;
    public float displayBrightness = 1f;
    public bool displayBacklightState = true;
    public WheelInfoElementData wheelInfoElementData = new WheelInfoElementData();
}
