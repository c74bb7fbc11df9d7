using System;
using System.Xml.Serialization;
using GalrozaOne.Http;
using JetBrains.Annotations;
using System.Xml;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema
{
    /// <summary>
    /// A collection of properties complying to 14.18. prop XML Element, with more
    /// </summary>
    [XmlRoot("prop", Namespace = "DAV:")]
    // ReSharper disable once InconsistentNaming
    [XmlType("prop")]
    public record DavProp
    {
        /// <summary>
        /// Gets the creation date, as in time+date+week day (RFC 2068 §3.3.1)
        /// </summary>
        [XmlElement("creationdate", Namespace = "DAV:", IsNullable = false)]
        [CanBeNull]
        public string LiteralCreationDate { get; init; }

        /// <summary>
        /// Gets the creation date, as in time+date+week day (RFC 2068 §3.3.1)
        /// </summary>
        [XmlIgnore]
        public DateTime? CreationDate
        {
            // The XML text is the only stored value, so this is parsed on every read; an absent or
            // unparsable date gives null rather than an error.
            get => HttpDate.TryParse(LiteralCreationDate);
            // Setting null clears the literal, so the serializer omits the element instead of
            // writing an empty one.
            init => LiteralCreationDate = value == null ? null : HttpDate.ToString(value.Value);
        }

        /// <summary>
        /// Gets the display name, e.g. the name of the object as presented to the user.
        /// </summary>
        [XmlElement("displayname", Namespace = "DAV:", IsNullable = false)]
        public string DisplayName { get; init; }

        /// <summary>
        /// Gets the get content language.
        /// </summary>
        [XmlElement("getcontentlanguage", Namespace = "DAV:", IsNullable = false)]
        public string GetContentLanguage { get; init; }

        /// <summary>
        /// Gets the entity length.
        /// </summary>
        [XmlElement("getcontentlength", Namespace = "DAV:", IsNullable = false)]
        public string LiteralGetContentLength { get; init; }

        /// <summary>
        /// Gets the entity length, as a long value.
        /// </summary>
        [XmlIgnore]
        public ulong? GetContentLength
        {
            // Non-numeric, negative or out-of-range text such as "-1" or "" gives null, so a
            // malformed server length reads as unknown instead of throwing.
            get => ulong.TryParse(LiteralGetContentLength, out var len) ? len : null;
            // Written through the neutral formatter so the XML text does not depend on the current
            // culture, e.g. 1048576 stays "1048576".
            init => LiteralGetContentLength = value?.ToNeutralString();
        }

        /// <summary>
        /// Gets the get content type.
        /// </summary>
        [XmlElement("getcontenttype", Namespace = "DAV:", IsNullable = false)]
        public string GetContentType { get; init; }

        /// <summary>
        /// Gets the get ETag.
        /// </summary>
        [XmlElement("getetag", Namespace = "DAV:", IsNullable = false)]
        public string GetETag { get; init; }

        /// <summary>
        /// Gets the last modified date, as in time+date+week day (RFC 2068 §3.3.1)
        /// </summary>
        [XmlElement("getlastmodified", Namespace = "DAV:", IsNullable = false)]
        public string LiteralGetLastModified { get; init; }

        /// <summary>
        /// Gets the last modified date, as in time+date+week day (RFC 2068 §3.3.1)
        /// </summary>
        [XmlIgnore]
        public DateTime? GetLastModified
        {
            // Same rule as the creation date: the literal is authoritative and bad text yields
            // null.
            get => HttpDate.TryParse(LiteralGetLastModified);
            // A null value removes the literal entirely, keeping the element out of the serialized
            // request.
            init => LiteralGetLastModified = value == null ? null : HttpDate.ToString(value.Value);
        }

        /// <summary>
        /// Gets the lock information
        /// </summary>
        [XmlElement("lockdiscovery", Namespace = "DAV:", IsNullable = false)]
        public DavLockDiscovery LockDiscovery { get; init; }

        /// <summary>
        /// Gets the resource type should always reported
        /// </summary>
        [XmlElement("resourcetype", Namespace = "DAV:", IsNullable = false)]
        public DavResourceType ResourceType { get; init; }

        /// <summary>
        /// Gets a sequence of supportedlock
        /// </summary>
        [XmlElement("supportedlock", Namespace = "DAV:", IsNullable = false)]
        public DavSupportedLock SupportedLock { get; init; }

        /// <summary>
        /// Dead properties.
        /// </summary>
        [XmlAnyElement]
        [CanBeNull]
        public XmlElement[] DeadProperties { get; init; }
    }
}
