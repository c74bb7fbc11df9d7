/*
 * Base for modules that keep one base64 digest of the body in a single header. On write, the
 * target stream is wrapped so the computed hash is stored in HeaderTag through the callback; on
 * read, the source stream is wrapped in a checker against the header's decoded digest. Subclasses
 * supply the header name and the hash algorithm.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using GalrozaOne.Http.IO;

namespace GalrozaOne.Http.IO.ContentStream
{
    /// <summary>
    /// Content-hash support
    /// </summary>
    public abstract class HashContentProcessor : IContentFinalizer, IHttpModule, IContentChecker
    {
        /// <inheritdoc />
        public abstract string HeaderTag { get; }
        /// <summary>
        /// Creates the hash.
        /// </summary>
        /// <returns></returns>
        protected abstract HashAlgorithm CreateHash();

        /// <inheritdoc />
        public virtual Stream TryCreateFinalizer(Stream targetStream, HttpContent httpContent, HttpProtocolOptions options, long? sourceLength) =>
            new HashHttpContentWriterStream(targetStream, httpContent, CreateHash(), (c, hash) => httpContent.SetHeader(HeaderTag, Convert.ToBase64String(hash)), true);

        /// <inheritdoc/>
        public virtual Stream TryCreateChecker(Stream sourceStream, HttpHeader httpHeader)
        {
            var value = httpHeader.GetHeader(HeaderTag, false);
            // An absent or empty header yields null instead of a checking stream.
            if (StringExtensions.IsEmpty(value))
                return null;
            var digest = StringExtensions.DecodeBase64(value);
            // CreateHash is called again here, so each checker gets its own algorithm instance.
            return new HashContentReaderStream(sourceStream, CreateHash(), digest);
        }
    }
}
