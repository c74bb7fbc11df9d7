using System.IO;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http.IO;

internal static class StreamExtensions
{
    /// <summary>
    /// Flushes what was written to the stream, so that it can be read to its end.
    /// </summary>
    public static void FinalFlush(this Stream stream)
    {
        if (stream is HttpContentStream httpContentStream)
            httpContentStream.FinalFlush();
        else if (stream.CanWrite)
            stream.Flush();
    }
}
