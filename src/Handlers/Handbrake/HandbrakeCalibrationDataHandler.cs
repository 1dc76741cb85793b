using System;
using Handlers.Pedals;
using Mediators.Handbrake;
using Mediators.Pedals;
using QuavaVex.SimSportsDevices.DataObjects;

namespace Handlers.Handbrake
{
    /// <summary>
    /// The calibration bar of the handbrake: the pedal calibration bar, with its padding taken
    /// from the handbrake's calibration ranges.
    /// </summary>
    [Serializable]
    public class HandbrakeCalibrationDataHandler : PedalCalibrationDataHandler
    {
        /// <summary>
        /// Loads the stored pin calibration, as SetPedalCalibrationValues does for pedals.
        /// </summary>
        public void SetHandbrakeCalibrationValues(AnalogPin pin)
        {
            var rangeInfo = MediatorHandbrakeMaster.Instance.GetHandbrakePinRangeInfo(pedalPin);

            _calibrationRangeMin = NormalizationUtil.GetNormalizedValue(pin.CalibrationMin, 0, 65535);
            _calibrationRangeMax = NormalizationUtil.GetNormalizedValue(pin.CalibrationMax, 0, 65535);
            _normalizedCalibrationDict[PedalCalibration.MinCalibration] =
                NormalizationUtil.GetNormalizedValue(pin.CalibrationMin - rangeInfo.CalibrationPaddingMinVal, 0, 65535);
            _normalizedCalibrationDict[PedalCalibration.MaxCalibration] =
                NormalizationUtil.GetNormalizedValue(pin.CalibrationMax + rangeInfo.CalibrationPaddingMaxVal, 0, 65535);
        }
    }
}
