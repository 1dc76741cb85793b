/*
 * Holds handbrake calibration settings in two shapes: a serializable container that can be edited
 * and stored, and a record that carries the same range and padding values. The record is filled
 * from either the handbrake container or the pedal `CalibrationValuesContainer` by copying fields
 * that have the same names.
 */
using Mediators.Pedals;

namespace Mediators.Handbrake
{
    [System.Serializable]
    public class HandbrakeCalibrationValuesContainer
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;
        public int CalibrationRangeNeeded;

        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;
        
        public float CalibrationStartRangeScale = 1f;    //multiplier  of current calibration values to generate optimal values
        
        /// <summary>
        /// Neither record constructor copies this field, so the pedal position stays only on the
        /// container.
        /// </summary>
        public QuavaVex.Services.Analog.PedalPosition PedalPosition;
    }
    
    public record HandbrakeCalibrationRangeInfo
    {
        public float CalibrationRangeMin;
        public float CalibrationRangeMax;
        public float CalibrationRangeNeeded;

        public ushort CalibrationPaddingMinVal;
        public ushort CalibrationPaddingMaxVal;

        public float CalibrationStartRangeScale;

        /// <summary>
        /// Every field keeps its default, so `CalibrationStartRangeScale` is 0 here, while the
        /// container starts it at 1.
        /// </summary>
        public HandbrakeCalibrationRangeInfo()
        {
            
        }

        public HandbrakeCalibrationRangeInfo(HandbrakeCalibrationValuesContainer calibrationValuesContainer)
        {
            CalibrationRangeMin            = calibrationValuesContainer.CalibrationRangeMin;
            CalibrationRangeMax            = calibrationValuesContainer.CalibrationRangeMax;
            CalibrationRangeNeeded         = calibrationValuesContainer.CalibrationRangeNeeded;
            
            CalibrationPaddingMinVal       = calibrationValuesContainer.CalibrationPaddingMinVal;
            CalibrationPaddingMaxVal       = calibrationValuesContainer.CalibrationPaddingMaxVal;
            
            CalibrationStartRangeScale     = calibrationValuesContainer.CalibrationStartRangeScale;
        }

        /// <summary>
        /// Copies the same six values from the pedal container, so handbrake and pedal calibration
        /// data end up in one record type.
        /// </summary>
        public HandbrakeCalibrationRangeInfo(CalibrationValuesContainer calibrationValuesContainer)
        {
            CalibrationRangeMin            = calibrationValuesContainer.CalibrationRangeMin;
            CalibrationRangeMax            = calibrationValuesContainer.CalibrationRangeMax;
            CalibrationRangeNeeded         = calibrationValuesContainer.CalibrationRangeNeeded;
            
            CalibrationPaddingMinVal       = calibrationValuesContainer.CalibrationPaddingMinVal;
            CalibrationPaddingMaxVal       = calibrationValuesContainer.CalibrationPaddingMaxVal;
            
            CalibrationStartRangeScale     = calibrationValuesContainer.CalibrationStartRangeScale;
        }
    }
}
