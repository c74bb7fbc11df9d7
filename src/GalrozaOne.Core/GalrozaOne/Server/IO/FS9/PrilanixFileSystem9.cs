using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Server.Client.Http;
using GalrozaOne.Server.Client.Unified;
using GalrozaOne.Server.Objects;
using GalrozaOne.Http;
using GalrozaOne.Http.Exceptions;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Utility;

namespace GalrozaOne.Server.IO.FS9;

/// <summary>
/// Prilanix file system9
/// </summary>
[HttpFileSystem9ExceptionWrapper]
public partial class PrilanixFileSystem9 : FileSystem9<PrilanixEntry>, INetworkingFileSystem9, IProxyFileSystem9, ICredentialFileSystem9, IAuditFileSystem9, ITransactionFileSystem9, ICopyFileSystem9, IBatchFileSystem9
{
    /// <summary>
    /// The allow invalid certificate
    /// </summary>
    private readonly bool allowInvalidCertificate;

    /// <summary>
    /// Gets the version string.
    /// </summary>
    /// <value>The version string.</value>
    private static string userAgent;

    /// <summary>
    /// The box formats
    /// </summary>
    private readonly IEnumerable<string> names = Array.Empty<string>();

    /// <summary>
    /// The instance tag
    /// </summary>
    private static readonly string instanceTag;

    /// <summary>
    /// Static constructor
    /// </summary>
    static PrilanixFileSystem9()
    {
        // A single tag is created once per process and shared by all instances.
        instanceTag = CreateTransactionId();
        TypeUtility.RegisterWellKnownType<GalrozaOne.Server.Objects.FileInformation>(nameof(FileInformation));
        TypeUtility.RegisterWellKnownType<string>(nameof(String));
    }

    /// <summary>
    /// Creates a new <see cref="PrilanixFileSystem9" />.
    /// </summary>
    /// <param name="allowInvalidCertificate"></param>
    public PrilanixFileSystem9(bool allowInvalidCertificate)
    {
        this.allowInvalidCertificate = allowInvalidCertificate;
    }

    /// <summary>
    /// Gets the version string.
    /// </summary>
    /// <returns>The version string.</returns>
    private static string GetUserAgent()
    {
        if (userAgent == null)
        {
            var versionAttribute = typeof(PrilanixFileSystem9).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            userAgent = $"Prilanix/{versionAttribute.Version}";
        }
        return userAgent;
    }

    /// <summary>
    /// Gets the supported protocols. May be empty but not <c>null</c>.
    /// </summary>
    public override IEnumerable<string> SupportedProtocols => names;

    /// <summary>
    /// Gets the scheme.
    /// </summary>
    /// <value>The scheme.</value>
    public static string Scheme => GetProtocolName();

    /// <summary>
    /// Gets the serializer.
    /// </summary>
    /// <returns></returns>
    private MimeSerializer GetMimeSerializer()
    {
        return MimeSerializer.Default;
    }

    /// <summary>
    /// Gets or sets the bytes per second.
    /// </summary>
    /// <value>The bytes per second.</value>
    public long? BytesPerSecond { get; set; }

    /// <summary>
    /// The HTTP connect timeout
    /// </summary>
    private TimeSpan connectTimeout;

    /// <summary>
    /// The HTTP retry timeout
    /// </summary>
    private TimeSpan responseTimeout;

    /// <summary>
    /// The MTU
    /// </summary>
    private int? mtu;

    /// <summary>
    /// The credentials set
    /// </summary>
    private ICredentialsSet credentials;

    /// <summary>
    /// The proxy configuration
    /// </summary>
    private ProxyConfiguration proxyConfiguration;

    /// <summary>
    /// Gets the client parameters.
    /// </summary>
    /// <returns>The client parameters.</returns>
    private PrilanixClientParameters GetClientParameters() => clientParameters ??
                                                            (clientParameters = new PrilanixClientParameters
                                                            {
                                                                ProxyConfiguration = proxyConfiguration,
                                                                AllowInvalidCertificate = allowInvalidCertificate,
                                                                ConnectTimeout = connectTimeout,
                                                                RetryTimeout = responseTimeout,
                                                                Mtu = mtu,
                                                            });

    /// <summary>
    /// Gets the audit.
    /// </summary>
    /// <value>The audit.</value>
    public ConnectionAudit ConnectionAudit => GetConnectionAudit();

    // --------- HTTP PART -------

    /// <summary>
    /// The bandwidth scheduler
    /// </summary>
    private IBandwidthScheduler bandwidthScheduler;

    /// <summary>
    /// The prilanix client parameters
    /// </summary>
    private PrilanixClientParameters clientParameters;

    /// <summary>
    /// The unified prilanix api9 client
    /// </summary>
    private PrilanixApi9Client api9Client;

    /// <summary>
    /// Gets the unified prilanix api9 client.
    /// </summary>
    /// <returns></returns>
    private PrilanixApi9Client GetApi9Client()
    {
        // Cached after the first call; unlike the plain client it is created without clientLock,
        // so two threads racing here could each create one and only the last is kept.
        return api9Client ??= PrilanixApi9Client.Create(new PrilanixApi9ClientParameters(credentials, Array.Empty<ServerNode>()), GetClientParameters(), null, true);
    }

    /// <summary>
    /// Occurs on data on write.
    /// </summary>
    public event EventHandler<IOEventArgs> DataWritten
    {
        add => AddStartedHandler(value);
        remove => RemoveStartedHandler(value);
    }

    /// <summary>
    /// Occurs on data on read.
    /// </summary>
    public event EventHandler<IOEventArgs> DataRead
    {
        add => AddCompletedHandler(value);
        remove => RemoveCompletedHandler(value);
    }

    /// <summary>
    /// The handlers of <see cref="DataWritten"/> and <see cref="DataRead"/>.
    /// </summary>
    private EventHandler<IOEventArgs>? dataWritten, completedHandlers;

    /// <summary>
    /// Occurs when [on data written with handler].
    /// </summary>
    /// <param name="args">The arguments.</param>
    public void OnDataWrittenWithHandler(IOEventArgs args)
    {
        dataWritten?.Invoke(this, args);
    }

    /// <summary>
    /// Does really the dispose job
    /// </summary>
    protected override void LightDispose(bool disposing)
    {
    }

    /// <summary>
    /// Resets the HTTP stuff.
    /// </summary>
    private void DisposeClients()
    {
        // Clearing the cached parameters first means the next client picks up any changed proxy,
        // timeout, MTU or certificate settings instead of the old snapshot.
        clientParameters = null;
        lock (clientLock)
        {
            client?.SafeDispose();
            client = null;
            api9Client?.SafeDispose();
            api9Client = null;
        }
    }

    /// <summary>
    /// The prilanix client
    /// </summary>
    private PrilanixClient client;

    /// <summary>
    /// The lock
    /// </summary>
    private readonly object clientLock = new object();

    /// <summary>
    /// Gets the prilanix client.
    /// </summary>
    /// <returns></returns>
    private PrilanixClient GetOrCreateClient()
    {
        // The client is built once under clientLock and reused; DisposeClients clears it under the
        // same lock so the next call builds a new one with current parameters.
        lock (clientLock) return client ??= CreatePrilanixClient(credentials, GetClientParameters());
    }

    /// <summary>
    /// Creates the prilanix client. This function may be overridden to mock things.
    /// </summary>
    /// <param name="credentialsSet">The credentials set.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    protected virtual PrilanixClient CreatePrilanixClient(ICredentialsSet credentialsSet, PrilanixClientParameters parameters)
    {
        return new PrilanixClient(credentialsSet, parameters);
    }

    /// <summary>
    /// Gets the features from a node.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private Features GetFeatures(EntryPath entryPath)
    {
        var unifiedPrilanixClient = GetOrCreateClient();
        return unifiedPrilanixClient.GetFeatures(entryPath.Uri);
    }

    private static string FormatHostPort((string, int?) hostPort) => UriExtensions.JoinHostPort(hostPort.Item1, hostPort.Item2);
    private static string FormatHostPort(string host, int? port) => UriExtensions.JoinHostPort(host, port);

    /// <summary>
    /// Sends a request to a node.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="transactionSource">The transaction stuff</param>
    /// <param name="allowedStatusCode">Error code that are allowed</param>
    /// <returns></returns>
    private HttpResponse SendTransaction(ClientRequest request, TransactionSource transactionSource, params HttpStatusCode[] allowedStatusCode)
    {
        // Pending transaction begin requests for this host must reach it before the actual
        // request, otherwise the node would receive work for a transaction it has not opened.
        ProbeHost(request.GetEntryPath().HostPort, transactionSource);
        return SendHttpRequest(request, transactionSource, allowedStatusCode);
    }

    /// <summary>
    /// Sends the pending transaction begin requests for the node.
    /// </summary>
    /// <param name="node">The node to test.</param>
    /// <param name="transactionSource">The transaction source.</param>
    private void ProbeHost((string, int?) node, TransactionSource transactionSource)
    {
        foreach (var transaction in EnumerateTransactions(transactionSource, true))
        {
            // Remove takes the begin request for this node out of the pool, so each node receives
            // it at most once; a null result means the node was already probed or has nothing
            // pending.
            var transactionBeginRequest = transaction?.Remove(node);
            if (transactionBeginRequest == null)
                continue;

            // An empty allowed list means any error status becomes a file-system exception; the
            // response body itself is not needed.
            using (SendHttpRequest(transactionBeginRequest, transactionSource, Array.Empty<HttpStatusCode>()))
            {
                // drop response
            }
        }
    }

    /// <summary>
    /// The multiple send
    /// </summary>
    private HttpResponse SendHttpRequest(ClientRequest request, TransactionSource transactionSource, HttpStatusCode[] allowedStatusCodes)
    {
        var requestMethod = request.GetMethod();
        var requestStream = request.GetBody();
        // Throttling only wraps a request body, so bandwidth limits apply to uploads sent here and
        // not to bodyless requests.
        if (bandwidthScheduler != null)
            if (requestStream != null)
                requestStream = new BandwidthStream(requestStream, bandwidthScheduler);
        var entryPath = request.GetEntryPath();
        // The prilanix scheme is used to build the request URI, with host and port joined, the
        // resolved entry parts as the path, and the request's query appended directly.
        var uri = new Uri($"prilanix://{FormatHostPort(entryPath.Host, entryPath.Port)}/{BuildPath(entryPath)}{request.GetQuery()}");

        using (var httpRequest = CreateRequest(uri, requestMethod))
        {
            try
            {
                foreach (var httpHeader in request.GetHeaders())
                    httpRequest.AddHeader(httpHeader.Key, httpHeader.Value);
                if (requestStream != null)
                {
                    // The body may already have been read, for example when it was buffered for a
                    // transaction, so it is rewound before being copied into the request.
                    requestStream.SeekToBegin();
                    requestStream.Copy(httpRequest.ContentStream);
                    // The raw length is taken from the source stream, not from the copied content,
                    // which may differ when the stream is wrapped for throttling.
                    PrilanixClient.SetRawLength(httpRequest, requestStream.Length);
                }
                else
                    httpRequest.ContentStream = null;

                // Transactions are enumerated again here so the retry logic can resend within the
                // same transaction context.
                return SendRequestWithRetry(httpRequest, EnumerateTransactions(transactionSource, true), request.GetIdentity(), allowedStatusCodes);
            }
            catch (HttpTransportException)
            {
                // Transport failures are reported as a connection error on the entry path; the
                // transport exception itself is not kept as an inner exception.
                throw new FileSystem9ConnectionException("Can not connect to target host", entryPath);
            }
        }
    }

    /// <summary>
    /// The multiple send
    /// </summary>
    private void ExecuteTransaction(ClientRequest request, TransactionSource transactionSource)
    {
        // Only the first transaction of the source is used here; with none, the request is sent
        // directly outside any transaction.
        var transaction = EnumerateTransactions(transactionSource, true).FirstOrDefault();
        if (transaction == null)
        {
            using (SendHttpRequest(request, TransactionSource.None, Array.Empty<HttpStatusCode>()))
            {
                // drop response
            }
            return;
        }

        // A PUT is buffered and handed to the transaction in place of being sent now, so its body
        // can be replayed later even if the caller's stream is gone.
        if (IsPutMethod(request))
        {
            request.BufferBody();
            ExecuteOnSource(transactionSource, transaction, request, request.HostPort);
            return;
        }

        // For other methods nothing is queued; any request swapped out of the pool is sent first,
        // then this request goes out right away.
        ExecuteOnSource(transactionSource, transaction, null, request.HostPort);
        using (SendHttpRequest(request, transactionSource, Array.Empty<HttpStatusCode>()))
        {
            // drop response
        }
    }

    /// <summary>
    /// Does the transaction stuff.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="transaction">The transaction.</param>
    /// <param name="request">The request.</param>
    /// <param name="hostPort">The host and port.</param>
    private void ExecuteOnSource(TransactionSource transactionSource, RequestPool transaction, ClientRequest request, (string, int?) hostPort)
    {
        // Swap returns whatever request the pool had queued for this host, or null, in which case
        // SendAndDispose sends nothing.
        var requestCommand = transaction.Swap(request, hostPort);
        SendAndDispose(requestCommand, transactionSource);
    }

    private void SendAndDispose(ClientRequest request, TransactionSource transactionSource)
    {
        if (request == null)
            return;

        using (SendHttpRequest(request, transactionSource, Array.Empty<HttpStatusCode>()))
        {
            // drop response
        }
    }

    /// <summary>
    /// Tells whether the request is a PUT.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    private static bool IsPutMethod(ClientRequest request)
    {
        // Only PUT is treated as deferrable; POST, DELETE and every other method fall through to
        // false.
        return request.GetMethod() switch
        {
            "PUT" => true,
            "POST" => false,
            "DELETE" => false,
            _ => false,
        };
    }

    /// <summary>
    /// Throws if an error has occurred
    /// </summary>
    /// <param name="getEntryPath">Target entry path for error messages</param>
    /// <param name="httpResponse">The HTTP response.</param>
    /// <param name="allowedStatusCode">Accepted Response Codes.</param>
    /// <exception cref="FileSystem9Exception"></exception>
    private static void ThrowIfError(Func<EntryPath> getEntryPath, HttpResponse httpResponse,
        HttpStatusCode[] allowedStatusCode)
    {
        // A null result means the status is a success or explicitly allowed, and the response is
        // left open for the caller.
        var exception = CreateException(getEntryPath, httpResponse.StatusCode, allowedStatusCode);
        if (exception != null)
        {
            // The server's literal exception is read before the response is disposed, since its
            // content is no longer readable afterwards.
            AttachLiteralException(exception, httpResponse);
            httpResponse.Dispose();
            throw exception;
        }
    }

    /// <summary>
    /// Resolve encountered HTTP errors into FileSystem9Exceptions.
    /// Returns handled errors and ignores permitted errors.
    /// </summary>
    /// <param name="getEntryPath">Target entry path for error messages</param>
    /// <param name="statusCode">The status code.</param>
    /// <param name="allowedStatusCode">Accepted Response Codes</param>
    private static FileSystem9Exception CreateException(Func<EntryPath> getEntryPath, HttpStatusCode statusCode,
        HttpStatusCode[] allowedStatusCode)
    {
        // Non-error statuses never produce an exception, whatever the allowed list holds.
        if (!statusCode.IsError())
            return null;

        // A null allowed list is treated like an empty one, so every error status is turned into
        // an exception.
        if( allowedStatusCode!=null && allowedStatusCode.Contains(statusCode))
            return null;

        // The entry path is only computed once an exception is certain, so the success path never
        // pays for it.
        var targetEntryPath = getEntryPath();
        return statusCode switch
        {
            HttpStatusCode.NotFound => new FileSystem9EntryNotFoundException($"HTTP {statusCode}", targetEntryPath, null),
            HttpStatusCode.Unauthorized => new FileSystem9SecurityException($"HTTP {statusCode}", targetEntryPath),
            HttpStatusCode.Forbidden => new FileSystem9SecurityException($"HTTP {statusCode}", targetEntryPath),
            HttpStatusCode.Conflict => new FileSystem9EntryAlreadyExistsException($"HTTP {statusCode}", targetEntryPath),
            HttpStatusCode.RequestEntityTooLarge => new FileSystem9DirectoryNotEmptyException($"HTTP {statusCode}", targetEntryPath),
            _ => new FileSystem9Exception($"HTTP {statusCode}", targetEntryPath, Event9.FilesystemFileErrorTechnical),
        };
    }

    /// <summary>
    /// Adds an exception to a response.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <param name="httpResponse">The HTTP response.</param>
    private static FileSystem9Exception AttachLiteralException(FileSystem9Exception ex, HttpResponse httpResponse)
    {
        // The server's exception details are stored under the "stack" key of Exception.Data,
        // replacing any earlier value there.
        ex.Data["stack"] = httpResponse.GetLiteralException();
        return ex;
    }

    /// <summary>
    /// Creates an HTTP request.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="method">The method.</param>
    /// <returns></returns>
    protected virtual HttpRequest CreateRequest(Uri uri, string method = "GET")
    {
        return new HttpRequest(uri, method, GetUserAgent());
    }

    /// <summary>
    /// Gets the virtual path from server, node or entry.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private string BuildPath(EntryPath entryPath)
    {
        var traversedPaths = ResolveEntryParts(entryPath);
        return string.Join("/", traversedPaths);
    }
}
