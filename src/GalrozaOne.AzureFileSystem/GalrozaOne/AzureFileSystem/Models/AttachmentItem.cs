/*
 * A JSON-serializable attachment summary without content bytes, each property named by
 * JsonProperty.
 */
using System;
using Newtonsoft.Json;


namespace GalrozaOne.AzureFileSystem.Models
{
    [Serializable()]
    public class AttachmentItem
    {
        [JsonProperty("attachmentType")]
        public string AttachmentType { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A long, so it can hold sizes beyond int range.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }


        [JsonProperty("isInline")]
        public bool IsInline { get; set; }

    }
}
