using System;
using System.IO;

namespace GalrozaOne.Serialization;

/// <summary>
///     Provides object serialization
/// </summary>
public interface ISerializer
{
    /// <summary>
    ///     Serializes the specified object to an output stream.
    /// </summary>
    /// <param name="outputStream">The output stream.</param>
    /// <param name="item">The item.</param>
    /// <param name="itemType">The exact type of the object.</param>
    void Serialize(Stream outputStream, object item, Type itemType);

    /// <summary>
    ///     Deserializes an object from an input stream.
    /// </summary>
    /// <param name="inputStream">The input stream.</param>
    /// <param name="itemType">The specified type.</param>
    /// <returns></returns>
    object Deserialize(Stream inputStream, Type itemType);
}
