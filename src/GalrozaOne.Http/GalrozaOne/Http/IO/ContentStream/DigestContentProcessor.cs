using GalrozaOne.Http.IO;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace GalrozaOne.Http.IO.ContentStream
{
    /// <summary>
    /// Meta module that handles Content-Digest
    /// </summary>
    public class DigestContentProcessor : IContentFinalizer, IHttpModule, IContentChecker
    {
        /// <summary>
        /// The MD5 hash
        /// </summary>
        public const string MD5Hash = "md5";
        /// <summary>
        /// The sha hash
        /// </summary>
        public const string ShaHash = "sha";
        /// <summary>
        /// The sha256 hash
        /// </summary>
        public const string Sha256Name = "sha-256";
        /// <summary>
        /// The sha384 hash
        /// </summary>
        public const string Sha384Name = "sha-384";
        /// <summary>
        /// The sha512 hash
        /// </summary>
        public const string Sha512Name = "sha-512";

        /// <summary>
        /// The configured algorithm names, in order; names CreateHash does not know are skipped
        /// when a finalizer is built.
        /// </summary>
        private readonly ImmutableArray<string> _algorithms;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigestContentProcessor"/> class.
        /// </summary>
        /// <param name="algorithms">Supported algorithms.</param>
        public DigestContentProcessor(params string[] algorithms)
        {
            // The array is copied first, so later changes to the caller's array do not reach this
            // instance.
            _algorithms = ImmutableCollectionsMarshal.AsImmutableArray(algorithms.ToArray());
        }

        /// <inheritdoc />
        public virtual string HeaderTag => "Content-Digest";

        /// <summary>
        /// Tries the create finalizer.
        /// </summary>
        /// <param name="targetStream">The target stream.</param>
        /// <param name="httpContent">Content of the HTTP.</param>
        /// <param name="options"></param>
        /// <param name="sourceLength"></param>
        /// <returns></returns>
        public virtual Stream TryCreateFinalizer(Stream targetStream, HttpContent httpContent, HttpProtocolOptions options, long? sourceLength) =>
            _algorithms.Aggregate(targetStream,
                (stream, hashName) =>
                {
                    // Each known algorithm wraps the stream built so far, giving a chain of
                    // hashing writers over the same bytes.
                    var hash = CreateHash(hashName);
                    if (hash == null) return stream;
                    return new HashHttpContentWriterStream(stream, httpContent, hash, (c, h) => WriteHashHeader(c, h, hashName), true);
                });

        /// <summary>
        /// Adds "name=base64" to the last Content-Digest value, comma-separated, then writes every
        /// value back. Example: "sha-256=abc" plus md5 becomes "sha-256=abc,md5=xyz".
        /// </summary>
        private void WriteHashHeader(HttpContent httpContent, byte[] hash, string hashName)
        {
            var contentHash = httpContent.GetHeaders(HeaderTag, false).ToArray();
            var algorithmValue = hashName + "=" + Convert.ToBase64String(hash);
            // With no header yet, an empty value is used so the first entry gets no leading comma.
            if (contentHash.Length == 0)
                contentHash = new string[] { "" };
            var lastValue = contentHash[^1];
            if (lastValue.Length > 0)
                lastValue += ",";
            lastValue += algorithmValue;
            contentHash[^1] = lastValue;
            // Set replaces the old values; Add then puts back the remaining ones in their original
            // order.
            httpContent.SetHeader(HeaderTag, contentHash[0]);
            foreach (var v in contentHash[1..])
                httpContent.AddHeader(HeaderTag, v);
        }

        /// <summary>
        /// Tries the create checker.
        /// </summary>
        /// <param name="sourceStream">The source stream.</param>
        /// <param name="httpHeader">The HTTP header.</param>
        /// <returns></returns>
        public virtual Stream TryCreateChecker(Stream sourceStream, HttpHeader httpHeader)
        {
            // No Content-Digest header means there is nothing to check, so null is returned.
            var contentDigest = httpHeader.GetHeaders(HeaderTag, false);
            if (contentDigest.Length == 0)
                return null;
            // Each header value may list several comma-separated "name=base64" entries. Entries
            // without an '=' or with unknown names are skipped, and each one left wraps
            // the stream in a reader that checks that digest. Only the first '=' separates the
            // name, so base64 '=' padding stays part of the digest.
            return contentDigest
                .Select(v => new { MediaType = v, Algorithms = v.Split(',') })
                .SelectMany(v => v.Algorithms, (v, a) => new { v.MediaType, Algorithm = a })
                .Select(v => new { v.MediaType, Split = v.Algorithm.Split('=', 2) })
                .Where(v => v.Split.Length == 2)
                .Select(v => new { v.Split, Algorithm = CreateHash(v.Split[0]) })
                .Where(v => v.Algorithm != null)
                .Select(v => new { Algorithm = v.Algorithm!, Digest = Convert.FromBase64String(v.Split[1]) })
                .Aggregate(sourceStream, (s, v) => new HashContentReaderStream(s, v.Algorithm, v.Digest));
        }

        /// <summary>
        /// Names are matched exactly and case-sensitively; any other name gives null.
        /// </summary>
        private static HashAlgorithm? CreateHash(string name)
            => name switch
            {
                MD5Hash => System.Security.Cryptography.MD5.Create(),
                ShaHash => System.Security.Cryptography.SHA1.Create(),
                Sha256Name => System.Security.Cryptography.SHA256.Create(),
                Sha384Name => System.Security.Cryptography.SHA384.Create(),
                Sha512Name => System.Security.Cryptography.SHA512.Create(),
                _ => null,
            };
    }
}
