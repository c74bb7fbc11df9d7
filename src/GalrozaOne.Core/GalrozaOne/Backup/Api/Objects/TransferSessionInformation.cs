using System.Collections.Immutable;
using System.ComponentModel;
using System.Runtime.Serialization;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>
/// Represents information about a transfer session, including details such as session ID, type, storage descriptor, selection sets, and various metrics and statuses related to the session's progress and performance.
/// </summary>
[DataContract(Name = "TransferSessionInformation")]
public record TransferSessionInformation : TransferSessionMetrics
{
    /// <summary>
    /// Opaque session ID
    /// </summary>
    [DataMember(Name = "ID", EmitDefaultValue = false)]
    public string ID { get; init; } = null!;

    /// <summary>
    /// Type of this session
    /// </summary>
    [DataMember(Name = "Type", EmitDefaultValue = false)]
    public TransferSessionType Type { get; init; }

    /// <summary>
    /// Gets the storage descriptor.
    /// </summary>
    [DataMember(Name = "StorageDescriptor", EmitDefaultValue = false)]
    public StorageDescriptor9 StorageDescriptor { get; init; } = null!;

    /// <summary>
    /// Gets the session status.
    /// </summary>
    [DataMember(Name = "Status", EmitDefaultValue = false)]
    public virtual TransferSessionStatus Status { get; init; }
    
    /// <summary>
    /// Gets a value indicating whether this instance is backup.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is backup; otherwise, <c>false</c>.
    /// </value>
    public bool IsBackup => Type is TransferSessionType.ScheduledBackup or TransferSessionType.ManualBackup or TransferSessionType.ContinuousDataProtection;

    /// <summary>
    /// Gets a value indicating whether this instance is restore.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is restore; otherwise, <c>false</c>.
    /// </value>
    public bool IsRestore => Type is TransferSessionType.AgentRestore or TransferSessionType.ConsoleRestore;

    /// <summary>
    /// Kernel type of the system running the session
    /// </summary>
    [DataMember(Name = "KernelType", EmitDefaultValue = false)]
    public OSKernelType KernelType { get; init; }

    /// <summary>
    /// Gets the selection sets.
    /// </summary>
    [DataMember(Name = "SelectionSetIDs", EmitDefaultValue = false)]
    public virtual SelectionSets SelectionSets { get; init; } = null!;

    /// <summary>
    /// Gets the session target.
    /// </summary>
    [DataMember(Name = "Target", EmitDefaultValue = false)]
    public virtual TargetUnit Target { get; init; } = null!;

    /// <summary>
    /// Entries being currently analyzed
    /// </summary>
    [DataMember(Name = "AnalyzedEntries", EmitDefaultValue = false)]
    [Description("Entries being currently analyzed")]
    public virtual ProcessedEntry[] AnalyzedEntries { get; init; } = null!;

    /// <summary>
    /// Entries being currently processed
    /// </summary>
    [DataMember(Name = "ProcessedEntries", EmitDefaultValue = false)]
    [Description("Entries being currently processed")]
    public virtual ProcessedEntry[] ProcessedEntries { get; init; } = null!;

    /// <summary>
    /// Gets the start time of this session.
    /// </summary>
    [DataMember(Name = "Start", EmitDefaultValue = false)]
    public DateTimeOffset Start { get; init; }

    /// <summary>
    /// Gets the storage analyzed entries count.
    /// </summary>
    [DataMember(Name = "StorageAnalyzedEntriesCount", EmitDefaultValue = false)]
    public virtual long StorageAnalyzedEntriesCount { get; init; }

    /// <summary>
    /// Gets the background analysis state
    /// </summary>
    [DataMember(Name = "BackgroundAnalysis", EmitDefaultValue = false)]
    public virtual bool BackgroundAnalysis { get; init; }

    /// <summary>
    /// Gets warnings count.
    /// </summary>
    [DataMember(Name = "GeneralWarningsCount", EmitDefaultValue = false)]
    public virtual int GeneralWarningsCount { get; init; }

    /// <summary>
    /// Gets errors count.
    /// </summary>
    [DataMember(Name = "GeneralErrorsCount", EmitDefaultValue = false)]
    public virtual int GeneralErrorsCount { get; init; }

    /// <summary>
    /// Gets process entries count forecast
    /// </summary>
    [DataMember(Name = "ProcessEntriesCountForecast", EmitDefaultValue = false)]
    public virtual long ProcessEntriesCountForecast { get; init; }

    /// <summary>
    /// Gets process size forecast
    /// </summary>
    [DataMember(Name = "ProcessSizeForecast", EmitDefaultValue = false)]
    public virtual long ProcessSizeForecast { get; init; }

    /// <summary>
    /// True when forecast is fully known
    /// </summary>
    [DataMember(Name = "IsForecastEnded", EmitDefaultValue = false)]
    public virtual bool IsForecastEnded { get; init; }

    /// <summary>
    /// Network operations count (read or write...)
    /// </summary>
    [DataMember(Name = "NetworkOperations", EmitDefaultValue = false)]
    public virtual long? NetworkOperations { get; init; }

    /// <summary>
    /// Network retries count (read or write...)
    /// </summary>
    [DataMember(Name = "NetworkRetries", EmitDefaultValue = false)]
    public virtual long? NetworkRetries { get; init; }

    /// <summary>
    /// Breaking-down non-OK entry events
    /// </summary>
    public virtual ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int> NonOKEntryEvents { get; init; } = null!;

    /// <summary>
    /// Serializable NonOKEntryEvents
    /// </summary>
    [DataMember(Name = "NonOKEntryEvents", EmitDefaultValue = false)]
    public ImmutableDictionary<string, int> SerializableNonOKEntryEvents
    {
        // Null NonOKEntryEvents yields null here, which the null-forgiving operator hides, so
        // EmitDefaultValue = false leaves the member out of the serialized form. Each tuple key
        // becomes "eventID:level", with the event ID written by ToLiteralParameter and the level
        // by the enum name.
        get => NonOKEntryEvents?.ToImmutableDictionary(e => EventIDLevelKey(e.Key), e => e.Value)!;

        // Deserialization goes through this setter: every string key is split back into an event
        // ID and a level. A missing or null dictionary becomes an empty one rather than null, so
        // after a round trip NonOKEntryEvents is non-null even when the sender had none.
        init => NonOKEntryEvents = value?.ToImmutableDictionary(e => EventIDLevelKey(e.Key), e => e.Value) ?? ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int>.Empty;
    }

    /// <summary>
    /// Overload so the getter's ToImmutableDictionary can pass a dictionary key tuple straight in.
    /// </summary>
    private static string EventIDLevelKey((Log9EventID EventID, Log9Level Level) key) => EventIDLevelKey(key.EventID, key.Level);

    /// <summary>
    /// This format must stay in step with the string parser below: any change to how the event ID
    /// or level is written breaks reading keys produced by the other side.
    /// </summary>
    private static string EventIDLevelKey(Log9EventID eventID, Log9Level level) => $"{eventID.ToLiteralParameter()}:{level}";

    /// <summary>
    /// Parses a key made by the formatter above. The colon is the separator, so a key without one
    /// fails when parts[1] is read, and any text after a second colon is ignored.
    /// </summary>
    private static (Log9EventID EventID, Log9Level Level) EventIDLevelKey(string key)
    {
        // Only the first two segments are used; an event ID whose literal contains a colon would
        // be cut short here.
        var parts = key.Split(':');
        return (new Log9EventID(parts[0]), EnumUtility.Parse<Log9Level>(parts[1]));
    }

    /// <summary>
    /// Copies a TransferSessionInformation.
    /// </summary>
    /// <param name="transferSessionInformation">The transfer session information.</param>
    /// <returns></returns>
    public static TransferSessionInformation From(TransferSessionInformation transferSessionInformation)
    {
        // The record copy constructor duplicates every property value; reference members such as
        // arrays, SelectionSets and the dictionaries are shared with the source, not cloned.
        return transferSessionInformation with { };
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
        // Replaces the record's generated ToString so the type name and braces match the usual
        // record layout while using the custom PrintMembers below.
        var stringBuilder = new System.Text.StringBuilder("TransferSessionInformation");
        stringBuilder.Append(" { ");
        // A space goes before the closing brace only when members were printed, as in generated
        // record output.
        if (PrintMembers(stringBuilder))
            stringBuilder.Append(' ');
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Print members
    /// </summary>
    /// <param name="builder"></param>
    /// <returns></returns>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Base members come first, and the separator is added only when the base printed
        // something, so no leading comma appears.
        if (base.PrintMembers(builder))
            builder.Append(", ");
        builder.Append("ID = ");
        builder.Append(ID);
        builder.Append(", Type = ");
        // Value-typed members call ToString explicitly; reference members are appended as objects,
        // so a null one prints as nothing.
        builder.Append(Type.ToString());
        builder.Append(", StorageDescriptor = ");
        builder.Append(StorageDescriptor);
        builder.Append(", Status = ");
        builder.Append(Status.ToString());
        builder.Append(", SelectionSets = ");
        builder.Append(SelectionSets);
        builder.Append(", Target = ");
        builder.Append(Target);
        builder.Append(", IsBackup = ");
        builder.Append(IsBackup.ToString());
        builder.Append(", IsRestore = ");
        builder.Append(IsRestore.ToString());
        builder.Append(", KernelType = ");
        builder.Append(KernelType.ToString());
        builder.Append(", AnalyzedEntries = ");
        // Arrays print their type name, not their elements.
        builder.Append(AnalyzedEntries);
        builder.Append(", ProcessedEntries = ");
        builder.Append(ProcessedEntries);
        builder.Append(", Start = ");
        builder.Append(Start.ToString());
        builder.Append(", StorageAnalyzedEntriesCount = ");
        builder.Append(StorageAnalyzedEntriesCount.ToString());
        builder.Append(", BackgroundAnalysis = ");
        builder.Append(BackgroundAnalysis.ToString());
        builder.Append(", GeneralWarningsCount = ");
        builder.Append(GeneralWarningsCount.ToString());
        builder.Append(", GeneralErrorsCount = ");
        builder.Append(GeneralErrorsCount.ToString());
        builder.Append(", ProcessEntriesCountForecast = ");
        builder.Append(ProcessEntriesCountForecast.ToString());
        builder.Append(", ProcessSizeForecast = ");
        builder.Append(ProcessSizeForecast.ToString());
        builder.Append(", IsForecastEnded = ");
        builder.Append(IsForecastEnded.ToString());
        builder.Append(", NetworkOperations = ");
        builder.Append(NetworkOperations.ToString());
        builder.Append(", NetworkRetries = ");
        builder.Append(NetworkRetries.ToString());
        builder.Append(", NonOKEntryEvents = ");
        // Both dictionary views are printed; SerializableNonOKEntryEvents builds a fresh
        // dictionary on every call.
        builder.Append(NonOKEntryEvents);
        builder.Append(", SerializableNonOKEntryEvents = ");
        builder.Append(SerializableNonOKEntryEvents);
        // Always true because this type always prints its own members, which tells the caller to
        // add its trailing space.
        return true;
    }
}
