using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.Net;

namespace GalrozaOne.Http
{
    /// <summary>
    /// Immutable settings record: copies made with "with" share the same reference-type members,
    /// including the environment dictionary, the retry parameters and the OpenSSL config.
    /// </summary>
    public record HttpClientParameters
    {
        private readonly TimeSpan _connectTimeout;
        private readonly TimeSpan _sendTimeout;
        private readonly TimeSpan _receiveTimeout;
        private readonly HttpConnectionRetryParameters _retryParameters;
        private readonly HttpProxy? _httpProxy;
        private readonly ConnectProxy? _connectProxy;
        /// <summary>
        /// Mtu stays settable, so a change after a "with" copy affects that copy only, as the field
        /// value is copied by the copy constructor.
        /// </summary>
        private int? _mtu;
        private readonly Func<IPEndPoint, HttpClientParameters, Tuple<Socket, HttpProxyType>>? _connect;
        private readonly Func<string, IPAddress[]>? _nameResolution;
        private readonly HttpProtocolOptions _options;
        private readonly HttpClientCertificateValidation _certificateValidation;
        private readonly string? _userAgent;
        private readonly bool? _useAsyncStream;
        private readonly HttpLogger _log;
        private readonly bool _globalConnectionPool;
        private static HttpClientParameters? _default;
        private static string? _defaultUserAgent;
        private HttpClientOpenSsl? _openSsl;
        /// <summary>
        /// When null, no per-URI environment is kept; by default it points at the shared static
        /// GlobalEnvironment.
        /// </summary>
        private readonly Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>>? _environment;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClientParameters" /> class.
        /// </summary>
        /// <param name="original">The original.</param>
        protected HttpClientParameters(HttpClientParameters original)
        {
            // Every field must be listed here; a field added to the record but left out of this
            // copy constructor would be reset on each "with" copy, for instance in With and
            // Without.
            _connectTimeout = original._connectTimeout;
            _sendTimeout = original._sendTimeout;
            _receiveTimeout = original._receiveTimeout;
            _retryParameters = original._retryParameters;
            _httpProxy = original._httpProxy;
            _connectProxy = original._connectProxy;
            _mtu = original._mtu;
            _connect = original._connect;
            _nameResolution = original._nameResolution;
            _options = original._options;
            _certificateValidation = original._certificateValidation;
            _userAgent = original._userAgent;
            _useAsyncStream = original._useAsyncStream;
            _log = original._log;
            _globalConnectionPool = original._globalConnectionPool;
            _openSsl = original._openSsl;
            _environment = original._environment;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpClientParameters"/> class.
        /// </summary>
        public HttpClientParameters()
        {
            // Defaults: 2 min connect, 10 min send and receive, retries over 5 min spaced 1 s
            // apart.
            _connectTimeout = TimeSpan.FromMinutes(2);
            _sendTimeout = TimeSpan.FromMinutes(10);
            _receiveTimeout = TimeSpan.FromMinutes(10);
            _retryParameters = new HttpConnectionRetryParameters(TimeSpan.FromMinutes(5), TimeSpan.FromSeconds(1));
            _options = HttpProtocolOptions.Default;
            // The user agent is computed once per process and cached in a static field.
            _userAgent = GetDefaultUserAgent();
            _log = DefaultLoggerSink;
            // True by default, so clients share one static connection pool unless told otherwise.
            _globalConnectionPool = true;
            // Every parameter set built this way shares one mutable dictionary, so state stored
            // for a URI is visible to all such clients.
            _environment = GlobalEnvironment;
        }

        /// <summary>
        /// Timeout for sending a connecting (it's NOT `connect` syscall timeout).
        /// Default is 2min.
        /// </summary>
        public TimeSpan ConnectTimeout { get => _connectTimeout; init => _connectTimeout = value; }

        /// <summary>
        /// Timeout for sending (when the request is in progress) - by default, 10min.
        /// </summary>
        public TimeSpan SendTimeout { get => _sendTimeout; init => _sendTimeout = value; }

        /// <summary>
        /// Timeout for receiving - by default, 10min.
        /// </summary>
        public TimeSpan ReceiveTimeout { get => _receiveTimeout; init => _receiveTimeout = value; }

        /// <summary>
        /// Retry parameters.
        /// Default is 5min, 1s.
        /// </summary>
        public HttpConnectionRetryParameters RetryParameters { get => _retryParameters; init => _retryParameters = value; }

        /// <summary>
        /// HTTP proxy.
        /// </summary>
        public HttpProxy? HttpProxy { get => _httpProxy; init => _httpProxy = value; }

        /// <summary>
        /// CONNECT proxy.
        /// </summary>
        public ConnectProxy? ConnectProxy { get => _connectProxy; init => _connectProxy = value; }

        /// <summary>
        /// Gets or sets the MTU.
        /// </summary>
        public int? Mtu { get => _mtu; set => _mtu = value; }

        /// <summary>
        /// Gets or sets the connect method. Mainly for test purpose.
        /// </summary>
        public Func<IPEndPoint, HttpClientParameters, Tuple<Socket, HttpProxyType>>? Connect { get => _connect; init => _connect = value; }

        /// <summary>
        /// Gets or sets the name resolution. Mainly for test purpose.
        /// </summary>
        public Func<string, IPAddress[]>? NameResolution { get => _nameResolution; init => _nameResolution = value; }

        /// <summary>
        /// Fallback function for name resolution, for instance if caller doesn't want to use system capabilities and handle their own DNS.
        /// </summary>
        public static Func<string, IPAddress[]> NameResolutionFallback { get; set; } = hostName => Dns.GetHostAddresses(hostName);

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        public HttpProtocolOptions Options { get => _options; init => _options = value; }

        /// <summary>
        /// Gets the certificate validation options.
        /// </summary>
        public HttpClientCertificateValidation CertificateValidation { get => _certificateValidation; init => _certificateValidation = value; }

        /// <summary>
        /// Gets the user agent.
        /// </summary>
        public string? UserAgent { get => _userAgent; init => _userAgent = value; }

        /// <summary>
        /// Defines whether client should use async stream (the underlying reads/writes happen asynchronously).
        /// </summary>
        /// <value>
        /// <c>true</c> if use async stream; otherwise, <c>false</c>.
        /// </value>
        public bool? UseAsyncStream { get => _useAsyncStream; init => _useAsyncStream = value; }

        /// <summary>
        /// Gets the log delegate.
        /// </summary>
        public HttpLogger Log { get => _log; init => _log = value; }

        /// <summary>
        /// Specifies if connection pool should be global (static).
        /// </summary>
        public bool GlobalConnectionPool { get => _globalConnectionPool; init => _globalConnectionPool = value; }

        /// <summary>
        /// Gets the default parameters.
        /// </summary>
        public static HttpClientParameters Default => _default ??= new HttpClientParameters();

        /// <summary>
        /// Gets the default user agent.
        /// </summary>
        private static string GetDefaultUserAgent() => _defaultUserAgent ??= CreateDefaultUserAgent();

        /// <summary>
        /// Gets or sets the OpenSSL config.
        /// </summary>
        public HttpClientOpenSsl? OpenSsl { get => _openSsl; set => _openSsl = value; }

        /// <summary>
        /// Gets the global environments per URI, used to store/read persistence.
        /// </summary>
        public static Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>> GlobalEnvironment { get; } = new();

        /// <summary>
        /// Environments per URI, used to store/read persistence.
        /// </summary>
        public Dictionary<UriKey, Dictionary<string, HttpEnvironmentBag>>? Environment { get => _environment; init => _environment = value; }

        private static void DefaultLoggerSink(HttpLogLevel level, FormattableString message)
        {
            // do nothing
        }

        private static string CreateDefaultUserAgent()
        {
            // Indexing [0] throws when the executing assembly lacks a product or file version
            // attribute.
            var appInfo = (AssemblyProductAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
            var fileInfo = (AssemblyFileVersionAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false)[0];
            return $"{appInfo.Product}/{new Version(fileInfo.Version).Major}.{new Version(fileInfo.Version).Minor}";
        }

        /// <summary>
        /// Creates new paramaters from this one and with additional options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The new parameters</returns>
        public HttpClientParameters With(HttpProtocolOptions options) => this with { Options = Options | options };

        /// <summary>
        /// Creates new paramaters from this one and without some additional options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The new parameters</returns>
        public HttpClientParameters Without(HttpProtocolOptions options) => this with { Options = Options & ~options };
    }
}
