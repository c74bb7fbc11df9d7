/*
 * Extension helpers for sending HTTP requests through an IHttpClient. The public SendRequest
 * overload forwards to the fuller overload and discards both of its out values. The private
 * helpers do four jobs. They layer a per-request HttpEnvironment from the stream's own
 * environment, a caller bag and two bags looked up for the stream's URI. They keep an
 * unauthorized-response count in the stream environment and add or remove Proxy-Authorization from
 * the stream's credential. They also dispose whichever of a response or stream is held.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.Net;
using GalrozaOne.Http.Security;
using K4os.Compression.LZ4.Streams;

namespace GalrozaOne.Http;

public static class HttpClientExtensions
{
    /// <summary>
    /// Key in the stream's Environment under which the unauthorized-request count is kept.
    /// </summary>
    public const string UnauthorizedsRequestsCountKey = "unauthorizeds";
    public const int AuthorizationRetries = 5;

    /// <summary>
    /// The two bag lookups use the same URI and module and differ only in the final flag, false
    /// first and then true.
    /// </summary>
    private static HttpEnvironment GetHttpEnvironment(this IHttpClient httpClient, HttpClientStream httpClientStream, IHttpRequestClientModule httpRequestClientModule, HttpEnvironmentBag httpEnvironmentBag)
        => new(httpClientStream.Environment,
            httpEnvironmentBag,
            httpClient.GetEnvironmentBag(httpClientStream.GetUri(), httpRequestClientModule, false),
            httpClient.GetEnvironmentBag(httpClientStream.GetUri(), httpRequestClientModule, true));

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="httpRequest">The HTTP request.</param>
    /// <param name="connectionRetryParameters">The connection retry parameters.</param>
    /// <param name="maximumRedirections">The maximum redirections.</param>
    /// <param name="postOptionsOverride">The POST options override.</param>
    public static HttpResponse SendRequest(this IHttpClient httpClient, HttpRequest httpRequest, HttpConnectionRetryParameters? connectionRetryParameters = null, int maximumRedirections = 10, HttpProtocolOptions? postOptionsOverride = null) =>
        httpClient.SendRequest(httpRequest, connectionRetryParameters, maximumRedirections, postOptionsOverride, out _, out _);

    /// <summary>
    /// Hands func to the stream environment's Get under the unauthorized key, so the stored count
    /// is read or updated in the stream's environment.
    /// </summary>
    private static int IncUnauthorizedsCount(HttpClientStream httpClientStream, Func<int, int> func) => httpClientStream.Environment.Get(UnauthorizedsRequestsCountKey, func);

    private static void SetProxyAuthorization(HttpRequest httpRequest, HttpClientStream httpClientStream)
    {
        var cred = httpClientStream.HttpStream.ApplicationLayerCredential;
        // Without a credential the header is removed, so a request object sent again does not keep
        // a stale Proxy-Authorization value.
        if (cred != null)
            httpRequest.SetHeader("Proxy-Authorization", BasicClientAuthenticationModule.GetAuthorization(cred));
        else
            httpRequest.RemoveHeader("Proxy-Authorization");
    }

    private static void DisposeIf(HttpResponse? response, HttpClientStream? httpClientStream)
    {
        // Only one object is disposed: the response when it exists, otherwise the stream, and
        // nothing when both are null.
        if (response != null)
            response.Dispose();
        else
            httpClientStream?.Dispose();
    }

    /// <summary>
    /// Each debug message is prefixed with "===".
    /// </summary>
    private static void Debug(this IHttpClient httpClient, string text) => httpClient.Log(HttpLogLevel.Debug, FormattableStringFactory.Create("===" + text));
}
