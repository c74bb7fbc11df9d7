/*
 * Maps one active WebDAV lock to XML, with every property bound to a child element in the DAV:
 * namespace. Scope, type and token are nested records; depth, owner and timeout stay plain
 * strings.
 */
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavActiveLock
{
    private readonly DavLockScope lockScope;
    private readonly DavLockType lockType;
    private readonly string depth;
    private readonly string owner;
    private readonly string timeout;
    private readonly DavLockToken lockToken;

    [XmlElement("lockscope", Namespace = "DAV:")]
    public DavLockScope LockScope { get => lockScope; init => lockScope = value; }
    [XmlElement("locktype", Namespace = "DAV:")]
    public DavLockType LockType { get => lockType; init => lockType = value; }
    /// <summary>
    /// Kept as the raw element text and not parsed, so callers must interpret values themselves.
    /// </summary>
    [XmlElement("depth", Namespace = "DAV:")]
    public string Depth { get => depth; init => depth = value; }
    [XmlElement("owner", Namespace = "DAV:")]
    public string Owner { get => owner; init => owner = value; }
    [XmlElement("timeout", Namespace = "DAV:")]
    public string Timeout { get => timeout; init => timeout = value; }
    [XmlElement("locktoken", Namespace = "DAV:")]
    public DavLockToken LockToken { get => lockToken; init => lockToken = value; }
}
