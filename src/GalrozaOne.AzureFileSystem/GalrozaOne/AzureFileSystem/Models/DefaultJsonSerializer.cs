/*
 * Builds the Newtonsoft serializer that reads Graph answers. It adds one converter, so that any
 * MappedObject type is created by MappedObject.Create from its loaded JSON object.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalrozaOne.AzureFileSystem.Models
{
    /// <summary>
    /// The serializer that reads Graph answers: mapped models are built from their JSON object.
    /// </summary>
    internal static class DefaultJsonSerializer
    {
        /// <summary>
        /// Creates a serializer.
        /// </summary>
        public static JsonSerializer Create()
        {
            var serializer = JsonSerializer.CreateDefault();
            serializer.Converters.Add(new MappedObjectConverter());
            return serializer;
        }

        private sealed class MappedObjectConverter : JsonConverter
        {
            /// <summary>
            /// Matches MappedObject and every type derived from it.
            /// </summary>
            public override bool CanConvert(Type objectType) => typeof(MappedObject).IsAssignableFrom(objectType);

            /// <summary>
            /// A JSON null gives null. Otherwise the whole object is loaded, moving the reader past
            /// it, and is handed to Create with the requested type.
            /// </summary>
            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
                => reader.TokenType == JsonToken.Null ? null : MappedObject.Create(JObject.Load(reader), objectType);

            /// <summary>
            /// With CanWrite false, the serializer writes mapped objects without this converter.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
        }
    }
}
