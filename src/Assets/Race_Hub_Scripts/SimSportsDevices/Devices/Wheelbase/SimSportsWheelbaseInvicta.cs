/*
 * Describes the sealed Invicta wheelbase with fixed values only: 61-byte buffer, 1.333 torque
 * constant, 9400 Nm/s slew limit, 6 strips of 26 LEDs and an identifier. It never reports an
 * upgrade, so no setting changes its torque constant or hardware type, and it keeps the base
 * class's MaxTorqueNm. Unlike Forte, its single constructor does nothing beyond the base
 * constructor, so no LED list is built in this class.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using QuavaVex;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using Mediators.LedRendering;
// ReSharper disable InconsistentNaming

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    public sealed class SimSportsWheelbaseInvicta : SimSportsWheelbase
    {
        private const uint BufferSize = 61;

        private const float TorqueConstant = 1.333f;

        private static string Name => "Invicta Wheelbase";

        private static string UiName => "Invicta";

        public new static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[1]
        {
            new HidPidVidHolder(9267, 62208, 10000u)
        };

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        protected override float MaxSlewRateNmS => 9400f;

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } =
            new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Invicta, SimDeviceManufacturer.Calvelin);

        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>
        {
            SimDeviceType.Wheelbase
        };

        public override int LedStripCount => 6;

        public override int LedStripLength => 26;

        /// <summary>
        /// Each side owns two strips, covering indexes 0–5 once each, which matches LedStripCount
        /// of 6.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } = new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(
            new Dictionary<WheelbaseLedStripSide, List<int>>()
            {
                { WheelbaseLedStripSide.Left, new List<int>(){0, 1} },
                { WheelbaseLedStripSide.Top, new List<int>(){2, 3} },
                { WheelbaseLedStripSide.Right, new List<int>(){4, 5} },
            }
        );

        /// <summary>
        /// The only constructor, with the buffer size fixed to 61; because the class is sealed,
        /// there are no subclasses to pass another size.
        /// </summary>
        public SimSportsWheelbaseInvicta(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle,
            BufferSize, gamepadSafeFileHandles)
        {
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

        /// <summary>
        /// Returns the same static list on each call; it lists only the device type, not the class.
        /// </summary>
        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override float GetTorqueConstant()
        {
            return TorqueConstant;
        }

        public override uint GetBufferSize()
        {
            return BufferSize;
        }

        public override bool IsUpgraded()
        {
            return false;
        }

        /// <summary>
        /// Ignores originalType, since IsUpgraded is always false here.
        /// </summary>
        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            return WheelbaseHardwareType.Invicta;
        }
    }
}
