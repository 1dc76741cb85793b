using System;

namespace Assets.Race_Hub_Scripts.Services.SimData
{
    /// <summary>
    /// A time in whole milliseconds with its display rules. A value type, so a copy that is given a
    /// new dec does not change the stored one. An integer time is taken as milliseconds, a
    /// floating-point time as seconds, unless TimeType.Milliseconds or TimeType.Seconds says
    /// otherwise. The default value is an unset time.
    /// </summary>
    public struct CustomTimes
    {
        public int totalTimeInMS;
        public bool inValid;
        public bool isSet;

        /// <summary>
        /// Decimals of the seconds shown by ToString(); at most 3 are shown.
        /// </summary>
        public int dec;

        public bool showSign;
        public Confirmed confirmed;

        public CustomTimes(long time, bool inValid = false, int dec = 3, bool showSign = false, TimeType timeType = TimeType.Milliseconds)
            : this(timeType == TimeType.Seconds ? time * 1000d : time, inValid, dec, showSign, Confirmed.Confirmed)
        {
        }

        public CustomTimes(double time, bool inValid = false, int dec = 3, bool showSign = false, TimeType timeType = TimeType.Seconds)
            : this(timeType == TimeType.Milliseconds ? time : time * 1000d, inValid, dec, showSign, Confirmed.Confirmed)
        {
        }

        public CustomTimes(double time, bool inValid, Confirmed confirmed, bool showSign = false, TimeType timeType = TimeType.Seconds)
            : this(timeType == TimeType.Milliseconds ? time : time * 1000d, inValid, 3, showSign, confirmed)
        {
        }

        private CustomTimes(double milliseconds, bool inValid, int dec, bool showSign, Confirmed confirmed)
        {
            totalTimeInMS = (int)Math.Round(milliseconds);
            this.inValid = inValid;
            isSet = true;
            this.dec = dec;
            this.showSign = showSign;
            this.confirmed = confirmed;
        }

        public override string ToString()
        {
            return ToString(dec);
        }

        /// <summary>
        /// "s.fff" below a minute, "m:ss.fff" below an hour, "h:mm:ss.fff" above, with the
        /// decimals cut (not rounded) to the given count, as sims show lap times. Negative times get
        /// "-", positive ones "+" when showSign is set. An unset time shows dashes.
        /// </summary>
        public string ToString(int decimals)
        {
            decimals = Math.Max(0, Math.Min(3, decimals));
            if (!isSet)
            {
                return decimals > 0 ? "-:--." + new string('-', decimals) : "-:--";
            }

            long ms = Math.Abs((long)totalTimeInMS);
            string sign = totalTimeInMS < 0 ? "-" : showSign && totalTimeInMS > 0 ? "+" : "";
            long hours = ms / 3600000;
            long minutes = ms / 60000 % 60;
            long seconds = ms / 1000 % 60;
            string text = hours > 0 ? $"{hours}:{minutes:00}:{seconds:00}"
                : minutes > 0 ? $"{minutes}:{seconds:00}"
                : seconds.ToString();
            if (decimals > 0)
            {
                text += "." + (ms % 1000).ToString("000").Substring(0, decimals);
            }
            return sign + text;
        }
    }
}
