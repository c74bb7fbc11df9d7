using System;

namespace GalrozaOne.Serialization;

/// <summary>
/// Misc options for DataContractSerializerMapper
/// </summary>
[Flags]
public enum DataContractSerializationMapperOptions
{
    /// <summary>
    /// Default - currently <see cref="MapProperties"/> | <see cref="AllowNoDataContractObjects" />
    /// </summary>
    Default = MapProperties | AllowNoDataContractObjects,

    /// <summary>
    /// The always extract default values - with <see cref="AllowNoDataContractObjects" />, extract default values from instances
    /// </summary>
    AlwaysExtractDefaultValues = 0x0001,

    /// <summary>
    /// With knwon types
    /// </summary>
    EmbedTypesInMetadataWhenNeeded = 0x0002,

    /// <summary>
    /// Allow serialization for objects with no data contract
    /// </summary>
    AllowNoDataContractObjects = 0x0004,

    /// <summary>
    /// Map writable properties to DataMembers
    /// </summary>
    MapProperties = 0x0008,

    /// <summary>
    /// Map public fields to DataMembers
    /// </summary>
    MapFields = 0x0010,

    /// <summary>
    /// Map writable properties and public fields to DataMembers
    /// </summary>
    MapPropertiesAndFields = MapProperties | MapFields,

    /// <summary>
    /// Allow Json to be read as xml, and XML to be read as Json
    /// </summary>
    AllowMixJsonXmlCase = 0x0100,

    /// <summary>
    /// Interpret objects as dictionary of dynamic values
    /// </summary>
    DictionaryDynamicValues = 0x0200,

    /// <summary>
    /// Instead of being serialized as an array of numeric bytes, bytes are serialized as Base64.
    /// </summary>
    BytesAsBase64String = 0x0400,

    /// <summary>
    /// Treat literals as literal parameters, when they are defined as such
    /// </summary>
    AllowLiteralParameters = 0x0800,

    /// <summary>
    /// Typically while updating an existing instance, don't override non-default values.
    /// </summary>
    LeaveExistingMembers = 0x1000,
}
