/*
 * Describes the Forte wheelbase with fixed limits (18 Nm torque, 6700 Nm/s slew, 61-byte buffer,
 * 0.78 torque constant), its identifier, and an LED layout of 4 strips of 21 LEDs. Both
 * constructors forward to SimSportsWheelbase and then build the Leds list from the virtual strip
 * metrics. Subclasses that override those metrics, such as La Prima with zero strips, get their
 * own LED count from the same code. It never reports an upgrade.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Mediators.LedRendering;
using Microsoft.Win32.SafeHandles;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.DeviceLeds;
using QuavaVex;
using QuavaVex.SimSportsDevices;
using QuavaVex.Services;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.Devices.Wheelbase
{
    public class SimSportsWheelbaseForte : SimSportsWheelbase
    {
        private const uint BufferSize = 61;

        private const float TorqueConstant = 0.78f;

        private static string Name => "Forte Wheelbase";

        private static string UiName => "Forte";

        public new static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[1]
        {
            new HidPidVidHolder(9267, 62209, 10000u)
        };

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;

        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;

        public override float MaxTorqueNm => 18f;

        protected override float MaxSlewRateNmS => 6700f;

        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } = new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.Forte, SimDeviceManufacturer.Calvelin);


        private static List<Enum> FirmwareIdentifiers { get; } = new List<Enum>() { SimDeviceType.Wheelbase };

        public override int LedStripCount => 4;

        public override int LedStripLength => 21;

        /// <summary>
        /// Uses 0-based strip indexes 0–3, one side per strip, matching the four strips.
        /// </summary>
        public override ReadOnlyDictionary<WheelbaseLedStripSide, List<int>> LedStripIndexesPerSideDict { get; } = new ReadOnlyDictionary<WheelbaseLedStripSide, List<int>>(
            new Dictionary<WheelbaseLedStripSide, List<int>>()
            {
                { WheelbaseLedStripSide.Left, new List<int>(){0} },
                { WheelbaseLedStripSide.Top, new List<int>(){1,2} },
                { WheelbaseLedStripSide.Right, new List<int>(){3} },
            }
        );


        public SimSportsWheelbaseForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(USBPath, writeHandle, readHandle,
            BufferSize, gamepadSafeFileHandles)
        {
            InitializeLedStrips();
        }

        /// <summary>
        /// Overload for subclasses that pass their own buffer size; a call with only four arguments
        /// picks the overload above, since that one needs no default.
        /// </summary>
        public SimSportsWheelbaseForte(string USBPath, SafeFileHandle writeHandle, SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null,
            uint bufferSize = BufferSize) : base(USBPath, writeHandle, readHandle,
            bufferSize, gamepadSafeFileHandles)
        {
            InitializeLedStrips();
        }

        /// <summary>
        /// LEDs are added strip by strip, so LED n of strip s sits at position s * LedStripLength +
        /// n. For example, strip 2, LED 5 gives 2 * 21 + 5 = 47, out of 84 in total.
        /// </summary>
        private void InitializeLedStrips()
        {
            Leds = new List<SimDeviceLed>(LedStripCount * LedStripLength);
            for (var stripIndex = 0; stripIndex < LedStripCount; stripIndex++)
            {
                for (var LedIndex = 0; LedIndex < LedStripLength; LedIndex++)
                {
                    // The strip number given to WheelbaseLed is 1-based (stripIndex + 1), unlike
                    // the 0-based indexes in LedStripIndexesPerSideDict.
                    var led = new WheelbaseLed(LedIndex, stripIndex + 1, LedStripLength);
                    Leds.Add(led);
                }
            }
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
        /// Returns the same static list on every call, so a caller that changes it changes it for
        /// every instance.
        /// </summary>
        public override List<Enum> GetFirmwareIdentifiers()
        {
            return FirmwareIdentifiers;
        }

        public override SimDeviceType GetSupportedDeviceType()
        {
            return SimDeviceType;
        }

        /// <summary>
        /// Returns 0.78, equal to TorqueConstant; the La Prima classes inherit this value, as they
        /// don't override it.
        /// </summary>
        public override float GetTorqueConstant()
        {
            return 0.78f;
        }

        /// <summary>
        /// Returns the constant 61 even if the second constructor was given another bufferSize.
        /// </summary>
        public override uint GetBufferSize()
        {
            return BufferSize;
        }

        public override bool IsUpgraded()
        {
            return false;
        }

        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            return WheelbaseHardwareType.Forte;
        }
    }
}
