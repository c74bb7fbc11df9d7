using System;
using System.Diagnostics;
using System.Net.Http;
using GalrozaOne.Http;
using GalrozaOne.Utility;
#if NET8_0_OR_GREATER
using System.Diagnostics.CodeAnalysis;
#else
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#endif

namespace GalrozaOne.Net.Http
{
    /// <summary>
    /// HTTP header extensions
    /// </summary>
    public static class HttpHeaderExtensions
    {
        [Conditional("DEBUG")]
        public static void RequestExceptionDetails(this HttpRequest httpRequest)
        {
            httpRequest.SetHeader("X-GalrozaOne-Include-Exception", bool.TrueString);
        }

        [Conditional("DEBUG")]
        public static void RequestExceptionDetails(this HttpRequestMessage httpRequest)
        {
            httpRequest.Headers.Add("X-GalrozaOne-Include-Exception", bool.TrueString);
        }

        /// <summary>
        /// Sets exception on a response
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="e">The exception.</param>
        /// <param name="httpRequest">The incoming HTTP request.</param>
        /// <param name="forceExceptionDetails">If set to <c>true</c> the exception is included regardless of the incoming request.</param>
        /// <remarks>
        /// In debug builds, if <paramref name="httpRequest" /> specifies that the exception should be included, then
        /// the literal exception is retrieved. This should be used for debugging.
        /// </remarks>
        public static HttpResponse WithException(this HttpResponse httpResponse, Exception e, HttpRequest httpRequest, bool forceExceptionDetails = false)
        {
#if DEBUG
            if (httpRequest == null || forceExceptionDetails || !httpRequest.GetHeader("X-GalrozaOne-Include-Exception", false).IsNullOrEmpty())
#else
            if (httpRequest == null || forceExceptionDetails)
#endif
                httpResponse.SetHeader("X-GalrozaOne-Exception", e.ToDisplayString().ToBase64Line());
            return httpResponse;
        }

        /// <summary>
        /// Gets the literal exception, if one was specified by the response.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <returns>The literal exception, or <c>null</c></returns>
        /// <remarks>
        /// The exception is retrieved only when <see cref="WithException" />
        /// has been called by the server.
        /// The exception is created at the response side, so within its context.
        /// </remarks>
        public static string? GetLiteralException(this HttpResponse httpResponse)
        {
            var exceptionString = httpResponse["X-GalrozaOne-Exception"];
            if (exceptionString.IsNullOrEmpty())
                return null;
            return exceptionString.FromBase64Line();
        }

        /// <summary>
        /// Gets the literal exception, if one was specified by the response.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <returns>The literal exception, or <c>null</c></returns>
        /// <remarks>
        /// The exception is retrieved only when <see cref="WithException" />
        /// has been called by the server.
        /// The exception is created at the response side, so within its context.
        /// </remarks>
        public static string? GetLiteralException(this HttpResponseMessage httpResponse)
        {
            if (!httpResponse.Headers.TryGetValues("X-GalrozaOne-Exception", out var exceptionStrings))
                return null;

            var exceptionString = string.Join(Environment.NewLine, exceptionStrings);
            if (exceptionString.IsNullOrEmpty())
                return null;
            return exceptionString.FromBase64Line();
        }
    }
}
