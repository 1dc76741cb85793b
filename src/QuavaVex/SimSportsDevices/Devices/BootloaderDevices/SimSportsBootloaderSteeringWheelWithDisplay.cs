/*
 * Describes three devices in bootloader mode by fixed data. Each class derives from
 * SimSportsBootloaderDevice and overrides getters that return its identifier, display name,
 * firmware start address, firmware identifier list and bootloader ids. The constructors only pass
 * the USB device info and id holder to the base class, so the classes differ only in their
 * constants. The two wheelbase variants share a firmware start address and differ in device class,
 * identifier list and bootloader id.
 */
using System;
using System.Collections.Generic;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using UnityEngine;

namespace QuavaVex.SimSportsDevices.Devices.BootloaderDevices
{
    public class SimSportsBootloaderSteeringWheelWithDisplay : SimSportsBootloaderDevice
    {
        private static string Name => "Steering Wheel";
        /// <summary>
        /// Type, class and manufacturer together set this device apart from the wheelbases below,
        /// which share its manufacturer.
        /// </summary>
        private static readonly SimSportsDeviceIdentifier DeviceIdentifier = new(SimDeviceType.SteeringWheel, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Expression-bodied, so each access builds a new array, and a caller's changes to it do
        /// not affect later reads.
        /// </summary>
        public static PidVidHolder[] BootloaderIds => new[]
        {
            new PidVidHolder(9267, 46080, 10000),
        };

        private static ulong AddressFirmwareStart => 0x8020000;
        /// <summary>
        /// Mixes SimDeviceType and SimDeviceClass values in one list of Enum. Unlike BootloaderIds,
        /// this list is created once and the same instance is returned by every call, so a caller's
        /// changes are seen by all instances.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new()
        {
            SimDeviceType.SteeringWheel,
            SimDeviceType.Display,
            SimDeviceClass.Invicta
        };

        private static List<string> IncompatiblePathIdentifierStrings => new(); // compatible with all

        /// <summary>
        /// Adds no state; all setup is done by the base constructor.
        /// </summary>
        public SimSportsBootloaderSteeringWheelWithDisplay(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }

        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override ulong GetAddressFirmwareStart()
        {
            return AddressFirmwareStart;
        }

        public override PidVidHolder[] GetBootloaderIds()
        {
            return BootloaderIds;
        }
    }

    public class SimSportsBootloaderWheelBase : SimSportsBootloaderDevice
    {
        private static string Name => "Wheelbase";

        private static readonly SimSportsDeviceIdentifier DeviceIdentifier = new(SimDeviceType.Wheelbase, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Holds only the device type, while the Initium variant also lists its class.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new()
        {
            SimDeviceType.Wheelbase
        };

        public static PidVidHolder[] BootloaderIds => new[]
        {
            new PidVidHolder(9267, 45824, 10000)
        };

        /// <summary>
        /// Same start address as SimSportsBootloaderWheelBaseInitium.
        /// </summary>
        private static ulong AddressFirmwareStart => 0x90000000;

        private static List<string> IncompatiblePathIdentifierStrings => new();

        public SimSportsBootloaderWheelBase(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }

        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override ulong GetAddressFirmwareStart()
        {
            return AddressFirmwareStart;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override PidVidHolder[] GetBootloaderIds()
        {
            return BootloaderIds;
        }
    }

    public class SimSportsBootloaderWheelBaseInitium : SimSportsBootloaderDevice
    {
        private static string Name => "Wheelbase Initium";

        /// <summary>
        /// Shares type and manufacturer with SimSportsBootloaderWheelBase. The two are told apart
        /// by SimDeviceClass.Initium and by the bootloader id.
        /// </summary>
        private static readonly SimSportsDeviceIdentifier DeviceIdentifier = new(SimDeviceType.Wheelbase, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);

        private static List<Enum> FirmwareIdentifiers { get; } = new()
        {
            SimDeviceType.Wheelbase,
            SimDeviceClass.Initium
        };

        public static PidVidHolder[] BootloaderIds => new[]
        {
            new PidVidHolder(9267, 46848, 10000)
        };

        private static ulong AddressFirmwareStart => 0x90000000;

        private static List<string> IncompatiblePathIdentifierStrings => new();

        public SimSportsBootloaderWheelBaseInitium(MadWizard.WinUSBNet.USBDeviceInfo usbDeviceInfo, PidVidHolder pidVidHolder) : base(usbDeviceInfo, pidVidHolder)
        {
        }

        public override SimSportsDeviceIdentifier GetDeviceIdentifier()
        {
            return DeviceIdentifier;
        }

        public override string GetDeviceName()
        {
            return Name;
        }

        public override ulong GetAddressFirmwareStart()
        {
            return AddressFirmwareStart;
        }

        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override PidVidHolder[] GetBootloaderIds()
        {
            return BootloaderIds;
        }
    }
}
