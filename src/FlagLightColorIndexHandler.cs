/*
 * Pairs a serialized steering-wheel description (class, manufacturer, wheel type) with an array of
 * flag-light indices, and builds a steering-wheel identifier from those fields on request.
 */
using System;
using QuavaVex.SimSportsDevices;
using QuavaVex.SimSportsDevices.Devices.Wheel;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using UnityEngine;

[Serializable]
public class FlagLightColorIndexHandler
{
    [SerializeField] private SimDeviceClass simClass;
    [SerializeField] private SimDeviceManufacturer simManufacturer;
    [SerializeField] private SimDeviceWheelType simWheelType;

    [SerializeField]
    private int[] FlagLightIndexMap;

    public int[] GetFlagLightIndexMap() { return FlagLightIndexMap; }
    public SimSportsSteeringWheelIdentifier GetIdentifier()
    {
        // The device type, the false argument and the default hardware id are fixed here, so only
        // the three serialized fields differ between identifiers.
        return new SimSportsSteeringWheelIdentifier(SimDeviceType.SteeringWheel, simClass, simManufacturer, simWheelType,false, SimSportsWheelHardwareId.Default);
    }
}
