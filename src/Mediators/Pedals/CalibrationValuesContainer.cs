/*
 * Serializable calibration settings for one pedal position: range bounds, needed range, padding
 * values and a start range scale that defaults to 1.
 */
using System;
using QuavaVex.Services.Analog;

namespace Mediators.Pedals
{
  [Serializable]
  public class CalibrationValuesContainer
  {
    public PedalPosition PedalPosition;
    public float CalibrationRangeMin;
    public float CalibrationRangeMax;
    public int CalibrationRangeNeeded;
    public ushort CalibrationPaddingMinVal;
    public ushort CalibrationPaddingMaxVal;
    public float CalibrationStartRangeScale = 1;
  }
}
