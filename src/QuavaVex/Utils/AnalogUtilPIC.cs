/*
 * Builds raw command byte arrays for analog pins. Each package starts with 0x02, then a byte that
 * is 0x31 in the Get builders and 0x30 in the Set builders, then a sub-command byte, then usually
 * the pin and any payload. Every builder goes through CreateCommandPackage, which checks the pin
 * against a lower bound and copies the bytes. Sixteen-bit values are split high byte first by
 * Convert16BitToBytes.
 */
using System;

namespace QuavaVex.Utils
{
    public static class AnalogUtilPIC
    {
        #region Helper methods

        private static int ONE_INDEXED = 1;
        private static int ZERO_INDEXED = 0;

        /// <summary>
        /// indexing is used only as the lowest allowed pinNum and is not written into the result.
        /// The method returns null if the pin is below it or no command bytes are given; otherwise
        /// it returns a new array with the same bytes as commands. For example, a one-indexed
        /// builder called with pin 0 returns null.
        /// </summary>
        private static byte[] CreateCommandPackage(int indexing, int pinNum, params byte[] commands)
        {
            if (pinNum < indexing || commands == null || commands.Length == 0)
            {
                return null;
            }
            byte[] result = new byte[commands.Length];
            for (int i = 0; i < commands.Length; i++)
            {
                result[i] = commands[i];
            }
            return result;
        }
        private static byte[] Convert16BitToBytes(ushort value)
        {
            // High byte first: 1000 (0x03E8) becomes {0x03, 0xE8}.
            return new byte[] { (byte)(value >> 8), (byte)(value & 0xFF) };
        }

        #endregion Helper methods

        #region Data packages

        /// <summary>
        /// Pin numbers are cast to byte, so only their low 8 bits go into the package; for example,
        /// 256 is written as 0.
        /// </summary>
        public static byte[] CreateGetAnalogmodeDataPackage(int pinNum) => CreateCommandPackage(ONE_INDEXED, pinNum, 0x02, 0x31, 0x06, (byte)pinNum);
        public static byte[] CreateSetAnalogDataPackage(int pinNum, int mode) => CreateCommandPackage(ONE_INDEXED, pinNum, 0x02, 0x30, 0x06, (byte)pinNum, (byte)mode);
        /// <summary>
        /// The basic and extended input requests differ only in their last byte, 0x03 versus 0x04;
        /// both pass pin 0 so that the pin check always succeeds.
        /// </summary>
        public static byte[] CreateGetAnalogInputsDataPackage() => CreateCommandPackage(ZERO_INDEXED, 0, 0x02, 0x31, 0x10, 0x03);
        public static byte[] CreateGetAnalogInputExtendedDataPackage() => CreateCommandPackage(ZERO_INDEXED, 0, 0x02, 0x31, 0x10, 0x04);
        public static byte[] CreateGetCalibrationMaxDataPackage(int pinNum) => CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x03, (byte)pinNum);
        public static byte[] CreateGetCalibrationMinDataPackage(int pinNum) => CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x04, (byte)pinNum);
        public static byte[] CreateGetDeadzoneMaxDataPackage(int pinNum) => CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x0B, (byte)pinNum);
        public static byte[] CreateGetDeadzoneMinDataPackage(int pinNum) => CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x0C, (byte)pinNum);
        public static byte[] CreateGetCalibrationsAndDeadzonesDataPackage(int pinNum) => CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x0D, (byte)pinNum);
        /// <summary>
        /// Six-byte package: four header bytes followed by the value, high byte first.
        /// </summary>
        public static byte[] CreateSetCalibrationMaxDataPackage(int pinNum, ushort value)
        {
            byte[] calcMaxValueBytes = Convert16BitToBytes(value);
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x04, (byte)pinNum, calcMaxValueBytes[0], calcMaxValueBytes[1]);
        }
        public static byte[] CreateSetCalibrationMinDataPackage(int pinNum, ushort value)
        {
            byte[] calcMinValueBytes = Convert16BitToBytes(value);
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x03, (byte)pinNum, calcMinValueBytes[0], calcMinValueBytes[1]);
        }
        public static byte[] CreateSetDeadzoneMaxDataPackage(int pinNum, ushort value)
        {
            byte[] calcMaxValueBytes = Convert16BitToBytes(value);
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x0B, (byte)pinNum, calcMaxValueBytes[0], calcMaxValueBytes[1]);
        }
        public static byte[] CreateSetDeadzoneMinDataPackage(int pinNum, ushort value)
        {
            byte[] calcMinValueBytes = Convert16BitToBytes(value);
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x0C, (byte)pinNum, calcMinValueBytes[0], calcMinValueBytes[1]);
        }
        /// <summary>
        /// Thirteen bytes: four header bytes, then calibration max, calibration min, deadzone max
        /// and deadzone min at two bytes each, high byte first, then the curve flag as 0 or 1.
        /// </summary>
        public static byte[] CreateSetCalibrationsAndDeadzonesDataPackage(int pinNum, ushort calibrationMax, ushort calibrationMin, ushort deadzoneMax, ushort deadzoneMin, bool responseCurveActive)
        {
            byte[] calcMaxValueBytes = Convert16BitToBytes(calibrationMax);
            byte[] calcMinValueBytes = Convert16BitToBytes(calibrationMin);
            byte[] dzMaxValueBytes = Convert16BitToBytes(deadzoneMax);
            byte[] dzMinValueBytes = Convert16BitToBytes(deadzoneMin);
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x0D, (byte)pinNum, calcMaxValueBytes[0], calcMaxValueBytes[1], calcMinValueBytes[0], calcMinValueBytes[1], dzMaxValueBytes[0], dzMaxValueBytes[1], dzMinValueBytes[0], dzMinValueBytes[1], Convert.ToByte(responseCurveActive));
        }
        public static byte[] CreateSetResponseCurveValueDataPackage(int pinNum, int valueCurveIndex, int valueOutput)
        {
            // The output value is clamped to 0..100 before the byte cast; for example, -5 is sent
            // as 0 and 150 as 100.
            if (valueOutput < 0)
            {
                valueOutput = 0;
            }
            else if (valueOutput > 100)
            {
                valueOutput = 100;
            }
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x0F, (byte)pinNum, (byte)valueCurveIndex, (byte)valueOutput);
        }
        public static byte[] CreateGetResponseCurveChunkValuesDataPackage(int pinNum, int startIndex, int chunkSize)
        {
            // startIndex and chunkSize are cast to byte, so values above 255 keep only their low 8
            // bits.
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x0F, (byte)pinNum, (byte)startIndex, (byte)chunkSize);
        }
        public static byte[] CreateSetResponseCurveActiveStateDataPackage(int pinNum, bool active)
        {
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x30, 0x0E, (byte)pinNum, Convert.ToByte(active));
        }
        public static byte[] CreateGetResponseCurveActiveStateDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED, pinNum, 0x02, 0x31, 0x0E, (byte)pinNum);
        }
        public static byte[] CreateSetAnalogSensitivityDataPackage(byte sensitivity)
        {
            // The sensitivity byte follows the three header bytes directly, with no pin byte.
            return CreateCommandPackage(ZERO_INDEXED, 0, 0x02, 0x30, 0x01, sensitivity);
        }
        public static byte[] CreateGetPeripheralConnectionStateDataPackage()
        {
            // A two-byte request with no pin; PedalAnalogService sends it and checks the reply
            // against its expected clutch pairs.
            return CreateCommandPackage(ZERO_INDEXED, 0, 0x02, 0x42);
        }

        #endregion Data packages
    }
}
