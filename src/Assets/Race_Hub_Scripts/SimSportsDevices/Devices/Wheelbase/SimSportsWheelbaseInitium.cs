/*
 * Describes the Initium wheelbase, whose behaviour switches on a single hardware setting.
 * IsUpgraded reads the max motor current through the base indexer on every call, and the torque
 * constant, slew-rate limit and hardware type each follow from that test. The class has no LEDs
 * (zero strips and an empty side map) and a 64-byte buffer. It reports itself as self-upgradable
 * and CAN-based, and turns two features off in SetSupportedFeatures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mediators.LedRendering;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using QuavaVex;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;
// ReSharper disable ClassWithVirtualMembersNeverInherited.Global
// ReSharper disable InconsistentNaming

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    public class SimSportsWheelbaseInitium : SimSportsWheelbase
    {
        private const uint BufferSize = 64;

        private static string Name => "Initium Wheelbase";
        private static string UiName => "Initium";

        public new static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[]
        {
            new HidPidVidHolder(9267, 62212, 10000)
        };

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Initium, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Unlike Forte and Invicta, these firmware identifiers carry the device class as well as
        /// the type.
        /// </summary>
        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Wheelbase, SimDeviceClass.Initium };

        private const float TorqueConstantLowPower = 0.775f; // Value for low power mode

        private const float TorqueConstant = 0.71f;

        public override float MaxTorqueNm => 8f;

        public override float MaxSafeTorqueNm => 5f;

        protected override float MaxSlewRateNmS => 2000f; // Value for low power mode

        /// <summary>
        /// GetSlewRateMax uses this in place of MaxSlewRateNmS once IsUpgraded holds.
        /// </summary>
        protected float MaxSlewRateNmSUpgraded => 2500f;

        public override int LedStripCount => 0;
        public override int LedStripLength => 0;


        public override bool SelfUpgradable => true;

        public override bool UsesCan => true;

        public SimSportsWheelbaseInitium(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle,
            BufferSize, gamepadSafeFileHandles)
        {
        }

        public SimSportsWheelbaseInitium(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null,
            uint bufferSize = BufferSize) : base(USBPath, writeHandle, readHandle, bufferSize, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Empty map, consistent with LedStripCount being 0, so no strip belongs to any side.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } =
            new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(
                new Dictionary<WheelbaseLedStripSide, List<int>>()
            );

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

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override float GetTorqueConstant()
        {
            // Upgraded units get 0.71 and others 0.775; for example, a max motor current of 8500
            // gives 0.775 and 9000 gives 0.71.
            return IsUpgraded() ? TorqueConstant : TorqueConstantLowPower;
        }

        public override uint GetBufferSize()
        {
            return BufferSize;
        }

        public override bool IsUpgraded()
        {
            // The threshold is inclusive: 9000 counts as upgraded and 8999 does not. The setting
            // is read on each call, so the result follows any change to the stored value.
            return this[WheelbaseHardwareSettings.addr_max_motor_current] >= 9000;
        }

        public override float GetSlewRateMax()
        {
            // A max motor current of 8500 gives 2000 Nm/s, and 9000 gives 2500 Nm/s.
            return IsUpgraded() ? MaxSlewRateNmSUpgraded : MaxSlewRateNmS;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // originalType true forces Initium even when upgraded, so callers can get the base
            // model.
            return IsUpgraded() && !originalType ? WheelbaseHardwareType.InitiumPlus : WheelbaseHardwareType.Initium;
        }

        /// <summary>
        /// Marks HighTorqueMode and iRacing360Hz as unsupported on this model by overwriting those
        /// entries in the base's SupportedFeatures.
        /// </summary>
        protected override void SetSupportedFeatures()
        {
            SupportedFeatures[WheelbaseFeatureType.HighTorqueMode] = false;
            SupportedFeatures[WheelbaseFeatureType.iRacing360Hz] = false;
        }
    }
}
