using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// Dictionaries to and from arrays of <see cref="SerializableKeyValuePair{TKey, TValue}"/> (for data contracts)
    /// </summary>
    public static class SerializableKeyValuePairExtensions
    {
        /// <summary>
        /// Converts the pairs to a serializable array.
        /// </summary>
        public static SerializableKeyValuePair<TKey, TValue>[] ToSerializableArray<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
            => pairs.Select(p => new SerializableKeyValuePair<TKey, TValue>(p)).ToArray();

        /// <summary>
        /// Converts the serializable pairs back to a dictionary.
        /// </summary>
        public static ImmutableDictionary<TKey, TValue> ToImmutableDictionary<TKey, TValue>(this IEnumerable<SerializableKeyValuePair<TKey, TValue>> pairs)
            where TKey : notnull
            => pairs.ToImmutableDictionary(p => p.Key, p => p.Value);
    }
}
