using System;

namespace QuavaVex.Services
{
    /// <summary>
    /// Conversions between device values and program values.
    /// </summary>
    public static class ConverterUtil
    {
        /// <summary>
        /// The bit of bitField at the position given by the enum member's value.
        /// </summary>
        public static bool BitShiftAndConvertToBool(uint bitField, Enum bit)
        {
            return ((bitField >> Convert.ToInt32(bit)) & 1) == 1;
        }

        /// <summary>
        /// bitField with the bit at the enum member's value set to status.
        /// </summary>
        public static uint SetBitInFieldFromEnum(bool status, Enum bit, uint bitField)
        {
            uint mask = 1u << Convert.ToInt32(bit);
            return status ? bitField | mask : bitField & ~mask;
        }
    }
}
