using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mime;
using GalrozaOne.Http;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Net.Http
{
    /// <summary>
    /// HTTP MIME type based <see cref="ISerializer"/>
    /// </summary>
    public class MimeSerializer : ISerializer, IAcceptMimeType
    {
        /// <summary>
        /// The serializers
        /// </summary>
        private readonly IDictionary<string, Serializer> serializers;

        /// <summary>.
        /// <see href="http://www.iana.org/assignments/media-types/media-types.xhtml" />
        /// Initializes a new instance of the <see cref="MimeSerializer" /> class.
        /// </summary>
        /// <param name="serializers">The serializers.</param>
        private MimeSerializer(params Serializer[] serializers)
        {
            this.serializers = serializers
                .SelectMany(serializer => serializer.MimeTypes.Select(mt => new { serializer, mt }))
                .ToDictionary(ko => ko.mt, ko => ko.serializer);
        }

        /// <summary>
        /// Default serializer
        /// </summary>
        public static readonly MimeSerializer Default = Create(
            Serializer.CreateGalrozaOneJsonDataContractSerializer(
                GalrozaOne.Serialization.JsonFormatterOptions.NoSpace,
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.EmbedTypesInMetadataWhenNeeded |
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.AllowNoDataContractObjects |
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.MapProperties |
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.MapFields |
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.AllowMixJsonXmlCase |
                GalrozaOne.Serialization.DataContractSerializationMapperOptions.BytesAsBase64String),
            Serializer.CreateNewtonSoftJsonSerializer(false),
            Serializer.CreateXmlDataContractSerializer());

        /// <inheritdoc />
        public IEnumerable<ContentType> Accept => serializers.Keys.Select(r => new ContentType(r));

        /// <summary>.
        /// <see href="http://www.iana.org/assignments/media-types/media-types.xhtml" />
        /// Creates a new <see cref="MimeSerializer" />
        /// </summary>
        /// <param name="serializers">The serializers.</param>
        public static MimeSerializer Create(params Serializer[] serializers) => new MimeSerializer(serializers);

        /// <summary>
        /// Registers the specified serializer for its mime types.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        public void Register(Serializer serializer)
        {
            foreach (var mimeType in serializer.MimeTypes)
                serializers[mimeType] = serializer;
        }

        /// <summary>
        /// Determines whether this instance can handle the specified content type.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns>
        /// <c>true</c> if this instance can handle the specified content type, <c>false</c> otherwise
        /// </returns>
        public bool CanHandle(ContentType contentType) => CanHandle(contentType.MediaType);

        /// <summary>
        /// Determines whether this instance can handle the specified mimeType.
        /// </summary>
        /// <param name="mimeType">Type of the mime.</param>
        /// <returns>
        /// <c>true</c> if this instance can handle the specified mimeType; otherwise, <c>false</c>.
        /// </returns>
        public bool CanHandle(string mimeType)
        {
            if (mimeType.IsNullOrEmpty())
                return false;
            var ct = new ContentType(mimeType);
            return serializers.ContainsKey(ct.MediaType);
        }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        private ISerializer GetSerializer(ContentType contentType)
        {
            if (serializers.TryGetValue(contentType.MediaType, out var serializer))
                return serializer;
            throw new NotSupportedException($"MIME type {contentType} not supported");
        }

        /// <summary>
        /// Serializes the stream, assuming it contains a <paramref name="data" /> of type <paramref name="dataType" />.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <remarks>
        /// The output stream can be an <see cref="T:GalrozaOne.IO.FS9.EntryStream" />, in
        /// which case the file will be read back using MIME type given when written.
        /// </remarks>
        public void Serialize(Stream outputStream, object data, Type dataType, ContentType mimeType)
        {
            GetSerializer(mimeType).Serialize(outputStream, data, dataType);
        }

        /// <summary>
        /// Deserializes data from stream, using <paramref name="mimeType" />.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="dataType">Type of data to deserialize.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <returns>
        /// Object of type <paramref name="dataType" />
        /// </returns>
        /// <remarks>
        /// The output stream can be an <see cref="T:GalrozaOne.IO.FS9.EntryStream" />, in
        /// which case the file will be read back using MIME type given when written.
        /// </remarks>
        public object Deserialize(Stream inputStream, Type dataType, ContentType mimeType)
        {
            return GetSerializer(mimeType).Deserialize(inputStream, dataType);
        }

        /// <summary>
        /// Gets the MIME type for this stream, if it can be handled gracefully (some streams may have embedded MIME type)
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>The MIME type</returns>
        /// <exception cref="NotSupportedException">stream does not provide an embedded MIME type</exception>
        public ContentType GetMimeType(Stream stream)
        {
            switch (stream)
            {
                case GalrozaOne.IO.FS9.EntryStream fileStream:
                    return new ContentType(fileStream.MimeType ?? MimeType.FromFileName(fileStream.EntryPath.Name));
                case IMimeType imfs:
                    return new ContentType(imfs.MimeType);
                case GalrozaOne.Http.IO.ContentStream.HttpContentStream httpContentStream:
                    return new ContentType(httpContentStream.MimeType);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Serializes the stream, assuming it is possible to know its MIME type (as an embedded
        /// property on the stream). See <see cref="GetMimeType" />.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="item">The item.</param>
        /// <param name="itemType">Type of the item.</param>
        public void Serialize(Stream outputStream, object item, Type itemType)
        {
            Serialize(outputStream, item, itemType, GetMimeType(outputStream));
        }

        /// <summary>
        /// Deserializes data from stream, assuming it is possible to know its MIME type (as an embedded
        /// property on the stream). See <see cref="GetMimeType" />.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="itemType">Type of the item.</param>
        public object Deserialize(Stream inputStream, Type itemType)
        {
            return Deserialize(inputStream, itemType, GetMimeType(inputStream));
        }
    }
}
