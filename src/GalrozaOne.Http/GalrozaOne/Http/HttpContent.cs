using System;
using System.IO;
using System.Linq;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http
{
    /// <summary>
    /// Basic entity for requests and responses
    /// </summary>
    public abstract class HttpContent : HttpHeader, IDisposable
    {
        /// <summary>
        /// Backing field for ContentStream; null means no body, and it may be taken away by
        /// OwnContentStream without being disposed.
        /// </summary>
        private HttpContentStream _contentStream;
        /// <summary>
        /// Set once the getter has run or the setter has been used, so a body is created lazily at
        /// most once and an explicit null stays null.
        /// </summary>
        private bool _hasReadContentStream;

        /// <summary>
        /// Gets a value indicating whether this instance requires content.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance requires content; otherwise, <c>false</c>.
        /// </value>
        public abstract bool RequiresContent { get; }

        /// <summary>
        /// Gets the content stream of the message.
        /// </summary>
        /// <value>
        /// The content stream.
        /// </value>
        public HttpContentStream ContentStream
        {
            get
            {
                if (!_hasReadContentStream)
                {
                    // Only messages that require content get an empty stream on first read; others
                    // keep null, which WriteToStream treats as "headers only".
                    if (RequiresContent && _contentStream == null)
                        _contentStream = HttpContentStream.Create();
                    _hasReadContentStream = true;
                }
                return _contentStream;
            }
            set
            {
                // Replacing the stream flushes and disposes the previous one first, so assigning
                // null is how the current body gets released.
                try
                {
                    // explicitly calls the HttpContentStream.Dispose rather then the underlying MemoryStream or whatever.
                    _contentStream?.FlushInput();
                    _contentStream?.Dispose();
                }
                catch (NotSupportedException)
                {
                    // nothing to send... oh oh!
                }
                // Assigned even when disposing the old stream failed, so a broken stream is never
                // kept.
                _contentStream = value;
                // Marks the value as chosen, so a later get does not replace an explicit null with
                // a fresh empty stream.
                _hasReadContentStream = true;
            }
        }

        /// <summary>
        /// Gets the length of the content. This is the total length, without compression or chunks.
        /// Should match the value of <see cref="HttpHeader.GetHeader(string)"/> with "Content-Length" header.
        /// </summary>
        /// <value>
        /// The length of the content.
        /// </value>
        public long? ContentLength
        {
            get
            {
                var contentLengthValue = GetHeader("Content-Length");
                if (contentLengthValue == null)
                    return null;
                // A header that is not a number, such as "abc" or a value beyond long range, is
                // reported as unknown (null) rather than throwing.
                if (!long.TryParse(contentLengthValue, out var contentLength))
                    return null;
                return contentLength;
            }
        }

        /// <summary>
        /// Parses start line of the HTTP command (GET or POST request, response start).
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        protected abstract bool ParseStartLine(string line, HttpLogger logger);

        /// <summary>
        /// Gets the start line of the HTTP command (GET/POST request, response start).
        /// </summary>
        /// <param name="httpProxyType">Type of the HTTP proxy.</param>
        /// <returns></returns>
        protected abstract string GetStartLine(HttpProxyType httpProxyType);

        /// <summary>
        /// Gets a value indicating whether this instance has content; inferred from the content-length.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has content; otherwise, <c>false</c>.
        /// </value>
        public bool HasContent
        {
            get
            {
                // Only presence counts here: any non-empty Content-Length, even "0", or any
                // Transfer-Encoding means a body follows.
                if (!StringExtensions.IsEmpty(GetHeader("Content-Length")))
                    return true;
                return !StringExtensions.IsEmpty(GetHeader("Transfer-Encoding")); // transfer-encoding chunked header
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance  requests or should have its HTTP stream closed on end of message.
        /// Note this can be defined either by the HTTP header itself (#if response), or by HTTP/1.0.
        /// </summary>
        /// <value>
        /// <c>true</c> if connection close; otherwise, <c>false</c>.
        /// </value>
        public bool ConnectionClose =>
            HeaderConnection switch
            {
                // if explicit HTTP connection
                { } httpConnectionType => httpConnectionType == HttpConnectionType.Close,
                // if content-length is not defined, the connection has to be closed
                _  when RequiresContent && StringExtensions.IsEmpty(GetHeader("Content-Length")) => true,
                _ => DefaultConnection == HttpConnectionType.Close
            };

        /// <inheritdoc />
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Suppressed before the call so no finalizer runs even if Dispose(bool) throws
            // partway.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Disposes data written (mainly) by content decoders.
        /// </summary>
        /// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Going through the setter flushes and disposes the current content stream; the
                // errors caught below come from a stream already disposed or a broken transport,
                // and are ignored so Dispose does not throw.
                ContentStream = null;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (HttpTransportException)
            {
            }
        }

        /// <summary>
        /// Own the content stream: after calling this method it is up to the caller to dispose it.
        /// </summary>
        /// <returns></returns>
        public Stream OwnContentStream()
        {
            // After this the field is null, so Dispose and later setter calls no longer touch the
            // returned stream; the caller must dispose it.
            var contentStream = _contentStream;
            _contentStream = null;
            return contentStream;
        }

        /// <summary>
        /// Reads HTTP content and start line from the specified HTTP stream.
        /// </summary>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="pipeline">The content reader pipeline.</param>
        /// <param name="ignoreContent"><c>true</c> to ignore all the content</param>
        /// <returns>
        ///   <c>true</c> if message was read; <c>false</c> otherwise
        /// </returns>
        public bool Read(Stream httpStream, ContentReaderPipeline pipeline, bool ignoreContent = false) =>
            Read(httpStream, pipeline, out _, ignoreContent);

        /// <summary>
        /// Reads HTTP content and start line from the specified HTTP stream.
        /// </summary>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="pipeline">The pipeline.</param>
        /// <param name="startLine">The start line.</param>
        /// <param name="ignoreContent">if set to <c>true</c> [ignore content].</param>
        /// <param name="logger">The logger.</param>
        /// <returns>
        ///   <c>true</c> if message was read; <c>false</c> otherwise
        /// </returns>
        /// <exception cref="HttpException">
        /// </exception>
        public bool Read(Stream httpStream, ContentReaderPipeline pipeline, out string startLine, bool ignoreContent = false,
            HttpLogger logger = null)
        {
            // Releases any body left from a previous read, so one instance can be reused for
            // successive messages.
            ContentStream = null;
            logger?.Invoke(HttpLogLevel.Debug, $"Start reading content first line");
            startLine = HttpUtility.ReadLine(httpStream);
            logger?.Invoke(HttpLogLevel.Debug, $"Finished reading content first line");
            // A null line means the stream ended before any message, which yields false rather
            // than an exception.
            if (startLine == null || !ParseStartLine(startLine, logger))
            {
                logger?.Invoke(HttpLogLevel.Debug, $"Error while reading HTTP response header\u00A0: {startLine}");
                // since we can't understand what's built-in the stream, we MUST close it
                // notice the remaining stream may be shared by another...
                httpStream.Dispose();
                return false;
            }

            // Headers must be loaded before HasContent and the decoders below, since both depend
            // on Content-Length, Transfer-Encoding and Content-Encoding.
            ReadHeaders(httpStream);
            logger?.Invoke(HttpLogLevel.Debug, $"Finished reading content header");
            if (!ignoreContent && HasContent)
                try
                {
                    // this potentially throws
                    ContentStream = ReadContentStream(httpStream, pipeline);
                    // this sometimes checks if content is from the right type
                    ContentStream.LogContentType(GetHeader("Content-Type"));
                }
                catch (Exception exception)
                {
                    // notice the remaining stream may be shared by another...
                    // no need to dispose it here
                    throw new HttpException($"Error while reading {GetType().Name}", exception)
                    {
                        Data =
                        {
                            // pass the raw HTTP request as protocol message
                            // this will help to debug what's going on right before the error
                            { "literal", ToString() }
                        }
                    };
                }
            else
            {
                // no content
                ContentStream = null;
                // With no body read, the HTTP stream is disposed here; when a body is read, the
                // content stream is left to consume and release it.
                httpStream.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Reads from stream, returning after.
        /// </summary>
        /// <typeparam name="THttpContent">The type of the HTTP content.</typeparam>
        /// <param name="httpContent">Content to fill</param>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="pipeline">The connection establishment handshake.</param>
        /// <param name="startLine">The start line.</param>
        /// <param name="ignoreContent">if set to <c>true</c> [do not read content].</param>
        /// <param name="logger">The logger.</param>
        /// <returns>HTTP message, or null if message not read or an error occured</returns>
        protected static THttpContent ReadFromStream<THttpContent>(THttpContent httpContent, Stream httpStream, ContentReaderPipeline pipeline,
            out string startLine, bool ignoreContent, HttpLogger logger = null)
            where THttpContent : HttpContent
        {
            try
            {
                if (httpContent.Read(httpStream, pipeline, out startLine, ignoreContent, logger))
                    return httpContent;
                // A message that could not be parsed is disposed and null is returned, so callers
                // never get a half-filled instance.
                httpContent.Dispose();
                return null;
            }
            catch
            {
                // The instance is disposed on any exception and the exception is rethrown
                // unchanged.
                httpContent.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads the content stream.
        /// Note an exception may be thrown either by HTTP stream, or by ResultReader
        /// We maybe need a distinction, if a connection should be aborted or not, depending on the error level.
        /// </summary>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="pipeline">The reader pipeline.</param>
        /// <returns>Stream to be read to find the content</returns>
        private HttpContentStream ReadContentStream(Stream httpStream, ContentReaderPipeline pipeline)
        {
            // A null pipeline falls back to the default module, so callers may pass null.
            pipeline ??= HttpModule.Default;

            // Decoding happens in two layers: first the transfer encoding over the raw stream,
            // then the checkers, then the content encoding over that result.
            var contentStream = pipeline.CreateDecoder(httpStream, GetHeader("Transfer-Encoding"), this);
            var transferStream = pipeline.Checkers
                .Aggregate(contentStream, (stream, check) => check.TryCreateChecker(stream, this) ?? stream);
            // The transfer-level stream is kept alongside the decoded one so WriteToStream can
            // forward the bytes as received, without re-encoding.
            var transferContentStream = HttpContentStream.FromTransfer(transferStream);
            return HttpContentStream.FromContent(pipeline.CreateDecoder(transferStream, GetHeader("Content-Encoding"), this),
                transferContentStream);
        }

        /// <summary>
        /// Cleans parts of the header that we dispose just after sending it, or already sent, e.g. Transfer-Encoding.
        /// </summary>
        /// <param name="contentWriterPipeline">The protocol connection handshake.</param>
        private void CleanHeaderTransferParts(ContentWriterPipeline contentWriterPipeline)
        {
            // These headers describe the old wire form and would be wrong once the body is
            // re-encoded, so they are dropped before new encoders add their own.
            RemoveHeader("Transfer-Encoding");
            RemoveHeader("Content-Encoding");
            EnumerableExtensions.ForEachItem<IContentFinalizer>(contentWriterPipeline.ContentFinalizers, CleanHeaderFinalizer);
        }

        /// <summary>
        /// Writes to stream, with transfer.
        /// Note: this allow have different ContentStream size and actual written size.
        /// </summary>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="httpProxyType">Type of the HTTP proxy.</param>
        /// <param name="options">The protocol options.</param>
        /// <param name="pipeline">The connection establishment handshake.</param>
        /// <param name="ignoreContent"><c>true</c> to ignore content</param>
        /// <param name="onBeforeWriteRequest">Called when writing content</param>
        /// <param name="fromRequest">True if this content is from a request</param>
        protected void WriteToStream(Stream httpStream, HttpProxyType httpProxyType, HttpProtocolOptions options,
            ContentWriterPipeline pipeline, bool ignoreContent, Action onBeforeWriteRequest, bool fromRequest)
        {
            pipeline ??= HttpModule.Default;

            // With no body, stale transfer headers are removed and only the start line and headers
            // are written.
            if (ignoreContent || ContentStream == null)
            {
                CleanHeaderTransferParts(pipeline);
                onBeforeWriteRequest();
                WriteHeaders(httpStream, httpProxyType);
                return;
            }

            // this stream has been wrapped by something which does transfer; 
            // this of course requires the use of the same type of transfer: if not, have to recompress
            if (ContentStream.TransferStream is { } transferStream)
            {
                // Raw transfer bytes are copied as is; only Transfer-Encoding is removed, and
                // Content-Encoding stays so it still matches the forwarded bytes.
                RemoveHeader("Transfer-Encoding");
                onBeforeWriteRequest();
                WriteUsing(httpStream, httpProxyType, transferStream);
                return;
            }

            CleanHeaderTransferParts(pipeline);
            // A length is known only for seekable content; otherwise null is passed, and
            // finalizers and encoders must cope without a size.
            var contentLength = ContentStream.CanSeek ? (long?)ContentStream.Length : null;
            // create a temp stream to write to: this allows auto-length
            var networkStream = new NetworkStream();
            var chunkedTransferEncoding = CreateChunkedTransferEncoder(networkStream, options, pipeline, contentLength, fromRequest,
                out var hasAutoTransferStream);
            // without auto-transfer, the body is written on the fly
            if (!hasAutoTransferStream)
            {
                onBeforeWriteRequest();
                WriteHeaders(httpStream, httpProxyType);
                // RetainingStream wraps the target, presumably so disposing the encoder chain does
                // not close the caller's stream.
                networkStream.AddStreamAfter(new RetainingStream(httpStream));
                Write(chunkedTransferEncoding);
                return;
            }

            // auto transfer: the body is buffered first, so that headers are complete when written
            using var bufferStream = new BufferStream(3 << 20);
            networkStream.AddStreamAfter(new RetainingStream(bufferStream)); // required to flush after
            Write(chunkedTransferEncoding);
            onBeforeWriteRequest();
            WriteHeaders(httpStream, httpProxyType);
            // The buffered body is flushed through the chain before it is copied behind the
            // headers, so the output order stays start line, headers, body.
            networkStream.FinalFlush();
            networkStream.CopyTo(httpStream, null);
            return;

            void Write(Stream stream)
            {
                ContentStream.FinalFlush();
                // Disposing the encoder chain writes its trailing data, such as a final chunk, so
                // the copy must complete inside this using.
                using (stream)
                    ContentStream.CopyTo(stream, null);
            }
        }

        // will copy final features to input stream (so that, in short, we empty the input stream)
        private void WriteUsing(Stream httpStream, HttpProxyType httpProxyType, Stream transferStream)
        {
            WriteHeaders(httpStream, httpProxyType);
            transferStream.FinalFlush();
            transferStream.CopyTo(httpStream);
        }

        private void WriteHeaders(Stream httpStream, HttpProxyType httpProxyType)
        {
            HttpUtility.WriteLine(httpStream, GetStartLine(httpProxyType));
            HttpUtility.Write(httpStream, LiteralHeaders);
        }

        /// <summary>
        /// Creates the chunked transfer encoder: writes a chunk when Dispose is called (mainly)
        /// Order (example):
        /// - file download compressor
        /// - chunk writer
        /// - Http network stream.
        /// </summary>
        /// <param name="httpStream">The HTTP stream.</param>
        /// <param name="options">The protocol options.</param>
        /// <param name="contentWriterPipeline">The content writer pipeline.</param>
        /// <param name="contentLength">Length of the content.</param>
        /// <param name="fromRequest">if set to <c>true</c> [from request].</param>
        /// <param name="hasAutoTransfer">if set to <c>true</c> [has an automatic transfer].</param>
        /// <returns>
        /// Writer stream which may include a chunked stream (or not)
        /// </returns>
        private Stream CreateChunkedTransferEncoder(Stream httpStream, HttpProtocolOptions options, ContentWriterPipeline contentWriterPipeline,
            long? contentLength, bool fromRequest, out bool hasAutoTransfer)
        {
            // Finalizers wrap the network stream first and encoders wrap them, so data passes
            // through the encoder before the finalizer, for example compressor, then chunk writer,
            // then network.
            httpStream = CreateFinalizerStream(httpStream, options, contentWriterPipeline, contentLength, out hasAutoTransfer);
            return CreateEncoderStream(httpStream, options, contentWriterPipeline, contentLength, fromRequest);
        }

        private Stream CreateFinalizerStream(Stream httpStream, HttpProtocolOptions options, ContentWriterPipeline contentWriterPipeline,
            long? contentLength, out bool hasAutoTransfer)
        {
            var hasAutoTransferOut = false;
            var stream = contentWriterPipeline.ContentFinalizers.Aggregate(
                httpStream,
                (stream, finalize) =>
                {
                    var checkedStream = finalize.TryCreateFinalizer(stream, this, options, contentLength);
                    if (checkedStream == null) return stream;
                    // Any finalizer that wraps the stream switches the write to buffered mode.
                    hasAutoTransferOut = true;
                    return checkedStream;
                });
            hasAutoTransfer = hasAutoTransferOut;
            return stream;
        }

        private Stream CreateEncoderStream(Stream httpStream, HttpProtocolOptions options, ContentWriterPipeline contentWriterPipeline,
            long? contentLength, bool fromRequest)
        {
            // At most one encoder is used: the first one that accepts sets Content-Encoding and
            // its stream is returned; null entries are skipped.
            foreach (var contentEncoder in contentWriterPipeline.ContentEncoders)
            {
                if (contentEncoder?.TryCreateEncoder(httpStream, options, contentLength, fromRequest) is { } encoder)
                {
                    SetHeader("Content-Encoding", contentEncoder.Encoding);
                    return encoder;
                }
            }
            return httpStream;
        }

        /// <summary>
        /// Sets the type of the HTTP content by guessing the mime type based on file extension.
        /// </summary>
        /// <param name="path">The path.</param>
        public void SetContentTypeFromFileName(string path) => SetHeader("Content-Type", GetMimeType(path));

        /// <summary>
        /// Gets the type of the HTTP content based on advice by file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public static string GetMimeType(string fileName) => GetMimeTypeFromExtension(fileName) ?? "application/unknown";

        /// <summary>
        /// Cleans the header finalizer.
        /// </summary>
        /// <param name="contentFinalizer">The content finalizer.</param>
        private void CleanHeaderFinalizer(IContentFinalizer contentFinalizer) =>
            RemoveHeader(contentFinalizer.HeaderTag);

        /// <summary>
        /// Gets the MIME type from extension.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        private static string GetMimeTypeFromExtension(string fileName)
        {
            // Matching ignores case and the leading dot, so "Photo.JPG" gives "jpg"; a name with
            // no extension or an unknown one gives null, and GetMimeType then returns
            // "application/unknown".
            var extension = Path.GetExtension(fileName)?.TrimStart('.').ToLower();
            return extension switch
            {
                "jpg" => "image/jpeg",
                "jpeg" => "image/jpeg",
                "jpe" => "image/jpeg",
                "png" => "image/png",
                "gif" => "image/gif",
                "ico" => "image/x-icon",
                "svg" => "image/svg+xml",
                "css" => "text/css",
                "txt" => "text/plain",
                "text" => "text/plain",
                "html" => "text/html",
                "htm" => "text/html",
                "csv" => "text/csv",
                "xml" => "application/xml",
                "js" => "application/javascript",
                "json" => "application/json",
                "xap" => "application/x-silverlight-2",
                "xaml" => "application/xaml+xml",
                _ => null
            };
        }
    }
}
