using System;
using System.Text;

namespace Assets.Race_Hub_Scripts.Services.Helpers
{
    /// <summary>
    /// Small string helpers for sim data.
    /// </summary>
    public static class Misc
    {
        /// <summary>
        /// Reads a UTF-16 string of at most maxChars characters from offset, ending at the first
        /// null character or at the end of the buffer.
        /// </summary>
        public static string Unicode_Array_2_String(byte[] buffer, int offset, int maxChars)
        {
            int byteCount = Math.Min(maxChars * 2, buffer.Length - offset) & ~1;
            string text = Encoding.Unicode.GetString(buffer, offset, byteCount);
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        /// <summary>
        /// Reads a UTF-8 string of at most count bytes from offset, ending at the first null byte
        /// or at the end of the buffer.
        /// </summary>
        public static string UTF8_Array_2_String(byte[] buffer, int offset, int count)
        {
            count = Math.Min(count, buffer.Length - offset);
            int end = Array.IndexOf(buffer, (byte)0, offset, count);
            return Encoding.UTF8.GetString(buffer, offset, (end < 0 ? offset + count : end) - offset);
        }

        /// <summary>
        /// The bits of a float as "0x" and eight upper-case hex digits, e.g. 1.0f gives
        /// "0x3F800000"; used as a stable name for a car or track the sim only gives as numbers.
        /// </summary>
        public static string ToHexString(float value)
        {
            return "0x" + BitConverter.ToInt32(BitConverter.GetBytes(value), 0).ToString("X8");
        }

        /// <summary>
        /// The folder path with one trailing backslash.
        /// </summary>
        public static string AddDirSlash(string path)
        {
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + "\\";
        }

        /// <summary>
        /// The text with each character a Windows file name cannot hold (when fileNameChars) and
        /// each space (when spaces) replaced by replacement, lowered when toLower; e.g. "A/B: C"
        /// with only fileNameChars and "" gives "AB C".
        /// </summary>
        public static string CustomReplaceCharacter(string text, bool spaces, string replacement, bool fileNameChars, bool toLower)
        {
            var result = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                bool replace = (spaces && c == ' ') || (fileNameChars && (c < ' ' || "<>:\"/\\|?*".IndexOf(c) >= 0));
                result.Append(replace ? replacement : c.ToString());
            }
            return toLower ? result.ToString().ToLowerInvariant() : result.ToString();
        }
    }
}
