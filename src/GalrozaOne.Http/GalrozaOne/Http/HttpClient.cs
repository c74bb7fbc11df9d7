/*
 * Sends HTTP/1.1 requests over its own sockets and keeps finished connections in a pool for reuse.
 * SendRequest loops over Exchange, which takes a pooled connection through TakeConnection or opens
 * one through Connect and ConnectOnce, writes the request, buffers the whole response and hands
 * the connection back through ReturnConnection unless the response asks to close it. After each
 * exchange the client modules may ask for the request to be sent again, and redirection statuses
 * with a Location are followed. Modules keep data in bags found by GetEnvironmentBag, kept per
 * server or for all servers under a lock.
 */
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using GalrozaOne.Http.Audit;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http;

/// <summary>
/// HTTP/1.1 client over sockets, with kept-alive connections, proxies, TLS, redirections and authentication modules.
/// </summary>
public class HttpClient : IHttpClient
{
    /// <summary>
    /// Shared by every client whose parameters ask for the global pool; entries are still matched
    /// on Owner, so a client takes back only connections it opened.
    /// </summary>
    private static readonly List<HttpClientStream> GlobalPool = new();
    private readonly List<HttpClientStream> _localPool = new();
    /// <summary>
    /// Used only when Parameters.Environment is null; keyed by server, then by module ID.
    /// </summary>
    private readonly Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>> _localEnvironment = new();
    private bool _disposed;

    public HttpClient(HttpClientParameters? parameters = null, ICredentialsByHost? credentialsByHost = null, IHttpModule[]? modules = null)
    {
        Parameters = parameters ?? HttpClientParameters.Default;
        CredentialsByHost = credentialsByHost;
        Modules = modules ?? HttpModule.Default;
    }

    public HttpClientParameters Parameters { get; }

    public IHttpModule[] Modules { get; }

    public ICredentialsByHost? CredentialsByHost { get; }

    public HttpConnectionRetryParameters RetryParameters => Parameters.RetryParameters;

    /// <summary>
    /// With no logger set, messages go to a delegate that drops them, so Log can be called without
    /// a null check.
    /// </summary>
    public HttpLogger Log => Parameters.Log ?? ((_, _) => { });

    public event EventHandler<HttpClientEventArgs> Event;

    /// <summary>
    /// Connections opened and content bytes sent and received by this client.
    /// </summary>
    public HttpAudit Audit { get; } = new();

    /// <summary>
    /// The same list object that is changed is the one the methods below lock on.
    /// </summary>
    private List<HttpClientStream> Pool => Parameters.GlobalConnectionPool ? GlobalPool : _localPool;

    private void RaiseEvent(string code, string message) => Event?.Invoke(this, new HttpClientEventArgs(code, message));

    public HttpEnvironmentBag GetEnvironmentBag(Uri uri, IHttpRequestClientModule module, bool allServers)
    {
        // A relative URI has no server to key on, so it falls back to the all-servers key, as
        // allServers does. A bag is created on first use and the same one is returned afterwards
        // for that key and module ID; the lock covers both lookups because the dictionary may be
        // shared through the parameters.
        var environment = Parameters.Environment ?? _localEnvironment;
        var key = allServers || !uri.IsAbsoluteUri ? UriKey.Any : UriKey.FromUri(uri);
        lock (environment)
        {
            if (!environment.TryGetValue(key, out var byModule))
                environment[key] = byModule = new Dictionary<string, HttpEnvironmentBag>();
            if (!byModule.TryGetValue(module.ID, out var bag))
                byModule[module.ID] = bag = new HttpEnvironmentBag();
            return bag;
        }
    }

    /// <summary>
    /// Sends a request; a failed connection is tried again up to <paramref name="retries"/> times in all.
    /// </summary>
    public HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? retryParameters = null, int retries = 1)
    {
        // The counter makes retries the total number of tries: with retries = 1 the filter is
        // false on the first failure and the exception leaves at once; with retries = 3, two
        // failures are logged and the third is thrown. Redirections are capped at 10 here.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return SendRequest(httpRequest, retryParameters, 10, null, out _, out _);
            }
            catch (HttpTransportException exception) when (attempt < retries)
            {
                Log(HttpLogLevel.Warning, $"H0101 transport error on {httpRequest.Uri}, trying again: {exception.Message}");
            }
        }
    }

    public HttpResponse SendRequest(HttpRequest httpRequest, HttpConnectionRetryParameters? connectionRetryParameters, int maximumRedirections,
        HttpProtocolOptions? optionsOverride, out HttpClientStream? httpClientStream, out Uri finalUri)
    {
        var options = optionsOverride ?? Parameters.Options;
        // One request bag lives across all resendings and redirections of this call, so modules
        // can carry state such as an authentication exchange from one round to the next.
        var requestBag = new HttpEnvironmentBag();
        var resendings = 0;
        while (true)
        {
            var uri = httpRequest.AbsoluteUri;
            var (clientStream, response) = Exchange(httpRequest, uri, options, connectionRetryParameters ?? RetryParameters, requestBag);
            httpClientStream = clientStream;
            finalUri = uri;

            var resend = false;
            // Using |= rather than || calls every module even after one has asked to resend, so
            // each one sees the response.
            foreach (var module in Modules.OfType<IHttpRequestClientModule>())
                resend |= module.ResendRequest(httpRequest, response, this, GetEnvironment(clientStream, uri, module, requestBag));
            // The post-increment compares before counting: with a cap of 2, modules can have the
            // request sent again twice, and a third ask falls through to the redirection check.
            if (resend && resendings++ < HttpClientExtensions.AuthorizationRetries)
            {
                response.Dispose();
                continue;
            }

            // Short-circuiting means the count drops only for a redirection status; with the 10
            // passed by the simpler overload, ten redirections are followed and the eleventh is
            // returned as it is. The Location is resolved against the current URI, so a relative
            // one works.
            if (IsRedirection(response.StatusCode) && maximumRedirections-- > 0 && !StringExtensions.IsEmpty(response["Location"]))
            {
                httpRequest.Uri = new Uri(uri, response["Location"]);
                response.Dispose();
                continue;
            }

            return response;
        }
    }

    private static bool IsRedirection(HttpStatusCode statusCode) =>
        statusCode is HttpStatusCode.MovedPermanently or HttpStatusCode.Found or HttpStatusCode.SeeOther
            or HttpStatusCode.TemporaryRedirect or HttpStatusCode.PermanentRedirect;

    /// <summary>
    /// Gives a module its four scopes: the connection's bag, the per-call request bag, its bag for
    /// this server and its bag for all servers.
    /// </summary>
    private HttpEnvironment GetEnvironment(HttpClientStream clientStream, Uri uri, IHttpRequestClientModule module, HttpEnvironmentBag requestBag) =>
        new(clientStream.Environment, requestBag, GetEnvironmentBag(uri, module, false), GetEnvironmentBag(uri, module, true));

    /// <summary>
    /// Writes the request and reads the response on a kept-alive connection, or a new one when the kept one is gone.
    /// </summary>
    private (HttpClientStream, HttpResponse) Exchange(HttpRequest httpRequest, Uri uri, HttpProtocolOptions options,
        HttpConnectionRetryParameters retryParameters, HttpEnvironmentBag requestBag)
    {
        while (true)
        {
            // A new connection is opened only when no live pooled one is found.
            var clientStream = TakeConnection(uri, out var reused) ?? Connect(uri, retryParameters);
            try
            {
                foreach (var module in Modules.OfType<IHttpRequestClientModule>())
                    module.OnBeforeWriteRequest(httpRequest, this, GetEnvironment(clientStream, uri, module, requestBag));
                // A User-Agent already set on the request is kept.
                if (Parameters.UserAgent != null && StringExtensions.IsEmpty(httpRequest["User-Agent"]))
                    httpRequest.SetHeader("User-Agent", Parameters.UserAgent);
                // a body is written from its start, so that it may be sent again
                if (httpRequest.ContentStream is { CanSeek: true } contentStream)
                    contentStream.Position = 0;
                var httpStream = clientStream.HttpStream;
                httpRequest.WriteToStream(httpStream, Modules, httpStream.ProxyType, options);
                httpStream.Flush();
                // A stream that ends before any response becomes an IOException, so the catch
                // below can move on from a reused connection.
                var response = httpRequest.ReadResponseFromStream(new RetainingStream(httpStream), Modules, Log)
                               ?? throw new IOException("Connection closed before any response");
                // the body is read now, so that the connection can serve the next request
                response.ContentStream?.Buffer();
                // Sent bytes are counted only for a seekable body, whose Length is known.
                if (httpRequest.ContentStream is { CanSeek: true } sentContent)
                    Audit.AddSent(sentContent.Length);
                if (response.ContentStream != null)
                    Audit.AddReceived(response.ContentStream.Length);
                // The connection goes back to the pool only after the response body has been
                // buffered.
                if (response.ConnectionClose)
                    clientStream.Dispose();
                else
                    ReturnConnection(clientStream);
                return (clientStream, response);
            }
            catch (Exception exception) when (exception is IOException or SocketException or ObjectDisposedException or HttpException
                                                  and not HttpTransportException)
            {
                // The filter reads as IOException, SocketException, ObjectDisposedException or an
                // HttpException that is not an HttpTransportException. A reused connection that
                // fails leads to the next pooled one or a new one, and a new one that fails
                // throws, so the loop ends.
                clientStream.Dispose();
                // a kept connection may have been closed by the server meanwhile: a new one is tried
                if (reused)
                    continue;
                throw new HttpTransportException($"Error while sending request to {uri}", exception, false);
            }
        }
    }

    private HttpClientStream? TakeConnection(Uri uri, out bool reused)
    {
        reused = false;
        var key = UriKey.FromUri(uri);
        lock (Pool)
        {
            while (true)
            {
                // The first match wins; connections of other servers or other clients are left in
                // place.
                var index = Pool.FindIndex(s => s.UriKey == key && s.Owner == this);
                if (index < 0)
                    return null;
                var clientStream = Pool[index];
                Pool.RemoveAt(index);
                // A connection the peer closed while idle is disposed and the search goes on.
                if (clientStream.IsConnected)
                {
                    reused = true;
                    return clientStream;
                }
                clientStream.Dispose();
            }
        }
    }

    private void ReturnConnection(HttpClientStream clientStream)
    {
        // Dispose has already emptied this client's pool entries, so a connection returned after
        // that is closed rather than left in the pool.
        if (_disposed)
        {
            clientStream.Dispose();
            return;
        }
        clientStream.LastUse = DateTime.UtcNow;
        lock (Pool)
            Pool.Add(clientStream);
    }

    private HttpClientStream Connect(Uri uri, HttpConnectionRetryParameters? retryParameters)
    {
        // The first try always runs; later tries wait Delay, or one second when unset, until
        // Timeout has passed from here. With a Timeout of 5 seconds and no Delay, a refused
        // connection is tried at once and then after one-second pauses until the five seconds are
        // over; null parameters give a single try.
        var retry = retryParameters.StartTry();
        Exception? lastException = null;
        while (retry.HasNextTry())
        {
            try
            {
                return ConnectOnce(uri);
            }
            catch (Exception exception) when (exception is IOException or SocketException { SocketErrorCode: not (SocketError.HostNotFound or SocketError.TryAgain or SocketError.NoData) }
                                                   or AuthenticationException or Exceptions.HttpProtocolException)
            {
                // a name that does not resolve is no connection that failed: it is not tried again
                lastException = exception;
                // Other exception types leave at once; the listed ones count as a failed try,
                // including a refused proxy tunnel and a connect timeout.
                Log(HttpLogLevel.Debug, $"H0102 connection to {uri} failed: {exception.Message}");
            }
        }
        throw new HttpTransportException($"Can’t connect to {uri}", lastException, true);
    }

    private HttpClientStream ConnectOnce(Uri uri)
    {
        // Only the https scheme turns on TLS.
        var secure = uri.Scheme == Uri.UriSchemeHttps;
        var target = EndPointUtility.CreateEndPoint(uri.Host, uri.Port);
        Socket? socket = null;
        var proxyType = HttpProxyType.None;
        NetworkCredential? proxyCredential = null;
        // The ways to get a socket are tried in order, and the first to give one wins: the Connect
        // callback, which gets a resolved endpoint and can also set the proxy type, then
        // ConnectProxy, then an HTTP proxy, and last a direct connection.
        if (Parameters.Connect != null)
        {
            var connection = Parameters.Connect(target.ResolveToIPEndPoint(Parameters.NameResolution), Parameters);
            socket = connection.Item1;
            proxyType = connection.Item2;
        }
        if (socket == null && Parameters.ConnectProxy != null)
            socket = Parameters.ConnectProxy(target);
        if (socket == null && Parameters.HttpProxy?.Invoke(target) is { Item1: not null } httpProxy)
        {
            socket = ConnectDirect(httpProxy.Item1.ResolveToIPEndPoint(Parameters.NameResolution), Parameters.ConnectTimeout, Parameters.SendTimeout, Parameters.ReceiveTimeout);
            // Through an HTTP proxy, https goes through a CONNECT tunnel so TLS runs end to end
            // with the target, while plain http is marked Http so requests are written for the
            // proxy, with its credential kept.
            if (secure)
                OpenTunnel(socket, uri, httpProxy.Item2);
            else
            {
                proxyType = HttpProxyType.Http;
                proxyCredential = httpProxy.Item2;
            }
        }
        socket ??= ConnectDirect(target.ResolveToIPEndPoint(Parameters.NameResolution), Parameters.ConnectTimeout, Parameters.SendTimeout, Parameters.ReceiveTimeout);
        Audit.AddConnection();
        RaiseEvent("connect", $"Connected to {uri.Host}:{uri.Port} ({socket.RemoteEndPoint})");

        // The stream owns the socket, so disposing it, here on a TLS failure or later with the
        // connection, closes the socket as well.
        Stream stream = new System.Net.Sockets.NetworkStream(socket, true);
        try
        {
            if (secure)
                stream = AuthenticateAsClient(stream, uri);
            stream.ReadTimeout = (int)Parameters.ReceiveTimeout.TotalMilliseconds;
            stream.WriteTimeout = (int)Parameters.SendTimeout.TotalMilliseconds;
        }
        catch
        {
            stream.Dispose();
            throw;
        }
        // Owner ties the connection to this client for TakeConnection and Dispose; UseAsyncStream
        // defaults to true.
        return new HttpClientStream(UriKey.FromUri(uri), new HttpStream(stream, socket, proxyType, Parameters.UseAsyncStream ?? true, proxyCredential)) { Owner = this };
    }

    private Stream AuthenticateAsClient(Stream stream, Uri uri)
    {
        TlsStream? tlsStream = null;
        var validation = Parameters.CertificateValidation;
        // The callback captures tlsStream before it is assigned; it runs only during
        // AuthenticateAsClient below, when the variable is set. With a validation delegate, policy
        // errors are not checked and the delegate decides, but a missing certificate is refused;
        // without one, any policy error refuses the server.
        tlsStream = new TlsStream(stream, false,
            (_, certificate, _, errors) => validation != null
                ? certificate != null && validation(uri, certificate, tlsStream!)
                : errors == SslPolicyErrors.None,
            null);
        tlsStream.AuthenticateAsClient(new SslClientAuthenticationOptions
        {
            TargetHost = uri.Host,
            EnabledSslProtocols = Parameters.OpenSsl?.Protocols ?? SslProtocols.None,
            CertificateRevocationCheckMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck,
        });
        RaiseEvent("tls", $"TLS {tlsStream.SslProtocol} with {uri.Host}");
        return tlsStream;
    }

    /// <summary>
    /// Asks an HTTP proxy for a tunnel to the target (CONNECT).
    /// </summary>
    private void OpenTunnel(Socket socket, Uri uri, NetworkCredential? proxyCredential)
    {
        // This stream does not own the socket, so disposing it at the end of the method leaves the
        // socket open for TLS.
        using var proxyStream = new System.Net.Sockets.NetworkStream(socket, false);
        using var connectRequest = new HttpRequest(new Uri($"http://{uri.Host}:{uri.Port}"), "CONNECT");
        if (proxyCredential != null)
            connectRequest.SetHeader(Security.BasicClientAuthenticationModule.ProxyAuthorizationHeader, Security.BasicClientAuthenticationModule.GetAuthorization(proxyCredential));
        connectRequest.WriteToStream(proxyStream, null);
        using var connectResponse = HttpResponse.ReadFromStream(proxyStream, null, true);
        // No response, or any status other than 200, closes the socket; Connect counts the
        // HttpProtocolException as a failed try.
        if (connectResponse == null || connectResponse.StatusCode != HttpStatusCode.OK)
        {
            socket.TryShutdownAndClose();
            throw new Exceptions.HttpProtocolException($"Proxy refused tunnel to {uri.Host}:{uri.Port}: {connectResponse?.StatusLine}");
        }
    }

    /// <summary>
    /// Opens a TCP connection, within the connect timeout.
    /// </summary>
    public static Socket ConnectDirect(IPEndPoint endPoint, TimeSpan connectTimeout, TimeSpan sendTimeout, TimeSpan receiveTimeout)
    {
        // Send and receive timeouts are set before connecting, so they hold from the first byte.
        var socket = SocketUtility.Create(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        socket.SendTimeout = (int)sendTimeout.TotalMilliseconds;
        socket.ReceiveTimeout = (int)receiveTimeout.TotalMilliseconds;
        try
        {
            SocketUtility.Connect(socket, endPoint, connectTimeout);
        }
        catch
        {
            socket.TryShutdownAndClose();
            throw;
        }
        // A connect that returns without a connection is reported as a timeout, which Connect
        // treats as a failed try.
        if (!socket.Connected)
        {
            socket.TryShutdownAndClose();
            throw new SocketException((int)SocketError.TimedOut);
        }
        return socket;
    }

    public void Dispose()
    {
        // The flag is set before the pool is emptied, so a connection that finishes an exchange
        // afterwards is closed by ReturnConnection. ToArray copies the matches because the list
        // changes during the loop; other clients' connections in a global pool stay.
        _disposed = true;
        lock (Pool)
        {
            foreach (var clientStream in Pool.Where(s => s.Owner == this).ToArray())
            {
                Pool.Remove(clientStream);
                clientStream.Dispose();
            }
        }
    }
}
