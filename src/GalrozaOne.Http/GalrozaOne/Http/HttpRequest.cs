using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;
using GalrozaOne.Http.Utility;

namespace GalrozaOne.Http;

/// <summary>
/// HTTP request
/// </summary>
[Serializable]
public partial class HttpRequest : HttpContent, IFormattable, IAcceptMimeType
{
    private const int DefaultHttpPort = 80;
    private const int DefaultHttpsPort = 443;

    /// <summary>
    /// HTTP method
    /// </summary>
    private string _method;

    /// <summary>Url path and query</summary>
    private Uri _uri;

    /// <summary>
    /// Each instance takes its identifier at construction, including instances created for parsing.
    /// </summary>
    private readonly long _id = NextID();

    private static long _lastID = 0L;
    private static readonly object _idLock = new object();

    /// <summary>
    /// The URL group is greedy, so it stops at the last whitespace before "HTTP/"; the dot in the
    /// version matches any character, so "1x1" would also be accepted.
    /// </summary>
    private static readonly Regex RequestLineRegex = new Regex(@"^(?<method>\w*)\s+(?<url>.*)\s+HTTP/(?<httpversion>\d.\d)$",
        RegexOptions.Compiled, TimeSpan.FromSeconds(10));

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpRequest"/> class.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="method">The HTTP method.</param>
    /// <param name="userAgent">The user agent, if any.</param>
    public HttpRequest(Uri uri, string method = "GET", string userAgent = null)
    {
        // The Uri setter sets the Host header, so it must run after the method but before headers
        // that depend on Host.
        _method = method;
        Uri = uri;
        HttpVersion = "1.1";
        if (userAgent != null)
            SetHeader("User-Agent", userAgent);
        Connection = HttpConnectionType.KeepAlive;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpRequest"/> class.
    /// </summary>
    protected HttpRequest()
    {
    }

    /// <summary>
    /// Gets the request unique identifier.
    /// </summary>
    public long ID => _id;

    private static long NextID()
    {
        lock (_idLock)
        {
            // Wraps before long.MaxValue so the increment cannot overflow; after a wrap,
            // identifiers restart at 1 and may repeat those of live requests.
            if (_lastID > long.MaxValue - 2)
                _lastID = 0;
            return ++_lastID;
        }
    }

    /// <summary>
    /// Gets the HTTP method.
    /// </summary>
    /// <value>The method.</value>
    public string Method => _method;

    /// <summary>
    /// Gets a value indicating whether the method writes (is neither GET, HEAD nor QUERY).
    /// </summary>
    public bool IsMethodWrite
    {
        get
        {
            if (Method == null)
                return false;
            // A null method counts as not writing; any method other than GET, HEAD or QUERY
            // (including unknown ones) counts as writing.
            return !StringExtensions.EqualsIgnoreCase(Method, "GET")
                   && !StringExtensions.EqualsIgnoreCase(Method, "HEAD")
                   && !StringExtensions.EqualsIgnoreCase(Method, "QUERY");
        }
    }

    /// <summary>
    /// Gets or sets the URI.
    /// </summary>
    /// <value>
    /// The URI.
    /// </value>
    public Uri Uri
    {
        get => _uri;
        set
        {
            // Setting an absolute URI rewrites the Host header; a relative URI removes it, so
            // HostPort then needs an absolute Uri or throws.
            _uri = value ?? throw new ArgumentNullException(nameof(value));
            if (_uri.IsAbsoluteUri)
                SetHostHeader(_uri.Scheme, _uri.Host, GetExplicitPort(_uri));
            else
                RemoveHeader("Host");
        }
    }

    /// <summary>
    /// Gets absolute URI; gets an exception if not available.
    /// </summary>
    public Uri AbsoluteUri
    {
        get
        {
            if (Uri.IsAbsoluteUri)
                return Uri;
            // For a relative Uri the scheme is inferred from the port only: port 443 gives https,
            // anything else gives http.
            var protocol = Port == DefaultHttpsPort ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            return new(protocol + "://" + HostPort + AbsolutePathAndQuery);
        }
    }

    /// <summary>
    /// Splits on the first '?' only, so "/a?b?c" gives path "/a" and query "b?c".
    /// </summary>
    private string[] GetAbsolutePathAndQuery() => AbsolutePathAndQuery.Split(new[] { '?' }, 2);

    /// <summary>
    /// Gets the absolute path (leaving the query).
    /// </summary>
    /// <value>
    /// The absolute path.
    /// </value>
    public string AbsolutePath => GetAbsolutePathAndQuery()[0];

    /// <summary>
    /// Gets the query.
    /// </summary>
    /// <value>
    /// The query.
    /// </value>
    public string Query
    {
        get
        {
            var absolutePathAndQuery = GetAbsolutePathAndQuery();
            if (absolutePathAndQuery.Length == 1)
                return "";
            return absolutePathAndQuery[1];
        }
    }

    /// <summary>
    /// Gets the absolute path and query.
    /// </summary>
    /// <value>
    /// The absolute path and query.
    /// </value>
    public string AbsolutePathAndQuery
    {
        get
        {
            // The fragment is kept and everything is unescaped, so an escaped "?" in the path
            // becomes a query separator in AbsolutePath and Query.
            if (Uri.IsAbsoluteUri)
                return Uri.UnescapeDataString(Uri.PathAndQuery + Uri.Fragment);
            return Uri.ToString();
        }
    }

    /// <summary>
    /// Gets the request header, for a given proxy type.
    /// </summary>
    /// <param name="httpProxyType">Type of the HTTP proxy.</param>
    /// <returns>Request header.</returns>
    private string GetHeader(HttpProxyType httpProxyType) => GetRequestLine(httpProxyType) + "\r\n" + LiteralHeaders;

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString() => GetHeader(HttpProxyType.None);

    /// <summary>
    /// Returns a <see cref="System.String" /> that represents this instance.
    /// <paramref name="format">Request line only if value is "H"</paramref>
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="formatProvider">The format provider.</param>
    /// <returns>
    /// A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public string ToString(string format, IFormatProvider formatProvider) => format == "H"
        ? GetRequestLine(HttpProxyType.None)
        : GetHeader(HttpProxyType.None);

    /// <summary>
    /// Provides request first line.
    /// </summary>
    /// <param name="httpProxyType">Type of the HTTP proxy.</param>
    protected virtual string GetRequestLine(HttpProxyType httpProxyType)
    {
        string pathAndQuery;
        // CONNECT uses authority form host:port; Uri.Port must be resolvable, which requires an
        // absolute Uri.
        if (Method == "CONNECT")
            pathAndQuery = $"{Uri.Host}:{Uri.Port}";
        else if (httpProxyType == HttpProxyType.Http)
            pathAndQuery = Uri.AbsoluteUri;
        else
            pathAndQuery = GetEncodedPathAndQuery();
        return $"{Method} {pathAndQuery} HTTP/{HttpVersion}";
    }

    /// <summary>
    /// Gets the encoded path and query.
    /// </summary>
    /// <returns>URI encoded as UTF-8.</returns>
    protected virtual string GetEncodedPathAndQuery() =>
        UriUtility.GetEncodedPathAndQuery(Uri);

    /// <summary>
    /// Gets the host name.
    /// </summary>
    /// <value>
    /// The host.
    /// </value>
    public string Host
    {
        get
        {
            var hostPort = HostPort;
            // The last colon after any closing bracket is the port separator, so a bracketed IPv6
            // host stays whole.
            var colon = hostPort.LastIndexOf(':');
            if (colon < 0 || colon < hostPort.LastIndexOf(']'))
                return hostPort;
            return hostPort.Substring(0, colon);
        }
    }

    /// <summary>
    /// Gets the port.
    /// </summary>
    /// <value>The port.</value>
    public int Port => ExplicitPort ?? DefaultPort;

    /// <summary>
    /// Gets the default port.
    /// </summary>
    /// <value>The default port.</value>
    public int DefaultPort
    {
        get
        {
            if (Uri.IsAbsoluteUri)
            {
                if (Uri.Scheme == Uri.UriSchemeHttps)
                    return DefaultHttpsPort;
            }
            return DefaultHttpPort;
        }
    }

    /// <summary>
    /// Gets the explicit port, if any.
    /// </summary>
    /// <value>The port.</value>
    public int? ExplicitPort
    {
        get
        {
            var hostPort = HostPort;
            var colon = hostPort.LastIndexOf(':');
            if (colon < 0 || colon < hostPort.LastIndexOf(']'))
                return null;
            // Throws FormatException when the text after the colon is not a number, for example an
            // empty port in "host:".
            return int.Parse(hostPort.Substring(colon + 1));
        }
    }

    /// <summary>
    /// Gets the hostname and port.
    /// Gets or sets the "Host" header.
    /// </summary>
    /// <value>
    /// The host port.
    /// </value>
    public string HostPort
    {
        get
        {
            // An explicit Host header takes precedence over the Uri, so a server-side request
            // reports the host the client sent.
            var hostPort = GetHeader("Host", false);
            if (hostPort == null)
            {
                hostPort = GetHostPort(Uri);
            }
            return hostPort;
        }
    }

    /// <summary>
    /// Sets the host header.
    /// </summary>
    /// <param name="scheme">The scheme.</param>
    /// <param name="host">The host.</param>
    /// <param name="port">The port.</param>
    protected void SetHostHeader(string scheme, string host, int? port) =>
        SetHeader("Host", GetHostPort(scheme, host, port));

    /// <summary>
    /// Uri.Port returns -1 when the scheme has no known default and no port is given; that is
    /// treated as no explicit port.
    /// </summary>
    private static int? GetExplicitPort(Uri uri) => uri.Port == -1 ? null : uri.Port;

    private static string GetHostPort(Uri uri) => uri.IsAbsoluteUri ? GetHostPort(uri.Scheme, uri.Host, GetExplicitPort(uri)) : throw new InvalidOperationException();

    private static string GetHostPort(string scheme, string host, int? port)
    {
        if (scheme == Uri.UriSchemeHttp && port.GetValueOrDefault() == DefaultHttpPort)
            port = null;
        if (scheme == Uri.UriSchemeHttps && port.GetValueOrDefault() == DefaultHttpsPort)
            port = null;
        return port.HasValue ? $"{host}:{port}" : host;
    }

    /// <summary>
    /// Adds a header to this request
    /// </summary>
    /// <param name="header">The header name.</param>
    /// <param name="value">The value.</param>
    /// <returns>this request</returns>
    public HttpRequest WithHeader(string header, string value)
    {
        AddHeader(header, value);
        return this;
    }

    /// <summary>
    /// Invokes an action on this request
    /// </summary>
    /// <param name="action">The action.</param>
    /// <returns>this request</returns>
    public HttpRequest With(Action<HttpRequest> action)
    {
        action(this);
        return this;
    }

    /// <summary>
    /// Reads a request line from a stream
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="requestLine">The request line (HTTP header).</param>
    /// <param name="logger">The logger.</param>
    public bool ReadRequestLine(Stream stream, out string requestLine, HttpLogger logger)
    {
        requestLine = HttpUtility.ReadLine(stream);
        if (requestLine == null)
            return false;
        return ReadRequestLine(requestLine, logger);
    }

    /// <summary>
    /// Parses the first line of the request, decomposes method, URL and version
    /// </summary>
    /// <param name="requestLine">The request line.</param>
    /// <param name="logger">The logger.</param>
    protected bool ReadRequestLine(string requestLine, HttpLogger logger)
    {
        var match = RequestLineRegex.Match(requestLine);
        if (!match.Success)
            return false;
        _method = match.Groups["method"].Value;
        var url = match.Groups["url"].Value;
        if (Method == "CONNECT")
            Uri = new Uri("http://" + url );
        else
            try
            {
                // Relative form is tried first because request lines normally carry only path and
                // query; absolute form covers proxy requests. Only the relative form is unescaped
                // here: an absolute Uri keeps its escapes, which AbsolutePathAndQuery decodes.
                Uri = new Uri(Uri.UnescapeDataString(url), UriKind.Relative);
            }
            catch (UriFormatException)
            {
                try
                {
                    Uri = new Uri(url, UriKind.Absolute);
                }
                catch (UriFormatException)
                {
                    logger?.Invoke(HttpLogLevel.Error, $"Failed trying to parse \"{url}\" as URI");
                    return false;
                }
            }
        HttpVersion = match.Groups["httpversion"].Value;
        return true;
    }

    /// <summary>
    /// Gets a value indicating whether this request requires a content?
    /// </summary>
    public override bool RequiresContent =>
        StringExtensions.EqualsIgnoreCase(Method, "POST")
        || StringExtensions.EqualsIgnoreCase(Method, "PUT")
        || StringExtensions.EqualsIgnoreCase(Method, "QUERY");

    /// <summary>
    /// Gets a value indicating whether this instance is an HTTP HEAD request?
    /// </summary>
    public bool IsHead => StringExtensions.EqualsIgnoreCase(Method, "HEAD");

    /// <summary>
    /// Writes the header.
    /// </summary>
    /// <param name="stream">The stream.</param>
    protected virtual void WriteHeader(Stream stream)
    {
        // The proxy type is taken from the stream, so the same request writes a different request
        // line through an HTTP proxy.
        var httpProxyType = stream is IHttpStream httpStream ? httpStream.ProxyType : HttpProxyType.None;
        HttpUtility.Write(stream, GetHeader(httpProxyType));
    }

    /// <summary>
    /// Parses a line to setup this request
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="logger">The logger.</param>
    protected override bool ParseStartLine(string line, HttpLogger logger) => ReadRequestLine(line, logger);

    /// <summary>
    /// Provides request first line
    /// </summary>
    protected override string GetStartLine(HttpProxyType httpProxyType) => GetRequestLine(httpProxyType);

    /// <summary>
    /// Reads a request from a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline.</param>
    public static HttpRequest ReadFromStream(Stream stream, ContentReaderPipeline pipeline = null)
        => ReadFromStream(stream, pipeline, out _, null);

    /// <summary>
    /// Reads a request from a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline.</param>
    /// <param name="requestLine">The request line.</param>
    /// <param name="logger">The logger.</param>
    public static HttpRequest ReadFromStream(Stream stream, ContentReaderPipeline pipeline,
        out string requestLine, HttpLogger logger = null)
    {
        var httpRequest = new HttpRequest();
        return HttpContent.ReadFromStream(httpRequest, stream, pipeline, out requestLine, false, logger);
    }

    /// <summary>
    /// Writes this request to a stream.
    /// Note that this method writes the header first before calling callback,
    /// so any modification to the request must be done at that time, 
    /// otherwise it will still be sent but not anticipated
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline.</param>
    /// <param name="httpProxyType">Type of the HTTP proxy.</param>
    /// <param name="options">The options.</param>
    /// <param name="onBeforeWriteRequest">Called after header but before content is sent</param>
    public void WriteToStream(
        Stream stream,
        ContentWriterPipeline pipeline = null,
        HttpProxyType httpProxyType = HttpProxyType.None,
        HttpProtocolOptions options = HttpProtocolOptions.Default,
        Action<HttpRequest> onBeforeWriteRequest = null)
    {
        // The callback runs after the header is written, so header changes made there are not
        // sent.
        WriteToStream(stream, httpProxyType, options, pipeline, false, () => onBeforeWriteRequest?.Invoke(this), true);
    }

    /// <summary>
    /// Creates the response.
    /// </summary>
    public virtual HttpResponse CreateResponse()
    {
        return new HttpResponse(HttpStatusCode.OK, HttpVersion);
    }

    /// <summary>
    /// Reads (parse) a response from this request
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline.</param>
    /// <param name="logger">The logger.</param>
    public virtual HttpResponse ReadResponseFromStream(Stream stream,
        ContentReaderPipeline pipeline, HttpLogger logger = null)
    {
        // A HEAD response has headers but no body, so the reader must not wait for content.
        var isHead = StringExtensions.EqualsIgnoreCase(Method, "HEAD");
        var httpResponse = CreateResponse();
        try
        {
            // On a failed read or an exception the response is disposed here because the caller
            // never receives it.
            if (!httpResponse.Read(stream, pipeline, out _, isHead, logger))
            {
                httpResponse.Dispose();
                return null;
            }
            return httpResponse;
        }
        catch
        {
            httpResponse.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Gets the accepted mime type, preference ordered
    /// </summary>
    public System.Collections.Generic.IEnumerable<System.Net.Mime.ContentType> Accept
        => GetHeaderPreferences("Accept").OrderByDescending(o => o.Weight)
            .Select(c => new System.Net.Mime.ContentType(c.Literal));
}
