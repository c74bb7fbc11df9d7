using System;
using System.IO;

namespace GalrozaOne.Serialization;

/// <summary>
/// A serializer in two steps: a <see cref="SerializationMapper"/> turns objects into plain data (dictionaries, lists,
/// strings, numbers, booleans) and back, and an <see cref="IDataFormatter"/> writes and reads that data.
/// </summary>
public class MappingSerializer : Serializer
{
    public SerializationMapper Mapper { get; }

    public IDataFormatter Formatter { get; }

    public MappingSerializer(SerializationMapper mapper, IDataFormatter formatter)
        : base(formatter.MimeType)
    {
        Mapper = mapper;
        Formatter = formatter;
    }

    public override void Serialize(Stream outputStream, object? item, Type itemType)
    {
        Formatter.Serialize(outputStream, Mapper.Extract(item, itemType)!);
    }

    public override object? Deserialize(Stream inputStream, Type itemType)
    {
        var (data, _) = Formatter.Deserialize(inputStream);
        return Mapper.Inject(data, itemType);
    }
}
