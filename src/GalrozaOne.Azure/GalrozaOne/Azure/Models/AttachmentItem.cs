using Newtonsoft.Json;
using System;

namespace GalrozaOne.Azure.Models
{
    /// <summary>
    /// Attachment item for creation
    /// </summary>
    [Serializable]
    public class AttachmentItem
    {
        /// <summary>
        /// Attachment type. If not set, the system considers it's a file
        /// </summary>
        [JsonProperty("attachmentType")]
        public string AttachmentType { get; set; }

        [JsonProperty("contentType")]
        public string ContentType { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// A long here, while Attachment.Size is an int, so sizes beyond the int range fit on
        /// creation.
        /// </summary>
        [JsonProperty("size")]
        public long Size { get; set; }
        /// <summary>
        /// Sent with every item, so an unset value goes out as false.
        /// </summary>
        [JsonProperty("isInline")]
        public bool IsInline { get; set; }
    }
}
