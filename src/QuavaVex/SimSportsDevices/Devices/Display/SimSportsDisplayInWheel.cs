/*
 * A display built into a steering wheel. RequiresWheel is true, so the base Initialize waits for a
 * wheel, links it and discards the display if none appears. The class supplies its names, a shared
 * display identifier, the firmware identifiers and the HID vid/pid holders that identify the
 * hardware.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Display;
using MadWizard.WinUSBNet;

namespace QuavaVex.SimSportsDevices.Devices.Display
{
    public class SimSportsDisplayInWheel : SimSportsDisplay
    {
        private static string Name => "Wheel Display";
        private static string UiName => "Wheel Display";
        /// <summary>
        /// True sends this display down the base class's wheel-wait path, which has a five-second
        /// limit and discards the display if no wheel is found.
        /// </summary>
        public override bool RequiresWheel => true;

        private static SimSportsDisplayIdentifier DeviceIdentifier { get; } = new SimSportsDisplayIdentifier(SimDeviceType.Display, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Both shortcuts read from DeviceIdentifier, so they always match it.
        /// </summary>
        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        /// <summary>
        /// Because a property named SimDeviceType has type SimDeviceType, C# lets
        /// SimDeviceType.SteeringWheel resolve to the enum member here.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.SteeringWheel, SimDeviceType.Display, SimDeviceClass.Invicta };
        private static readonly Guid DeviceGuid = new Guid("4a98fe50-36ce-47f7-8428-84c54c72425f");
        /// <summary>
        /// Builds a new array on every read. Both entries share vid 9267 and DeviceGuid, and differ
        /// only in pid.
        /// </summary>
        public static HidPidVidHolder[] PidVidHolders
        {
            get
            {
                return new HidPidVidHolder[]
                {
                    new HidPidVidHolder(vid: 9267, pid: 62464, writeInterval: 1000, deviceGuid: DeviceGuid),
                    new HidPidVidHolder(vid: 9267, pid: 62466, writeInterval: 1000, deviceGuid: DeviceGuid),
                };
            }
        }


        /// <summary>
        /// Goes through the handle-based base constructor, which sets up no WinUSB communicator or
        /// touch status.
        /// </summary>
        public SimSportsDisplayInWheel(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle, uint bufferSize = 64, Dictionary<int, SafeFileHandle> gamepadCollectionHandles = null) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadCollectionHandles)
        { }

        public SimSportsDisplayInWheel(USBDevice usbDevice, PidVidHolder pidVidHolder, string usbPath) : base(usbDevice, pidVidHolder, usbPath)
        { }

        public override SimDeviceType GetSupportedDeviceType() => SimDeviceType;

        /// <summary>
        /// A null Leds collection counts as having no LEDs.
        /// </summary>
        public override bool HasLeds()
        {
            return Leds == null ? false : Leds.Count > 0;
        }
        public override string GetDeviceName()
        {
            return Name;
        }
        public override string GetDeviceUiName()
        {
            return UiName;
        }
        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }
        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }
        /// <summary>
        /// Returns the same static object as GetDeviceIdentifier.
        /// </summary>
        public override SimSportsDisplayIdentifier GetDisplayIdentifier()
        {
            return DeviceIdentifier;
        }
    }
}
