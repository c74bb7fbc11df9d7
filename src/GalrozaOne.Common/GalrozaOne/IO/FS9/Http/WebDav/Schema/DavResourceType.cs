using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// the type of a resource (collection or not)
/// </summary>
public sealed record DavResourceType
{
    private readonly bool _Collection;

    public bool Collection
    {
        get => _Collection;
        init => _Collection = value;
    }

    [XmlElement("collection", Namespace = "DAV:")]
    public string? SerializableCollection
    {
        // An empty <collection/> element marks a collection; a missing element reads as null, so
        // any present value, even empty, sets Collection to true.
        get => Collection ? "" : null;
        init => Collection = value != null;
    }
}
