/*
 * Request body that wraps a single AttachmentItem under "attachmentItem".
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class CreateAttachmentRequest
    {
        [JsonProperty("attachmentItem")]
        public AttachmentItem AttachmentItem { get; set; }
    }
}
