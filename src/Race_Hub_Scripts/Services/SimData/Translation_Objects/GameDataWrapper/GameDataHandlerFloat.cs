/*
 * Turns the stored value into a float according to DataType. Floats pass through optional
 * normalization, bools become 1 or 0, strings are parsed, times give their millisecond count and
 * other numbers are cast. Unknown gives 0 and an unlisted DataType throws. Incoming times have
 * their decimal count forced before storage.
 */
using System;
using System.Globalization;
using Assets.Race_Hub_Scripts.Services.SimData;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    [Serializable]
    public class GameDataHandlerFloat : GameDataHandlerGeneric<float>
    {
        public override float GetUIFriendlyGameData()
        {
            // GetUiString is virtual, so subclasses change how strings are read without repeating
            // this switch.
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
                GameDataType.Unknown => 0,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        protected float GetUiFloat()
        {
            float uiFloat = GameDataFloat;
            // Uses the inspector's normalizeMin and normalizeMax, and is skipped entirely when
            // normalizeFloat is off.
            if (normalizeFloat)
            {
                uiFloat = NormalizationUtil.GetNormalizedValue(uiFloat, normalizeMin, normalizeMax);
            }

            return uiFloat;
        }

        protected float GetUiBool()
        {
            return GameDataBool ? 1 : 0;
        }

        protected virtual float GetUiString()
        {
            // Throws on null or text that is not a number; parsing uses the invariant culture.
            return float.Parse(GameDataString, CultureInfo.InvariantCulture);
        }

        protected float GetUiTime()
        {
            // Returns totalTimeInMS unscaled; above 16,777,216 a float can no longer hold every
            // whole millisecond.
            return (float)GameDataTime.totalTimeInMS;
        }

        protected float GetUiDouble()
        {
            // Narrowing to float keeps about seven significant digits.
            return (float)GameDataDoubleNormal;
        }

        protected float GetUiCustomDouble()
        {
            return (float)GameDataDouble.val;
        }

        protected float GetCustomUiInt()
        {
            return (float)GameDataCustomInt.val;
        }
        
        protected float GetUiInt()
        {
            return (float)GameDataInt;
        }

        public override void HandleNewTime(CustomTimes newTime)
        {
            // Forces 3 decimals, which overrides whatever precision the source supplied; the base
            // handler stores the time and notifies subscribers.
            newTime.dec = 3;
            base.HandleNewTime(newTime);
        }
    }
}
