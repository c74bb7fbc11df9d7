using System.Collections.Generic;
using GalrozaOne.Utility;
using Newtonsoft.Json;

namespace GalrozaOne.AzureFileSystem.Models
{
    [global::System.Serializable]
    public class BatchRequestModel
    {
        private List<GenericRequestModel> _requests = new List<GenericRequestModel>();

        [JsonProperty("requests")]
        public List<GenericRequestModel> Requests
        {
            get => _requests;
            set => _requests = value;
        }

        /// <summary>
        /// Adds the request.
        /// In a parallel batch operation context.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="url">The URL.</param>
        /// <param name="body">The body.</param>
        public void AddRequest(string method, string url, object body)
        {
            // Ids are one-based positions: the first request added gets "1", the third gets "3".
            var i = Requests.Count + 1;
            Requests.Add(new GenericRequestModel
            {
                Id = i.ToString(),
                Method = method,
                Url = url,
                Body = body
            });
        }

        /// <summary>
        /// Adds the sequential request.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="url">The URL.</param>
        /// <param name="body">The body.</param>
        public string AddSequentialRequest(string method, string url, object body)
        {
            // The id is taken before adding, so it equals the new request's one-based position.
            var id = (Requests.Count + 1).ToNeutralString();
            Requests.Add(new GenericRequestModel
            {
                Id = id,
                Method = method,
                Url = url,
                Body = body,
                DependsOn = !Requests.IsNullOrEmpty() ? new[] { Requests.Count } : null
            });
            // Callers can use the returned id to match this request with its batch response.
            return id;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            Requests.Clear();
        }
        
        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public int Length => Requests.Count;
    }
}
