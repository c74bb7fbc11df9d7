using System;
using System.IO;
using System.Net;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Extensions to <see cref="HttpStatusCode"/>
    /// </summary>
    public static class HttpStatusCodeExtensions
    {
        /// <summary>
        /// Converts the HTTP response to FS9 exception (or null, if it is not an exception).
        /// </summary>
        /// <param name="httpsResponse">The HTTPS response.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        public static FileSystem9Exception ToException(this HttpResponse httpsResponse, EntryPath entryPath) =>
            httpsResponse.StatusCode.ToException(entryPath,
                () =>
                {
                    // A response without content yields no message rather than an empty one.
                    if (!httpsResponse.HasContent)
                        return null;
                    // Any failure while reading the body is swallowed so the status-based
                    // exception is still returned without a message.
                    try
                    {
                        // Disposing the reader also disposes the response content stream.
                        using var reader = new StreamReader(httpsResponse.ContentStream);
                        return reader.ReadToEnd();
                    }
                    catch
                    {
                    }
                    return null;
                });

        /// <summary>
        /// Converts the HTTP status code to FS9 exception (or null, if it is not an exception).
        /// </summary>
        /// <param name="httpStatusCode">The HTTP status code.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        public static FileSystem9Exception ToException(this HttpStatusCode httpStatusCode, EntryPath entryPath) =>
            httpStatusCode.ToException(entryPath, null);

        /// <summary>
        /// Converts the HTTP status code to FS9 exception (or null, if it is not an exception).
        /// </summary>
        /// <param name="httpStatusCode">The HTTP status code.</param>
        /// <param name="message">Exception message.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <returns></returns>
        public static FileSystem9Exception ToException(this HttpStatusCode httpStatusCode, string message, EntryPath entryPath = null) =>
            httpStatusCode.ToException(entryPath, () => message);

        /// <summary>
        /// Converts the HTTP status code to FS9 exception (or null, if it is not an exception).
        /// </summary>
        /// <param name="httpStatusCode">The HTTP status code.</param>
        /// <param name="entryPath">The entry path.</param>
        /// <param name="getMessage">Provides the message attached to the exception.</param>
        /// <returns></returns>
        public static FileSystem9Exception ToException(this HttpStatusCode httpStatusCode, EntryPath entryPath, Func<string?>? getMessage)
        {
            // Non-error codes return null, so callers can throw only when a result is present.
            if (!httpStatusCode.IsError())
                return null;
            // Unauthorized and Forbidden both map to a security exception; PreconditionFailed maps
            // to already-exists; any other error code becomes a generic technical error.
            var exception = httpStatusCode switch
            {
                HttpStatusCode.NotFound => new FileSystem9EntryNotFoundException($"HTTP {httpStatusCode}", entryPath),
                HttpStatusCode.Unauthorized => new FileSystem9SecurityException($"HTTP {httpStatusCode}", entryPath),
                HttpStatusCode.Forbidden => new FileSystem9SecurityException($"HTTP {httpStatusCode}", entryPath),
                HttpStatusCode.PreconditionFailed => new FileSystem9EntryAlreadyExistsException($"HTTP {httpStatusCode}", entryPath),
                _ => new FileSystem9Exception($"HTTP {httpStatusCode}", entryPath, Event9.FilesystemFileErrorTechnical)
            };
            // The message is read only after the status is known to be an error, so success
            // responses never have their body read; a null message leaves Data untouched.
            var message = getMessage?.Invoke();
            if (message != null)
                exception.Data["message"] = message;
            return exception;
        }
    }
}
