/*
 * Holds the WebDAV write lock type as a flag, written to XML as an empty write element only when
 * true.
 */
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavLockType
{
    readonly bool _write;

    public bool Write { get => _write; init => _write = value; }

    [XmlElement("write", Namespace = "DAV:")]
    public string? SerializableWrite { get => Write ? string.Empty : null; init => Write = value is not null; }
}
