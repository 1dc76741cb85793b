using System;
using System.Collections.Generic;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

/// <summary>
/// A device that was added to or removed from the global device manager, described as it was at
/// that moment; bootloader devices have no serial number or versions.
/// </summary>
public class DeviceChangedEventArgs : EventArgs
{
    public DeviceChangedEventType eventType;
    /// <summary>
    /// The device's hash id, the key of the manager's tables.
    /// </summary>
    public int deviceId;
    public SimSportsDeviceIdentifier deviceIdentifier;
    public string deviceName;
    public string serialNumber;
    public IFirmwareVersion firmwareVersion;
    public IFirmwareVersion bootloaderVersion;
    public List<Enum> firmwareIdentifiers;
}
