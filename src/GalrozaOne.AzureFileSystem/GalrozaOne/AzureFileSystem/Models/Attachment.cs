/*
 * Holds one attachment's metadata and content as a MappedObject. Each property is paired with a
 * camel-case key such as "contentType" through MappedProperty, and every accessor carries
 * ExecutionPoint.
 */
using System;
using GalrozaOne.MrAdvice.Annotation;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Attachment
    /// </summary>
    public class Attachment : MappedObject
    {
        [MappedProperty("@odata.type")]
        public string DataType { [ExecutionPoint] get; [ExecutionPoint]set; }

        [MappedProperty("contentType")]
        public string ContentType { [ExecutionPoint] get; [ExecutionPoint]set; }

        [MappedProperty("id")]
        public string ID { [ExecutionPoint] get; [ExecutionPoint] set; }

        [MappedProperty("isInline")]
        public bool IsInline { [ExecutionPoint] get; [ExecutionPoint] set; }

        /// <summary>
        /// Nullable, so a missing timestamp can stay null instead of DateTime.MinValue.
        /// </summary>
        [MappedProperty("lastModifiedDateTime")]
        public DateTime? LastModified { [ExecutionPoint] get; [ExecutionPoint] set; }

        [MappedProperty("name")]
        public string Name { [ExecutionPoint] get; [ExecutionPoint] set; }

        /// <summary>
        /// An int, so sizes above 2,147,483,647 do not fit, unlike AttachmentItem.Size.
        /// </summary>
        [MappedProperty("size")]
        public int Size { [ExecutionPoint] get; [ExecutionPoint] set; }

        [MappedProperty("contentBytes")]
        public byte[] ContentBytes { [ExecutionPoint] get; [ExecutionPoint] set; }

        [MappedProperty("contentId")]
        public string ContentID { [ExecutionPoint]get; [ExecutionPoint]set; }

        [MappedProperty("contentLocation")]
        public string ContentLocation { [ExecutionPoint]get; [ExecutionPoint]set; }

    }
}
