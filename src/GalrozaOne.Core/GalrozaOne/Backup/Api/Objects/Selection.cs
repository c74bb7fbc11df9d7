/*
 * Serializes a backup selection as two lists of entry paths: one to include and one to exclude.
 */
using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
///     Selection
/// </summary>
[DataContract(Name = "Selection")]
public class Selection
{
    /// <summary>
    /// Starts as an empty list when the object is constructed, so callers can add paths without
    /// creating the list first.
    /// </summary>
    [DataMember(Name = "Include")]
    public List<EntryPath> Include { get; init; } = new();

    [DataMember(Name = "Exclude")]
    public List<EntryPath> Exclude { get; init; } = new();
}
