using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Backup9;

/// <summary>
/// Log code containing transfer or archive code info.
/// </summary>
[DataContract(Name = "TaskCode")]
[PublicAPI]
public class TaskCode
{
    /// <summary>
    /// Shared instance with no transfer, no archive and no replace-target flag, so IsNone returns
    /// true for it.
    /// </summary>
    public static readonly TaskCode None = new();
    /// <summary>
    /// Shared instance that only marks replacement of the target.
    /// </summary>
    public static readonly TaskCode ReplaceTarget = new(isReplaceTarget: true);

    /// <summary>
    /// Transfer code.
    /// </summary>
    [DataMember(Name = "Transfer", EmitDefaultValue = false)]
    public Log.Event9Transfer? Transfer { get; init; }

    /// <summary>
    /// Archive code.
    /// </summary>
    [DataMember(Name = "Archive", EmitDefaultValue = false)]
    public Log.Event9Archive? Archive { get; init; }

    /// <summary>
    /// Gets a value indicating whether this task represents the deletion of the target (for an incremental restore operation).
    /// </summary>
    /// <value>
    /// <c>true</c> if this task is of replace target; otherwise, <c>false</c>.
    /// </value>
    [DataMember(Name = "IsReplaceTarget", EmitDefaultValue = false)]
    public bool IsReplaceTarget { get; init; }

    /// <summary>
    /// The constructor is private, so instances come only from the shared fields and the implicit
    /// conversions, and each of them sets at most one of the three values.
    /// </summary>
    private TaskCode(Log.Event9Transfer? transfer = null, Log.Event9Archive? archive = null, bool isReplaceTarget = false)
    {
        Transfer = transfer;
        Archive = archive;
        IsReplaceTarget = isReplaceTarget;
    }

    /// <summary>
    /// Lets a transfer event be passed wherever a TaskCode is expected.
    /// </summary>
    public static implicit operator TaskCode(Log.Event9Transfer transfer)
    {
        return new TaskCode(transfer: transfer);
    }

    /// <summary>
    /// Lets an archive event be passed wherever a TaskCode is expected.
    /// </summary>
    public static implicit operator TaskCode(Log.Event9Archive archive)
    {
        return new TaskCode(archive: archive);
    }

    public bool IsArchive()
    {
        return Archive != null;
    }

    public bool IsTransfer()
    {
        return Transfer != null;
    }

    public bool IsNone()
    {
        // All three must be unset. ReplaceTarget therefore counts as a code even though it has no
        // transfer or archive.
        return Archive == null && Transfer == null && !IsReplaceTarget;
    }

    public override bool Equals(object? obj)
    {
        if (!(obj is TaskCode two))
            return false;
        // Equality compares only Transfer and Archive.
        return Transfer == two.Transfer && Archive == two.Archive;
    }

    public override int GetHashCode()
    {
        return Transfer.GetHashCode() ^ Archive.GetHashCode();
    }
}
