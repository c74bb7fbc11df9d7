using System.Runtime.Serialization;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.IO.FS9;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
///     A target: directory (unit), flagged by GUID. The name itself is not stored
/// </summary>
[DataContract(Name = "TargetUnit")]
public record TargetUnit
{
    /// <summary>
    ///     Key contains the path + config directory related stuff (not really readable)
    /// </summary>
    [DataMember(Name = "Key")]
    [CanBeNull]
    public string? Key { get; init; }

    /// <summary>
    ///     Gets or sets the underlying physical unique identifier
    /// </summary>
    public string? Identifier
    {
        get
        {
            // A non-null Key always wins over the storage unit, even when both are set.
            if (Key != null)
                return Key;
            var storageUnit = StorageUnit;
            // Without a storage unit there is nothing to derive an identifier from, so null is
            // returned instead of throwing.
            if (storageUnit == null)
                return null;
            var uniquePath = storageUnit.UniquePath;
            // A storage unit without a unique path also yields a null identifier.
            if (uniquePath == null)
                return null;
            // The identifier is then the literal URI of the storage unit's unique path.
            return uniquePath.LiteralUri;
        }
    }

    /// <summary>
    ///     Gets or sets the unit.
    /// </summary>
    /// <value>
    ///     The unit.
    /// </value>
    [DataMember(Name = "StorageUnit")]
    public StorageUnit? StorageUnit { get; init; }

    /// <summary>
    ///     Gets or sets the path.
    /// </summary>
    /// <value>
    ///     The path.
    /// </value>
    [DataMember(Name = "Path")]
    public EntryPath? Path { get; set; }

    /// <summary>
    ///     Gets or sets the label.
    /// </summary>
    /// <value>
    ///     The label.
    /// </value>
    [DataMember(Name = "Label")]
    public string? Label { get; set; }

    /// <summary>
    ///     Gets or sets the size limit (in bytes, if null, unlimited).
    /// </summary>
    /// <value>
    ///     The size limit.
    /// </value>
    [DataMember(Name = "Limit")]
    public long? Limit { get; set; }

    /// <summary>
    ///     Gets the random delay (in seconds)
    /// </summary>
    /// <value>
    ///     The random delay.
    /// </value>
    [DataMember(Name = "RandomDelay")]
    public int? RandomDelay { get; init; }

    /// <summary>
    ///     Gets a value indicating whether [relock volume].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [relock volume]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "RelockVolume")]
    public bool RelockVolume { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether [unmount volume].
    /// </summary>
    /// <value>
    ///     <c>true</c> if [unmount volume]; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "UnmountVolume")]
    public bool UnmountVolume { get; set; }

    /// <summary>
    ///     Gets a value indicating whether the ACL should be stored on this target.
    /// </summary>
    [DataMember(Name = "Acl")]
    public bool Acl { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is available.
    ///     This information is retrieved only once, when a backup target is created from a configuration.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is available; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "Available")]
    public bool Available { get; init; }

    /// <summary>
    ///     Gets the display label, if any.
    /// </summary>
    public string? DisplayLabel => Label ?? StorageUnit?.DisplayName ?? StorageUnit?.EntryName;

    /// <summary>
    ///     Creates a target from unique path
    /// </summary>
    /// <param name="uniquePath">The unique path.</param>
    /// <param name="available">if set to <c>true</c> [available].</param>
    /// <returns></returns>
    public static TargetUnit Create(EntryPath uniquePath, bool available = false)
    {
        // No StorageUnit and no Key are set, so Identifier stays null and DisplayLabel stays null
        // until Label is set; Acl is false.
        return new TargetUnit { Path = uniquePath, Available = available };
    }

    /// <summary>
    ///     Creates the specified storage unit.
    /// </summary>
    /// <param name="storageUnit">The storage unit.</param>
    /// <param name="available">if set to <c>true</c> [available].</param>
    /// <returns></returns>
    public static TargetUnit Create(StorageUnit storageUnit, bool available = false)
    {
        // Key stays null here, so Identifier falls back to the storage unit's unique path; Acl
        // starts from the target type's default and can be changed afterwards.
        return new TargetUnit { StorageUnit = storageUnit, Path = storageUnit.UniquePath, Available = available, Acl = storageUnit.TargetType.DefaultAcl() };
    }
}
