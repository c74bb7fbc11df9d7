using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GalrozaOne.Azure.Models;

/// <summary>
/// ConflictBehavior used when uploading a file
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ConflictBehavior
{
    /// <summary>
    /// Rename
    /// </summary>
    [EnumMember(Value = "rename")]
    Rename,

    /// <summary>
    /// Fail
    /// </summary>
    [EnumMember(Value = "fail")]
    Fail,

    /// <summary>
    /// Replace
    /// </summary>
    [EnumMember(Value = "replace")]
    Replace,
}
