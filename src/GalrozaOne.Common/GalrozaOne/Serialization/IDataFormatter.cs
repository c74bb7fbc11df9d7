using System;
using System.IO;

namespace GalrozaOne.Serialization;

/// <summary>
/// Provides an object formatter, to be used with <see cref="SerializationMapper"/>.
/// </summary>
public interface IDataFormatter
{
    /// <summary>
    ///     Gets the MIME type to be used with Content-Type header.
    /// </summary>
    /// <value>The MIME type.</value>
    string MimeType { get; }

    /// <summary>
    ///     Formats to a specified stream object of specified exact type (use <c>GetType()</c> to have it automatically).
    /// </summary>
    /// <param name="outputStream">The output stream.</param>
    /// <param name="item">The item.</param>
    /// <param name="rootNodeName">Name of the root node.</param>
    void Serialize(Stream outputStream, object item, string? rootNodeName = null);

    /// <summary>
    ///     Restores an object from a stream.
    /// </summary>
    /// <param name="inputStream">The input stream.</param>
    /// <returns>
    ///     Deserialized object, and its root name
    /// </returns>
    (object? Object, string RootNodeName) Deserialize(Stream inputStream);
}
