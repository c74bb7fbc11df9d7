using System.Runtime.Serialization;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
///     size of a selection tree
/// </summary>
/// <remarks>
///     this is in the Api because Run.Query is in the Api, and it needs some communication
/// </remarks>
[DataContract(Name = "SelectionSize")]
public record SelectionSize
{
    /// <summary>
    ///     Gets or sets the selection set ID (that does not identify uniquely a run)
    /// </summary>
    /// <value>
    ///     The root identifier.
    /// </value>
    [DataMember(Name = "SelectionSetID")]
    public string? SelectionSetID { get; init; }

    /// <summary>
    ///     Gets or sets the size of the logical.
    /// </summary>
    /// <value>
    ///     The size of the logical.
    /// </value>
    [DataMember(Name = "LogicalSize")]
    public long? LogicalSize { get; init; }

    /// <summary>
    ///     Gets or sets the files.
    /// </summary>
    /// <value>
    ///     The files.
    /// </value>
    [DataMember(Name = "Files")]
    public long Files { get; init; }

    /// <summary>
    ///     Gets or sets the directories.
    /// </summary>
    /// <value>
    ///     The directories.
    /// </value>
    [DataMember(Name = "Directories")]
    public long Directories { get; init; }

    /// <summary>
    ///     Gets or sets a value indicating whether this instance is complete.
    /// </summary>
    /// <value>
    ///     It means that the size is full (sometimes, the information can't be delivered, hence size given as is)
    /// </value>
    [DataMember(Name = "IsComplete")]
    public bool IsComplete { get; init; }
}
