/*
 * Carries a WebDAV lock token as a single DAV: href element, starting as an empty string.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavLockToken
{
    readonly string _href;

    public DavLockToken()
    {
        _href = string.Empty;
    }

    [XmlElement("href", Namespace = "DAV:")]
    public string Href { get => _href; init => _href = value; }
}
