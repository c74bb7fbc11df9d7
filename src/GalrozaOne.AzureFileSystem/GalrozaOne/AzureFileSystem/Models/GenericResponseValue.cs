using Newtonsoft.Json;
using System;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Generic response with "value" property
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class GenericResponseValue<T>
        where T : class
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [JsonProperty("value")]
        public T[]? Value { get; set; }
    }
}
