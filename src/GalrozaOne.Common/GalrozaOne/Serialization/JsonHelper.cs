using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GalrozaOne.Serialization
{
    /// <summary>
    /// Helper for JSON serialization
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// One shared serializer with compact options: no spaces and no new lines, so output fits
        /// on one line.
        /// </summary>
        private static readonly Serializer Serializer = new SerializerWrapper(new DataContractJsonSerializer(
            DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded
            | DataContractSerializationMapperOptions.AllowNoDataContractObjects
            | DataContractSerializationMapperOptions.MapProperties
            | DataContractSerializationMapperOptions.MapFields
            | DataContractSerializationMapperOptions.AllowMixJsonXmlCase
            | DataContractSerializationMapperOptions.BytesAsBase64String,
            JsonFormatterOptions.NoSpace | JsonFormatterOptions.NoNewLine));

        /// <summary>
        /// Converts object to json string.
        /// </summary>
        /// <typeparam name="TObject">The type of the t object.</typeparam>
        /// <param name="o">The o.</param>
        /// <returns>JSON string</returns>
        public static string ToJsonString<TObject>(this TObject o)
        {
            // The stream is read back as UTF-8; bytes are taken with ToArray so only the written
            // length is decoded.
            using var stream = new MemoryStream();
            Serializer.Serialize(stream, o);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Froms the JSON string.
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="jsonLiteral">The JSON literal.</param>
        public static TObject FromJsonString<TObject>(this string jsonLiteral)
        {
            // The cast throws if the deserialized object is not a TObject.
            return (TObject)jsonLiteral.FromJsonString(typeof(TObject));
        }

        /// <summary>
        /// Froms the JSON string.
        /// </summary>
        /// <param name="jsonLiteral">The JSON literal.</param>
        /// <param name="objectType">Type of the object.</param>
        public static object FromJsonString(this string jsonLiteral, Type objectType)
        {
            // The text is encoded to UTF-8 to match the encoding used by ToJsonString.
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonLiteral));
            return Serializer.Deserialize(stream, objectType);
        }
    }
}
