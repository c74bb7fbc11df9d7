/*
 * Holds one transfer session's counters and sizes as raw long values and per-category
 * dictionaries, with typed views (EntriesValue, SizeValue) and totals that are worked out each
 * time they are read. An instance is built in one of three ways: from explicit arguments, from the
 * values of a Log9Entry, or by counting the detail entries of a continuous session. ToLog9Entry
 * writes the values back onto an entry under the same ValueInstance keys that Create(Log9Entry)
 * reads. For data-contract serialization, each dictionary goes through an array-typed surrogate
 * property. The + operator merges two sessions and treats a null counter as unmeasured rather than
 * as zero.
 */
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Core.Log;
using GalrozaOne.Dimensional;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.Core.Objects;

/// <summary>
/// Only members marked DataMember take part in data-contract serialization. The dictionaries travel
/// as the Serializable* arrays, and NonOKEventsCounts has no DataMember, so it is not serialized.
/// </summary>
[DataContract(Name = "TransferSessionMetrics")]
public record TransferSessionMetrics
{
	/// <summary>
	/// The object initializers in Create and operator + run after this constructor, so these empty
	/// defaults survive only where an initializer leaves the member unset. Every other dictionary
	/// starts out null.
	/// </summary>
	public TransferSessionMetrics()
	{
		ProcessedEntriesCountsValue = ImmutableDictionary<Event9Transfer, long>.Empty;
		ArchivedEntriesCountsValue = ImmutableDictionary<Event9Archive, long>.Empty;
		// This must stay non-null, because operator + and ToLog9ValuesDictionary read it without a
		// null check.
		NonOKEventsCounts = ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int>.Empty;
	}

	#region Our metrics

	/// <summary>
	/// The data member takes the name of the typed property, so the wire name has no Value suffix.
	/// With EmitDefaultValue false, a null count is left out of the output.
	/// </summary>
	[DataMember(Name = nameof(AnalyzedEntriesCount), EmitDefaultValue = false)]
	public virtual long? AnalyzedEntriesCountValue { get; init; }

	/// <summary>
	/// The typed view comes from EntriesValue's conversion of the nullable raw count.
	/// </summary>
	public EntriesValue? AnalyzedEntriesCount => AnalyzedEntriesCountValue;

	/// <summary>
	/// Holds per-category counts keyed by Event9Transfer. Null means the category set was not
	/// measured, while an empty dictionary gives a total of 0.
	/// </summary>
	public virtual ImmutableDictionary<Event9Transfer, long>? ProcessedEntriesCountsValue { get; init; }

	/// <summary>
	/// The getter flattens the dictionary into an array for serialization, and the init accessor
	/// rebuilds it. A null array gives a null dictionary.
	/// </summary>
	[DataMember(Name = nameof(ProcessedEntriesCount), EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Transfer, long>[]? SerializableProcessedEntriesCountsValue
	{
		get => ProcessedEntriesCountsValue?.ToSerializableArray();
		init => ProcessedEntriesCountsValue = value?.ToImmutableDictionary();
	}

	/// <summary>
	/// Builds a new dictionary on every read, so callers that need it repeatedly should keep the
	/// result.
	/// </summary>
	public ImmutableDictionary<Event9Transfer, EntriesValue>? ProcessedEntriesCounts => ProcessedEntriesCountsValue?.ToImmutableDictionary(a => a.Key, a => new EntriesValue(a.Value));

	/// <summary>
	/// The total is the sum over all categories, for example {A: 3, B: 4} gives 7. It is null only
	/// when the dictionary is null. Enumerable.Sum on long values is checked, so it throws
	/// OverflowException rather than wrapping.
	/// </summary>
	public long? ProcessedEntriesCountValue => ProcessedEntriesCountsValue?.Values.Sum();

	public EntriesValue? ProcessedEntriesCount => ProcessedEntriesCountValue;

	/// <summary>
	/// The constructor leaves this null. The argument-based Create replaces a missing argument with
	/// an empty dictionary, but Create(Log9Entry) leaves it null when the entry lacks the value.
	/// </summary>
	public virtual ImmutableDictionary<Event9Transfer, long>? NotProcessedEntriesCountsValue { get; init; }

	[DataMember(Name = nameof(NotProcessedEntriesCount), EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Transfer, long>[]? SerializableNotProcessedEntriesCountsValue
	{
		get => NotProcessedEntriesCountsValue?.ToSerializableArray();
		init => NotProcessedEntriesCountsValue = value?.ToImmutableDictionary();
	}

	public ImmutableDictionary<Event9Transfer, EntriesValue>? NotProcessedEntriesCounts => NotProcessedEntriesCountsValue?.ToImmutableDictionary(a => a.Key, a => (EntriesValue)a.Value);

	public long? NotProcessedEntriesCountValue => NotProcessedEntriesCountsValue?.Values.Sum();

	public EntriesValue? NotProcessedEntriesCount => NotProcessedEntriesCountValue;

	/// <summary>
	/// A string literal fixes the wire name here, so renaming the property does not change the
	/// serialized name.
	/// </summary>
	[DataMember(Name = "WarningEntriesCount", EmitDefaultValue = false)]
	public virtual long? WarningProcessedEntriesCountValue { get; init; }

	public EntriesValue? WarningProcessedEntriesCount => WarningProcessedEntriesCountValue;

	/// <summary>
	/// The serialized name is the literal "ErroneousEntriesCount", which does not follow the
	/// property name.
	/// </summary>
	[DataMember(Name = "ErroneousEntriesCount", EmitDefaultValue = false)]
	public virtual long? ErroneousProcessedEntriesCountValue { get; init; }

	public EntriesValue? ErroneousProcessedEntriesCount => ErroneousProcessedEntriesCountValue;

	/// <summary>
	/// Holds per-category archive counts keyed by Event9Archive. It has the same null and empty
	/// rules as the processed counts.
	/// </summary>
	public virtual ImmutableDictionary<Event9Archive, long>? ArchivedEntriesCountsValue { get; init; }

	[DataMember(Name = nameof(ArchivedEntriesCount), EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Archive, long>[]? SerializableArchivedEntriesCountsValue
	{
		get => ArchivedEntriesCountsValue?.ToSerializableArray();
		init => ArchivedEntriesCountsValue = value?.ToImmutableDictionary();
	}

	public ImmutableDictionary<Event9Archive, EntriesValue>? ArchivedEntriesCounts => ArchivedEntriesCountsValue?.ToImmutableDictionary(a => a.Key, a => (EntriesValue)a.Value);

	public long? ArchivedEntriesCountValue => ArchivedEntriesCountsValue?.Values.Sum();

	public EntriesValue? ArchivedEntriesCount => ArchivedEntriesCountValue;

	public virtual ImmutableDictionary<Event9Archive, long>? NotArchivedEntriesCountsValue { get; init; }

	[DataMember(Name = nameof(NotArchivedEntriesCount), EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Archive, long>[]? SerializableNotArchivedEntriesCountsValue
	{
		get => NotArchivedEntriesCountsValue?.ToSerializableArray();
		init => NotArchivedEntriesCountsValue = value?.ToImmutableDictionary();
	}

	public ImmutableDictionary<Event9Archive, EntriesValue>? NotArchivedEntriesCounts => NotArchivedEntriesCountsValue?.ToImmutableDictionary(a => a.Key, a => (EntriesValue)a.Value);

	public long? NotArchivedEntriesCountValue => NotArchivedEntriesCountsValue?.Values.Sum();

	public EntriesValue? NotArchivedEntriesCount => NotArchivedEntriesCountValue;

	/// <summary>
	/// The wire name is the literal "AnalyzedTotalSize".
	/// </summary>
	[DataMember(Name = "AnalyzedTotalSize", EmitDefaultValue = false)]
	public virtual long? AnalyzedSizeValue { get; init; }

	/// <summary>
	/// The pattern match keeps a null size null and explicitly converts any present value to
	/// SizeValue.
	/// </summary>
	public SizeValue? AnalyzedSize => AnalyzedSizeValue is { } size ? (SizeValue)size : null;

	public virtual ImmutableDictionary<Event9Transfer, long>? ProcessedSizesValue { get; init; }

	/// <summary>
	/// The wire name says "Total", but the member carries the per-category array, not the sum.
	/// </summary>
	[DataMember(Name = "ProcessedTotalSize", EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Transfer, long>[]? SerializableProcessedSizesValue
	{
		get => ProcessedSizesValue?.ToSerializableArray();
		init => ProcessedSizesValue = value?.ToImmutableDictionary();
	}

	public ImmutableDictionary<Event9Transfer, SizeValue>? ProcessedSizes => ProcessedSizesValue?.ToImmutableDictionary(a => a.Key, a => (SizeValue)a.Value);

	public long? ProcessedSizeValue => ProcessedSizesValue?.Values.Sum();

	public SizeValue? ProcessedSize => ProcessedSizeValue is { } size ? (SizeValue)size : null;

	public virtual ImmutableDictionary<Event9Transfer, long>? TransferredSizesValue { get; init; }

	/// <summary>
	/// Like the processed sizes, this is serialized per category under a "Total" wire name.
	/// </summary>
	[DataMember(Name = "TransferredTotalSize", EmitDefaultValue = false)]
	public SerializableKeyValuePair<Event9Transfer, long>[]? SerializableTransferredSizesValue
	{
		get => TransferredSizesValue?.ToSerializableArray();
		init => TransferredSizesValue = value?.ToImmutableDictionary();
	}

	public ImmutableDictionary<Event9Transfer, SizeValue>? TransferredSizes => TransferredSizesValue?.ToImmutableDictionary(a => a.Key, a => (SizeValue)a.Value);

	public long? TransferredSizeValue => TransferredSizesValue?.Values.Sum();

	public SizeValue? TransferredSize => TransferredSizeValue is { } size ? (SizeValue)size : null;

	/// <summary>
	/// The network counters have no typed view. ToLog9ValuesDictionary wraps them as LongValue.
	/// </summary>
	[DataMember(Name = nameof(NetworkOperationsCount), EmitDefaultValue = false)]
	public long? NetworkOperationsCount { get; init; }

	[DataMember(Name = nameof(NetworkRetriesCount), EmitDefaultValue = false)]
	public long? NetworkRetriesCount { get; init; }

	/// <summary>
	/// Counts non-OK log events per (event id, level) pair. FromContinuousSessionEntries fills it
	/// from detail entries, and operator + merges it by key.
	/// </summary>
	public ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int> NonOKEventsCounts { get; init; }

	/// <summary>
	/// The wire name is the singular "SessionWarningCount", while the property name is plural.
	/// Because this is an int with EmitDefaultValue false, a zero is left out.
	/// </summary>
	[DataMember(Name = "SessionWarningCount", EmitDefaultValue = false)]
	public int SessionWarningsCount { get; init; }

	[DataMember(Name = nameof(SessionErrorsCount), EmitDefaultValue = false)]
	public int SessionErrorsCount { get; init; }

	#endregion

	#region Static

	/// <summary>
	/// Creates a metrics entry.
	/// </summary>
	public static TransferSessionMetrics Create(
		long? analyzedEntriesCount,
		IReadOnlyDictionary<Event9Transfer, long> processedEntries,
		long? warningProcessedEntriesCount,
		long? erroneousProcessedEntriesCount,
		IReadOnlyDictionary<Event9Archive, long> archivedEntries,
		long? analyzedSize,
		IReadOnlyDictionary<Event9Transfer, long> processedSize,
		IReadOnlyDictionary<Event9Transfer, long> transferredSize,
		int sessionWarningsCount,
		int sessionErrorsCount,
		long? networkOperationsCount = null, long? networkRetriesCount = null,
		IReadOnlyDictionary<(Log9EventID EventID, Log9Level Level), int>? nonOKEvents = null,
		IReadOnlyDictionary<Event9Transfer, long>? notProcessedEntries = null,
		IReadOnlyDictionary<Event9Archive, long>? notArchivedEntries = null)
	{
		// The first four dictionary arguments are copied with ?., so passing null gives a null
		// dictionary, meaning unmeasured, and overrides the constructor's empty default. The three
		// optional dictionaries fall back to empty instead, so their totals read 0 rather than
		// null.
		return new()
		{
			AnalyzedEntriesCountValue = analyzedEntriesCount,
			ProcessedEntriesCountsValue = processedEntries?.ToImmutableDictionary(),
			WarningProcessedEntriesCountValue = warningProcessedEntriesCount,
			ErroneousProcessedEntriesCountValue = erroneousProcessedEntriesCount,
			ArchivedEntriesCountsValue = archivedEntries?.ToImmutableDictionary(),
			AnalyzedSizeValue = analyzedSize,
			ProcessedSizesValue = processedSize?.ToImmutableDictionary(),
			TransferredSizesValue = transferredSize?.ToImmutableDictionary(),
			SessionWarningsCount = sessionWarningsCount,
			SessionErrorsCount = sessionErrorsCount,
			NetworkOperationsCount = networkOperationsCount,
			NetworkRetriesCount = networkRetriesCount,
			NonOKEventsCounts = nonOKEvents?.ToImmutableDictionary() ?? ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int>.Empty,
			NotProcessedEntriesCountsValue = notProcessedEntries?.ToImmutableDictionary() ?? ImmutableDictionary<Event9Transfer, long>.Empty,
			NotArchivedEntriesCountsValue = notArchivedEntries?.ToImmutableDictionary() ?? ImmutableDictionary<Event9Archive, long>.Empty,
		};
	}

	/// <summary>
	/// Reads each counter from the entry through its ValueInstance, and a missing value stays null.
	/// Sub-value dictionaries are unwrapped to raw longs with a.Value.Value. Session warnings and
	/// errors default to 0, and the detailed events default to empty. Unlike the argument-based
	/// Create, missing not-processed or not-archived counts stay null here.
	/// </summary>
	public static TransferSessionMetrics Create(Log9Entry metricsEntry)
	{
		return new()
		{
			AnalyzedEntriesCountValue = ValueInstance.AnalyzedEntries.TryGet(metricsEntry)?.Value,
			ProcessedEntriesCountsValue = ValueInstance.ProcessedEntries.TryGetSubValues<Event9Transfer>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			WarningProcessedEntriesCountValue = ValueInstance.WarningProcessedEntries.TryGet(metricsEntry)?.Value,
			ErroneousProcessedEntriesCountValue = ValueInstance.ErroneousProcessedEntries.TryGet(metricsEntry)?.Value,
			ArchivedEntriesCountsValue = ValueInstance.ArchivedEntries.TryGetSubValues<Event9Archive>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			NotProcessedEntriesCountsValue = ValueInstance.NotProcessedEntries.TryGetSubValues<Event9Transfer>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			NotArchivedEntriesCountsValue = ValueInstance.NotArchivedEntries.TryGetSubValues<Event9Archive>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			AnalyzedSizeValue = ValueInstance.AnalyzedSize.TryGet(metricsEntry)?.Value,
			ProcessedSizesValue = ValueInstance.ProcessedSize.TryGetSubValues<Event9Transfer>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			TransferredSizesValue = ValueInstance.TransferredSize.TryGetSubValues<Event9Transfer>(metricsEntry)?.ToImmutableDictionary(a => a.Key, a => a.Value.Value),
			SessionWarningsCount = ValueInstance.SessionWarnings.TryGet(metricsEntry)?.Value ?? default,
			SessionErrorsCount = ValueInstance.SessionErrors.TryGet(metricsEntry)?.Value ?? default,
			NetworkOperationsCount = ValueInstance.NetworkOperations.TryGet(metricsEntry)?.Value,
			NetworkRetriesCount = ValueInstance.NetworkRetries.TryGet(metricsEntry)?.Value,
			NonOKEventsCounts = ValueInstance.DetailedEvents.TryGet(metricsEntry)?.Value ?? ImmutableDictionary<(Log9EventID EventID, Log9Level Level), int>.Empty,
		};
	}

	public static TransferSessionMetrics? TryCreate(Log9Entry? metricsEntry)
	{
		return metricsEntry != null ? Create(metricsEntry) : null;
	}

	/// <summary>
	/// Gives the same result as TryCreate: null for a null entry, otherwise Create(Log9Entry).
	/// </summary>
	public static TransferSessionMetrics? FromLog9Entry(Log9Entry? log9Entry)
	{
		return log9Entry != null ? Create(log9Entry) : null;
	}

	/// <summary>
	/// Creates a metric entry based on a session. This is useful to create a summary entry from a continuous session.
	/// </summary>
	/// <param name="detailsEntries">The details entries of the session.</param>
	public static TransferSessionMetrics? FromContinuousSessionEntries(
		IReadOnlyCollection<Log9Entry> detailsEntries)
	{
		// Each TransferEntry event counts as one analyzed entry. Every other figure below is a
		// fresh pass over detailsEntries, so the work grows with entries times enum values.
		var transferEntries = detailsEntries.OfType(CoreEvent9.TransferEntry).Count();
		// Every Event9Transfer value gets a key, even when none of its processed-transferred
		// sub-events occur. A transfer kind with no entries is therefore recorded as 0, not left
		// absent.
		var processedEntry = EnumUtility.EnumerateValues<Event9Transfer>().ToImmutableDictionary(a => a, a => (long)detailsEntries.OfType(CoreEvent9.TransferEntryProcessedTransferred.RawSubEvent(a)).Count());
		// Warnings and errors are counted by exact level equality, whereas nonOKEvents below takes
		// every level at or above Warning.
		var warningCount = detailsEntries.Count(a => a.Level == Log9Level.Warning);
		var errorCount = detailsEntries.Count(a => a.Level == Log9Level.Error);
		var archivedEntry = EnumUtility.EnumerateValues<Event9Archive>().ToDictionary(a => a, a => (long)detailsEntries.OfType(CoreEvent9.TransferEntryProcessedArchived.RawSubEvent(a)).Count());
		// Entries without an AnalyzedSize value are skipped. With no TransferEntry entries the sum
		// is 0, so this size is never null.
		var analyzedSize = detailsEntries.OfType(CoreEvent9.TransferEntry).Select(ValueInstance.AnalyzedSize).Where(a => a is not null).Sum(a => a!.Value);
		// The sizes are summed per transfer kind over that kind's sub-events, skipping entries
		// that lack the value. For example, sizes 100 and 50 under one kind give 150.
		var processedSize = EnumUtility.EnumerateValues<Event9Transfer>().ToDictionary(a => a, a => detailsEntries.OfType(CoreEvent9.TransferEntryProcessedTransferred.RawSubEvent(a)).Select(ValueInstance.ProcessedSize).Where(s => s is not null).Sum(s => s!.Value));
		var transferredSize = EnumUtility.EnumerateValues<Event9Transfer>().ToDictionary(a => a, a => detailsEntries.OfType(CoreEvent9.TransferEntryProcessedTransferred.RawSubEvent(a)).Select(ValueInstance.TransferredSize).Where(s => s is not null).Sum(s => s!.Value));
		// Entries are grouped by level and by event id, where the id is the event of an attached
		// Error value if present and otherwise the entry's own event. For example, two Warning
		// entries of event E and one Error entry carrying an error from F give {(E, Warning): 2,
		// (F, Error): 1}.
		var nonOKEvents = detailsEntries.Where(a => a.Level >= Log9Level.Warning)
			.GroupBy(a => (EventID: (Log9EventID)(GalrozaOne.ValueInstance.Error.TryGet(a)?.Value.Event ?? a.Event), a.Level)).ToDictionary(a => a.Key, a => a.Count());
		// The warning and error counts fill the warning- and erroneous-processed counters, while
		// the session counters are passed as 0. The not-processed and not-archived counts are
		// omitted, so they become empty, and the network counters stay null.
		return Create(transferEntries, processedEntry, warningCount, errorCount, archivedEntry, analyzedSize, processedSize, transferredSize, 0, 0, nonOKEvents: nonOKEvents);
	}

	#endregion

	#region Log9

	/// <summary>
	/// Passes the typed views rather than the raw longs, so each dictionary is handed over as typed
	/// values. The network counters are converted explicitly and passed as null when absent.
	/// </summary>
	private IReadOnlyDictionary<string, AnyValue> ToLog9ValuesDictionary()
	{
		Dictionary<string, AnyValue> values = new();
		ValueInstance.AnalyzedEntries.SafeAdd(values, AnalyzedEntriesCount);
		ValueInstance.ProcessedEntries.SafeAdd(values, ProcessedEntriesCounts);
		ValueInstance.WarningProcessedEntries.SafeAdd(values, WarningProcessedEntriesCount);
		ValueInstance.ErroneousProcessedEntries.SafeAdd(values, ErroneousProcessedEntriesCount);
		ValueInstance.ArchivedEntries.SafeAdd(values, ArchivedEntriesCounts);
		ValueInstance.NotProcessedEntries.SafeAdd(values, NotProcessedEntriesCounts);
		ValueInstance.NotArchivedEntries.SafeAdd(values, NotArchivedEntriesCounts);
		ValueInstance.AnalyzedSize.SafeAdd(values, AnalyzedSize);
		ValueInstance.ProcessedSize.SafeAdd(values, ProcessedSizes);
		ValueInstance.TransferredSize.SafeAdd(values, TransferredSizes);
		ValueInstance.SessionWarnings.SafeAdd(values, SessionWarningsCount);
		ValueInstance.SessionErrors.SafeAdd(values, SessionErrorsCount);
		ValueInstance.NetworkOperations.SafeAdd(values, NetworkOperationsCount.HasValue ? (LongValue)NetworkOperationsCount.Value : null);
		ValueInstance.NetworkRetries.SafeAdd(values, NetworkRetriesCount.HasValue ? (LongValue)NetworkRetriesCount.Value : null);
		ValueInstance.DetailedEvents.SafeAdd(values, NonOKEventsCounts.ToImmutableDictionary());
		return values;
	}

	/// <summary>
	/// Only the values come from this instance; everything else about the result comes from the
	/// given entry through WithValues.
	/// </summary>
	public Log9Entry ToLog9Entry(Log9Entry entry)
	{
		return entry.WithValues(ToLog9ValuesDictionary());
	}

	#endregion

	#region Addition

	/// <summary>
	/// The sum of two sessions' metrics, counter by counter (see <see cref="Add(long?, long?)"/> for unmeasured ones).
	/// </summary>
	public static TransferSessionMetrics operator +(TransferSessionMetrics a, TransferSessionMetrics b)
	{
		// Combines the two sessions counter by counter. The non-OK events take the union of keys,
		// with a missing key counting as 0: {(E, W): 2} + {(E, W): 1, (F, E): 3} gives {(E, W): 3,
		// (F, E): 3}. The session warning and error ints are added directly.
		return new()
		{
			AnalyzedEntriesCountValue = Add(a.AnalyzedEntriesCountValue, b.AnalyzedEntriesCountValue),
			ProcessedEntriesCountsValue = Add(a.ProcessedEntriesCountsValue, b.ProcessedEntriesCountsValue),
			NotProcessedEntriesCountsValue = Add(a.NotProcessedEntriesCountsValue, b.NotProcessedEntriesCountsValue),
			WarningProcessedEntriesCountValue = Add(a.WarningProcessedEntriesCountValue, b.WarningProcessedEntriesCountValue),
			ErroneousProcessedEntriesCountValue = Add(a.ErroneousProcessedEntriesCountValue, b.ErroneousProcessedEntriesCountValue),
			ArchivedEntriesCountsValue = Add(a.ArchivedEntriesCountsValue, b.ArchivedEntriesCountsValue),
			NotArchivedEntriesCountsValue = Add(a.NotArchivedEntriesCountsValue, b.NotArchivedEntriesCountsValue),
			AnalyzedSizeValue = Add(a.AnalyzedSizeValue, b.AnalyzedSizeValue),
			ProcessedSizesValue = Add(a.ProcessedSizesValue, b.ProcessedSizesValue),
			TransferredSizesValue = Add(a.TransferredSizesValue, b.TransferredSizesValue),
			NetworkOperationsCount = Add(a.NetworkOperationsCount, b.NetworkOperationsCount),
			NetworkRetriesCount = Add(a.NetworkRetriesCount, b.NetworkRetriesCount),
			NonOKEventsCounts = a.NonOKEventsCounts.Keys.Union(b.NonOKEventsCounts.Keys)
				.ToImmutableDictionary(key => key, key => a.NonOKEventsCounts.GetValueOrDefault(key) + b.NonOKEventsCounts.GetValueOrDefault(key)),
			SessionWarningsCount = a.SessionWarningsCount + b.SessionWarningsCount,
			SessionErrorsCount = a.SessionErrorsCount + b.SessionErrorsCount,
		};
	}

	/// <summary>
	/// A null counter means unmeasured, not zero, so the other side wins: null + 5 gives 5, null +
	/// null gives null, and 2 + 3 gives 5. The plain lifted + would instead give null whenever
	/// either side is null.
	/// </summary>
	private static long? Add(long? a, long? b)
	{
		if (a == null)
			return b;
		if (b == null)
			return a;
		return a + b;
	}

	/// <summary>
	/// When one side is null, the result is a copy of the other side. Otherwise the keys are
	/// unioned and a key missing on one side counts as 0.
	/// </summary>
	private static ImmutableDictionary<TKey, long> Add<TKey>(IReadOnlyDictionary<TKey, long>? a,
		IReadOnlyDictionary<TKey, long>? b)
		where TKey: notnull
	{
		if (a == null)
			return b.ToImmutableDictionary();
		if (b == null)
			return a.ToImmutableDictionary();
		// For example, {X: 2, Y: 1} + {Y: 4, Z: 5} gives {X: 2, Y: 5, Z: 5}.
		return a.Keys.Union(b.Keys).ToImmutableDictionary(key => key, key => a.GetValueOrDefault(key) + b.GetValueOrDefault(key));
	}

	#endregion
}
