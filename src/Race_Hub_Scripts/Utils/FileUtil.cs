/*
 * Small path and file helpers. The path splitting treats only the backslash as a separator.
 * GetFileIfExists returns a file's text, or logs a message and returns null.
 */
using System.IO;
using QuavaVex.Services;
using QuavaVex.Utils;

namespace Race_Hub_Scripts.Utils
{
    public static class FileUtil
    {
        public static string GetFileNameFromPath(string path, bool NoExtension = false)
        {
            var splits = path.Split('\\');
            var fileName = splits[^1];

            if (!NoExtension)
            {
                return fileName;
            }

            // Keeps the text before the first dot, so "a.b.txt" gives "a".
            return fileName.Split('.')[0];
        }

        public static string GetDirectoryPathFromFilename(string path)
        {
            var splits = path.Split('\\');

            // The prefix keeps the trailing separator, e.g. C:\dir\file.txt gives C:\dir\.
            int charsToNotSelect = path.Length - splits[^1].Length;
            return path.Substring(0, charsToNotSelect);
        }

        public static string? GetFileIfExists(string filePath)
        {
            if (File.Exists(filePath))
            {
                return File.ReadAllText(filePath);
            }
            ErrorInformer.AddMessageWithTrace($"File with path {filePath} does not exist");
            return null;
        }
    }
}
