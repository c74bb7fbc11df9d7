using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Serializable KeyValuePair equivalent
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    [DataContract(Name = "SerializableKeyValuePair")]
    public class SerializableKeyValuePair<TKey,TValue>
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        [DataMember(Name = "Key")]
        public TKey Key { get; init; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember(Name = "Value")]
        public TValue Value { get; init; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableKeyValuePair{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            // The properties are init-only, so after construction a pair can only be changed by
            // building a new instance.
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerializableKeyValuePair{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="keyValuePair">The key value pair.</param>
        public SerializableKeyValuePair(KeyValuePair<TKey, TValue> keyValuePair)
        {
            // Copies both members from the struct pair so it can be carried by data contract
            // serialization, which uses the explicit Key and Value member names.
            Key = keyValuePair.Key;
            Value = keyValuePair.Value;
        }
    }
}
