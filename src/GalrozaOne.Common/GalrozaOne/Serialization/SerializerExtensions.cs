/*
 * Generic and string shortcuts over Serializer: each generic form passes typeof(TValue) as the
 * item type and casts the result back, and string input is read as a UTF-8 stream.
 */
using System;
using System.IO;
using System.Text;

namespace GalrozaOne.Serialization;

public static class SerializerExtensions
{
    public static void Serialize<TValue>(this Serializer serializer, Stream s, TValue value)
    {
        serializer.Serialize(s, value, typeof(TValue));
    }

    public static TValue Deserialize<TValue>(this Serializer serializer, Stream s)
    {
        return (TValue)serializer.Deserialize(s, typeof(TValue));
    }

    public static TValue DeserializeString<TValue>(this Serializer serializer, string s)
    {
        return (TValue)serializer.DeserializeString(s, typeof(TValue));
    }

    public static object DeserializeString(this Serializer serializer, string s, Type itemType)
    {
        // The text is passed as UTF-8 bytes, and the memory stream is disposed once Deserialize
        // returns.
        using var ms = new MemoryStream(Encoding.UTF8.GetBytes(s));
        return serializer.Deserialize(ms, itemType);
    }
}
