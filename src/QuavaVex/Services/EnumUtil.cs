using System;
using Race_Hub_Scripts.SimSportsDevices.DataObjects.Pedals;

namespace QuavaVex.Services
{
    /// <summary>
    /// Enum conversions for packets and lookups.
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// The enum's numeric value, whatever its underlying type.
        /// </summary>
        public static int EnumToInt(this Enum value) => Convert.ToInt32(value);

        public static byte EnumToByte(this Enum value) => Convert.ToByte(value);

        /// <summary>
        /// The feature a device needs for the given calibration mode.
        /// </summary>
        public static PedalFeatureType PedalCalibrationModeToPedalFeature(PedalCalibrationModeType mode)
        {
            return mode == PedalCalibrationModeType.Automatic
                ? PedalFeatureType.CalibrationModeAutomatic
                : PedalFeatureType.CalibrationModeManual;
        }
    }
}
