namespace Race_Hub_Scripts.Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// Number of lines in the text: one more than the number of line breaks.
        /// </summary>
        public static int CountLines(this string text)
        {
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    lines++;
                }
            }
            return lines;
        }
    }
}
