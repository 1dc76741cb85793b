using System;
using System.Collections.Generic;
using QuavaVex.Services.Analog;
using QuavaVex.SimSportsDevices.Devices;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using AwesomeCharts;
using Race_Hub_Scripts.SimSportsDevices.DataObjects;

namespace QuavaVex.SimSportsDevices.DataObjects
{
    /// <summary>
    /// Per-pin pedal state: raw calibration bounds, deadzones held both in calibrated units and as
    /// percentages of the range, and a response curve. Most setters raise a change event on the
    /// owning device.
    /// </summary>
    public class AnalogPin
    {
        /// <summary>
        ///     The maximum calibration value, for when the pedal is fully pressed down (Max press)
        /// </summary>
        private int calibrationMax = -1;

        /// <summary>
        ///     The minimum calibration value, for when the pedal is fully released (Max release)
        /// </summary>
        private int calibrationMin = -1;

        /// <summary>
        ///     The deadzone max value in calibrated units
        /// </summary>
        private int deadzoneMax = -1;

        /// <summary>
        ///     The deadzone min value in calibrated units
        /// </summary>
        private int deadzoneMin = -1;

        /// <summary>
        ///     The deadzone max value in percentage
        /// </summary>
        private int deadzoneMaxPercent = -1;

        /// <summary>
        /// The value -1 marks every calibration and deadzone field as not yet set.
        /// </summary>
        private int deadzoneMinPercent = -1;

        /// <summary>
        ///     The range between the minimum calibrated value (release, no pedal pressure), and maximum calibrated value (press,
        ///     max pedal pressure)
        /// </summary>
        private int calibratedRange = -1;

        /// <summary>
        /// Stored without any event or validation, unlike the calibration setters.
        /// </summary>
        private int mode = -1;

        /// <summary>
        ///     Storage object for transferring UI response curve data
        ///     ResponseCurve contains the loaded/applied Response-Curve
        /// </summary>
        public List<LineEntry> responseCurveUiData = DefaultResponseCurveEntries;

        private bool responseCurveActive;
        private ushort[] responseCurve;

        public static readonly List<LineEntry> DefaultResponseCurveEntries = new()
        {
            new LineEntry(0, 0),
            new LineEntry(0.2f, 0.2f),
            new LineEntry(0.4f, 0.4f),
            new LineEntry(0.6f, 0.6f),
            new LineEntry(0.8f, 0.8f),
            new LineEntry(1, 1)
        };

        /// <summary>
        ///     The pin number on the Board
        /// </summary>
        public int pinNumber;

        public PedalPosition PedalPosition;

        /// <summary>
        ///     The pedal device which this pin is part of
        /// </summary>
        private SimSportsDevice device;

        /// <summary>
        ///     The maximum calibration value, for when the pedal is fully pressed down (Max press)
        /// </summary>
        public int CalibrationMax
        {
            get => calibrationMax;
            set
            {
                calibrationMax = value;
                // The range is recomputed on every bound change. With max 3000 and min 500 the
                // range is 2500; before both are set it can be 0 or negative.
                calibratedRange = calibrationMax - calibrationMin;

                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CalibrationMax, pinNumber, value));
            }
        }

        /// <summary>
        ///     The minimum calibration value, for when the pedal is fully released (Max release)
        /// </summary>
        public int CalibrationMin
        {
            get => calibrationMin;
            set
            {
                calibrationMin = value;
                calibratedRange = calibrationMax - calibrationMin;

                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CalibrationMin, pinNumber, value));
            }
        }

        /// <summary>
        ///     The deadzone max value in calibrated units
        /// </summary>
        public int DeadzoneMax
        {
            get => deadzoneMax;
            set
            {
                deadzoneMax = value;

                // Zero is handled separately so that a zero deadzone gives 0% even when the range
                // is still 0.
                if (value == 0)
                {
                    DeadzoneMaxPercent = 0;
                }
                else if (calibratedRange != 0)
                {
                    // Example: deadzone 125 with range 2500 gives 5%. With range 0 the percentage
                    // keeps its previous value.
                    DeadzoneMaxPercent = (int)Math.Round(100f * deadzoneMax / calibratedRange, 0, MidpointRounding.AwayFromZero);
                }

                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.DeadzoneMax, pinNumber, value));
            }
        }

        /// <summary>
        ///     The deadzone min value in calibrated units
        /// </summary>
        public int DeadzoneMin
        {
            get => deadzoneMin;
            set
            {
                deadzoneMin = value;

                if (value == 0)
                {
                    DeadzoneMinPercent = 0;
                }
                else if (calibratedRange != 0)
                {
                    DeadzoneMinPercent = (int)Math.Round(100f * deadzoneMin / calibratedRange, 0, MidpointRounding.AwayFromZero);
                }

                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.DeadzoneMin, pinNumber, value));
            }
        }

        /// <summary>
        ///     The deadzone max value in percentage
        /// </summary>
        public int DeadzoneMaxPercent
        {
            get => deadzoneMaxPercent;
            // The setter raises no event and does not convert back to calibrated units.
            set => deadzoneMaxPercent = value;
        }

        /// <summary>
        ///     The deadzone min value in percentage
        /// </summary>
        public int DeadzoneMinPercent
        {
            get => deadzoneMinPercent;
            set => deadzoneMinPercent = value;
        }

        public int Mode
        {
            get => mode;
            set => mode = value;
        }

        /// <summary>
        ///     Boolean to dictate if the pin is configured to use the ResponseCurve to map input values to ouput values
        /// </summary>
        public bool ResponseCurveActive
        {
            get => responseCurveActive;
            set
            {
                responseCurveActive = value;
                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ResponseCurveActive, pinNumber, value));
            }
        }

        /// <summary>
        ///     List containting the saved response curve
        /// </summary>
        public ushort[] ResponseCurve
        {
            get => responseCurve;
            set
            {
                responseCurve = value;
                device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.ResponseCurve, pinNumber, value));
            }
        }

        /// <summary>
        ///     The range between the minimum calibrated value (release, no pedal pressure), and maximum calibrated value (press,
        ///     max pedal pressure)
        /// </summary>
        public int CalibratedRange => calibratedRange;

        /// <summary>
        ///     Pin class constructor
        /// </summary>
        public AnalogPin(int pinNumber, SimSportsDevice device)
        {
            this.pinNumber = pinNumber;
            this.device = device;
            // 101 entries give one output value for each input percent from 0 to 100.
            responseCurve = new ushort[101];
        }

        /// <summary>
        /// Bulk load: fields are written directly, so no per-property events fire, and a single
        /// CalibrationsAndDeadzones event carries a read-only snapshot instead.
        /// </summary>
        public void SetCalibrationsAndDeadzones(int calibrationMax, int calibrationMin, int deadzoneMax, int deadzoneMin, bool responseCurveActive)
        {
            this.calibrationMax = calibrationMax;
            this.calibrationMin = calibrationMin;
            calibratedRange = calibrationMax - calibrationMin;

            this.deadzoneMin = deadzoneMin;
            this.deadzoneMax = deadzoneMax;
            // With a zero range the percentages keep their previous values and are not
            // recalculated.
            if (calibratedRange != 0)
            {
                DeadzoneMaxPercent = (int)Math.Round(100f * deadzoneMax / calibratedRange, 0, MidpointRounding.AwayFromZero);
                DeadzoneMinPercent = (int)Math.Round(100f * deadzoneMin / calibratedRange, 0, MidpointRounding.AwayFromZero);
            }

            // Set directly, so the ResponseCurveActive event is not raised here.
            this.responseCurveActive = responseCurveActive;

            device.OnPropertyChangedEvent(new DevicePropertyEventArgs(DevicePropertyEventType.CalibrationsAndDeadzones, pinNumber, new ReadOnlyAnalogPin(this)));
        }

        public ReadOnlyAnalogPin GetCalibrationsAndDeadzone()
        {
            return new ReadOnlyAnalogPin(this);
        }
    }
}
