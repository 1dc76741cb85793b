/*
 * Turns the stored value into a bool according to DataType: numbers count as true from 1 upward,
 * times when above zero, strings go through bool.Parse, and Unknown gives false.
 */
using System;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    [Serializable]
    public class GameDataHandlerBool : GameDataHandlerGeneric<bool>
    {
        public override bool GetUIFriendlyGameData()
        {
            // Any DataType outside the listed cases throws ArgumentOutOfRangeException.
            return DataType switch
            {
                GameDataType.Float => GetUiFloat(),
                GameDataType.String => GetUiString(),
                GameDataType.Bool => GetUiBool(),
                GameDataType.Time => GetUiTime(),
                GameDataType.Double => GetUiDouble(),
                GameDataType.CustomDouble => GetUiCustomDouble(),
                GameDataType.CustomInt => GetCustomUiInt(),
                GameDataType.Int => GetUiInt(),
                GameDataType.Unknown => false,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        protected bool GetUiFloat()
        {
            float uiFloat = GameDataFloat;
            // The threshold of 1 applies to the normalized value when normalizeFloat is set,
            // otherwise to the raw float.
            if (normalizeFloat)
            {
                uiFloat = NormalizationUtil.GetNormalizedValue(uiFloat, normalizeMin, normalizeMax);
            }

            return uiFloat >= 1;
        }

        protected bool GetUiBool()
        {
            return GameDataBool;
        }

        protected bool GetUiString()
        {
            // Accepts only "true" or "false" in any letter case, with surrounding whitespace
            // allowed; null or any other text throws.
            return bool.Parse(GameDataString);
        }

        protected bool GetUiTime()
        {
            return GameDataTime.totalTimeInMS > 0;
        }

        protected bool GetUiDouble()
        {
            // The threshold is 1, not 0, so 0.5 reads false while a time of 1 ms reads true.
            return GameDataDoubleNormal >= 1;
        }

        protected bool GetUiCustomDouble()
        {
            return GameDataDouble.val >= 1;
        }

        protected bool GetCustomUiInt()
        {
            return GameDataCustomInt.val >= 1;
        }
        
        protected bool GetUiInt()
        {
            return GameDataInt >= 1;
        }
    }
}
