using System.IO;
using GalrozaOne.Http.IO;

namespace GalrozaOne.IO;

/// <summary>
/// Lets a reader or writer own a stream without closing it.
/// </summary>
public static class RetainStreamExtensions
{
    /// <summary>
    /// Wraps the stream so that disposing the wrapper (or a reader or writer built on it) leaves the stream open.
    /// </summary>
    public static Stream Retain(this Stream stream) => new RetainingStream(stream);
}
