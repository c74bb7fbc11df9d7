/*
 * A read-only file system over plain HTTP. Paths are parsed as URIs. Version queries send HEAD and
 * Open sends GET, while Create, Delete and GetChildren throw not-supported. One lazily built
 * client carries the proxy, timeout, MTU and environment settings, and SetProxy and SetTimeout
 * discard it so the next request rebuilds it with the new values. Every request goes through
 * SendRequest, which applies the retry timeout, and CheckStatusCode then maps the remaining error
 * statuses to file-system exceptions. Open hands the response body to an HttpStream that holds the
 * request and response until the caller disposes it.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.InteropServices;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Utility;
using GalrozaOne.Log;
using GalrozaOne.Time;
using System.Net;

namespace GalrozaOne.IO.FS9.Http;

/// <summary>
/// HTTP file system
/// </summary>
/// <seealso cref="FileSystem9&lt;EntryPath&gt;" />
[HttpFileSystem9ExceptionWrapper]
public class HttpFileSystem9 : FileSystem9<EntryPath>, INetworkingFileSystem9, IProxyFileSystem9
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HttpFileSystem9"/> class.
    /// </summary>
    public HttpFileSystem9()
    {
    }

    /// <summary>
    /// Built on first use by the HttpClient property and reset to null by DisposeHttpClient, so
    /// changed settings reach the next request through a fresh client.
    /// </summary>
    private HttpClient _httpClient;
    private ProxyConfiguration _proxyConfiguration;
    /// <summary>
    /// Given to each client built as its Environment; the field itself is readonly and outlives
    /// client rebuilds.
    /// </summary>
    private readonly Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>> _httpEnvironments = new();
    private TimeSpan _connectTimeout = HttpClientParameters.Default.ConnectTimeout;
    private TimeSpan _receiveTimeout = HttpClientParameters.Default.ReceiveTimeout;
    private TimeSpan _sendTimeout = HttpClientParameters.Default.SendTimeout;
    /// <summary>
    /// Zero until SetTimeout supplies a value; every SendRequest passes it as the retry parameters.
    /// </summary>
    private TimeSpan _retryTimeout;
    private int? _mtu;

    /// <summary>
    /// Static, so one value is shared by all instances; LocalVersion fills it on first call.
    /// </summary>
    private static string? _user;

    /// <summary>
    /// Releases only the client; the HttpClient property would build a new one if a request were
    /// sent afterwards.
    /// </summary>
    protected override void LightDispose(bool disposing) => DisposeHttpClient();

    private void DisposeHttpClient()
    {
        _httpClient?.Dispose();
        _httpClient = null;
    }

    /// <summary>
    /// The ??= builds a client from the fields' current values only when none exists, so later
    /// field changes do not affect a client already built.
    /// </summary>
    private IHttpClient HttpClient => _httpClient ??= new HttpClient(
        new HttpClientParameters
        {
            ConnectProxy = _proxyConfiguration?.ConnectProxy,
            HttpProxy = _proxyConfiguration?.HttpProxy,
            Environment = _httpEnvironments,
            Options = HttpProtocolOptions.Default,
            Log = HttpLog9.Logger,
            ConnectTimeout = _connectTimeout,
            ReceiveTimeout = _receiveTimeout,
            SendTimeout = _sendTimeout,
            Mtu = _mtu,
            NameResolution = DnsEx.GetHostAddresses,
        });

    private HttpResponse SendRequest(HttpRequest request)
    {
        // Statuses that are not internal errors come back unchanged, which lets callers decide on
        // them, for example GetVersions turning 404 into null.
        HttpResponse response = HttpClient.SendRequest(request, new HttpConnectionRetryParameters(_retryTimeout));
        // Internal-error statuses are thrown as a state exception here, before any caller-specific
        // status handling runs.
        if (response.StatusCode.IsInternalError())
            throw new FileSystem9StateException($"Internal server error {(int)response.StatusCode}", GetEntryPath(request.Uri));
        return response;
    }

    // http and https are the WebDAV file system's, which reads with the same GET (and lists, writes, authenticates):
    // the unified file system takes one system a protocol, the first of two unrelated ones, so this one names none
    public override IEnumerable<string> SupportedProtocols => _supportedProtocols;
    private readonly IEnumerable<string> _supportedProtocols;

    /// <summary>
    /// Builds "GalrozaOne/" followed by the assembly file version and passes it as the third
    /// argument of every HttpRequest; it assumes the attribute is present, since the null-forgiving
    /// dereference throws otherwise.
    /// </summary>
    private static string? LocalVersion()
    {
        if (_user == null)
        {
            var version = typeof(HttpFileSystem9).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            _user = $"GalrozaOne/{version!.Version}";
        }

        return _user;
    }

    private long? _bytesPerSecond;
    public long? BytesPerSecond { get => _bytesPerSecond; set => _bytesPerSecond = value; }

    public ConnectionAudit ConnectionAudit => ConnectionAudit.Zero;

    /// <summary>
    /// Writing is not supported; the NotSupportedException passes through Regular before it is
    /// thrown, as in Delete and GetChildren.
    /// </summary>
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null) 
        => throw Regular(new NotSupportedException());

    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null) => throw Regular(new NotSupportedException());

    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null) 
        => throw Regular(new NotSupportedException());

    /// <summary>
    /// Requests need a full URI, so a relative entry path is rejected with an ArgumentException
    /// before anything is sent.
    /// </summary>
    private Uri PathToUri(AnyPath path)
    {
        EntryPath entryPath = GetEntryPath(path);
        if (!entryPath.IsAbsolute)
            throw Regular(new ArgumentException("Path must be absolute"));
        return entryPath.Uri;
    }

    private HttpRequest CreateRequest(Uri uri, string method) => new HttpRequest(uri, method, LocalVersion());
    private HttpRequest CreateRequest(AnyPath path, string method) => CreateRequest(PathToUri(path), method);

    /// <summary>
    /// A 404 from HEAD yields null, meaning the entry does not exist, and any other error status
    /// throws. Success yields exactly one file version whose size holds only Content-Length, which
    /// may be null.
    /// </summary>
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = GetEntryPath(path);
        using var request = CreateRequest(entryPath, "HEAD");
        using var response = SendRequest(request);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        CheckStatusCode(response.StatusCode, entryPath);
        // Only Last-Modified is read here, as an HTTP date; if it is missing or unparseable, the
        // current UTC time stands in, unlike GetVersion, which also tries ISO form and the Date
        // header.
        DateTime version = HttpDate.TryParse(response["Last-Modified"]) ?? Time.Now.DateTimeUtc;
        long? length = response.ContentLength;
        // Wraps the new one-element array as an ImmutableArray without copying it.
        return ImmutableCollectionsMarshal.AsImmutableArray(new[]
        {
            new EntryVersionInformation(version, new EntrySize(null, null, length), null, version, EntryVersionType.File, EntryVersionAttributes.None)
        });
    }

    /// <summary>
    /// Gets the forks.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version.</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <exception cref="GalrozaOne.IO.FS9.Exceptions.FileSystem9EntryNotFoundException">Entry not found</exception>
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        // As this is an iterator, the HEAD-based existence check runs only when enumeration
        // starts, not when GetForks is called.
        if (null == GetVersions(path, EntryAccess.Read, transactionSource, identitySource))
            throw new FileSystem9EntryNotFoundException("Entry not found", TryParse(path));
            
        // HTTP up to this point does not support alternate data streams
        yield return new EntryForkInformation(EntryForkID.MainData, null, false);
    }

    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        EntryPath entryPath = GetEntryPath(path);
        using HttpRequest request = CreateRequest(entryPath, "GET");
        // Not in a using block, because its body stream is handed to HttpStream below.
        HttpResponse response = SendRequest(request);
        try
        {
            CheckStatusCode(response.StatusCode, entryPath);
            // With the Buffer access flag, the body is buffered before being wrapped.
            if (access.HasAny(EntryAccess.Buffer))
                response.ContentStream.Buffer();
            HttpStream? httpStream = null;
            try
            {
                // HttpStream will hold request and response for as long as needed
                httpStream = new HttpStream(response.OwnContentStream(), request, response);
                // if Last-Modified is not set, use Date
                var entryVersion = GetVersion(response);
                var mimeType = response["Content-Type"];
                // Without a Content-Type header, the MIME type is guessed from the entry's name.
                if (mimeType.IsNullOrEmpty())
                    mimeType = MimeType.FromFileName(entryPath.Name);
                // If none of the date headers parse, the stream is stamped with the current UTC
                // time.
                return new EntryStream(httpStream, entryPath, entryVersion ?? Time.Now.DateTimeUtc, EntryForkID.MainData, mimeType);
            }
            catch
            {
                httpStream?.Dispose();
                throw;
            }
        }
        finally
        {
            response?.Dispose();
        }
    }
    
    /// <summary>
    /// Tries Last-Modified as ISO text, then Last-Modified as an HTTP date, then the Date header,
    /// and returns null if none parse.
    /// </summary>
    protected static DateTime? GetVersion(HttpResponse httpResponse)
        => DateTimeUtility.TryParseIso(httpResponse["Last-Modified"]) ?? HttpDate.TryParse(httpResponse["Last-Modified"]) ?? HttpDate.TryParse(httpResponse["Date"]);

    public static void CheckStatusCode(HttpStatusCode code, EntryPath entryPath)
    {
        var exception = ToException(code, entryPath);
        if (exception != null)
            throw exception;
    }

    /// <summary>
    /// Non-error statuses give null. 404 gives not-found, 401 and 403 give a security exception,
    /// and every other error gives a generic exception tagged as a technical file error. For
    /// example, 410 interpolates the enum name, giving the message "HTTP Gone".
    /// </summary>
    public static FileSystem9Exception? ToException(HttpStatusCode code, EntryPath entryPath)
    {
        if (!code.IsError())
            return null;
        switch(code)
        {
            case HttpStatusCode.NotFound:
                return new FileSystem9EntryNotFoundException($"HTTP {code}", entryPath);
            case HttpStatusCode.Unauthorized:
                return new FileSystem9SecurityException($"HTTP {code}", entryPath);
            case HttpStatusCode.Forbidden:
                return new FileSystem9SecurityException($"HTTP {code}", entryPath);
            default:
                return new FileSystem9Exception($"HTTP {code}", entryPath, Event9.FilesystemFileErrorTechnical);
        }
    }

    /// <summary>
    /// Relative URIs are accepted here, though PathToUri later rejects them as request targets.
    /// </summary>
    protected override EntryPath? TryParsePath(string literal)
    {
        if (!Uri.TryCreate(literal, UriKind.RelativeOrAbsolute, out var uri))
            return null;
        return EntryPath.FromUri(uri);
    }

    /// <summary>
    /// Sets the proxy.
    /// </summary>
    /// <param name="proxyConfiguration">The proxy configuration.</param>
    public void SetProxy(ProxyConfiguration? proxyConfiguration)
    {
        // The old client is dropped first so the next request builds one with these proxies; null
        // leaves both proxy parameters null.
        DisposeHttpClient();
        _proxyConfiguration = proxyConfiguration;
    }

    /// <summary>
    /// Sets the timeout.
    /// </summary>
    /// <param name="retryTimeout">The retry timeout.</param>
    /// <param name="connectTimeout">The connect timeout.</param>
    /// <param name="readTimeout">The read timeout.</param>
    /// <param name="writeTimeout">The write timeout.</param>
    public void SetTimeout(TimeSpan? retryTimeout = null, TimeSpan? connectTimeout = null, TimeSpan? readTimeout = null, TimeSpan? writeTimeout = null)
    {
        // Only the supplied values change, but the client is always rebuilt. For example,
        // SetTimeout(connectTimeout: TimeSpan.FromSeconds(5)) keeps the read, write and retry
        // timeouts.
        DisposeHttpClient();
        if (connectTimeout.HasValue)
            _connectTimeout = connectTimeout.Value;
        if (readTimeout.HasValue)
            _receiveTimeout = readTimeout.Value;
        if (writeTimeout.HasValue)
            _sendTimeout = writeTimeout.Value;
        if (retryTimeout.HasValue)
            _retryTimeout = retryTimeout.Value;
    }

    /// <summary>
    /// Sets the MTU.
    /// </summary>
    /// <param name="mtu">The MTU.</param>
    public void SetMtu(int mtu)
    {
        // Read by the HttpClient property whenever it builds a client.
        _mtu = mtu;
    }
}
