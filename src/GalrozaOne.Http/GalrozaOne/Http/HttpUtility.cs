using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mime;
using System.Text;

namespace GalrozaOne.Http
{
    /// <summary>
    /// Provides various methods, using and producing strings
    /// </summary>
    public static class HttpUtility
    {
        /// <summary>
        /// Created on first use by GetRandom and then shared by every caller; it is only used to
        /// make ETag values.
        /// </summary>
        static Random random;
        /// <summary>
        /// CRLF
        /// </summary>
        public const string CrLf = "\r\n";

        static Random GetRandom()
        {
            if (random == null)
                random = new Random();
            return random;
        }

        /// <summary>
        /// Reads the line.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>line without line end</returns>
        public static string ReadLine(Stream stream)
        {
            // Reads one byte at a time with no buffering, so the stream is never consumed past the
            // line end and the body that follows stays unread.
            int bRead;
            StringBuilder stringBuilder = null;
            while (true)
                try
                {
                    bRead = stream.ReadByte();
                    if (bRead == -1)
                        break;
                    // The builder is created only after the first byte arrives, so end of stream
                    // before any byte returns null, while an empty line returns an empty string.
                    if (stringBuilder == null)
                        stringBuilder = new StringBuilder(1000);
                    // Each byte becomes one char with no decoding, so only ASCII or Latin-1 text
                    // round-trips.
                    var c = (char)bRead;
                    if (c == '\r' || c == '\n')
                    {
                        // After a CR the next byte is dropped without checking it, on the
                        // assumption that it is the LF of a CRLF pair.
                        if (c == '\r')
                            stream.ReadByte();
                        break;
                    }
                    else
                        stringBuilder.Append(c);
                }
                catch (Exception)
                {
                    throw;
                }
            return stringBuilder?.ToString();
        }

        /// <summary>
        /// Writes the lines.
        /// </summary>
        /// <param name="stream">The network stream.</param>
        /// <param name="lines">The lines.</param>
        public static void WriteLines(Stream stream, params string[] lines)
        {
            foreach (var line in lines)
                Write(stream, line + CrLf);
        }

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="line">The line.</param>
        public static void WriteLine(Stream stream, string line) => Write(stream, line + CrLf);

        /// <summary>
        /// Writes the specified text.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="text">The text.</param>
        public static void Write(Stream stream, string text)
        {
            // Each char is cut to its low byte, which mirrors ReadLine; characters above U+00FF
            // are written wrongly.
            var buffer = text.Select(c => (byte)c).ToArray();
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Ensures the etag header.
        /// Computes ETag if not exits
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        public static void EnsureETag(this HttpRequest httpRequest)
        {
            // An ETag already set is left as it is.
            if (!StringExtensions.IsEmpty(httpRequest["ETag"]))
                return;
            // Eight random bytes give sixteen hex digits, for example W/"h0a1b2c3d4e5f6071".
            var etagBytes = new byte[8];
            GetRandom().NextBytes(etagBytes);
            var etagString = string.Join("", etagBytes.Select(e => e.ToString("x2")));
            var etag = $"W/\"h{etagString}\"";
            httpRequest.SetHeader("ETag", etag);
        }
    }
}
