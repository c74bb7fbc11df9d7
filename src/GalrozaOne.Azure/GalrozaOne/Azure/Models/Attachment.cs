/*
 * Describes a mail attachment whose properties are tied to JSON field names through MappedProperty
 * attributes, for use as a MappedObject.
 */
using System;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// An mail attachment
    /// https://docs.microsoft.com/en-us/graph/api/resources/attachment?view=graph-rest-1.0
    /// </summary>
    public class Attachment : MappedObject
    {
        /// <summary>
        /// Bound to the OData type annotation, which names the kind of attachment rather than its
        /// content type.
        /// </summary>
        [MappedProperty("@odata.type")]
        public string DataType { get; set; }

        [MappedProperty("contentType")]
        public string ContentType { get; set; }

        [MappedProperty("id")]
        public string ID { get; set; }

        [MappedProperty("isInline")]
        public bool IsInline { get; set; }

        /// <summary>
        /// Nullable, so a missing timestamp can be held as null instead of a default date.
        /// </summary>
        [MappedProperty("lastModifiedDateTime")]
        public DateTime? LastModified { get; set; }

        [MappedProperty("name")]
        public string Name { get; set; }

        [MappedProperty("size")]
        public int Size { get; set; }

        [MappedProperty("contentBytes")]
        public byte[] ContentBytes { get; set; }

        [MappedProperty("contentId")]
        public string ContentID { get; set; }

        [MappedProperty("contentLocation")]
        public string ContentLocation { get; set; }
    }
}
