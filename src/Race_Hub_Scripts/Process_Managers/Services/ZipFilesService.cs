using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Race_Hub_Scripts.Process_Managers.Services
{
    public static class ZipFilesService
    {
        /// <summary>
        /// Writes a zip archive at path with one text file per name, holding the content of the
        /// same index. A file already at path is replaced only with overwrite; any failure is
        /// handed back in exception. The files are put together in a temporary folder first.
        /// </summary>
        public static void ZipFiles(List<string> names, List<string> contents, string path, out Exception exception, bool overwrite)
        {
            exception = null;
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(folder);
                for (int i = 0; i < names.Count; i++)
                {
                    File.WriteAllText(Path.Combine(folder, names[i]), contents[i]);
                }
                if (overwrite && File.Exists(path))
                {
                    File.Delete(path);
                }
                ZipFile.CreateFromDirectory(folder, path);
            }
            catch (Exception e)
            {
                exception = e;
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
