using System.Runtime.Serialization;
using GalrozaOne.Backup.Api.Data;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Selection set with usage information related to current selection.
/// </summary>
[DataContract(Name = "UsedSelectionSet")]
public record UsedSelectionSet : SelectionSet
{
    /// <summary>
    /// Copy constructor that the record's with-expressions and clones call; the base copies the
    /// inherited selection set fields, and any member added here must also be copied below.
    /// </summary>
    protected UsedSelectionSet(UsedSelectionSet original) : base(original)
    {
        // Both flags are copied because, without this, a clone of a used selection set would
        // report false for them.
        IsUsed = original.IsUsed;
        ContainsRctEntry = original.ContainsRctEntry;
    }

    /// <summary>
    /// True when the selection set should be considered as used.
    /// </summary>
    [DataMember(Name = "IsUsed", EmitDefaultValue = false)]
    public bool IsUsed { get; set; }

    /// <summary>
    /// True when the selection set contains at least one RCT entry
    /// </summary>
    [DataMember(Name = "ContainsRctEntry", EmitDefaultValue = false)]
    public bool ContainsRctEntry { get; set; }
}
