using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using GalrozaOne.Serialization.Pem;
using GalrozaOne.Text;
using GalrozaOne.Utility;

namespace GalrozaOne.Exceptions
{
    /// <summary>
    /// Exception obfuscation extensions
    /// </summary>
    public static class ExceptionObfuscation
    {
        /// <summary>
        /// Gets this exception as an obfuscated string
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static string ToObfuscatedString(this Exception exception) =>
            exception.ToDisplayString(ExceptionExtensions.ObfuscatedBacktrace).ToObfuscatedString();

        /// <summary>
        /// Gets this exception as an obfuscated string
        /// </summary>
        /// <param name="literalException"></param>
        /// <returns></returns>
        public static string ToObfuscatedString(this string literalException)
        {
            // Null and empty input both give an empty string rather than an empty PEM block.
            if (literalException.IsNullOrEmpty())
                return "";
            using var rawStream = new MemoryStream();
            // Disposing the Brotli and writer streams flushes the compressed tail; reading
            // rawStream before that gives a truncated buffer.
            using (var stream = new BrotliStream(rawStream, CompressionLevel.SmallestSize))
            using (var writer = new StreamWriter(stream, Encodings.UTF8NoBom))
                writer.Write(literalException);
            // stream MUST be closed before getting the buffer
            using var memoryStream = new StringWriter();
            PemSerializer.Default.Write(memoryStream, "ERROR", rawStream.ToArray());
            return memoryStream.ToString();
        }

        /// <summary>
        /// Retrieves a full exception dump
        /// </summary>
        /// <param name="fullDump">The full dump.</param>
        /// <returns></returns>
        public static string? FromObfuscated(this string fullDump)
        {
            using var stringReader = new StringReader(fullDump);
            return string.Join(Environment.NewLine, stringReader.FromObfuscated());
        }

        /// <summary>
        /// Retrieves a full exception dump
        /// </summary>
        /// <param name="textReader">The full dump.</param>
        /// <returns></returns>
        public static IEnumerable<string> FromObfuscated(this TextReader textReader)
        {
            // Each PEM block is read in order; text outside blocks is returned through subs, so
            // plain text mixed with dumps is kept.
            foreach (var (code, content, subs) in PemSerializer.Default.Read(textReader))
            {
                if (code == "ERROR")
                {
                    // Blocks labelled ERROR are decompressed back to the original text; a corrupt
                    // block throws during reading.
                    using var rawStream = new MemoryStream(content.ToArray());
                    using var stream = new BrotliStream(rawStream, CompressionMode.Decompress);
                    using var reader = new StreamReader(stream);
                    yield return reader.ReadToEnd();
                }
                else
                {
                    foreach (var content2 in subs)
                        yield return content2;
                }
            }
        }
    }
}
