using System.Net;

namespace GalrozaOne.Http;

/// <summary>
/// HTTP client: sends requests through its modules, over kept-alive connections.
/// </summary>
public interface IHttpClient : IDisposable
{
    HttpClientParameters Parameters { get; }

    IHttpModule[] Modules { get; }

    ICredentialsByHost? CredentialsByHost { get; }

    HttpConnectionRetryParameters RetryParameters { get; }

    HttpLogger Log { get; }

    event EventHandler<HttpClientEventArgs> Event;

    /// <summary>
    /// Data kept by a module for a server (or for all servers).
    /// </summary>
    HttpEnvironmentBag GetEnvironmentBag(Uri uri, IHttpRequestClientModule module, bool allServers);

    /// <summary>
    /// Sends a request, follows redirections, lets modules authenticate it, and gives the response (its body read).
    /// </summary>
    HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? connectionRetryParameters, int maximumRedirections,
        HttpProtocolOptions? optionsOverride, out HttpClientStream? httpClientStream, out Uri finalUri);
}
