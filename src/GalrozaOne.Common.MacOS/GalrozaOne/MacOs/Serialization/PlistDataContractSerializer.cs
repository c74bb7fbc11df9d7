using GalrozaOne.Serialization;

namespace GalrozaOne.MacOs.Serialization;

public class PlistDataContractSerializer : MappingSerializer
{
    /// <summary>
    /// Default options for mapping.
    /// </summary>
    public const DataContractSerializationMapperOptions MappingDefaults = (DataContractSerializationMapperOptions)3100;

    public PlistDataContractSerializer(DataContractSerializationMapperOptions mapperOptions = MappingDefaults)
        : base(new PlistDataContractSerializationMapper(mapperOptions), PlistDataFormatter.Instance)
    {
    }
}
