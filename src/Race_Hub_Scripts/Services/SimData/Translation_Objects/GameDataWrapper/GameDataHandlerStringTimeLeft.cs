/*
 * Formats a remaining time as hours, minutes and seconds.
 */
using System;
using Assets.Race_Hub_Scripts.Services.SimData;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    public class GameDataHandlerStringTimeLeft : GameDataHandlerString
    {
        protected override string GetUiTime()
        {
            CustomTimes customTimes = GameDataTime;
            // A zero time that was never set falls back to the CustomTimes text, honouring the
            // decimal limit.
            if (customTimes.totalTimeInMS == 0 && !customTimes.isSet)
            {
                return maxDecimals ? GameDataTime.ToString(GetMaxDecimals()) : GameDataTime.ToString();
            }

            TimeSpan time = TimeSpan.FromMilliseconds(GameDataTime.totalTimeInMS);
            // "hh" is the hour part within a day, so 25 h 3 min prints 01:03:00.
            return time.ToString("hh\\:mm\\:ss");
        }
    }
}
