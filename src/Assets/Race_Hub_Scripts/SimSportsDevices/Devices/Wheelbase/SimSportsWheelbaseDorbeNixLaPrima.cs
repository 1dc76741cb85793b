/*
 * Defines the DorbeNix-made La Prima wheelbase by reusing the La Prima class and changing only its
 * identity: names, device ID, identifier and hardware type. Everything else comes from
 * SimSportsWheelbaseLaPrima and SimSportsWheelbaseForte, including the 16000 motor-current upgrade
 * check, the slew rates, the 0.78 torque constant and the 61-byte buffer.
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
    public sealed class SimSportsWheelbaseDorbeNixLaPrima : SimSportsWheelbaseLaPrima
    {
        private static string Name => "Tony Lorvetor Wheelbase";

        private static string UiName => "Tony Lorvetor";

        /// <summary>
        /// new hides the parent's static list, so code reading this type's DeviceIds sees only this
        /// one entry.
        /// </summary>
        new public static HidPidVidHolder[] DeviceIds => new HidPidVidHolder[]
                    { new HidPidVidHolder(9267, 62214, 10000u) };

        private static SimDeviceType SimDeviceType => DeviceIdentifier.DeviceType;
        private static SimDeviceClass SimDeviceClass => DeviceIdentifier.DeviceClass;


        private static SimSportsDeviceIdentifier DeviceIdentifier { get; } =
            new SimSportsDeviceIdentifier(SimDeviceType.Wheelbase, SimDeviceClass.LaPrima,
                SimDeviceManufacturer.DorbeNix);

        /// <summary>
        /// With four arguments this resolves to La Prima's overload that needs no default
        /// parameter, which in turn reaches Forte's constructor with the fixed 61-byte buffer.
        /// </summary>
        public SimSportsWheelbaseDorbeNixLaPrima(string USBPath, SafeFileHandle writeHandle,
            SafeFileHandle readHandle,
            Dictionary<int, SafeFileHandle> gamepadSafeFileHandles = null) : base(
            USBPath, writeHandle, readHandle, gamepadSafeFileHandles)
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

        /// <summary>
        /// Pass originalType true to get DorbeNix even on an upgraded unit; otherwise the inherited
        /// IsUpgraded picks DorbeNixPlus.
        /// </summary>
        public override WheelbaseHardwareType GetWheelbaseHardwareType(bool originalType = false)
        {
            return IsUpgraded() && !originalType
                ? WheelbaseHardwareType.DorbeNixPlus
                : WheelbaseHardwareType.DorbeNix;
        }
    }
}
