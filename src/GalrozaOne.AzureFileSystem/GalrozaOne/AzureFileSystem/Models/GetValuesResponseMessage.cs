using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// Result of a GET VALUES
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class GetValuesResponseMessage<TValue>
        : ResponseModel
    {
        /// <summary>
        /// Indicates that Value is NULL
        /// </summary>
        public bool IsNull
        {
            get
            {
                // Only a JSON boolean counts; a missing key, a non-JValue token or a non-bool
                // value all read as not null.
                if (Dictionary.TryGetValue("@odata.null", out var jToken))
                    if (jToken is JValue jValue)
                        if (jValue.Value is bool isNull)
                            return isNull;
                return false;
            }
        }

        private JArray? GetValueArray()
        {
            // The cast throws when "value" holds a non-array token.
            return (JArray)Dictionary["value"];
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public IReadOnlyList<TValue>? Value
        {
            get
            {
                return GetValue();
            }
        }

        private TValue[]? GetValue()
        {
            var jArray = GetValueArray();
            // Each element is converted with a fresh serializer from
            // DefaultJsonSerializer.Create(); a missing "value" key makes the indexer in
            // GetValueArray throw rather than yield null.
            return jArray?.Select(j => j.ToObject<TValue>(DefaultJsonSerializer.Create())).ToArray();
        }
    }
}
