using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Data;

/// <summary>
/// Smart Restore Check global settings
/// </summary>
[Description("Smart Restore Check global settings")]
[DataContract(Name=nameof(SRCSettings))]
public class SRCSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether only latest snapshots for files are checked.
    /// </summary>
    [Description("When enabled, the SRC focuses on file latest versions and does not check previous versions")]
    [DataMember(Name=nameof(CheckOnlyLatestVersion))]
    public bool CheckOnlyLatestVersion { get; set; }

    /// <summary>
    /// Is CheckOnlyLatestVersion read only (i.e. a Was administration setting)
    /// </summary>
    [DataMember(Name = nameof(IsCheckOnlyLatestVersionReadOnly))]
    public bool IsCheckOnlyLatestVersionReadOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether, when a version is corrupted, other versions for the same file are checked, until a valid one is found. When disabled, only the name is listed as corrupted for one version.
    /// </summary>
    [Description("When enabled, if SRC finds an invalid version, it checks the other versions of the same file until it finds a valid one")]
    [DataMember(Name=nameof(FindValidNeighborVersions))]
    public bool FindValidNeighborVersions { get; set; }

    /// <summary>
    /// Is FindValidNeighborVersions read only (i.e. a Was administration setting)
    /// </summary>
    [DataMember(Name = nameof(IsFindValidNeighborVersionsReadOnly))]
    public bool IsFindValidNeighborVersionsReadOnly { get; set; }
}
