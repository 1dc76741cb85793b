using static QuavaVex.Utils.AnalogUtilPIC;

namespace QuavaVex.Services.Analog
{
    public partial class AnalogService
    {
        private int analogSensitivity = -1;

        /// <summary>
        /// Writes count points of the curve from startIndex, one set command per point; false as
        /// soon as the device does not confirm one.
        /// </summary>
        private bool SetResponseCurveChunk(int pinNum, ushort[] responseCurve, int startIndex, int count)
        {
            for (int index = startIndex; index < startIndex + count && index < responseCurve.Length; index++)
            {
                var result = DAO.SendDataWithReturn(CreateSetResponseCurveValueDataPackage(pinNum, index, responseCurve[index]));
                if (result == null || result[0] != 2)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads count points of the curve from startIndex into responseCurve; the reply carries
        /// one byte per point from byte 2.
        /// </summary>
        private void GetResponseCurveChunk(ushort[] responseCurve, int pinNum, int startIndex, int count)
        {
            var result = DAO.SendDataWithReturn(CreateGetResponseCurveChunkValuesDataPackage(pinNum, startIndex, count));
            if (result == null || result[0] != 2)
                return;

            for (int i = 0; i < count && startIndex + i < responseCurve.Length && 2 + i < result.Length; i++)
            {
                responseCurve[startIndex + i] = result[2 + i];
            }
        }

        /// <summary>
        /// The analog sensitivity, read from the device the first time or when forced; -1 when
        /// it could not be read.
        /// </summary>
        public int GetAnalogSensitivity(bool forceCallToDevice)
        {
            if (analogSensitivity != -1 && !forceCallToDevice)
                return analogSensitivity;

            var result = DAO.SendDataWithReturn(new byte[]
            {
                (byte)DeviceCollection.General, (byte)PedalSubFunctions.Get_Analog_Options, (byte)GetAnalogOptions.Get_Analog_Sensitivity
            });
            analogSensitivity = result != null && result[0] == 2 ? result[2] : -1;
            return analogSensitivity;
        }
    }
}
