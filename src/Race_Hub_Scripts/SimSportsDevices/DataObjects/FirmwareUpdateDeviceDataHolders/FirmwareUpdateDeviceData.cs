/*
 * Picks the firmware-update data holder for a device type; only wheelbases have one.
 */
using System;

namespace Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareUpdateDeviceDataHolders
{
    public static class FirmwareUpdateDeviceData
    {
        public static IFirmwareUpdateDeviceData GetDeviceDataObject(QuavaVex.SimSportsDevices.SimDeviceType type)
        {
            // Listed non-wheelbase types fall through to a null return, so callers must handle a
            // null holder; any other enum value throws ArgumentOutOfRangeException.
            switch (type)
            {
                case QuavaVex.SimSportsDevices.SimDeviceType.Wheelbase:
                {
                    return new FirmwareUpdateDeviceDataWheelbase();
                }
                case QuavaVex.SimSportsDevices.SimDeviceType.SteeringWheel:
                case QuavaVex.SimSportsDevices.SimDeviceType.Pedal:
                case QuavaVex.SimSportsDevices.SimDeviceType.GearShifter:
                case QuavaVex.SimSportsDevices.SimDeviceType.Handbrake:
                case QuavaVex.SimSportsDevices.SimDeviceType.ButtonBox:
                case QuavaVex.SimSportsDevices.SimDeviceType.Display:
                case QuavaVex.SimSportsDevices.SimDeviceType.MotionRig:
                case QuavaVex.SimSportsDevices.SimDeviceType.None:
                break;
                default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            return null;
        }
    }
}
