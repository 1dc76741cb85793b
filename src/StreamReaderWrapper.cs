using System;
using System.IO;
using QuavaVex.Services;

/// <summary>
/// Opens a reader without throwing: a failure comes back as the exception, and is logged unless
/// the caller handles it.
/// </summary>
public static class StreamReaderWrapper
{
    public static StreamReader GetStreamReader(Func<string, StreamReader> open, string path, out Exception exception, bool suppressErrorLog = false)
    {
        return Open(open, path, out exception, suppressErrorLog);
    }

    internal static T Open<T>(Func<string, T> open, string path, out Exception exception, bool suppressErrorLog) where T : class
    {
        exception = null;
        try
        {
            return open(path);
        }
        catch (Exception e)
        {
            exception = e;
            if (!suppressErrorLog)
            {
                ErrorInformer.AddException(e);
            }
            return null;
        }
    }
}
