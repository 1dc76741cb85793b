/*
 * Always shows the current local clock time as a short time string, ignoring any stored value.
 */
using System;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataHandlerStringSystemTime : GameDataHandlerString
    {
        /// <summary>
        /// The empty setter keeps DataType at String even through ResetGameData.
        /// </summary>
        public override GameDataType DataType { get => GameDataType.String; set{}}

        public override string GetUIFriendlyGameData()
        {
            return GetUiString();
        }

        protected override string GetUiString()
        {
            return DateTime.Now.ToShortTimeString();
        }
    }
}
