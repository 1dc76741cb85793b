/*
 * Serializable data classes that pair a device class with a hardware enum value; the pedal and
 * wheelbase subclasses fix that enum's type and add fields for their own hardware properties.
 */
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Pedals;
using System;

[Serializable]
public class DeviceUpgradeOverride<T>
{
    public SimDeviceClass DeviceClass; //overrides over a device class
    public T deviceEnum; //normal enum
}

/// <summary>
/// Binding T to SimSportsPedalHardwareId types the inherited deviceEnum field as a pedal hardware
/// id.
/// </summary>
[Serializable]
public class PedalUpgradeOverride : DeviceUpgradeOverride<SimSportsPedalHardwareId>
{
    public PedalBrakeVariant brakeVariant;
    public PedalBrakeType brakeType;
    public PedalLedLayoutType LedLayoutType;
    public bool absCapable;

    public bool isSingles;
}

[Serializable]
public class WheelbaseUpgradeOverride : DeviceUpgradeOverride<Assets.Race_Hub_Scripts.SimSportsDevices.WheelbaseHardwareType>
{
    public int torquelimit_cont;
    public int torquelimit_peak;
    public int max_output_power;
}
