using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Extensions for <see cref="StreamingContext"/>
    /// </summary>
    public static class StreamingContextExtensions
    {
        /// <summary>
        /// Gets the dictionary.
        /// </summary>
        /// <param name="streamingContext">The streaming context.</param>
        /// <returns></returns>
        public static IDictionary<string, object> GetDictionary(this StreamingContext streamingContext)
            => (IDictionary<string, object>)streamingContext.Context;

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="streamingContext">The streaming context.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <returns></returns>
        public static TValue GetValue<TValue>(this StreamingContext streamingContext, string valueName)
            => (TValue)streamingContext.GetDictionary()[valueName];

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="streamingContext">The streaming context.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="value">The value.</param>
        public static void SetValue<TValue>(this StreamingContext streamingContext, string valueName, TValue value)
            => streamingContext.GetDictionary()[valueName] = value;
    }
}
