using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// an individual 207 response
/// </summary>
/// http://www.webdav.org/specs/rfc4918.html#ELEMENT_response
public record DavResponse
{
    private readonly string _Href;
    private readonly DavPropStat[] _PropStats;
    private readonly string? _LiteralStatus;
    private readonly string? _ResponseDescription;
    private readonly DavError _Error;

    [XmlElement("href", Namespace = "DAV:")]
    public string Href
    {
        get => _Href;
        init => _Href = value;
    }

    [XmlElement("propstat", Namespace = "DAV:")]
    public DavPropStat[] PropStats
    {
        get => _PropStats;
        init => _PropStats = value;
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// http://www.webdav.org/specs/rfc4918.html
    /// The 207 (Multi-Status) status code ... MUST contain one or more response elements, which contain information about the individual resources that generated the various status codes.
    [XmlElement("status", Namespace = "DAV:")]
    public string? LiteralStatus
    {
        get => _LiteralStatus;
        init => _LiteralStatus = value;
    }

    [XmlIgnore]
    public HttpResponse? Status
    {
        // The status line is reparsed on every read, so each access builds a new HttpResponse.
        get => LiteralStatus == null
            ? null
            : HttpResponse.ReadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(LiteralStatus)), null, false);

        // Only the status line is kept; other parts of the assigned response are not stored.
        init => LiteralStatus = value?.StatusLine;
    }

    /// <summary>
    /// Exceptions... kind of unexpected results
    /// </summary>
    /// response may have a number of odd exceptions
    /// http://www.webdav.org/specs/rfc4918.html#ELEMENT_responsedescription
    /// "The responsedescription element has the same semantics as the description element in the multistatus element (see Section 13.6), except that it applies only to the containing response element (which provides information about a particular directory entry)."
    [XmlElement("responsedescription", Namespace = "DAV:")]
    public string? ResponseDescription
    {
        get => _ResponseDescription;
        init => _ResponseDescription = value;
    }

    /// <summary>
    /// Gets an element that should accompany the response to 423 Locked status result
    /// </summary>
    /// Currently, there are two error elements identified: lock-token-matches-request-uri precondition and lock-token-submitted precondition.
    [XmlElement("error", Namespace = "DAV:")]
    public DavError? Error
    {
        get => _Error;
        init => _Error = value;
    }

    /// <summary>
    /// Converts the response to an exception.
    /// </summary>
    /// <returns></returns>
    public Exception? ToException()
    {
        // Per-propstat errors come first, then the error from this response's own status line;
        // nulls are dropped so only real failures count.
        var exceptions = (PropStats ?? Array.Empty<DavPropStat>()).Select(m => m.ToException()).Concat(new SingleItemList<Exception?>(ToExceptions()))
         .WhereNonNull().ToImmutableArray();
        // No failure gives null, a single one is returned as is, and several are wrapped with the
        // response description as the message.
        return exceptions.Length switch
        {
            0 => null,
            1 => exceptions.Single(),
            _ => new AggregateException(this.ResponseDescription, exceptions),
        };
    }

    private Exception? ToExceptions()
    {
        var exception = this.Status?.StatusCode.ToException(this.ResponseDescription);
        // collect possible error codes
        if (exception != null && Error != null)
        {
            // Each error condition is copied into Data keyed by its name, so a repeated name keeps
            // only the last value.
            foreach (var errorCondition in Error.ErrorConditions)
                exception.Data[errorCondition.Name!] = errorCondition.Value;
        }

        return exception;
    }
}
