/*
 * Serializable pairing of one device value with the values it may be upgraded to; IsDeviceEnum
 * matches a queried value using Equals.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class DeviceUpgradeRestriction<T>
{
    [SerializeField] private T deviceEnum;
    [SerializeField] private List<T> upgradableTo;

    public List<T> GetValidUpgrades()
    {
        return upgradableTo;
    }

    public bool IsDeviceEnum(T deviceEnumToCompare)
    {
        return deviceEnumToCompare.Equals(deviceEnum);
    }
}
