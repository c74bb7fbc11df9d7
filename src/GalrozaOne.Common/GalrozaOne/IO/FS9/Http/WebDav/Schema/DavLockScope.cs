/*
 * Holds WebDAV lock scope flags, each written to XML as an empty marker element only when set.
 */
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavLockScope
{
    readonly bool _exclusive;
    readonly bool _shared;

    public bool Exclusive { get => _exclusive; init => _exclusive = value; }


    /// <summary>
    /// Null is omitted by the serializer, so false writes nothing; on read, any present element,
    /// even an empty one, sets the flag.
    /// </summary>
    [XmlElement("exclusive", Namespace = "DAV:")]
    public string? SerializableExclusive { get => Exclusive ? string.Empty : null; init => Exclusive = value is not null; }

    public bool Shared { get => _shared; init => _shared = value; }

    [XmlElement("shared", Namespace = "DAV:")]
    public string? SerializableShared { get => Shared ? string.Empty : null; init => Shared = value is not null; }
}
