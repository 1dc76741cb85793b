using UnityEngine;

namespace QuavaVex.UI
{
    /// <summary>
    /// Opens web pages in the user's browser. The support and store addresses are not named in the
    /// code, so they start empty and are set where the program is configured.
    /// </summary>
    public static class LaunchURLUtil
    {
        public static string websiteSupport = string.Empty;
        public static string websiteStore = string.Empty;

        public static void LaunchURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}
