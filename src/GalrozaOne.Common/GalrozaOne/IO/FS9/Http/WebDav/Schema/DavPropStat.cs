using System.IO;
using System.Text;
using System.Xml.Serialization;
using GalrozaOne.Http;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Http.WebDav.Schema
{
    /// <summary>
    /// 14.22 propstat XML Element. Groups properties together. 
    /// </summary>
    public record DavPropStat
    {
        /// <summary>
        /// Gets the properties.
        /// </summary>
        [XmlElement("prop", Namespace = "DAV:")]
        public DavProp Prop { get; init; }

        /// <summary>
        /// Gets the literal status (e.g.: 'HTTP/1.1 200 OK')
        /// </summary>
        [XmlElement("status", Namespace = "DAV:")]
        public string LiteralStatus { get; init; }

        /// <summary>
        /// Gets the HTTP response status.
        /// </summary>
        [XmlIgnore]
        public HttpResponse Status
        {
            // The status line is parsed as the head of an HTTP response, so a new response object
            // is built on each read; a missing status gives null.
            get => LiteralStatus is { } ? HttpResponse.ReadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(LiteralStatus)), null, false) : null;
            // Only the status line is kept, so anything else on the given response is lost once it
            // is written to XML.
            init => LiteralStatus = value?.StatusLine;
        }

        /// <summary>
        /// Gets the response description.
        /// </summary>
        [XmlElement("responsedescription", Namespace = "DAV:")]
        public string ResponseDescription { get; init; }

        /// <summary>
        /// Gets the error, in case the response if erroneous.
        /// </summary>
        [XmlElement("error", Namespace = "DAV:")]
        public DavError Error { get; init; }

        /// <summary>
        /// Converts the status to exception.
        /// </summary>
        public System.Exception ToException()
        {
            // Read once because each access to Status reparses the literal.
            var status = Status;
            // Without a status there is nothing to convert, so callers get null rather than an
            // exception.
            if (status == null)
                return null;
            // The response description is passed along so the resulting exception carries the
            // server's explanation.
            return status.StatusCode.ToException(ResponseDescription);
        }
    }
}
