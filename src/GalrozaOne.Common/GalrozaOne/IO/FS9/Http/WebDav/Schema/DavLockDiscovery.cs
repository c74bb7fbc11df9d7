/*
 * Maps a lock discovery element to its repeated activelock children, one array item per element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema;

public record DavLockDiscovery
{
    private readonly DavActiveLock[] activeLocks;

    /// <summary>
    /// Defaults to an empty array, so a discovery with no locks holds no null.
    /// </summary>
    public DavLockDiscovery() => activeLocks = Array.Empty<DavActiveLock>();

    [XmlElement("activelock", Namespace = "DAV:")]
    public DavActiveLock[] ActiveLocks { get => activeLocks; init => activeLocks = value; }
}
