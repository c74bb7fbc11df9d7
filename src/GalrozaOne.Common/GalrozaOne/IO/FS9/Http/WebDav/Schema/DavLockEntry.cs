/*
 * Maps a WebDAV lock entry element, in the DAV: namespace, to a record holding its lock scope and
 * lock type.
 */
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavLockEntry
{
    readonly DavLockScope? _lockScope;
    readonly DavLockType? _lockType;

    /// <summary>
    /// Defaults keep both parts non-null when the XML omits them.
    /// </summary>
    public DavLockEntry()
    {
        _lockScope = new DavLockScope();
        _lockType = new DavLockType();
    }

    [XmlElement("lockscope", Namespace = "DAV:")]
    public DavLockScope? LockScope { get => _lockScope; init => _lockScope = value; }

    [XmlElement("locktype", Namespace = "DAV:")]
    public DavLockType? LockType { get => _lockType; init => _lockType = value; }
}
