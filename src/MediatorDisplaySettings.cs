/*
 * Fills each configured dropdown with localized unit names, keeps the dropdowns in step with the
 * current display profile, and sends the chosen units to GlobalSimData. Init wires everything: it
 * fills the dropdowns, makes every dropdown selection save all selections back into the profile,
 * and registers GetSavedSettings as the profile change action. GetSavedSettings reads the
 * profile's stored units, selects them in the dropdowns, and translates speed, fuel, pressure and
 * temperature units into backend enums through the serialized map lists. The time unit is selected
 * and stored but not passed to GlobalSimData here.
 */
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.Services.SimData;
using Mediators;
using MyBox;
using Race_Hub_Scripts.SimSportsDevices.XML;
using UnityEngine;

/// <summary>
/// Mediates sub panels relating to the display settings of the app. e.g pressure units, time units etc.
/// These settings are saved in a profile manager. 
/// </summary>
[System.Serializable]
public class MediatorDisplaySettings : SubPanelMediatorBase
{
    /// <summary>
    /// Each entry ties a setting kind to one dropdown; the key decides which localizer fills it and
    /// which profile field it shows and writes.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplayDefaultSettings, DropDownMenuHandler>> dropdowns;

    [SerializeField] public EnumLocalizer<DisplaySettingDistanceUnits> distanceUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingFuelUnits> fuelUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingPressureUnits> pressureUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingTemperatureUnits> temperatureUnitsLocalizer;
    [SerializeField] public EnumLocalizer<DisplaySettingTimeUnits> timeUnitsLocalizer;

    /// <summary>
    /// Lookup tables for GetBackEndEnumFromMap that turn a display setting into the backend unit
    /// enum; speed is keyed by the distance unit setting.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingDistanceUnits,Unit_Speed>> unitMapSpeed;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingFuelUnits,Unit_Fuel>> unitMapFuel;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingPressureUnits,Unit_Pressure>> unitMapPressure;
    [SerializeField] private List<SerializableKeyValuePair<DisplaySettingTemperatureUnits,Unit_Temperature>> unitMapTemperature;

    public override void Init()
    {
        FillSettingDropdowns();

        SubscribeToExplainerDropdownActions();

        // Init does not call GetSavedSettings directly; it runs through this registration.
        ProfileManagerHandler.Display.AddProfileChangeAction(GetSavedSettings);
    }

    public override void OnSubPanelEnable() { }
    public override void OnSubPanelDisable() { }

    private void FillSettingDropdowns()
    {
        // Shared across iterations, so a key that matches no case keeps the previous pair's list,
        // or the empty list for the first pair.
        List<string> items = new List<string>();

        foreach (var pair in dropdowns)
        {
            switch (pair.Key)
            {
                case DisplayDefaultSettings.SPEED:
                    items = distanceUnitsLocalizer.GetAllLocalizedStringstoStrings();
                    break;
                case DisplayDefaultSettings.FUEL:
                    items = fuelUnitsLocalizer.GetAllLocalizedStringstoStrings();
                    break;
                case DisplayDefaultSettings.PRESSURE:
                    items = pressureUnitsLocalizer.GetAllLocalizedStringstoStrings();
                    break;
                case DisplayDefaultSettings.TEMPERATURE:
                    items = temperatureUnitsLocalizer.GetAllLocalizedStringstoStrings();
                    break;
                case DisplayDefaultSettings.TIME:
                    items = timeUnitsLocalizer.GetAllLocalizedStringstoStrings();
                    break;
            }

            // SettingExplainerSettingUpdated reads the selected index back as an enum value, so
            // the position of each added item is what links it to a unit.
            foreach (var item in items)
            {
                pair.Val.AddDropDownMenuItem(item, false, false);
            }
        }
    }

    private void SubscribeToExplainerDropdownActions()
    {
        foreach (var pair in dropdowns)
        {
            // The index is ignored: any selection change rewrites every unit field from all
            // dropdowns at once.
            pair.Val.AddDropdownActionSelected((index) => { SettingExplainerSettingUpdated(); });
        }
    }

    /// <summary>
    /// Pushes the current profile's saved units into the dropdowns and into GlobalSimData.
    /// Registered as the profile change action, so it reruns every time the profile switches;
    /// the dropdowns are selected without their action, which would save the profile again.
    /// </summary>
    public override void GetSavedSettings()
    {
        DefaultDisplaySerializables od = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle();

        foreach (var pair in dropdowns)
        {
            switch (pair.Key)
            {
                case DisplayDefaultSettings.SPEED:
                    pair.Val.SelectDropDownMenuItem(od.DistanceUnit, true);
                    GlobalSimData.ChangeSpeedUnit(GetBackEndEnumFromMap( unitMapSpeed, od.DistanceUnit));
                    break;
                case DisplayDefaultSettings.FUEL:
                    pair.Val.SelectDropDownMenuItem(od.FuelUnit, true);
                    GlobalSimData.ChangeFuelDisplayUnit(GetBackEndEnumFromMap(unitMapFuel, od.FuelUnit));
                    break;
                case DisplayDefaultSettings.PRESSURE:
                    pair.Val.SelectDropDownMenuItem(od.PressureUnit, true);
                    GlobalSimData.ChangePressureUnit(GetBackEndEnumFromMap(unitMapPressure, od.PressureUnit));
                    break;
                case DisplayDefaultSettings.TEMPERATURE:
                    pair.Val.SelectDropDownMenuItem(od.TemperatureUnit, true);
                    GlobalSimData.ChangeTemperatureUnit(GetBackEndEnumFromMap(unitMapTemperature, od.TemperatureUnit));
                    break;
                case DisplayDefaultSettings.TIME:
                    pair.Val.SelectDropDownMenuItem(od.TimeUnit, true);
                    // Time has no GlobalSimData call, so only the dropdown reflects the stored
                    // value.
                    break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the profile's display settings from the current selection of every dropdown and
    /// stores the profile; runs after any dropdown selection.
    /// </summary>
    private void SettingExplainerSettingUpdated()
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        DefaultDisplaySerializables od = profile.GetSerializablesSingle();

        foreach (var pair in dropdowns)
        {
            switch (pair.Key)
            {
                case DisplayDefaultSettings.SPEED:
                    od.DistanceUnit = pair.Val.GetSelectedIndexAsEnum<DisplaySettingDistanceUnits>();
                    break;
                case DisplayDefaultSettings.FUEL:
                    od.FuelUnit = pair.Val.GetSelectedIndexAsEnum<DisplaySettingFuelUnits>();
                    break;
                case DisplayDefaultSettings.PRESSURE:
                    od.PressureUnit = pair.Val.GetSelectedIndexAsEnum<DisplaySettingPressureUnits>();
                    break;
                case DisplayDefaultSettings.TEMPERATURE:
                    od.TemperatureUnit = pair.Val.GetSelectedIndexAsEnum<DisplaySettingTemperatureUnits>();
                    break;
                case DisplayDefaultSettings.TIME:
                    od.TimeUnit = pair.Val.GetSelectedIndexAsEnum<DisplaySettingTimeUnits>();
                    break;
            }
        }

        // The edited settings go back into the profile before the profile manager updates or adds
        // it; this method itself makes no GlobalSimData call.
        profile.ReplaceSerializablesSingle(od);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile);
    }

    /// <summary>
    /// These return the localized label for whatever unit value is passed in, not the one currently
    /// selected.
    /// </summary>
    public string GetCurrentDistanceUnitString(DisplaySettingDistanceUnits identifier)
    {
        return distanceUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    public string GetCurrentFuelUnitString(DisplaySettingFuelUnits identifier)
    {
        return fuelUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    public string GetCurrentPressureUnitString(DisplaySettingPressureUnits identifier)
    {
        return pressureUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    public string GetCurrentTemperatureUnitString(DisplaySettingTemperatureUnits identifier)
    {
        return temperatureUnitsLocalizer.GetLocalizedStringToString(identifier);
    }
    public string GetCurrentTimeUnitString(DisplaySettingTimeUnits identifier)
    {
        return timeUnitsLocalizer.GetLocalizedStringToString(identifier);
    }

    private DefaultDisplaySerializables GetSerializables()
    {
        return ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle();
    }

    /// <summary>
    /// Linear search that returns the value of the first pair whose key equals mapValue. With no
    /// match or an empty list it returns default(T), the enum member with numeric value zero; for
    /// example, a stored pressure unit missing from unitMapPressure makes ChangePressureUnit
    /// receive the Unit_Pressure value 0.
    /// </summary>
    public static T GetBackEndEnumFromMap<K, T>(List<SerializableKeyValuePair<K, T>> pairs, K mapValue) where K : System.Enum where T : System.Enum
    {
        foreach (var pair in pairs)
        {
            if (pair.Key.Equals(mapValue))
            {
                return pair.Val;
            }
        }

        return default;
    }

}
