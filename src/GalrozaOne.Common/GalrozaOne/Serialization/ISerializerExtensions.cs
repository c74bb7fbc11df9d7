using System;
using System.IO;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Extensions for serializers
    /// </summary>
    public static class ISerializerExtensions
    {
        /// <summary>
        /// Serializes the specified item.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="outputStream">The stream.</param>
        /// <param name="graph">The graph.</param>
        /// <exception cref="FormatException">Error during serialization (probably unhandled type)</exception>
        public static void Serialize(this ISerializer serializer, Stream outputStream, object graph)
        {
            try
            {
                // Uses the runtime type, so a null graph throws here and comes back wrapped as a
                // FormatException.
                serializer.Serialize(outputStream, graph, graph.GetType());
            }
            catch (Exception exception)
            {
                throw new FormatException("Error during serialization (probably unhandled type)", exception);
            }
        }

        /// <summary>
        /// Serializes the specified item to a stream.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="serializer">The serializer.</param>
        /// <param name="outputStream">The stream.</param>
        /// <param name="item">The item.</param>
        public static void Serialize<TItem>(this ISerializer serializer, Stream outputStream, TItem item)
            => serializer.Serialize(outputStream, item, typeof(TItem));

        /// <summary>
        /// Deserializes from the specified stream; returns default when any kind of failure happens.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="serializer">The serializer.</param>
        /// <param name="inputStream">The stream.</param>
        /// <returns></returns>
        public static TItem SafeDeserialize<TItem>(this ISerializer serializer, Stream inputStream)
        {
            try
            {
                // Any exception is swallowed, so a corrupt stream and a stored default value look
                // the same to the caller.
                return serializer.Deserialize<TItem>(inputStream);
            }
            catch
            {
            }
            return default(TItem);
        }

        /// <summary>
        /// Deserializes from the specified stream.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="serializer">The serializer.</param>
        /// <param name="inputStream">The stream.</param>
        /// <returns></returns>
        public static TItem Deserialize<TItem>(this ISerializer serializer, Stream inputStream)
            => (TItem)serializer.Deserialize(inputStream, typeof(TItem));

        /// <summary>
        /// Serializes to a byte array.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="serializer">The serializer.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static byte[] ToBytes<TItem>(this ISerializer serializer, TItem item)
        {
            using (var outputStream = new MemoryStream())
            {
                // The object cast selects the runtime-type overload, which wraps failures as
                // FormatException. It does not select the TItem overload.
                serializer.Serialize(outputStream, (object)item);
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Creates an instance from bytes.
        /// </summary>
        /// <typeparam name="TItem">The type of the item.</typeparam>
        /// <param name="serializer">The serializer.</param>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static TItem FromBytes<TItem>(this ISerializer serializer, byte[] bytes)
        {
            // Goes through SafeDeserialize, so invalid bytes yield default(TItem) instead of an
            // exception. A null array still throws when the MemoryStream is built.
            using (var inputStream = new MemoryStream(bytes))
                return serializer.SafeDeserialize<TItem>(inputStream);
        }
    }
}
