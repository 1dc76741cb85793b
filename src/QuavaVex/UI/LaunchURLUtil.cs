using UnityEngine;

namespace QuavaVex.UI
{
    /// <summary>
    /// Opens web pages in the user's browser: the maker's support and store pages (the site's
    /// address is a placeholder, like the download address the storage code names).
    /// </summary>
    public static class LaunchURLUtil
    {
        public static string websiteSupport = "https://www.vendor.example/support";
        public static string websiteStore = "https://www.vendor.example/store";

        public static void LaunchURL(string url)
        {
            Application.OpenURL(url);
        }
    }
}
