using System;
using System.Globalization;
using QuavaVex.Services.SoftwareUpdate;

namespace Assets.Race_Hub_Scripts.SimSportsDevices.DataObjects.FirmwareVersions
{
    /// <summary>
    /// A firmware version known only by its build time, as the firmware's compiler wrote it.
    /// Two of them are equal when their build times are.
    /// </summary>
    public class DateBasedFirmwareVersion : IFirmwareVersion
    {
        public DateTime Date { get; }
        public UpdateState UpdateState { get; private set; }
        public bool Updateable { get; set; }
        public bool IsDebugVersion => false;
        public string PresentableString => Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        public DateBasedFirmwareVersion(DateTime date)
        {
            Date = date;
        }

        /// <summary>
        /// Reads the C compiler's __DATE__ and __TIME__ macros, e.g. "Jun 16 2023 14:03:22" (a
        /// one-digit day is padded with a space: "Jun  6 2023"). The time may be missing.
        /// </summary>
        public static DateBasedFirmwareVersion FromSTMDateTimeMacro(string dateTimeMacro)
        {
            string text = string.Join(" ", dateTimeMacro.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            DateTime date = DateTime.ParseExact(text, new[] { "MMM d yyyy HH:mm:ss", "MMM d yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None);
            return new DateBasedFirmwareVersion(date);
        }

        public void SetUpdateState(UpdateState updateState)
        {
            UpdateState = updateState;
        }

        public override bool Equals(object obj)
        {
            return obj is DateBasedFirmwareVersion other && Date == other.Date;
        }

        public override int GetHashCode()
        {
            return Date.GetHashCode();
        }

        public override string ToString()
        {
            return PresentableString;
        }
    }
}
