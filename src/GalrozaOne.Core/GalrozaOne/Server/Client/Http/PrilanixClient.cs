using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using GalrozaOne.Core.Http;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Advice;
using GalrozaOne.Net.Http.Rest;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using GalrozaOne.Core.Objects.Network;
using HttpClient = GalrozaOne.Http.HttpClient;

namespace GalrozaOne.Server.Client.Http;

/// <summary>
/// HTTP client to Prilanix servers: resolves a server (<c>prilanix://host[:port]/…</c>) to its HTTP transport,
/// knows each server's status and features, and sends requests authenticated with the credential the credentials
/// set gives for the server.
/// </summary>
public class PrilanixClient : IDisposable
{
    /// <summary>
    /// The header telling the raw (uncompressed) length of a request body.
    /// </summary>
    public const string RawLengthHeader = "X-GalrozaOne-Raw-Length";

    private readonly ConcurrentDictionary<string, PrilanixServerStatus> _status = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, Features> _features = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<ICredential, HttpClient> _httpClients = new();
    private HttpClient? _anonymousHttpClient;
    private long _operations;
    private long _retries;

    /// <summary>
    /// Initializes a new instance of the <see cref="PrilanixClient"/> class.
    /// </summary>
    /// <param name="credentialsSet">The credentials set (null: anonymous requests).</param>
    /// <param name="parameters">The parameters.</param>
    public PrilanixClient(ICredentialsSet? credentialsSet, PrilanixClientParameters? parameters)
    {
        CredentialsSet = credentialsSet;
        Parameters = parameters ?? PrilanixClientParameters.Default;
    }

    /// <summary>
    /// Parameterless construction, for derived clients.
    /// </summary>
    protected PrilanixClient()
        : this(null, null)
    {
    }

    /// <summary>
    /// Creates a client.
    /// </summary>
    public static PrilanixClient Create(ICredentialsSet? credentialsSet, PrilanixClientParameters? parameters)
        => new(credentialsSet, parameters);

    /// <summary>
    /// Gets the credentials set.
    /// </summary>
    public ICredentialsSet? CredentialsSet { get; }

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    public PrilanixClientParameters Parameters { get; }

    /// <summary>
    /// Occurs when a server's connection status is found.
    /// </summary>
    public event EventHandler<PrilanixQualityEventArgs>? Connecting;

    /// <summary>
    /// Occurs when a request body was sent (its raw length).
    /// </summary>
    public event EventHandler<IOEventArgs>? DataWritten;

    /// <summary>
    /// Occurs when a response body is received (its length).
    /// </summary>
    public event EventHandler<IOEventArgs>? DataRead;

    /// <summary>
    /// Gets the requests sent and retried.
    /// </summary>
    public ConnectionAudit ConnectionAudit => new(Interlocked.Read(ref _operations), Interlocked.Read(ref _retries));

    #region Status and features

    /// <summary>
    /// Gets the status of a server.
    /// </summary>
    /// <param name="uri">The server URI (any path).</param>
    public PrilanixServerConnectionStatus GetStatus(Uri uri) => GetServerStatus(uri).ConnectionStatus;

    /// <summary>
    /// Gets the status of a server, from cache while it is valid.
    /// </summary>
    protected PrilanixServerStatus GetServerStatus(Uri uri)
    {
        var key = GetKey(uri);
        if (_status.TryGetValue(key, out var status) && ((GalrozaOne.Cache.IExpiringCacheEntry)status).HasExpired != true)
            return status;
        // the first mirror that answers is used, else the last failure is kept
        PrilanixServerStatus? found = null;
        foreach (var mirrorStatus in EnumerateMirrors(uri))
        {
            found = mirrorStatus;
            if (mirrorStatus.ConnectionStatus.CanConnect())
                break;
        }
        found ??= new PrilanixServerStatus { Uri = uri, ConnectionStatus = PrilanixServerConnectionStatus.NoConnection };
        _status[key] = found;
        Connecting?.Invoke(this, new PrilanixQualityEventArgs(uri.Host, found.MirrorUri ?? uri, found.ConnectionStatus, found.AuthenticationCertificate));
        return found;
    }

    /// <summary>
    /// Forgets the known server status and features.
    /// </summary>
    public void ClearStatus()
    {
        _status.Clear();
        _features.Clear();
    }

    /// <summary>
    /// Gets the features of a server.
    /// </summary>
    /// <param name="uri">The server URI (any path).</param>
    /// <exception cref="FileSystem9ConnectionException">The server can't be reached.</exception>
    public Features GetFeatures(Uri uri)
    {
        var key = GetKey(uri);
        if (_features.TryGetValue(key, out var features))
            return features;
        try
        {
            features = CreateRestClient(uri, null).Handle<IPrilanixApi9>().GetFeatures();
        }
        catch (Exception e) when (e is ConnectionException or IOException or SocketException or HttpTransportException)
        {
            throw new FileSystem9ConnectionException($"Can’t connect to {uri.Host}", EntryPath.FromUri(uri), e);
        }
        // an answer that isn't a feature list is no Prilanix server
        if (features == null)
            throw new FileSystem9ConnectionException($"No Prilanix server at {uri.Host}", EntryPath.FromUri(uri));
        return _features[key] = features;
    }

    /// <summary>
    /// Keeps the server nodes that can be connected, in their order.
    /// </summary>
    public virtual IEnumerable<ServerNode> WhereAvailable(IEnumerable<ServerNode> serverNodes)
        => serverNodes.Where(n => n.IsLocal() || GetStatus(n.GetEntryPath().Uri!).CanConnect()).ToArray();

    /// <summary>
    /// Enumerates the mirrors of a server, with their status. A server is its own only mirror here.
    /// </summary>
    /// <param name="uri">The server URI.</param>
    protected virtual IEnumerable<PrilanixServerStatus> EnumerateMirrors(Uri uri)
    {
        foreach (var host in GetOrderedHostMirrors(uri.Host))
        {
            var mirrorUri = GetTransportUri(new UriBuilder(uri) { Host = host, Path = "/", Query = "" }.Uri);
            yield return CheckServer(uri, mirrorUri);
        }
    }

    /// <summary>
    /// Gets the host names serving a server, in preference order.
    /// </summary>
    protected virtual string[] GetOrderedHostMirrors(string host) => [host];

    private PrilanixServerStatus CheckServer(Uri uri, Uri mirrorUri)
    {
        PrilanixServerConnectionStatus status;
        try
        {
            using var httpClient = CreateHttpClient(null, p => p with { RetryParameters = Parameters.ConnectTimeout });
            var apiLevel = new HttpClientRestClient(mirrorUri, httpClient).Handle<IPrilanixApi9>().GetApiLevel(out _);
            status = apiLevel != null ? PrilanixServerConnectionStatus.Valid : PrilanixServerConnectionStatus.NoPrilanixServer;
        }
        catch (FileNotFoundException)
        {
            status = PrilanixServerConnectionStatus.NoPrilanixServer;
        }
        catch (Exception e) when (e is ConnectionException or IOException or SocketException or HttpTransportException or HttpProtocolException)
        {
            Log9.WriteDebug($"Prilanix server {mirrorUri} can’t be reached: {e.Message}");
            status = e.GetBaseException() is System.Security.Authentication.AuthenticationException
                ? PrilanixServerConnectionStatus.NoValidCertificate
                : PrilanixServerConnectionStatus.NoConnection;
        }
        return new PrilanixServerStatus { Uri = uri, MirrorUri = mirrorUri, ConnectionStatus = status };
    }

    private static string GetKey(Uri uri) => GetTransportUri(uri).GetHostPort();

    #endregion

    #region Transport

    /// <summary>
    /// Gets the HTTP URI for a Prilanix URI: <c>prilanix://host[:port]/path</c> is served over TLS (port 443 by default).
    /// Other schemes are kept.
    /// </summary>
    public static Uri GetTransportUri(Uri uri)
    {
        if (!uri.Scheme.Equals(ServerDefinitions.Scheme, StringComparison.OrdinalIgnoreCase))
            return uri;
        var port = uri.IsDefaultPort || uri.Port <= 0 ? 443 : uri.Port;
        return new Uri($"{Uri.UriSchemeHttps}://{UriExtensions.JoinHostPort(uri.Host, port)}{uri.PathAndQuery}");
    }

    /// <summary>
    /// Gets the URI a server is reached at (its mirror), for a Prilanix URI.
    /// </summary>
    private Uri ResolveUri(Uri uri)
    {
        if (!uri.Scheme.Equals(ServerDefinitions.Scheme, StringComparison.OrdinalIgnoreCase))
            return uri;
        var mirror = GetServerStatus(uri).MirrorUri;
        if (mirror == null)
            return GetTransportUri(uri);
        return new Uri(mirror, uri.PathAndQuery);
    }

    /// <summary>
    /// Sets the raw length of the request body.
    /// </summary>
    public static void SetRawLength(HttpRequest httpRequest, long length)
        => httpRequest.SetHeader(RawLengthHeader, length.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>
    /// Sends a request to a Prilanix server, authenticated with the credential for the server (or the given one).
    /// </summary>
    /// <param name="httpRequest">The HTTP request (a <c>prilanix://</c> or HTTP URI).</param>
    /// <param name="credential">The credential to use, null for the one the credentials set gives.</param>
    /// <param name="retryParameters">The connection retry parameters.</param>
    public HttpResponse SendRequest(HttpRequest httpRequest, ICredential? credential = null, HttpConnectionRetryParameters? retryParameters = null)
    {
        var uri = httpRequest.Uri;
        credential ??= CredentialsSet?.GetCredential(EntryPath.FromUri(uri));
        httpRequest.Uri = ResolveUri(uri);
        Interlocked.Increment(ref _operations);
        try
        {
            var response = GetHttpClient(credential).SendRequest(httpRequest, retryParameters ?? (HttpConnectionRetryParameters)Parameters.RetryTimeout, 3);
            if (long.TryParse(httpRequest[RawLengthHeader], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var written) && written > 0)
                DataWritten?.Invoke(this, IOEventArgs.From(IOEvent.From(written)));
            if (response.ContentLength is > 0 and var read)
                DataRead?.Invoke(this, IOEventArgs.From(IOEvent.From(read)));
            return response;
        }
        catch (HttpTransportException)
        {
            Interlocked.Increment(ref _retries);
            // the server may have gone: its status is checked again next time
            _status.TryRemove(GetKey(uri), out _);
            throw;
        }
    }

    /// <summary>
    /// Creates a REST client to the server, authenticated with the given credential.
    /// </summary>
    private HttpClientRestClient CreateRestClient(Uri uri, ICredential? credential)
        => new(ResolveUri(new Uri(uri, "/")), GetHttpClient(credential));

    private HttpClient GetHttpClient(ICredential? credential)
    {
        lock (_httpClients)
        {
            if (credential == null)
                return _anonymousHttpClient ??= CreateHttpClient(null, null);
            if (!_httpClients.TryGetValue(credential, out var httpClient))
                _httpClients[credential] = httpClient = CreateHttpClient(credential, null);
            return httpClient;
        }
    }

    /// <summary>
    /// Creates an HTTP client with the timeouts and certificate rule of the parameters, authenticating with the
    /// credential.
    /// </summary>
    /// <param name="credential">The credential (null: anonymous).</param>
    /// <param name="configure">Changes to the HTTP parameters.</param>
    protected HttpClient CreateHttpClient(ICredential? credential, Func<HttpClientParameters, HttpClientParameters>? configure)
    {
        var httpClientParameters = new HttpClientParameters
        {
            ConnectTimeout = Parameters.ConnectTimeout,
            SendTimeout = Parameters.SendTimeout,
            ReceiveTimeout = Parameters.ReceiveTimeout,
            RetryParameters = Parameters.RetryTimeout,
            CertificateValidation = Parameters.AllowInvalidCertificate ? ((_, _, _) => true) : null!,
            // authentication state is kept per client, not shared between credentials
            Environment = new(),
        };
        if (Parameters.Mtu is { } mtu)
            httpClientParameters.Mtu = mtu;
        if (configure != null)
            httpClientParameters = configure(httpClientParameters);
        return new HttpClient(httpClientParameters, null, GetAuthenticationModules(credential));
    }

    /// <summary>
    /// Gets the HTTP modules: the default content processors (length, hashes, compressions, chunks), and the one
    /// authenticating a credential: SCRAM for an authentication key, the challenge for a private key, the token for a JWT.
    /// </summary>
    private IHttpModule[] GetAuthenticationModules(ICredential? credential)
    {
        return HttpModule.DefaultAnd(credential switch
        {
            CoreAuthenticationKey authenticationKey => [new ScramClientAuthenticationModule(authenticationKey)],
            PrivateKeyCredential privateKeyCredential => [new AwsChallengeClientModule(privateKeyCredential, u => GetStatus(u).CanConnect())],
            JwtCredential jwtCredential => [new XAuthTokenClientAuthenticationModule(jwtCredential.Literal)],
            _ => [],
        });
    }

    #endregion

    /// <inheritdoc />
    public void Dispose()
    {
        lock (_httpClients)
        {
            foreach (var httpClient in _httpClients.Values)
                httpClient.Dispose();
            _httpClients.Clear();
            _anonymousHttpClient?.Dispose();
            _anonymousHttpClient = null;
        }
        GC.SuppressFinalize(this);
    }
}
