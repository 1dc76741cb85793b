using System;
using System.IO;
using QuavaVex.Services;

/// <summary>
/// Opens a writer without throwing: a failure comes back as the exception, and is logged unless
/// the caller handles it.
/// </summary>
public static class StreamWriterWrapper
{
    public static StreamWriter GetStreamWriter(Func<string, StreamWriter> open, string path, out Exception exception, bool suppressErrorLog = false)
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
