using System;
using Assets.Race_Hub_Scripts.SimSportsDevices;
using Humanizer;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;

/// <summary>
/// Names of device variants as the upgrade menus show them: the variant's enum name in words,
/// e.g. LaPrimaPlus gives "La Prima Plus".
/// </summary>
public static class DeviceNameHandler
{
    /// <summary>
    /// The variant enum depends on the device type (pedal hardware id, wheelbase hardware type,
    /// wheel class); each is named the same way.
    /// </summary>
    public static string GetDeviceName<T>(SimDeviceType deviceType, T deviceEnum)
    {
        return deviceEnum is Enum value ? value.ToString().Humanize(LetterCasing.Title) : deviceEnum?.ToString() ?? string.Empty;
    }

    public static string GetWheelbaseName(WheelbaseHardwareType wheelbaseHardwareType) => GetDeviceName(SimDeviceType.Wheelbase, wheelbaseHardwareType);

    public static string GetPedalClassName(SimSportsPedalHardwareId pedalHardwareId) => GetDeviceName(SimDeviceType.Pedal, pedalHardwareId);
}
