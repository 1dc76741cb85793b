/*
 * Record holding a pedal's calibration range settings, either left at defaults or copied field by
 * field from a CalibrationValuesContainer, without the container's pedal position.
 */
namespace Mediators.Pedals
{
  public record PedalCalibrationRangeInfo
  {
    public float CalibrationRangeMin;
    public float CalibrationRangeMax;
    public float CalibrationRangeNeeded;
    public ushort CalibrationPaddingMinVal;
    public ushort CalibrationPaddingMaxVal;
    public float CalibrationStartRangeScale;
    
    public PedalCalibrationRangeInfo()
    {
      
    }

    /// <summary>
    /// Reads every field without a null check, so a null container throws NullReferenceException.
    /// </summary>
    public PedalCalibrationRangeInfo(CalibrationValuesContainer calibrationValuesContainer)
    {
      CalibrationRangeMin = calibrationValuesContainer.CalibrationRangeMin;
      CalibrationRangeMax = calibrationValuesContainer.CalibrationRangeMax;
      // The container stores the needed range as an int; it widens implicitly to float here.
      CalibrationRangeNeeded = calibrationValuesContainer.CalibrationRangeNeeded;
      CalibrationPaddingMinVal = calibrationValuesContainer.CalibrationPaddingMinVal;
      CalibrationPaddingMaxVal = calibrationValuesContainer.CalibrationPaddingMaxVal;
      CalibrationStartRangeScale = calibrationValuesContainer.CalibrationStartRangeScale;
    }
  }
}
