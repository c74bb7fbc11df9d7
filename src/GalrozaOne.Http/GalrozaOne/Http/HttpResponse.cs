using System;
using System.IO;
using System.Net;
using GalrozaOne.Http.IO;
using GalrozaOne.Http.IO.ContentStream;

namespace GalrozaOne.Http;

/// <summary>
/// An HTTP response
/// </summary>
public partial class HttpResponse : HttpContent, IFormattable
{
    /// <summary>
    /// Kept in a field so the setter can refresh the description each time the code changes.
    /// </summary>
    private HttpStatusCode _statusCode;
    private string _statusDescription;

    /// <summary>
    /// Initializes a new instance of the <see cref="HttpResponse"/> class.
    /// </summary>
    /// <param name="statusCode">The status code.</param>
    /// <param name="httpVersion">The http version.</param>
    public HttpResponse(HttpStatusCode statusCode, string httpVersion = "1.1")
    {
        // Setting the code through the property also sets a default description.
        StatusCode = statusCode;
        HttpVersion = httpVersion;
    }

    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    /// <value>
    /// The status code.
    /// </value>
    public HttpStatusCode StatusCode
    {
        get { return _statusCode; }
        set
        {
            _statusCode = value;
            // Codes not listed fall back to the enum member name, e.g. 307 gives
            // "TemporaryRedirect"; a number with no enum member gives its digits, e.g. "299".
            switch (_statusCode)
            {
                case HttpStatusCode.OK:
                    StatusDescription = "OK";
                    break;
                case HttpStatusCode.Created:
                    StatusDescription = "Created";
                    break;
                case HttpStatusCode.Accepted:
                    StatusDescription = "Accepted";
                    break;
                case HttpStatusCode.NoContent:
                    StatusDescription = "No content";
                    break;
                // Moved and Found are 301 and 302; setting either yields its own text here.
                case HttpStatusCode.Moved:
                    StatusDescription = "Moved";
                    break;
                case HttpStatusCode.Found:
                    StatusDescription = "Found";
                    break;
                case HttpStatusCode.NotModified:
                    StatusDescription = "Not modified";
                    break;
                case HttpStatusCode.BadRequest:
                    StatusDescription = "Bad request";
                    break;
                case HttpStatusCode.Unauthorized:
                    StatusDescription = "Unauthorized";
                    break;
                case HttpStatusCode.Forbidden:
                    StatusDescription = "Forbidden";
                    break;
                case HttpStatusCode.NotFound:
                    StatusDescription = "Not found";
                    break;
                case HttpStatusCode.ProxyAuthenticationRequired:
                    StatusDescription = "Auth required";
                    break;
                case HttpStatusCode.InternalServerError:
                    StatusDescription = "Internal error";
                    break;
                case HttpStatusCode.NotImplemented:
                    StatusDescription = "Not implemented";
                    break;
                case HttpStatusCode.BadGateway:
                    StatusDescription = "Bad gateway";
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    StatusDescription = "Unavailable";
                    break;
                default:
                    StatusDescription = _statusCode.ToString();
                    break;
            }
        }
    }

    /// <summary>
    /// Gets or sets the status description.
    /// </summary>
    /// <value>
    /// The status description.
    /// </value>
    public string StatusDescription
    {
        // Assigning StatusCode afterwards overwrites any description set here.
        get { return _statusDescription; }
        set { _statusDescription = value; }
    }

    /// <summary>
    /// Responses always go through content handling, even when no body follows.
    /// </summary>
    public override bool RequiresContent => true;

    /// <summary>
    /// Creates a simple HTTP response, with CORS allowed access
    /// </summary>
    /// <returns></returns>
    public static HttpResponse CreateCors(string httpVersion)
    {
        var httpResponse = new HttpResponse(HttpStatusCode.OK, httpVersion);
        httpResponse.AddCors();
        return httpResponse;
    }

    /// <summary>
    /// Adds CORS access
    /// </summary>
    public void AddCors()
    {
        // Any origin and any request header are allowed; only the listed methods are announced.
        AddHeader("Access-Control-Allow-Origin", "*");
        AddHeader("Access-Control-Allow-Methods", "POST, GET, OPTIONS, DELETE, PUT");
        AddHeader("Access-Control-Allow-Headers", "*");
    }

    /// <summary>
    /// Gets the status line (<code>HTTP/1.1 200 OK</code>, e.g.)
    /// </summary>
    public string StatusLine => $"HTTP/{HttpVersion} {(int)StatusCode} {StatusDescription}";

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return DebugString();
    }

    /// <summary>
    /// Returns the string, in one line or multi line, depending on the formatter
    /// </summary>
    /// <param name="format">"H" is for status line only, otherwise multi-line</param>
    /// <param name="formatProvider"></param>
    /// <returns></returns>
    public string ToString(string format, IFormatProvider formatProvider)
    {
        // Only an exact, case-sensitive "H" selects the single line; null or any other format
        // gives status line plus headers.
        if (format == "H")
            return StatusLine;
        return DebugString();
    }

    /// <summary>
    /// Debugs the string.
    /// </summary>
    /// <returns></returns>
    private string DebugString()
    {
        // Lines are joined with CRLF as in the wire format.
        return StatusLine + "\r\n" + LiteralHeaders;
    }

    #region HTTP parse tools
    /// <summary>
    /// Parses the start line.
    /// </summary>
    /// <param name="line">The line, decoded.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>
    /// true if the line was correctly parsed (assuming continuing with first line)
    /// </returns>
    protected override bool ParseStartLine(string line, HttpLogger logger)
    {
        // expected line is HTTP/1.x 200 OK
        var components = line.Split(new[] { ' ' }, 3);
        // first component is HTTP/1.x
        if (!components[0].StartsWith("HTTP/"))
            return false;
        // Removes the five characters of "HTTP/", so "HTTP/1.0" gives "1.0".
        HttpVersion = components[0].Substring(5);
        // second is status
        StatusCode = (HttpStatusCode)Convert.ToInt32(components[1]);
        // third is the description (but it might be missing)
        if (components.Length > 2)
            StatusDescription = components[2];
        else
            StatusDescription = "";
        // Anything that follows "HTTP/" is accepted as a version without further checks.
        return true;
    }

    /// <summary>
    /// Gets the start line
    /// </summary>
    /// <param name="httpProxyType">Just ignored, as response is not supposed to be transmitted to a proxy</param>
    /// <returns></returns>
    protected override string GetStartLine(HttpProxyType httpProxyType)
    {
        // The proxy type is not used, because responses always use the plain status line.
        return StatusLine;
    }

    /// <summary>
    /// Reads the response from stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline; can be null, in which case default is used</param>
    /// <param name="ignoreContent">if set to <c>true</c> the content is ignored</param>
    /// <returns></returns>
    public static HttpResponse ReadFromStream(Stream stream, ContentReaderPipeline pipeline = null, bool ignoreContent = false)
        => ReadFromStream(stream, pipeline, out _, ignoreContent);

    /// <summary>
    /// Reads the response from stream. Always ready content (headers)
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The pipeline; can be null, in which case default is used</param>
    /// <param name="statusLine">The status line.</param>
    /// <param name="ignoreContent">if set to <c>true</c> the content is ignored</param>
    /// <returns></returns>
    public static HttpResponse ReadFromStream(Stream stream, ContentReaderPipeline pipeline, out string statusLine, bool ignoreContent)
        => ReadFromStream(new HttpResponse(), stream, pipeline, out statusLine, ignoreContent);

    /// <summary>
    /// Writes this response to a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <param name="pipeline">The writer pipeline</param>
    /// <param name="options">The options.</param>
    /// <param name="ignoreContent">if set to <c>true</c> the content is ignored</param>
    public void WriteToStream(Stream stream, ContentWriterPipeline? pipeline = null, HttpProtocolOptions options = HttpProtocolOptions.Default, bool ignoreContent = false)
        => WriteToStream(stream, HttpProxyType.None, options, pipeline, ignoreContent, () => { }, false);

    /// <summary>
    /// In certain conditions, content must be skipped while ignoring the return value
    /// </summary>
    public void SkipContent()
    {
        // Read once so the null and zero checks below test the same value.
        var contentLength = ContentLength;
        // Zero length skips reading; otherwise (including no length) the body is drained so the stream is placed
        // after it.
        if (contentLength != 0)
            ContentStream?.CopyTo(Stream.Null);
    }
    #endregion
}
