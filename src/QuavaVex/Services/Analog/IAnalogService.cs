/*
 * Declares the per-pin analog operations a device service offers: reading and writing calibration
 * limits, deadzones, the analog mode and response curves, plus a sensitivity that applies without
 * a pin number.
 */
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;
using System;

namespace QuavaVex.Services.Analog
{
    public interface IAnalogService
    {
        int GetAnalogMode(int pinNum);

        /// <summary>
        /// Calibration and deadzone getters with WithAction take an expected value alongside the
        /// pin and return an int.
        /// </summary>
        int GetCalibrationMaxWithAction(int pinNum, int expectedValue);

        int GetCalibrationMinWithAction(int pinNum, int expectedValue);

        void SetCalibrationMax(int pinNum, UInt16 Value);

        void SetCalibrationMin(int pinNum, UInt16 Value);

        int GetDeadzoneMaxWithAction(int pinNum, int expectedValue);

        int GetDeadzoneMinWithAction(int pinNum, int expectedValue);

        void SetDeadzoneMax(int pinNum, UInt16 Value);

        void SetDeadzoneMin(int pinNum, UInt16 Value);

        /// <summary>
        /// Sets a pin's calibration maximum and minimum, both deadzones and the response curve's
        /// active state in one call.
        /// </summary>
        void SetCalibrationsAndDeadzones(int pinNum, UInt16 calibrationMax, UInt16 calibrationMin, UInt16 deadzoneMax, UInt16 deadzoneMin, Boolean responseCurveActive);

        ReadOnlyAnalogPin GetCalibrationsAndDeadzonesWithAction(int pinNum);

        void SetAnalogMode(int pinNum, int mode);

        /// <summary>
        /// Changes one point of a pin's response curve, chosen by its index, to the given output
        /// value.
        /// </summary>
        void SetResponseCurveValue(int pinNum, int valueCurveIndex, int valueOutput);

        /// <summary>
        /// useReplacementQueue defaults to true when a caller leaves it out.
        /// </summary>
        void SetFullResponseCurveWithAction(int pinNum, UInt16[] responseCurve, bool useReplacementQueue = true);

        UInt16[] GetResponseCurveWithAction(int pinNum);

        /// <summary>
        /// Takes no pin number; the matching setter takes a single byte.
        /// </summary>
        int GetAnalogSensitivity(bool forceCallToDevice);

        void SetAnalogSensitivity(byte sensitivity);

    }
}
