/*
 * Maps the root multistatus element of a 207 reply for XmlSerializer and turns its failures into
 * one exception. ToException asks each DavResponse for its exception, drops the nulls, and returns
 * null, the single exception, or an AggregateException.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// a 207 response
/// </summary>
[XmlRoot("multistatus", Namespace = "DAV:")]
public record MultiStatus
{
    private readonly DavResponse[] _Responses;
    private readonly string? _ResponseDescription;

    public MultiStatus()
    {
        // Starts as an empty array so that an instance built with no responses gives null from
        // ToException instead of failing.
        _Responses = Array.Empty<DavResponse>();
    }

    [XmlElement("response", Namespace = "DAV:")]
    public DavResponse[] Responses
    {
        get => _Responses;
        init => _Responses = value;
    }

    /// <summary>
    /// Gets the response description.
    /// </summary>
    /// http://www.webdav.org/specs/rfc4918.html#ELEMENT_responsedescription
    [XmlElement("responsedescription", Namespace = "DAV:")]
    public string? ResponseDescription
    {
        get => _ResponseDescription;
        init => _ResponseDescription = value;
    }

    /// <summary>
    /// Converts the response to an exception.
    /// </summary>
    /// <returns></returns>
    public Exception? ToException()
    {
        var exceptions = Responses.Select(m => m.ToException()).WhereNonNull().ToImmutableArray();
        // One failing response is returned unwrapped; two or more are wrapped together, with
        // ResponseDescription as the message.
        return exceptions.Length switch
        {
            0 => null,
            1 => exceptions.Single(),
            _ => new AggregateException(this.ResponseDescription, exceptions),
        };
    }
}
