/*
 * Deserialized upload-session reply, giving the URL to send the content to and when that session
 * expires.
 */
using System;
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class CreateUploadSessionsResponse
    {
        [JsonProperty("uploadUrl")]
        public string UploadUrl { get; set; }

        [JsonProperty("expirationDateTime")]
        public DateTime ExpirationDateTime { get; set; }
    }
}
