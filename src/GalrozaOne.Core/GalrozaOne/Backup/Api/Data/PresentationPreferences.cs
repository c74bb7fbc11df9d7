/*
 * Carries server-wide display preferences as a data contract; each of three settings is paired
 * with a flag that marks it read-only. The flags have EmitDefaultValue = false, so they are left
 * out of the serialized output when they are false.
 */
using System.Runtime.Serialization;

// SERVER

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Global, server level, preferences for presentation
/// </summary>
[DataContract(Name = nameof(PresentationPreferences))]
public class PresentationPreferences
{
    [DataMember(Name = nameof(CultureName))]
    public string CultureName { get; set; }
    /// <summary>
    /// When this member is missing from the input, it deserializes as false, which means the
    /// culture stays editable.
    /// </summary>
    [DataMember(Name = nameof(IsCultureNameReadonly), EmitDefaultValue = false)]
    public bool IsCultureNameReadonly { get; set; }
    [DataMember(Name = nameof(DisplayBinaryPrefixes))]
    public bool DisplayBinaryPrefixes { get; set; }
    [DataMember(Name = nameof(IsDisplayBinaryPrefixesReadonly), EmitDefaultValue = false)]
    public bool IsDisplayBinaryPrefixesReadonly { get; set; }
    [DataMember(Name = nameof(DisplayUtcTimes))]
    public bool DisplayUtcTimes { get; set; }
    [DataMember(Name = nameof(IsDisplayUtcTimesReadonly), EmitDefaultValue = false)]
    public bool IsDisplayUtcTimesReadonly { get; set; }
    /// <summary>
    /// Unlike the three settings above, this one has no paired read-only flag.
    /// </summary>
    [DataMember(Name = nameof(ShowV9Accounts))]
    public bool ShowV9Accounts { get; set; }
}
