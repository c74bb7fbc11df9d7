using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using GalrozaOne.IO;
using GalrozaOne.Text;
using MessagePack;
using MessagePack.Resolvers;
using Newtonsoft.Json;

namespace GalrozaOne.Serialization;

/// <summary>
/// Base of the serializers: an <see cref="ISerializer"/> that knows the MIME types it handles, and the factories of the
/// serializers the code uses.
/// </summary>
public abstract class Serializer : ISerializer
{
    /// <summary>
    /// Gets the MIME types handled by this serializer.
    /// </summary>
    public string[] MimeTypes { get; }

    protected Serializer(params string[] mimeTypes)
    {
        MimeTypes = mimeTypes;
    }

    public abstract void Serialize(Stream outputStream, object? item, Type itemType);

    public abstract object? Deserialize(Stream inputStream, Type itemType);

    /// <summary>
    /// JSON through the data contract mapper (<see cref="DataContractSerializationMapper"/>) and <see cref="JsonFormatter"/>.
    /// </summary>
    public static Serializer CreateGalrozaOneJsonDataContractSerializer(JsonFormatterOptions jsonFormatterOptions = JsonFormatterOptions.Default,
        DataContractSerializationMapperOptions mapperOptions = DataContractSerializationMapperOptions.Default)
        => new DataContractJsonSerializer(mapperOptions, jsonFormatterOptions);

    /// <summary>
    /// JSON through Newtonsoft.Json.
    /// </summary>
    /// <param name="indented">if set to <c>true</c>, the output is indented.</param>
    public static Serializer CreateNewtonSoftJsonSerializer(bool indented = true)
    {
        var jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings { Formatting = indented ? Formatting.Indented : Formatting.None });
        return new SerializerWrapper(
            (stream, item, itemType) =>
            {
                using var writer = new StreamWriter(stream.Retain(), Encodings.UTF8NoBom);
                jsonSerializer.Serialize(writer, item, itemType);
            },
            (stream, itemType) =>
            {
                using var reader = new StreamReader(stream.Retain(), Encoding.UTF8);
                using var jsonReader = new JsonTextReader(reader);
                return jsonSerializer.Deserialize(jsonReader, itemType);
            },
            "text/json");
    }

    /// <summary>
    /// XML through <see cref="DataContractSerializer"/>.
    /// </summary>
    public static Serializer CreateXmlDataContractSerializer()
        => new SerializerWrapper(
            (stream, item, itemType) => new DataContractSerializer(itemType).WriteObject(stream, item),
            (stream, itemType) => new DataContractSerializer(itemType).ReadObject(stream),
            "application/xml", "text/xml");

    /// <summary>
    /// MessagePack, contractless (public members of any type).
    /// </summary>
    public static Serializer CreateMessagePackSerializer()
        => new SerializerWrapper(
            (stream, item, itemType) => MessagePackSerializer.Serialize(itemType, stream, item, ContractlessStandardResolver.Options),
            (stream, itemType) => MessagePackSerializer.Deserialize(itemType, stream, ContractlessStandardResolver.Options),
            "application/x-msgpack");

    /// <summary>
    /// INI files (name=value lines), through <see cref="IniFormatter"/>.
    /// </summary>
    public static Serializer CreateIni()
        => new MappingSerializer(new DataContractSerializationMapper(), new IniFormatter());

    /// <summary>
    /// Extension description files: INI with lists and quoted values, through <see cref="ExtensionFormatter"/>.
    /// </summary>
    public static Serializer CreateExtension()
        => new MappingSerializer(new DataContractSerializationMapper(), new ExtensionFormatter());
}
