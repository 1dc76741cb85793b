/*
 * Freezes the settings of an AnalogPin into a read-only snapshot. The constructor copies each
 * value once into readonly fields, and the getters only return them. Later changes to the source
 * pin are therefore not seen through this object.
 */
using QuavaVex;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.DataObjects;
using Newtonsoft.Json;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects
{
    // Readonly so the pedal mediator won't mess around with them.
    public class ReadOnlyAnalogPin
    {
        public readonly int pinNumber;

        public int CalibrationMax { get => calibrationMax; }

        public int CalibrationMin { get => calibrationMin; }

        public int DeadzoneMax { get => deadzoneMax; }

        public int DeadzoneMin { get => deadzoneMin; }

        public int DeadzoneMaxPercent => deadzoneMaxPercent;

        public int DeadzoneMinPercent => deadzoneMinPercent;

        public int Mode => mode;

        public bool ResponseCurveActive => responseCurveActive;

        public ushort[] ResponseCurve => responseCurve;

        public int CalibratedRange => calibratedRange;

        public PedalPosition PedalPosition => _pedalPosition;

        /// <summary>
        /// The -1 defaults never survive construction, because the only constructor assigns every
        /// one of these fields.
        /// </summary>
        readonly int calibrationMax = -1;
        readonly int calibrationMin = -1;
        readonly int deadzoneMax = -1;
        readonly int deadzoneMin = -1;
        readonly int deadzoneMaxPercent = -1;
        readonly int deadzoneMinPercent = -1;
        readonly bool responseCurveActive;
        /// <summary>
        /// This is the array object that AnalogPin.ResponseCurve returned, so readonly fixes the
        /// reference, not the array's elements.
        /// </summary>
        readonly ushort[] responseCurve;
        readonly int calibratedRange = -1;
        readonly int mode = -1;
        readonly PedalPosition _pedalPosition;

        /// <summary>
        /// Precondition: analogPin must not be null, since every member is read from it straight
        /// away.
        /// </summary>
        public ReadOnlyAnalogPin(AnalogPin analogPin)
        {
            pinNumber = analogPin.pinNumber;
            calibrationMax = analogPin.CalibrationMax;
            calibrationMin = analogPin.CalibrationMin;
            deadzoneMax = analogPin.DeadzoneMax;
            deadzoneMin = analogPin.DeadzoneMin;
            deadzoneMaxPercent = analogPin.DeadzoneMaxPercent;
            deadzoneMinPercent = analogPin.DeadzoneMinPercent;
            mode = analogPin.Mode;
            responseCurveActive = analogPin.ResponseCurveActive;
            responseCurve = analogPin.ResponseCurve;
            calibratedRange = analogPin.CalibratedRange;
            _pedalPosition = analogPin.PedalPosition;
        }
    }
}
