// Stand-in for StandaloneFileBrowser (SFB), written from the calls the project makes.
// There is no desktop here: a save panel answers with the path a test has set, once, and
// otherwise with an empty path, as the native panel does when it is cancelled.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        /// <summary>The path the next save panel answers with; null answers as a cancel.</summary>
        public static string NextSavePath;

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            string path = NextSavePath ?? string.Empty;
            NextSavePath = null;
            cb.Invoke(path);
        }
    }
}
