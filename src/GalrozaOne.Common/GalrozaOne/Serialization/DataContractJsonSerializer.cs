namespace GalrozaOne.Serialization;

/// <summary>
/// JSON serializer mapping objects by their data contract (see <see cref="DataContractSerializationMapper"/>).
/// </summary>
public class DataContractJsonSerializer : MappingSerializer
{
    public DataContractJsonSerializer(DataContractSerializationMapperOptions mapperOptions = DataContractSerializationMapperOptions.Default,
        JsonFormatterOptions jsonFormatterOptions = JsonFormatterOptions.Default)
        : base(new DataContractSerializationMapper(mapperOptions), new JsonFormatter(jsonFormatterOptions))
    {
    }
}
