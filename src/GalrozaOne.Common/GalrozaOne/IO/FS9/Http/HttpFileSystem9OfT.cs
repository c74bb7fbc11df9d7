using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Net;
using System.Reflection;
using HttpClient = GalrozaOne.Http.HttpClient;

namespace GalrozaOne.IO.FS9.Http;

/// <summary>
/// HTTP only file system
/// </summary>
/// <seealso cref="FileSystem9{TEntry}" />
[HttpFileSystem9ExceptionWrapper]
public abstract class HttpFileSystem9<TEntry> : FileSystem9<TEntry>, INetworkingFileSystem9, IProxyFileSystem9 where TEntry : EntryPath
{
    /// <summary>
    /// Created on first use by GetHttpClient and dropped by DisposeClient, so settings changed
    /// after that are picked up only by the next client.
    /// </summary>
    private HttpClient? _httpClient;
    private ProxyConfiguration? _proxyConfiguration;
    /// <summary>
    /// Passed by reference into every client's parameters, so all clients built by this instance
    /// share the same environment dictionary.
    /// </summary>
    private readonly Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>> _httpEnvironment = [];
    private TimeSpan _sendTimeout = HttpClientParameters.Default.SendTimeout;
    private TimeSpan _receiveTimeout = HttpClientParameters.Default.ReceiveTimeout;
    private TimeSpan _connectTimeout = HttpClientParameters.Default.ConnectTimeout;
    private TimeSpan _connectionRetryTimeout;
    private int? _mtu;
    /// <summary>
    /// Cached for the whole process. Concurrent first calls may each compute it, but they all
    /// produce the same string.
    /// </summary>
    private static string? _userAgent;

    /// <summary>
    /// User agent
    /// </summary>
    /// <returns></returns>
    private static string UserAgent()
    {
        if (_userAgent == null)
        {
            // The file version attribute is read here despite the variable name. When it is absent
            // the agent becomes "GalrozaOne/X".
            var informationalVersionAttribute = typeof(HttpFileSystem9<>).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            _userAgent = "GalrozaOne/" + (informationalVersionAttribute?.Version ?? "X");
        }
        return _userAgent;
    }

    /// <summary>
    /// Gets the absolute URI from the path (can't be relative to current dir)
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentException">Path must be absolute</exception>
    private Uri GetAbsoluteUri(AnyPath path)
    {
        var entryPath = GetEntryPath(path);
        if (!entryPath.IsAbsolute)
            throw Regular(new ArgumentException("Path must be absolute"));
        return entryPath.Uri;
    }

    /// <summary>
    /// Creates an <see cref="HttpRequest"/>.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="method">The method.</param>
    /// <returns></returns>
    private HttpRequest CreateRequest(AnyPath path, string method) => CreateRequest(GetAbsoluteUri(path), method);

    /// <summary>
    /// Gets the last modification from a response.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns></returns>
    private static DateTime? GetLastModified(HttpResponse response) =>
        DateTimeUtility.TryParseIso(response["Last-Modified"]) ??
        HttpDate.TryParse(response["Last-Modified"]) ??
        HttpDate.TryParse(response["Date"]);

    /// <summary>
    /// Checks the status code.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <param name="path">The path.</param>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9StateException"></exception>
    [ExecutionPoint]
    protected void CheckStatusCode(HttpResponse response, EntryPath path)
    {
        // Discards keep unused parameters referenced so the signature stays intact for the aspect
        // layer.
        _ = path;
        // A null result means the status code is accepted; any other result is thrown unchanged.
        var exception = ToException(response, path);
        if (exception != null)
            throw exception;
    }

    /// <summary>
    /// Opens the stream.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
    /// <param name="access">The access.</param>
    /// <param name="versionType">Type of the version.</param>
    /// <param name="entryVersionAttributes">The entry version attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="size">The size.</param>
    /// <param name="entryVersionInformation"></param>
    /// <returns></returns>
    /// <exception cref="System.NotSupportedException"></exception>
    [ExecutionPoint]
    public override EntryStream? Create(AnyPath path, DateTime? lastWriteTimeUtc = null, EntryAccess access = EntryAccess.Write, EntryVersionType versionType = EntryVersionType.File,
        EntryVersionAttributes entryVersionAttributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null, ulong? size = null,
        EntryVersionInformation? entryVersionInformation = null)
    {
        _ = path;
        _ = lastWriteTimeUtc;
        _ = access;
        _ = versionType;
        _ = entryVersionAttributes;
        _ = transactionSource;
        _ = identitySource;
        _ = size;
        _ = entryVersionInformation;
        // Writing is not supported on this storage, so opening a writable stream always fails.
        throw Regular(new NotSupportedException());
    }

    /// <summary>
    /// Creates the HTTP client.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    protected virtual HttpClient CreateHttpClient() => new HttpClient(GetHttpClientParameters());

    /// <summary>
    /// Creates the request.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="method">The method.</param>
    /// <returns></returns>
    [ExecutionPoint]
    protected HttpRequest CreateRequest(Uri uri, string method) => new(uri, method, UserAgent());

    /// <summary>
    /// Creates a write-only file stream.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
    /// <param name="access">The access.</param>
    /// <param name="createDirectories">Whether to create the directories.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <exception cref="NotSupportedException"></exception>
    [ExecutionPoint]
    private void CreateFile(AnyPath path, DateTime? lastWriteTimeUtc, EntryAccess access,
        bool createDirectories, TransactionSource transactionSource = default, IdentitySource identitySource = default)
    {
        _ = path;
        _ = lastWriteTimeUtc;
        _ = access;
        _ = createDirectories;
        _ = transactionSource;
        _ = identitySource;
        // Creating files is not supported, so this always throws regardless of the arguments.
        throw Regular(new NotSupportedException());
    }

    /// <summary>
    /// Disposes the HTTP client.
    /// </summary>
    /// <remarks>
    /// DisposeClient can be called later by configuration methods.
    /// </remarks>
    [ExecutionPoint]
    protected void DisposeClient()
    {
        // Setting the field to null after disposing lets GetHttpClient build a fresh client with
        // the current settings on its next call.
        _httpClient?.Dispose();
        _httpClient = null;
    }

    /// <summary>
    /// Gets the directory names without any information.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    [ExecutionPoint]
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        _ = path;
        _ = access;
        _ = transactionSource;
        _ = identitySource;
        // Folder listing is not supported, so enumeration always throws.
        throw Regular(new NotSupportedException());
    }

    /// <summary>
    /// Gets all stream names.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    [ExecutionPoint]
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? lastWriteTimeUtc = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        _ = lastWriteTimeUtc;
        // A HEAD request confirms that the entry exists. A missing entry raises not-found instead
        // of yielding nothing.
        var versions = GetVersions(path, EntryAccess.Read, transactionSource, identitySource);
        if (versions == null)
            throw new Exceptions.FileSystem9EntryNotFoundException("Entry not found", TryParse(path, false, null, null));
        // HTTP resources expose only one data fork, so exactly one item is yielded.
        yield return new EntryForkInformation(EntryForkID.MainData);
    }

    /// <summary>
    /// Gets the HTTP client.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    protected IHttpClient GetHttpClient() => _httpClient ??= CreateHttpClient();

    /// <summary>
    /// Gets the HTTP client arguments.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    protected HttpClientParameters GetHttpClientParameters() => new()
    {
        ConnectProxy = _proxyConfiguration?.ConnectProxy,
        HttpProxy = _proxyConfiguration?.HttpProxy,
        Environment = _httpEnvironment,
        Options = HttpProtocolOptions.Expect100Continue | HttpProtocolOptions.OpportunisticTlsCompression,
        ConnectTimeout = _connectTimeout,
        ReceiveTimeout = _receiveTimeout,
        SendTimeout = _sendTimeout,
        Mtu = _mtu,
        Log = HttpLog9.Logger,
        NameResolution = GalrozaOne.Net.Name.DnsEx.GetHostAddresses,
    };

    /// <summary>
    /// Gets the versions.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    [ExecutionPoint]
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        _ = access;
        _ = transactionSource;
        _ = identitySource;
        var entryPath = GetEntryPath(path);
        // HEAD fetches the headers without the body, which is enough for the date and the size.
        using var request = CreateRequest(entryPath, "HEAD");
        using var response = SendRequest(request);
        // A 404 is checked before CheckStatusCode so that a missing entry returns null rather than
        // throwing.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        CheckStatusCode(response, entryPath);
        // Date of today if can't be found
        var date = HttpDate.TryParse(response["Last-Modified"]) ?? Time.Now.DateTimeUtc;
        // This may be null when the server sends no Content-Length, and is then passed through as
        // an unknown size.
        var contentLength = response.ContentLength;
        return ImmutableArray.Create(
            new EntryVersionInformation(date, new(default, default, contentLength), null, date, EntryVersionType.File,
                EntryVersionAttributes.None, EntryState.None, null, EntryVersionInformationAttributes.None));
    }

    /// <summary>
    /// Implements system specific functionality. Resets inner state.
    /// </summary>
    /// <param name="disposing">Whether disposing or re-initializing.</param>
    [ExecutionPoint]
    protected override void LightDispose(bool disposing)
    {
        _ = disposing;
        // Disposing and re-initializing both drop the client; a later request creates a new one.
        DisposeClient();
    }

    /// <summary>
    /// Opens the input stream.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="lastWriteTimeUtc">The last write time UTC.</param>
    /// <param name="access">Read or ReadWrite. Write is checked by method.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    [ExecutionPoint]
    public override EntryStream? Open(AnyPath path, DateTime? lastWriteTimeUtc = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        _ = transactionSource;
        _ = identitySource;
        var entryPath = GetEntryPath(path);
        var request = CreateRequest(entryPath, "GET");
        // The request and response are disposed here only on failure; on success the returned
        // stream owns them.
        HttpResponse? response = null;
        HttpStream? httpStream = null;
        try
        {
            response = SendRequest(request);
            CheckStatusCode(response, entryPath);
            // Buffering happens before the content stream is taken over, so the body is read into
            // memory while the response still owns it.
            if (access.HasAny(EntryAccess.Buffer))
                response.ContentStream.Buffer();
            // OwnContentStream hands the body to HttpStream, which then owns the request and
            // response and disposes them itself.
            httpStream = new(response.OwnContentStream(), request, response);
            var lastModified = GetLastModified(response);
            var contentType = response["Content-Type"];
            // A missing or empty Content-Type falls back to a type guessed from the file name.
            if (contentType.IsNullOrEmpty())
                contentType = MimeType.FromFileName(entryPath.Name);

            // When no usable date header is present, the current time is used as the modification
            // date.
            return new(httpStream, entryPath, lastModified ?? Time.Now.DateTimeUtc, EntryForkID.MainData, contentType);
        }
        catch
        {
            // If building the result fails after HttpStream exists, it is disposed here so the
            // connection is not left open; otherwise the response and request are disposed.
            if (httpStream != null)
                httpStream.Dispose();
            else
            {
                response?.Dispose();
                request.Dispose();
            }
            throw;
        }
    }

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9StateException"></exception>
    [ExecutionPoint]
    private HttpResponse SendRequest(HttpRequest request)
    {
        var client = GetHttpClient();
        return SendRequest(client, request);
    }

    /// <summary>
    /// Sends the request.
    /// </summary>
    /// <param name="client">The client.</param>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9StateException">
    /// Internal server error
    /// </exception>
    [ExecutionPoint]
    protected HttpResponse SendRequest(IHttpClient client, HttpRequest request)
    {
        // The retry timeout sets how long reconnection is attempted. The value 10 is passed as-is
        // to the client.
        var httpResponse = client.SendRequest(request, new HttpConnectionRetryParameters(_connectionRetryTimeout, null), 10, null);
        // Server errors become a storage state error carrying the status number, for example
        // "Internal server error 500".
        if (httpResponse.StatusCode.IsInternalError())
            throw new Exceptions.FileSystem9StateException($"Internal server error {(int)httpResponse.StatusCode}", GetEntryPath(request.Uri));
        return httpResponse;
    }

    /// <summary>
    /// Sets the MTU.
    /// </summary>
    /// <param name="mtu">The MTU.</param>
    [ExecutionPoint]
    public void SetMtu(int mtu) => _mtu = mtu;

    /// <summary>
    /// Sets the proxy.
    /// </summary>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    [ExecutionPoint]
    public void SetProxy(ProxyConfiguration proxyConfiguration)
    {
        // The client is dropped first so that the next request builds a client that uses the new
        // proxy.
        DisposeClient();
        _proxyConfiguration = proxyConfiguration;
    }

    /// <summary>
    /// Sets the timeout values.
    /// </summary>
    /// <param name="connectionRetryTimeout">Duration of disconnection till application error is raised</param>
    /// <param name="connectTimeout">Connect timeout.</param>
    /// <param name="receiveTimeout">Receive timeout.</param>
    /// <param name="sendTimeout">Send timeout.</param>
    [ExecutionPoint]
    public void SetTimeout(TimeSpan? connectionRetryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? receiveTimeout = null,
        TimeSpan? sendTimeout = null)
    {
        // Null arguments leave their current values unchanged. The client is still rebuilt on the
        // next request.
        DisposeClient();
        if (connectTimeout.HasValue)
            _connectTimeout = connectTimeout.Value;
        if (receiveTimeout.HasValue)
            _receiveTimeout = receiveTimeout.Value;
        if (sendTimeout.HasValue)
            _sendTimeout = sendTimeout.Value;
        if (connectionRetryTimeout.HasValue)
            _connectionRetryTimeout = connectionRetryTimeout.Value;
    }

    /// <summary>
    /// Creates the exception from answer.
    /// </summary>
    /// <param name="response">The response.</param>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    [ExecutionPoint]
    protected virtual Exception? ToException(HttpResponse response, EntryPath? path) => response.ToException(path);

    /// <summary>
    /// Tries to create a path from string.
    /// </summary>
    /// <param name="s">String path.</param>
    /// <returns></returns>
    [ExecutionPoint]
    protected override EntryPath? TryParsePath(string? s) =>
        Uri.TryCreate(s, UriKind.RelativeOrAbsolute, out var uri) ?
        EntryPath.FromUri(uri) :
        default;

    /// <summary>
    /// Gets or sets the overridden buffer size.
    /// </summary>
    /// <value>
    /// Each module may have a preferred buffer size, depending on its implication.
    /// If you set this value, then this buffer size will be used instead of that preferred size.
    /// </value>
    private long? _bufferSize;

    /// <summary>
    /// Gets or sets the overridden buffer size.
    /// </summary>
    /// <value>The size of the buffer.</value>
    [ExecutionPoint]
    private long? GetBufferSize() => _bufferSize;

    /// <summary>
    /// Sets the overridden buffer size.
    /// </summary>
    /// <value>The size of the buffer.</value>
    [ExecutionPoint]
    private void SetBufferSize(long? value) => _bufferSize = value;

    /// <summary>
    /// Gets the connection audit.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    private ConnectionAudit GetConnectionAudit() => ConnectionAudit.Zero;

    public long? BytesPerSecond { get => GetBufferSize(); set => SetBufferSize(value); }

    public ConnectionAudit ConnectionAudit => GetConnectionAudit();


    /// <summary>
    /// Names of the HTTP methods.
    /// </summary>
    private readonly IEnumerable<string> _httpMethodNames = ["http", "https"];

    /// <summary>
    /// Gets the network file system HTTP methods.
    /// </summary>
    /// <returns></returns>
    [ExecutionPoint]
    public override IEnumerable<string> SupportedProtocols => _httpMethodNames;
}
