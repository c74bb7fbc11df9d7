/*
 * Request body for an upload session, nesting the item's properties under "item".
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class CreateUploadSessionsRequestMessage
    {
        [JsonProperty("item")]
        public ItemProperty Item { get; set; }
    }
}
