/*
 * Captures every child element of an error body as raw XML, because XmlAnyElement accepts any
 * element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavError
{
    private readonly XmlElement[] errorConditions;

    /// <summary>
    /// Starts as an empty array, not null.
    /// </summary>
    public DavError() => errorConditions = Array.Empty<XmlElement>();

    [XmlAnyElement]
    public XmlElement[] ErrorConditions { get => errorConditions; init => errorConditions = value; }
}
