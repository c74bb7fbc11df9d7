/*
 * Pairs a plist data-contract mapper with the shared plist formatter instance to give a plist
 * serializer, and the mapper options decide what gets mapped.
 */
using GalrozaOne.Serialization;

namespace GalrozaOne.MacOs.Serialization;

public class PlistDataContractSerializer : MappingSerializer
{
    /// <summary>
    /// Default options for mapping.
    /// </summary>
    public const DataContractSerializationMapperOptions MappingDefaults = DataContractSerializationMapperOptions.AllowNoDataContractObjects
        | DataContractSerializationMapperOptions.MapProperties | DataContractSerializationMapperOptions.MapFields
        | DataContractSerializationMapperOptions.BytesAsBase64String | DataContractSerializationMapperOptions.AllowLiteralParameters;

    /// <summary>
    /// Without options, the mapper maps both properties and fields, writes byte arrays as Base64
    /// strings, and accepts objects that have no data contract.
    /// </summary>
    public PlistDataContractSerializer(DataContractSerializationMapperOptions mapperOptions = MappingDefaults)
        : base(new PlistDataContractSerializationMapper(mapperOptions), PlistDataFormatter.Instance)
    {
    }
}
