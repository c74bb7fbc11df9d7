using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Generic request model (for JSON batch)
    /// </summary>
    [Serializable]
    public class GenericRequestModel
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>
        /// The method.
        /// </value>
        [JsonProperty("method")]
        public string Method { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [JsonProperty("url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        [JsonProperty("body", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public object? Body { get; set; }

        /// <summary>
        /// Gets or sets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        [JsonProperty("headers", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, string>? Headers { get; set; }

        /// <summary>
        /// Gets or sets the depends on.
        /// </summary>
        /// <value>
        /// The depends on.
        /// </value>
        [JsonProperty("dependsOn", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int[]? DependsOn { get; set; }
    }
}
