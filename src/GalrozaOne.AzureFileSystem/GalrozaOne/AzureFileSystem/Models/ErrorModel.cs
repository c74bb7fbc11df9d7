using JetBrains.Annotations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Model for a MS Graph Error
    /// https://docs.microsoft.com/en-us/onedrive/developer/rest-api/resources/error?view=odsp-graph-online
    /// </summary>
    [Serializable]
    public class ErrorModel
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>
        /// The error.
        /// </value>
        [JsonProperty("error")]
        public string Error { get; set; }

        /// <summary>
        /// Gets or sets the error_ description.
        /// </summary>
        /// <value>
        /// The error_ description.
        /// </value>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Gets or sets the error_ codes.
        /// </summary>
        /// <value>
        /// The error_ codes.
        /// </value>
        [JsonProperty("error_codes")]
        public IEnumerable<int> ErrorCodes { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>
        /// The timestamp.
        /// </value>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the trace_ identifier.
        /// </summary>
        /// <value>
        /// The trace_ identifier.
        /// </value>
        [JsonProperty("trace_id")]
        public string TraceId { get; set; }

        /// <summary>
        /// Gets or sets the correlation_ identifier.
        /// </summary>
        /// <value>
        /// The correlation_ identifier.
        /// </value>
        [JsonProperty("correlation_id")]
        [NotNull]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the error_ URI.
        /// </summary>
        /// <value>
        /// The error_ URI.
        /// </value>
        [JsonProperty("error_uri")]
        public string ErrorUri { get; set; }
    }
}
