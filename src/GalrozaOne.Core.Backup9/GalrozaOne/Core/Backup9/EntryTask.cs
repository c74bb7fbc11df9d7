/*
 * Holds one unit of backup work (task code, source entry and version, target entry and versions,
 * retention rules, session start, options and criteria) or, through the second constructor, a
 * source entry paired with an error log entry. It is serialized as a data contract. Runtime
 * properties carry no DataMember; each is paired with a Serializable twin whose getter converts
 * through AsSerializable and whose init stores the read value back. EntryTaskEventArgs wraps one
 * task for event handlers.
 */
#region
using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using System.Collections.Immutable;
using System.Runtime.Serialization;
#endregion

namespace GalrozaOne.Core.Backup9;

[DataContract(Name = "EntryTask")]
public class EntryTask
{
    public EntryTask(TaskCode code,
        EntryPath sourceEntry, EntryVersionEvent sourceEntryVersion,
        EntryPath targetEntry, IEnumerable<EntryVersionEvent>? targetEntryVersions,
        DateTime targetEntryVersion, IReadOnlyCollection<RetentionRule>? retentionRules, DateTimeOffset sessionStart,
        EntryTaskOptions options = EntryTaskOptions.None,
        TaskCodeCriteria taskCodeCriteria = TaskCodeCriteria.Default)
    {
        Code = code;
        SourceEntry = sourceEntry;
        SourceEntryVersion = sourceEntryVersion;
        TargetEntry = targetEntry;
        // ToImmutableArray snapshots the caller's sequence, so later changes to it don't reach the
        // task; a null argument stays null rather than becoming empty.
        TargetEntryVersions = targetEntryVersions?.ToImmutableArray();
        TargetEntryVersion = targetEntryVersion;
        RetentionRules = retentionRules?.ToImmutableArray();
        SessionStart = sessionStart;
        Options = options;
        TaskCodeCriteria = taskCodeCriteria;
    }

    /// <summary>
    /// Error form: Code is None and only SourceEntry and ErrorLog9Entry are set, so every other
    /// member keeps its default.
    /// </summary>
    public EntryTask(EntryPath sourceEntry, Log9Entry errorLog9Entry)
    {
        SourceEntry = sourceEntry;
        ErrorLog9Entry = errorLog9Entry;
        Code = TaskCode.None;
    }

    [DataMember(Name = "Code", EmitDefaultValue = false)]
    public TaskCode Code { get; init; }
    public EntryPath? SourceEntry { get; init; }

    [DataMember(Name = "SourceEntry", EmitDefaultValue = false)]
    public EntryPath? SerializableSourceEntry
    {
        // Only the getter converts; on deserialization init assigns the read value as is.
        get => SourceEntry?.AsSerializable();
        init => SourceEntry = value;
    }

    [DataMember(Name = "ErrorLog9Entry", EmitDefaultValue = false)]
    public Log9Entry? ErrorLog9Entry { get; init; }

    public EntryVersionEvent SourceEntryVersion { get; init; }

    [DataMember(Name = "SourceEntryVersion", EmitDefaultValue = false)]
    public EntryVersionEvent? SerializableSourceEntryVersion
    {
        // Builds a fresh event from just Version and State, so only those two values are written.
        get => SourceEntryVersion == null ? null : new EntryVersionEvent(SourceEntryVersion.Version, SourceEntryVersion.State);
        init => SourceEntryVersion = value;
    }

    public EntryPath? TargetEntry { get; init; }

    [DataMember(Name = "TargetEntry", EmitDefaultValue = false)]
    public EntryPath? SerializableTargetEntry
    {
        get => TargetEntry?.AsSerializable();
        init => TargetEntry = value;
    }

    [DataMember(Name = "TargetEntryVersion", EmitDefaultValue = false)]
    public DateTime TargetEntryVersion { get; init; }

    public ImmutableArray<EntryVersionEvent>? TargetEntryVersions { get; init; }

    [DataMember(Name = "TargetEntryVersions", EmitDefaultValue = false)]
    public ImmutableArray<EntryVersionEvent>? SerializableTargetEntryVersions
    {
        // Converts each element in turn; a null array stays null and is then omitted.
        get => TargetEntryVersions?.Select(ee => ee.AsSerializable()).ToImmutableArray();
        init => TargetEntryVersions = value;
    }

    [DataMember(Name = "RetentionRules", EmitDefaultValue = false)]
    public ImmutableArray<RetentionRule>? RetentionRules { get; init; }

    /// <summary>
    /// Unlike the members above, this and the next two have no EmitDefaultValue = false, so they
    /// are written even at their default values.
    /// </summary>
    [DataMember(Name = "SessionStart")]
    public DateTimeOffset SessionStart { get; init; }

    [DataMember(Name = "Options")]
    public EntryTaskOptions Options { get; init; }

    [DataMember(Name = "TaskCodeCriteria")]
    public TaskCodeCriteria TaskCodeCriteria { get; init; }

    public override string ToString()
        => $"{Code}: {SourceEntry?.ToPlatformOrUri()}";
}

public class EntryTaskEventArgs : EventArgs
{
    public EntryTaskEventArgs(EntryTask entryTask)
    {
        EntryTask = entryTask;
    }

    public EntryTask EntryTask { get; }
}
