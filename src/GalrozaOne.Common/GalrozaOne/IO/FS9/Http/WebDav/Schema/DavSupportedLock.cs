using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

/// <summary>
/// the list of available lock discovery information
/// http://www.webdav.org/specs/rfc4918.html#ELEMENT_supportedlock
/// </summary>
/// 
/// Example:
/// <lockentry>
///     <lockscope> <exclusive/> </lockscope>
///     <locktype> <write/> </locktype>
/// </lockentry>
public record DavSupportedLock
{
    private readonly DavLockEntry[] _LockEntries;

    public DavSupportedLock()
    {
        // Starts empty so an absent lockentry list reads as an empty array rather than null.
        _LockEntries = Array.Empty<DavLockEntry>();
    }

    /// <summary>
    /// Gets the lock entry.
    /// </summary>
    [XmlElement("lockentry", Namespace = "DAV:")]
    public DavLockEntry[] LockEntries
    {
        get => _LockEntries;
        init => _LockEntries = value;
    }
}
