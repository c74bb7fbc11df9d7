/*
 * Holds a service error's code and message, which Newtonsoft.Json reads from the JSON fields
 * "code" and "message".
 */
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    public class Error
    {

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

    }
}
