using System.IO;
using GalrozaOne.Http.Processors;
using K4os.Compression.LZ4.Streams;

namespace GalrozaOne.Http.IO.ContentStream
{
    /// <summary>
    /// Content middleware for LZ4 compression
    /// </summary>
    public class LZ4ContentProcessor : IContentEncoder, IHttpModule, IContentDecoder
    {
        /// <summary>
        /// Content-Encoding token matched against headers.
        /// </summary>
        public const string HeaderValue = "lz4";
        public static readonly LZ4ContentProcessor Default = new LZ4ContentProcessor();

        public string Encoding => HeaderValue;

        /// <summary>
        /// Returns null when compression does not apply, so the caller writes the body unencoded.
        /// </summary>
        public Stream? TryCreateEncoder(Stream targetStream, HttpProtocolOptions options, long? sourceLength, bool fromRequest)
        {
            // A null sourceLength (unknown size) makes the comparison false, so unknown-size
            // bodies are still compressed; only known lengths of 50 bytes or less are skipped.
            if (targetStream is null || sourceLength <= 50 || (options & (fromRequest ? HttpProtocolOptions.SupportContentEncoderForRequest : HttpProtocolOptions.SupportContentEncoderForResponse)) == 0)
                return null;
            return LZ4Stream.Encode(targetStream);
        }

        public Stream CreateContentDecoder(Stream sourceStream, HttpHeader httpHeader)
        {
            return LZ4Stream.Decode(sourceStream);
        }
    }
}
