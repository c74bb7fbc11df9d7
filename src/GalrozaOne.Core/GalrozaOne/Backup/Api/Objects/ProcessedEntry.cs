using System.Runtime.Serialization;
using GalrozaOne.IO.FS9;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Pushed back by sources when entries are processed
/// </summary>
[PublicAPI]
[DataContract(Name = "ProcessedEntry")]
public class ProcessedEntry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessedEntry"/> class.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="threadID">The archiving thread identifier.</param>
    /// <param name="archiving">if set to <c>true</c> [archiving], otherwise it has been backed up before</param>
    public ProcessedEntry(EntryPath path, int threadID, bool archiving)
    {
        // Path holds what ShallowClone returns rather than the caller's instance, so the caller
        // can keep working with its own path object.
        Path = path.ShallowClone();
        ThreadID = threadID;
        // Since EmitDefaultValue is false, a false value is left out of the serialized form, and
        // readers treat a missing Archiving as false.
        Archiving = archiving;
    }

    /// <summary>
    /// Gets the identifier of the thread that processed entry
    /// </summary>
    [DataMember(Name = "Thread")]
    public int ThreadID { get; init; }

    /// <summary>
    /// Gets the processed entry.
    /// </summary>
    [DataMember(Name = "Path")]
    public EntryPath Path { get; init; }

    /// <summary>
    /// Gets a value indicating whether this instance is archiving (not incremental)
    /// </summary>
    [DataMember(Name = "Archiving", EmitDefaultValue = false)]
    public bool Archiving { get; init; }
}
