// Stand-in for StandaloneFileBrowser (SFB), written from the calls the project makes.
// There is no desktop here: a save or open panel answers with the path(s) a test has set, once,
// and otherwise with nothing, as the native panel does when it is cancelled.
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

        /// <summary>The paths the next open panel answers with; null answers as a cancel.</summary>
        public static string[] NextOpenPaths;

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            string[] paths = NextOpenPaths ?? new string[0];
            NextOpenPaths = null;
            return multiselect || paths.Length < 2 ? paths : new[] { paths[0] };
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            string[] paths = NextOpenPaths ?? new string[0];
            NextOpenPaths = null;
            cb.Invoke(multiselect || paths.Length < 2 ? paths : new[] { paths[0] });
        }
    }
}
