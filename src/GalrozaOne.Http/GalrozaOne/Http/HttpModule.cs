using System.Linq;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http;

/// <summary>
/// Provided HTTP modules
/// </summary>
public static class HttpModule
{
    /// <summary>
    /// Gets the default HTTP modules.
    /// All formats and decoders.
    /// </summary>
    public static readonly IHttpModule[] Default =
    {
        LengthContentProcessor.Default,
        MD5ContentProcessor.Default,
        LZ4ContentProcessor.Default,
        BrotliContentProcessor.Default,
        GZipContentProcessor.Default,
        DeflateDecoder.Default,
        ChunkedDecoder.Default
    };

    /// <summary>
    /// Gets default stream modules, augmented by one or more modules
    /// </summary>
    /// <param name="modules">The modules.</param>
    /// <returns>The ordered list of default modules with added ones at the end.</returns>
    public static IHttpModule[] DefaultAnd(params IHttpModule[] modules) => Default.Concat(modules).ToArray();
}
