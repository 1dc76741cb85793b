using System;
using System.IO;

/// <summary>
/// Opens a writer without throwing: a failure comes back as the exception, and is logged unless
/// the caller handles it.
/// </summary>
public static class StreamWriterWrapper
{
    public static StreamWriter GetStreamWriter(Func<string, StreamWriter> open, string path, out Exception exception, bool suppressErrorLog = false)
    {
        return StreamReaderWrapper.Open(open, path, out exception, suppressErrorLog);
    }
}
