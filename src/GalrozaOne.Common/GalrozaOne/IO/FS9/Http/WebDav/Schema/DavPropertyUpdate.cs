using System.Xml.Serialization;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema
{
    /// <summary>
    /// 14.26. propertyupdate XML Element.
    /// </summary>
    [XmlRoot("propertyupdate", Namespace = "DAV:")]
    public record DavPropertyUpdate
    {
        /// <summary>
        /// Gets the properties to set.
        /// </summary>
        [XmlArray("set", Namespace = "DAV:")]
        public DavProp[] Set { get; init; }

        /// <summary>
        /// Gets the properties to remove.
        /// </summary>
        [XmlArray("remove", Namespace = "DAV:")]
        public DavProp[] Remove { get; init; }
    }
}
