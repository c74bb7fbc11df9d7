using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Details for a file version
/// </summary>
[DataContract(Name = "FileVersionDetails")]
public class FileVersionDetails : FileVersion
{
    /// <summary>
    /// Total length of this version (if available)
    /// </summary>
    [DataMember(Name = "Length", EmitDefaultValue = false)]
    public long? Length { get; set; }

    /// <summary>
    /// Is this length (eventually) estimated?
    /// </summary>
    [DataMember(Name = "IsLengthEstimated", EmitDefaultValue = false)]
    public bool IsLengthEstimated { get; set; }

    /// <summary>
    /// Length of the file's main fork (excluding properties but including alternate data streams and compression/encryption information)
    /// </summary>
    [DataMember(Name = "MainForkLength", EmitDefaultValue = false)]
    public long? MainForkLength { get; set; }

    /// <summary>
    /// Is this length (eventually) estimated?
    /// </summary>
    [DataMember(Name = "IsMainForkLengthEstimated", EmitDefaultValue = false)]
    public bool IsMainForkLengthEstimated { get; set; }

    /// <summary>
    /// Indicates that the main fork is clear (not encrypted nor compressed)
    /// </summary>
    [DataMember(Name = "IsMainForkClear", EmitDefaultValue = false)]
    public bool IsMainForkClear { get; set; }
}
