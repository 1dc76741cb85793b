/*
 * Reads gear values, mapping gear labels such as R, N or 7 to numbers when the datum arrives as a
 * string; all other types are handled as in the float handler.
 */
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataHandlerFloatGear : GameDataHandlerFloat
    {
        /// <summary>
        /// Reverse gears are negative and neutral is 0, e.g. "R2" gives -2; keys are
        /// case-sensitive.
        /// </summary>
        private readonly Dictionary<string, float> _stringToIntMap = new Dictionary<string, float>
        {
            {"R2", -2},
            {"R", -1},
            {"N", 0},
            {"1", 1},
            {"2", 2},
            {"3", 3},
            {"4", 4},
            {"5", 5},
            {"6", 6},
            {"7", 7},
            {"8", 8},
            {"9", 9},
            {"10", 10},
            {"11", 11},
            {"12", 12},
            {"13", 13},
            {"14", 14},
            {"15", 15},
            {"16", 16},
            {"17", 17},
            {"18", 18},
        };

        /// <summary>
        /// Declared without override, so it hides the inherited method; a call through a
        /// GameDataHandlerFloat reference reaches the inherited version, which still dispatches to
        /// the GetUiString override below.
        /// </summary>
        public float GetUIFriendlyGameData()
        {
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

        protected override float GetUiString()
        {
            // Unlisted labels such as "r" or "D" read 0, the same as neutral; a null string makes
            // the dictionary lookup throw.
            return _stringToIntMap.GetValueOrDefault(GameDataString, 0);
        }
    }
}
