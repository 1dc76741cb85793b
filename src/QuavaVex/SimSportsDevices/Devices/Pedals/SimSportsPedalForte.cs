/*
 * Concrete pedal model that fixes its identity, names and firmware identifiers in static members
 * and forwards both connection kinds to the base pedal. Every identity override returns the same
 * static DeviceIdentifier, so the device type, class and pedal hardware id reported stay
 * consistent.
 */
using System;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices;
using System.Collections.Generic;
using ServicesAndManagers;
using QuavaVex.Services.DAO;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices;

namespace QuavaVex.SimSportsDevices.Devices.Pedals
{
  public class SimSportsPedalForte : SimSportsPedal
  {
    static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
    static string Name => "Forte Pedals";

    private static SimSportsPedalIdentifier DeviceIdentifier { get; } =
      new(SimDeviceType.Pedal, QuavaVex.SimSportsDevices.SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin, false, SimSportsPedalHardwareId.Forte);

    static string UiName => "Forte";
    static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

    private static List<Enum> FirmwareIdentifiers { get; } = new()
    {
      QuavaVex.SimSportsDevices.SimDeviceType.Pedal,
    };

    /// <summary>
    /// Builds a new array on every access.
    /// </summary>
    public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[] {
      new HidPidVidHolder(
        9267, 61697, //FORTE
        5000, 2
      ),
    };

    /// <summary>
    /// HID path passes 64 explicitly as the buffer size.
    /// </summary>
    public SimSportsPedalForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle, 64, gamepadSafeFileHandles)
    {
    }

    /// <summary>
    /// CAN path takes its buffer size from the host communicator inside the base constructor.
    /// </summary>
    public SimSportsPedalForte(string usbPath, CanPidVidHolder pidVidHolder, DeviceUsbCommunicatorAsync deviceUsbCommunicatorCanHost) : base(usbPath, pidVidHolder, deviceUsbCommunicatorCanHost)
    {
    }

    public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;
    public override string GetDeviceName() => Name;
    public override string GetDeviceUiName() => UiName;
    public override SimSportsDeviceIdentifier GetDeviceIdentifier() => DeviceIdentifier;
    public override List<Enum> GetFirmwareIdentifiers() => FirmwareIdentifiers;
    public override SimSportsPedalIdentifier GetPedalIdentifier() => DeviceIdentifier;
  }
}
