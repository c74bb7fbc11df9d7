using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GalrozaOne.Utility;

/// <summary>
///     Mapping types for enums
/// </summary>
[Flags]
public enum EnumMapping
{
    /// <summary>
    /// No specific mapping.
    /// </summary>
    None,

    /// <summary>
    /// Ignore the case of enum keys.
    /// </summary>
    IgnoreCase = 0x0001,

    /// <summary>
    /// Map to enum defined as <see cref="DataContractAttribute"/>.
    /// </summary>
    DataContract = 0x0002,
}
