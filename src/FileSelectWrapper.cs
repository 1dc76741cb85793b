using System;
using SFB;

/// <summary>
/// Opens the native file panels; the callback runs only when the user picked a path, so a
/// cancelled panel does nothing.
/// </summary>
public static class FileSelectWrapper
{
    public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> onPathSelected)
    {
        StandaloneFileBrowser.SaveFilePanelAsync(title, directory, defaultName, extensions, path =>
        {
            if (!string.IsNullOrEmpty(path))
            {
                onPathSelected(path);
            }
        });
    }
}
