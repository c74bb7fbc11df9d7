/*
 * Turns a pair of delegates, or an existing Serializer's own methods, into a Serializer with its
 * own MIME types. Every call forwards straight to the stored delegates, and the generic forms only
 * supply typeof(TObject) and cast the result.
 */
using System;
using System.IO;

namespace GalrozaOne.Serialization;

public class SerializerWrapper(Action<Stream, object?, Type> serializer, Func<Stream, Type, object?> deserializer, params string[] mimeTypes) : Serializer(mimeTypes)
{
    /// <summary>
    /// These fields hold the primary constructor's delegates. When built from another Serializer,
    /// they are bound to that instance's Serialize and Deserialize, so calls reach its overrides.
    /// </summary>
    private readonly Action<Stream, object?, Type> serializer = serializer;
    private readonly Func<Stream, Type, object?> deserializer = deserializer;

    /// <summary>
    /// Wraps another serializer, with the given MIME types (its own when none is given).
    /// </summary>
    public SerializerWrapper(Serializer serializer, params string[] mimeTypes)
        : this(serializer.Serialize, serializer.Deserialize, mimeTypes.Length > 0 ? mimeTypes : serializer.MimeTypes)
    {
    }

    public override void Serialize(Stream outputStream, object? item, Type itemType)
    {
        serializer(outputStream, item, itemType);
    }

    public void Serialize<TObject>(Stream stream, TObject o)
    {
        serializer(stream, o, typeof(TObject));
    }

    public override object? Deserialize(Stream inputStream, Type itemType)
    {
        return deserializer(inputStream, itemType);
    }

    public TObject? Deserialize<TObject>(Stream stream)
    {
        // The cast throws InvalidCastException if the delegate returns an object that cannot be
        // assigned to TObject.
        return (TObject?)deserializer(stream, typeof(TObject));
    }
}
