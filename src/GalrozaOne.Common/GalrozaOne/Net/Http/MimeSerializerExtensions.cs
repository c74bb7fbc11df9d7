using System;
using System.IO;
using System.Net.Mime;
using GalrozaOne.Http;

namespace GalrozaOne.Net.Http
{
    /// <summary>
    /// Extensions for <see cref="MimeSerializer" />
    /// </summary>
    public static class MimeSerializerExtensions
    {
        #region Can handle
        /// <summary>
        /// Determines whether this instance can handle the specified MIME type.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <returns>
        /// <c>true</c> if this instance can handle the specified MIME type; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanHandle(this MimeSerializer mimeSerializer, string mimeType)
        {
            // The ContentType constructor throws on a null, empty or malformed string, so a bad
            // mimeType fails here rather than returning false.
            return mimeSerializer.CanHandle(new ContentType(mimeType));
        }

        /// <summary>
        /// Determines whether this instance can handle the specified stream serialization.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <returns>
        /// <c>true</c> if this instance can handle the specified input stream; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanHandle(this MimeSerializer mimeSerializer, Stream inputStream)
        {
            // The MIME type comes from the stream itself, so the answer depends on what
            // GetMimeType can determine from its content.
            return mimeSerializer.CanHandle(mimeSerializer.GetMimeType(inputStream));
        }
        #endregion

        #region Serialize

        /// <summary>
        /// Serializes the specified output stream, using <typeparamref name="TData" /> and MIME type.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="data">The data.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        public static void Serialize<TData>(this MimeSerializer mimeSerializer, Stream outputStream, TData data, string mimeType)
        {
            // This passes the declared type TData, not data.GetType(), so a derived instance held
            // in a base-typed variable is handed over as the base type.
            mimeSerializer.Serialize(outputStream, data, typeof(TData), mimeType);
        }

        /// <summary>
        /// Serializes the specified output stream, using type of <paramref name="dataType" /> and MIME type.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        public static void Serialize(this MimeSerializer mimeSerializer, Stream outputStream, object data, Type dataType, string mimeType)
        {
            mimeSerializer.Serialize(outputStream, data, dataType, new ContentType(mimeType));
        }

        /// <summary>
        /// Serializes the specified output stream, using type of <paramref name="dataType" />,
        /// first MIME type that is used for serialization.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="acceptMimeType">The accept MIME type.</param>
        /// <returns></returns>
        public static ContentType Serialize(this MimeSerializer mimeSerializer, Stream outputStream, object data, Type dataType, IAcceptMimeType? acceptMimeType)
        {
            // Accept entries are tried in their listed order, and the first one this serializer
            // can handle is used, so the caller's ordering decides the format. A null
            // acceptMimeType, an empty Accept list, or a list with no handled entry all fall
            // through to the JSON default below.
            if (acceptMimeType != null)
                foreach (var contentType in acceptMimeType.Accept)
                    if (mimeSerializer.CanHandle(contentType))
                    {
                        mimeSerializer.Serialize(outputStream, data, dataType, contentType);
                        // The chosen type is returned so the caller can label the output with the
                        // format that was actually written.
                        return contentType;
                    }

            // The JSON default is used without a CanHandle check, and it is what this method
            // returns in every fallback case.
            var defaultMimeType = new ContentType(MimeType.Json);
            mimeSerializer.Serialize(outputStream, data, dataType, defaultMimeType);
            return defaultMimeType;
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Deserializes from stream and MIME type.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        public static TData Deserialize<TData>(this MimeSerializer mimeSerializer, Stream inputStream, string mimeType)
        {
            return mimeSerializer.Deserialize<TData>(inputStream, new ContentType(mimeType));
        }

        /// <summary>
        /// Deserializes the specified input stream.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="contentType">Type of the content.</param>
        public static TData Deserialize<TData>(this MimeSerializer mimeSerializer, Stream inputStream, ContentType contentType)
        {
            // The cast throws InvalidCastException when the result is not a TData. When TData is a
            // non-nullable value type and the result is null, it throws NullReferenceException
            // instead.
            return (TData)mimeSerializer.Deserialize(inputStream, typeof(TData), contentType);
        }

        /// <summary>
        /// Deserializes from stream and MIME type.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        public static object Deserialize(this MimeSerializer mimeSerializer, Stream inputStream, Type dataType, string mimeType)
        {
            return mimeSerializer.Deserialize(inputStream, dataType, new ContentType(mimeType));
        }

        /// <summary>
        /// Deserializes from stream, assuming MIME type is available using <see cref="MimeSerializer.GetMimeType"/>.
        /// </summary>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="dataType">Type of the data.</param>
        public static object Deserialize(this MimeSerializer mimeSerializer, Stream inputStream, Type dataType)
        {
            // Arguments are evaluated left to right, so GetMimeType sees the stream before
            // Deserialize receives it. Any read position it leaves is what deserialization starts
            // from.
            return mimeSerializer.Deserialize(inputStream, dataType, mimeSerializer.GetMimeType(inputStream));
        }

        /// <summary>
        /// Deserializes from stream, assuming MIME type is available using <see cref="MimeSerializer.GetMimeType"/>.
        /// </summary>
        /// <typeparam name="TData">The type of the data.</typeparam>
        /// <param name="mimeSerializer">The MIME serializer.</param>
        /// <param name="inputStream">The input stream.</param>
        public static TData Deserialize<TData>(this MimeSerializer mimeSerializer, Stream inputStream)
        {
            // Same ordering as the non-generic overload: the MIME type is taken from the stream
            // first, then the stream is deserialized.
            return mimeSerializer.Deserialize<TData>(inputStream, mimeSerializer.GetMimeType(inputStream));
        }
        #endregion
    }
}
