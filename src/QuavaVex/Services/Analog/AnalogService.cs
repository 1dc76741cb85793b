/*
 * Reads and writes per-pin analog settings on a HID device: calibration bounds, deadzones, the
 * response curve and its on/off flag, and the analog mode. Results are mirrored into the AnalogPin
 * objects held in the AnalogSettings. Each setter queues one action on the communicator that sends
 * a write without reading. If the send succeeds, the same action reads the value back, passing the
 * written value as expected, so the pin cache changes only when the device reports that value. The
 * WithAction getters only queue the read and return a placeholder (-1, null or false) at once; the
 * real value reaches the pin later. Replies carry 16-bit values high byte first, starting at index
 * 2.
 */
using System;
using System.Linq;
using QuavaVex.SimSportsDevices.DataObjects;
using QuavaVex.Services.DAO;
using QuavaVex.Utils;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Utils;
using Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects;
using static QuavaVex.Utils.AnalogUtilPIC;
using QuavaVex.Services.DAO.DataObjects;

namespace QuavaVex.Services.Analog
{
    public partial class AnalogService : IAnalogService
    {
        /// <summary>
        /// Every device exchange in this class goes through this communicator, either as a direct
        /// call or as an action placed in one of its queues.
        /// </summary>
        public readonly DeviceUsbCommunicatorHidV2 DAO;
        /// <summary>
        /// Holds the AnalogPin objects that successful reads update; GetAnalogPin indexes into it.
        /// </summary>
        protected readonly AnalogSettings deviceAnalogSettings;

        public AnalogService(DeviceUsbCommunicatorHidV2 DAO, AnalogSettings deviceAnalogSettings)
        {
            this.DAO = DAO;
            this.deviceAnalogSettings = deviceAnalogSettings;
        }

        /// <summary>
        /// Lets callers put any action into the same queue that receives the device commands built
        /// here.
        /// </summary>
        public void AddDummyCommandToQueue(Action action)
        {
            DAO.AddToQueue(action);
        }

        #region calibration
        /// <summary>
        /// Synchronous read. Returns -1 and leaves the pin unchanged when no reply arrives. It also
        /// does so when expectedValue is not -1 and differs from the device value. Otherwise it
        /// stores the value in the pin and returns it.
        /// </summary>
        private int GetCalibrationMax(int pinNum, int expectedValue)
        {
            var pin = GetAnalogPin(pinNum);

            var result = DAO.SendDataWithReturn(CreateGetCalibrationMaxDataPackage(pinNum));
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetCalibrationMax - didn't get return message");
                return -1;
            }
            // Reply bytes 2 and 3 form a big-endian 16-bit value, e.g. 0x03 and 0xE8 give 1000.
            var calibrationMax = (result[2] << 8) | (result[3] & 0xFF);
            if (expectedValue != -1 && expectedValue != calibrationMax)
            {
                return -1;
            }
            pin.CalibrationMax = calibrationMax;
            return calibrationMax;
        }

        /// <summary>
        /// Returns -1 immediately; the value read later is only visible through the pin's
        /// CalibrationMax.
        /// </summary>
        public int GetCalibrationMaxWithAction(int pinNum, int expectedValue = -1)
        {
            DAO.AddToQueue(() => GetCalibrationMax(pinNum, expectedValue));
            return -1;
        }

        /// <summary>
        /// Write and read-back share one queued action, so the read runs right after the write; a
        /// failed send skips the read entirely.
        /// </summary>
        public void SetCalibrationMax(int pinNum, ushort value)
        {
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetCalibrationMaxDataPackage(pinNum, value), 0))
                {
                    // The written value is passed as expected, so the pin is only updated if the
                    // device reports exactly that value.
                    GetCalibrationMax(pinNum, value);
                }
            });
        }

        /// <summary>
        /// Same flow as GetCalibrationMax, storing into CalibrationMin instead.
        /// </summary>
        public int GetCalibrationMin(int pinNum, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);

            var result = DAO.SendDataWithReturn(CreateGetCalibrationMinDataPackage(pinNum));
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetCalibrationMin - didn't get return message");
                return -1;
            }
            var calibrationMax = (result[2] << 8) | (result[3] & 0xFF);
            if (expectedValue != -1 && expectedValue != calibrationMax)
            {
                return -1;
            }
            pin.CalibrationMin = calibrationMax;
            return calibrationMax;
        }

        public int GetCalibrationMinWithAction(int pinNum, int expectedValue = -1)
        {
            DAO.AddToQueue(() => GetCalibrationMin(pinNum, expectedValue));
            return -1;
        }

        public void SetCalibrationMin(int pinNum, ushort value)
        {
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetCalibrationMinDataPackage(pinNum, value), 0))
                {
                    GetCalibrationMin(pinNum, value);
                }
            });
        }
        #endregion

        #region deadzone
        /// <summary>
        /// The raw device value is compared with expectedValue before scaling. It is then passed to
        /// MultiplyWithIntegerPercentage together with the pin's current CalibratedRange. The
        /// stored deadzone therefore depends on the calibration already cached in the pin.
        /// </summary>
        public int GetDeadzoneMax(int pinNum, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);

            var result = DAO.SendDataWithReturn(CreateGetDeadzoneMaxDataPackage(pinNum));
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetDeadzoneMax - didn't get return message");
                return -1;
            }
            var deadzoneMax = (result[2] << 8) | (result[3] & 0xFF);
            if (expectedValue != -1 && expectedValue != deadzoneMax)
            {
                return -1;
            }
            deadzoneMax = ConverterUtil.MultiplyWithIntegerPercentage(pin.CalibratedRange, deadzoneMax);
            pin.DeadzoneMax = deadzoneMax;
            return deadzoneMax;
        }

        public int GetDeadzoneMaxWithAction(int pinNum, int expectedValue = -1)
        {
            DAO.AddToQueue(() => GetDeadzoneMax(pinNum, expectedValue));
            return -1;
        }

        /// <summary>
        /// Values above 45 raise a user notification and nothing is queued. The read-back compares
        /// against this raw value, matching the comparison before scaling in GetDeadzoneMax.
        /// </summary>
        public void SetDeadzoneMax(int pinNum, ushort value)
        {
            if (value > 45)
            {
                DialogBoxHandler.AddToNotificationQueueError($"Deadzone max for {((PedalPin)pinNum).ToString()} too high: {value}");

                return;
            }
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetDeadzoneMaxDataPackage(pinNum, value), 0))
                {
                    GetDeadzoneMax(pinNum, value);
                }
            });
        }

        /// <summary>
        /// Same flow as GetDeadzoneMax, storing into DeadzoneMin.
        /// </summary>
        public int GetDeadzoneMin(int pinNum, int expectedValue = -1)
        {
            var pin = GetAnalogPin(pinNum);
            var result = DAO.SendDataWithReturn(CreateGetDeadzoneMinDataPackage(pinNum));
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetDeadzoneMin - didn't get return message");
                return -1;
            }
            var deadzoneMin = (result[2] << 8) | (result[3] & 0xFF);
            if (expectedValue != -1 && expectedValue != deadzoneMin)
            {
                return -1;
            }
            deadzoneMin = ConverterUtil.MultiplyWithIntegerPercentage(pin.CalibratedRange, deadzoneMin);
            pin.DeadzoneMin = deadzoneMin;
            return deadzoneMin;
        }

        public int GetDeadzoneMinWithAction(int pinNum, int expectedValue = -1)
        {
            DAO.AddToQueue(() => GetDeadzoneMin(pinNum, expectedValue));
            return -1;
        }

        public void SetDeadzoneMin(int pinNum, ushort value)
        {
            // Same 45 limit as SetDeadzoneMax; the pin number is shown as its PedalPin name in the
            // message.
            if (value > 45)
            {
                DialogBoxHandler.AddToNotificationQueueError(string.Format("Deadzone min for {0} too high: {1}", ((PedalPin)pinNum).ToString(), value));

                return;
            }
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetDeadzoneMinDataPackage(pinNum, value), 0))
                {
                    GetDeadzoneMin(pinNum, value);
                }
            });
        }
        #endregion

        #region calibration & deadzone 
        /// <summary>
        /// Reads both calibration bounds, both deadzones and the response-curve flag in one
        /// exchange, accepting only a reply that passes
        /// CalibrationAndDeadzonePackageValidationFunc. With no reply it returns the pin's cached
        /// snapshot instead of -1 or null.
        /// </summary>
        public ReadOnlyAnalogPin GetCalibrationsAndDeadzones(int pinNum)
        {
            var pin = GetAnalogPin(pinNum);
            var result = DAO.SendDataWithReturn(CreateGetCalibrationsAndDeadzonesDataPackage(pinNum), CalibrationAndDeadzonePackageValidationFunc);
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetCalibrationsAndDeadzones - didn't get return message");
                return pin.GetCalibrationsAndDeadzone();
            }
            // Layout: calibration max at bytes 2–3, min at 4–5, deadzone max at 6–7, deadzone min
            // at 8–9, each high byte first, then the flag at byte 10.
            var calibrationMax = (result[2] << 8) | (result[3] & 0xFF);
            var calibrationMin = (result[4] << 8) | (result[5] & 0xFF);
            var deadzoneMax = (result[6] << 8) | (result[7] & 0xFF);
            var deadzoneMin = (result[8] << 8) | (result[9] & 0xFF);
            var responseCurveActive = Convert.ToBoolean(result[10]);

            // The range comes from the values just read, because the pin is only updated
            // afterwards. For example, max 900 and min 100 give 800 for scaling both deadzones.
            var calibratedRange = calibrationMax - calibrationMin;
            deadzoneMax = ConverterUtil.MultiplyWithIntegerPercentage(calibratedRange, deadzoneMax);
            deadzoneMin = ConverterUtil.MultiplyWithIntegerPercentage(calibratedRange, deadzoneMin);

            pin.SetCalibrationsAndDeadzones(calibrationMax, calibrationMin, deadzoneMax, deadzoneMin, responseCurveActive);
            return pin.GetCalibrationsAndDeadzone();
        }

        /// <summary>
        /// Returns null immediately; the fresh snapshot is only visible through the pin afterwards.
        /// </summary>
        public ReadOnlyAnalogPin GetCalibrationsAndDeadzonesWithAction(int pinNum)
        {
            DAO.AddToQueue(() => GetCalibrationsAndDeadzones(pinNum));
            return null;
        }

        /// <summary>
        /// The read-back after this write takes whatever the device reports, with no expected
        /// values to compare.
        /// </summary>
        public void SetCalibrationsAndDeadzones(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive)
        {
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetCalibrationsAndDeadzonesDataPackage(pinNum, calibrationMax, calibrationMin, deadzoneMax, deadzoneMin, responseCurveActive), 0))
                {
                    GetCalibrationsAndDeadzones(pinNum);
                }
            });
        }

        private bool CalibrationAndDeadzonePackageValidationFunc(CommunicationThread communicationThread)
        {
            return communicationThread.Buffer[1] == 2 && communicationThread.Buffer[6] == 0 && communicationThread.Buffer[8] == 0;
        }

        #endregion

        #region responsecurve

        /// <summary>
        /// Reply bytes expected after buffer byte 0 for the active-state query, one pair per state;
        /// ResponseCurveActivePackageValidationFunc matches against them.
        /// </summary>
        public static readonly byte[] ResponseCurveActiveReturnExpectedCommandTrue = { 0x2, 0x1 };
        public static readonly byte[] ResponseCurveActiveReturnExpectedCommandFalse = { 0x2, 0x0 };

        /// <summary>
        /// An output equal to the cached entry returns before the 0–100 range check, so nothing is
        /// sent. An out-of-range output is reported and dropped. Otherwise the single point is
        /// written and the whole curve is re-read to refresh the cache.
        /// </summary>
        public void SetResponseCurveValue(int pinNum, int valueCurveIndex, int valueOutput)
        {
            if (GetAnalogPin(pinNum).ResponseCurve[valueCurveIndex] == valueOutput)
            {
                return; //dont do anything if value already matches
            }
            if (valueOutput > 100 || valueOutput < 0)
            {
                DialogBoxHandler.AddToNotificationQueueError(string.Format("Incorrect response curve value for {0} output: {1}", ((PedalPin)pinNum).ToString(), valueOutput));

                return;
            }
            DAO.AddToQueue(() =>
            {
                if (DAO.SendDataNoRead(CreateSetResponseCurveValueDataPackage(pinNum, valueCurveIndex, valueOutput), 0))
                {
                    GetResponseCurve(pinNum);
                }
            });
        }

        /// <summary>
        /// Writes the whole curve in chunks inside one action. By default the action goes to the
        /// unique replacement queue under SetResponseCurve; passing false uses the normal queue.
        /// </summary>
        public void SetFullResponseCurveWithAction(int pinNum, ushort[] responseCurve, bool useReplacementQueue = true)
        {
            void SetChunksAndGet()
            {
                var overallResult = true;
                // 101 / 25 is 4 in integer division, giving chunks of 25 starting at indices 1,
                // 26, 51 and 76, i.e. entries 1 to 100.
                var chunks = 101 / 25;

                for (int i = 0; i < chunks; i++)
                {
                    // && short-circuits: after the first failed chunk the remaining chunks are not
                    // sent and the curve is not read back.
                    overallResult = overallResult && SetResponseCurveChunk(pinNum, responseCurve, i * 25 + 1, 25);
                }

                if (overallResult)
                {
                    GetResponseCurve(pinNum);
                }
            }
            if (useReplacementQueue)
            {
                DAO.AddToUniqueReplacementQueue(UniqueReplacementQueueCommand.SetResponseCurve, SetChunksAndGet);
            }
            else
            {
                DAO.AddToQueue(SetChunksAndGet);
            }
        }

        /// <summary>
        /// Fills a new 101-entry array with four chunk reads of 25 entries starting at 1, 26, 51
        /// and 76, then replaces the pin's cached curve with it.
        /// </summary>
        public ushort[] GetResponseCurve(int pinNum)
        {
            var pin = GetAnalogPin(pinNum);
            var responseCurve = new ushort[101];

            int chunkSize = 25;
            for (int i = 0; i < 4; i++)
            {
                GetResponseCurveChunk(responseCurve, pinNum, (i * chunkSize) + 1, chunkSize);
            }

            pin.ResponseCurve = responseCurve;
            return responseCurve;
        }

        public ushort[] GetResponseCurveWithAction(int pinNum)
        {
            DAO.AddToQueue(() => GetResponseCurve(pinNum));
            return null;
        }

        /// <summary>
        /// The requested state is passed as expected to the read-back, so the cached flag changes
        /// only if the device confirms it.
        /// </summary>
        public void SetResponseCurveActiveState(int pinNum, bool active)
        {
            var pin = GetAnalogPin(pinNum);

            Action action = () =>
            {
                if (DAO.SendDataNoRead(CreateSetResponseCurveActiveStateDataPackage(pinNum, active), 0))
                {
                    GetResponseCurveActiveState(pinNum, active);
                }
            };
            DAO.AddToQueue(action);
        }

        /// <summary>
        /// Returns false immediately; the state read later is only visible through the pin.
        /// </summary>
        public bool GetResponseCurveActiveStateWithAction(int pinNum, bool expected = false)
        {
            DAO.AddToQueue(() => GetResponseCurveActiveState(pinNum, expected));
            return false;
        }
        /// <summary>
        /// The cached flag changes only when byte 0 is 2 and the reported state equals expected.
        /// With the default false, a device reporting true leaves the cache as it was. The cached
        /// flag is returned in every case, including when there is no reply.
        /// </summary>
        public bool GetResponseCurveActiveState(int pinNum, bool expected = false)
        {
            var pin = GetAnalogPin(pinNum);
            var result = DAO.SendDataWithReturn(CreateGetResponseCurveActiveStateDataPackage(pinNum));
            if (result == null)
            {
                ErrorInformer.AddErrorWithTrace("GetResponseCurveActiveState - didn't get return message");
                return pin.ResponseCurveActive;
            }
            var response = Convert.ToBoolean(result[2]);
            if (result[0] == 2 && response == expected)
            {
                pin.ResponseCurveActive = response;
            }
            return pin.ResponseCurveActive;
        }

        /// <summary>
        /// Accepts a reply whose bytes 1 and 2 equal either expected pair, i.e. the active-state
        /// answer for true or for false.
        /// </summary>
        private bool ResponseCurveActivePackageValidationFunc(CommunicationThread communicationThread)
        {
            return ResponseCurveActiveReturnExpectedCommandTrue.SequenceEqual(communicationThread.Buffer[1..(ResponseCurveActiveReturnExpectedCommandTrue.Length + 1)])
        || ResponseCurveActiveReturnExpectedCommandFalse.SequenceEqual(communicationThread.Buffer[1..(ResponseCurveActiveReturnExpectedCommandFalse.Length + 1)]);
        }
        #endregion

        #region analogmode

        /// <summary>
        /// Synchronous read through the Pedals overload. It returns reply byte 2 when byte 0 is 2,
        /// and -1 otherwise. The pin cache is not touched.
        /// </summary>
        public int GetAnalogMode(int pinNum)
        {
            var result = DAO.SendDataWithReturn(CreateGetAnalogmodeDataPackage(pinNum), DeviceCollection.Pedals);
            if (result != null && result[0] == 2)
            {
                return result[2];
            }
            return -1;
        }

        /// <summary>
        /// The send result is not checked and nothing is read back; SetAnalogSensitivity works the
        /// same way.
        /// </summary>
        public void SetAnalogMode(int pinNum, int mode)
        {
            var pin = GetAnalogPin(pinNum);

            Action action = () =>
            {
                DAO.SendDataNoRead(CreateSetAnalogDataPackage(pinNum, mode), 0);
            };
            DAO.AddToQueue(action);
        }

        public void SetAnalogSensitivity(byte sensitivity)
        {
            Action action = () =>
            {
                DAO.SendDataNoRead(CreateSetAnalogSensitivityDataPackage(sensitivity), 0);
            };
            DAO.AddToQueue(action);
        }

        #endregion

        #region raw input

        /// <summary>
        /// Returns the raw reply as is; like the other reads it can be null when nothing came back.
        /// </summary>
        public byte[] GetDeviceInput(int mode)
        {
            var result = DAO.SendDataWithReturn(CreateGetAnalogInputsDataPackage());
            return result;
        }
        #endregion

        /// <summary>
        /// On a device with a single pin, every pin number maps to index 0. Otherwise an
        /// out-of-range number is logged before the array is indexed.
        /// </summary>
        private AnalogPin GetAnalogPin(int pinNum)
        {
            if (deviceAnalogSettings.AnalogPins.Length == 1)
            {
                pinNum = 0;
            }
            if (pinNum < 0 || pinNum >= deviceAnalogSettings.AnalogPins.Length)
            {
                ErrorInformer.AddErrorWithTrace(string.Format("Analog pin index {0} out of max range of {1}", pinNum, deviceAnalogSettings.AnalogPins.Length));
            }
            return deviceAnalogSettings.AnalogPins[pinNum];
        }
    }
}
