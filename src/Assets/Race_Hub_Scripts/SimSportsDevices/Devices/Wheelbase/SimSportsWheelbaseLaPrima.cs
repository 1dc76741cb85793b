/*
 * Describes the La Prima wheelbase as a Forte variant. It keeps Forte's 61-byte buffer, 0.78
 * torque constant, firmware identifiers and side map. It lowers torque to 12 Nm and sets the strip
 * metrics to zero, so Forte's constructor builds an empty LED list. Upgrade state comes from the
 * stored max motor current, and the slew rate and hardware type follow it.
 */
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.Wheelbase;
using QuavaVex;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    public class SimSportsWheelbaseLaPrima : SimSportsWheelbaseForte
    {
        private static string Name => "La Prima Wheelbase";

        private static string UiName => "La Prima";

        public static new HidPidVidHolder[] DeviceIds =>
            new HidPidVidHolder[] { new HidPidVidHolder(9267, 62211, 10000u) };

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public override float MaxTorqueNm => 12f;

        protected override float MaxSlewRateNmS => 4000f;

        protected float MaxSlewRateNmSUpgraded => 6700f;

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.LaPrima, SimDeviceManufacturer.Calvelin);

        /// <summary>
        /// Forte's InitializeLedStrips reads these virtually during construction, giving a list of
        /// 0 * 0 = 0 LEDs.
        /// </summary>
        public override int LedStripCount => 0;
        public override int LedStripLength => 0;

        public SimSportsWheelbaseLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(
            USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
        {
        }

        /// <summary>
        /// Passes bufferSize on to Forte's second constructor; GetBufferSize still returns Forte's
        /// 61.
        /// </summary>
        public SimSportsWheelbaseLaPrima(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null,
            uint bufferSize = 61u) : base(
            USBPath, writeHandle, readHandle, gamepadSafeFileHandles, bufferSize)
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

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        public override bool IsUpgraded()
        {
            // The threshold is inclusive: 16000 counts as upgraded and 15999 does not.
            return this[WheelbaseHardwareSettings.addr_max_motor_current] >= 16000u;
        }

        public override float GetSlewRateMax()
        {
            // A max motor current of 15999 gives 4000 Nm/s; 16000 gives 6700 Nm/s, the same as
            // Forte's limit.
            return IsUpgraded() ? MaxSlewRateNmSUpgraded : MaxSlewRateNmS;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            // originalType true reports LaPrima regardless of the upgrade.
            return IsUpgraded() && !originalType ? WheelbaseHardwareType.LaPrimaPlus : WheelbaseHardwareType.LaPrima;
        }
    }
}
