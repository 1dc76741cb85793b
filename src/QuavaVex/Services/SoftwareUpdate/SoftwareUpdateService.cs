using System;

namespace QuavaVex.Services.SoftwareUpdate
{
    /// <summary>
    /// The program's software and firmware updates.
    /// </summary>
    public static partial class SoftwareUpdateService
    {
        /// <summary>
        /// The program's folder of user data in the Windows user's local application data, ending
        /// with a separator; the logs, settings and car data folders lie in it.
        /// </summary>
        public static string GetWinUserDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Calvelin SimSports\\RaceHub\\";
        }

        /// <summary>
        /// The program's folder of data shared by all Windows users, ending with a separator.
        /// </summary>
        public static string GetCommonDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Calvelin SimSports\\RaceHub\\";
        }
    }
}
