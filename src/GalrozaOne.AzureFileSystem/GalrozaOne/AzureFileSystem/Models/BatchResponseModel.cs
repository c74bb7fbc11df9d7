/*
 * Collects the per-request results of a batch call under the JSON key "responses".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class BatchResponseModel
    {
        private IList<GenericResponseModel> _responses = new List<GenericResponseModel>();

        [JsonProperty("responses")]
        public IList<GenericResponseModel> Responses
        {
            get => _responses;
            set => _responses = value;
        }

        /// <summary>
        /// Adds the responses.
        /// </summary>
        /// <param name="response">The response.</param>
        public void AddResponses(GenericResponseModel response)
        {
            // Only Id, Status and Body are copied into a new instance rather than adding the
            // argument itself; a null response throws.
            Responses.Add(new GenericResponseModel { Id = response.Id, Status = response.Status, Body = response.Body });
        }
    }
}
