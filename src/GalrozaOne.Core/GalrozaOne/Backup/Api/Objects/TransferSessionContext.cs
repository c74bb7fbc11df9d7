using System.Buffers.Binary;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Objects.Configuration;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Information;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;
using GalrozaOne.MetaAssembly.Threading;
using GalrozaOne.Security;
using GalrozaOne.Threading;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Time;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Api.Objects;

/// <summary>Information on the backup (or restore) session</summary>
/// <seealso cref="GalrozaOne.Backup.Api.Objects.TransferSessionContext" />
[DataContract(Name = nameof(TransferSessionContext))]
public record TransferSessionContext : TransferSessionInformation
{
    private object? mutex;
    private TransferSessionStatus status;
    private SelectionSets? selectionSets;
    private TargetUnit? target;
    private ProcessedEntry[]? analyzedEntries;
    private long analyzedEntriesCount;
    private long analyzedSize;
    private long storageAnalyzedEntriesCount;
    private ProcessedEntry[]? processedEntries;
    private long networkOperations;
    private long networkRetries;
    private long erroneousProcessedEntriesCount;
    private long warningProcessedEntriesCount;
    private int generalWarningsCount;
    private int generalErrorsCount;
    private long processEntriesCountForecast;
    private long processSizeForecast;
    private bool isForecastEnded;
    private bool backgroundAnalysis;
    private readonly Dictionary<Event9Transfer, long> processedEntriesCounts = new();
    private readonly Dictionary<Event9Transfer, long> notProcessedEntriesCounts = new();
    private readonly Dictionary<Event9Archive, long> archivedEntriesCounts = new();
    private readonly Dictionary<Event9Archive, long> notArchivedEntriesCounts = new();
    private readonly Dictionary<Event9Transfer, long> processedSizes = new();
    private readonly Dictionary<Event9Transfer, long> transferredSizes = new();
    private readonly Dictionary<(Log9EventID, Log9Level), int> nonOKEntryEvents = new();
    private LogEncryptionKey encryptionKey = new LogEncryptionKey(null, "AES", "CBC", "PKCS7");

    /// <summary>
    /// Initializes a new instance of the <see cref="TransferSessionContext"/> class.
    /// </summary>
    /// <param name="idBase">The identifier base.</param>
    /// <param name="type">The type.</param>
    /// <param name="storageDescriptor">The storage descriptor.</param>
    /// <param name="kernelType">Type of the kernel.</param>
    /// <param name="start">The start.</param>
    public TransferSessionContext(string? idBase, TransferSessionType type, StorageDescriptor9 storageDescriptor, OSKernelType kernelType, DateTimeOffset? start = default)
    {
        // The storage descriptor and kernel type are stored once here and have no setter in this
        // type.
        Type = type;
        StorageDescriptor = storageDescriptor;
        KernelType = kernelType;
        // Without an explicit start, the current time is used, and its date becomes part of the ID
        // below.
        Start = start ?? Time.Now.DateTimeOffset;
        // A missing base gets a random Base32 part prefixed with "0-".
        idBase ??= $"0-{RandomGenerator.GenerateBytes(10).ToBase32String(false)}";
        // A base already holding '@' is used as is; otherwise the start date is appended, e.g.
        // "abc" started on 5 March 2024 gives "abc@2024-03-05".
        ID = idBase.Contains('@') ? idBase : $"{idBase}@{Start.DateTime:yyyy-MM-dd}";
    }

#pragma warning disable CS0618 // Type or member is obsolete
    // ReSharper disable once UnusedMember.Global
    /// <summary>Initializes a new instance of the <see cref="TransferSessionContext"/> class.</summary>
    protected TransferSessionContext()
#pragma warning restore CS0618 // Type or member is obsolete
    {
    }

    // ReSharper disable once SuggestBaseTypeForParameter
    /// <summary>
    /// Initializes a new instance of the <see cref="TransferSessionContext"/> class.
    /// </summary>
    /// <param name="original">The original.</param>
    protected TransferSessionContext(TransferSessionContext original)
    : base(original)
    {
        // The dictionaries and the mutex are shared by reference, not cloned: updates made through
        // the copy or the original change the counts seen by both.
        this.mutex = original.mutex;
        this.status = original.status;
		this.selectionSets = original.selectionSets;
		this.target = original.target;
        this.analyzedEntries = original.analyzedEntries;
        this.analyzedEntriesCount = original.analyzedEntriesCount;
        this.analyzedSize = original.analyzedSize;
        this.storageAnalyzedEntriesCount = original.storageAnalyzedEntriesCount;
        this.processedEntries = original.processedEntries;
        this.processedEntriesCounts = original.processedEntriesCounts;
        this.notProcessedEntriesCounts = original.notProcessedEntriesCounts;
        this.archivedEntriesCounts = original.archivedEntriesCounts;
        this.notArchivedEntriesCounts = original.notArchivedEntriesCounts;
        this.processedSizes = original.processedSizes;
        this.transferredSizes = original.transferredSizes;
		this.networkOperations = original.networkOperations;
        this.networkRetries = original.networkRetries;
        this.nonOKEntryEvents = original.nonOKEntryEvents;
        this.erroneousProcessedEntriesCount = original.erroneousProcessedEntriesCount;
        this.warningProcessedEntriesCount = original.warningProcessedEntriesCount;
        this.generalWarningsCount = original.generalWarningsCount;
        this.generalErrorsCount = original.generalErrorsCount;
        this.processEntriesCountForecast = original.processEntriesCountForecast;
        this.processSizeForecast = original.processSizeForecast;
        this.isForecastEnded = original.isForecastEnded;
        this.backgroundAnalysis = original.backgroundAnalysis;
        this.encryptionKey = original.encryptionKey;
    }

    /// <summary>Gets the type of the type.</summary>
    /// <value>The type of the type.</value>
    protected override Type EqualityContract => typeof(TransferSessionContext);

    /// <summary>
    /// Gets the status of the session.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public override TransferSessionStatus Status { get => status; init => status = value; }

    /// <summary>
    /// Gets the selection sets in effect.
    /// </summary>
    /// <value>
    /// The selection sets.
    /// </value>
    public override SelectionSets? SelectionSets { get => selectionSets; init => selectionSets = value; }

    /// <summary>
    /// Gets the target.
    /// </summary>
    /// <value>
    /// The target.
    /// </value>
    public override TargetUnit? Target { get => target; init => target = value; }

    /// <summary>Gets the analyzed entries.</summary>
    /// <value>The analyzed entries.</value>
    public override ProcessedEntry[]? AnalyzedEntries { get => analyzedEntries; init => analyzedEntries = value; }

    /// <summary>Gets the analyzed entries.</summary>
    /// <value>The analyzed entries.</value>
    public override long? AnalyzedEntriesCountValue { get => analyzedEntriesCount; init => analyzedEntriesCount = value ?? default; }

    /// <summary>Gets the analyzed size.</summary>
    /// <value>The analyzed size.</value>
    public override long? AnalyzedSizeValue { get => analyzedSize; init => analyzedSize = value ?? default; }

    /// <summary>Gets the number of entries lastly returned by storage analysis.</summary>
    public override long StorageAnalyzedEntriesCount { get => storageAnalyzedEntriesCount; init => storageAnalyzedEntriesCount = value; }

    /// <summary>Gets the processed entries.</summary>
    /// <value>The processed entries.</value>
    public override ProcessedEntry[]? ProcessedEntries { get => processedEntries; init => processedEntries = value; }

    /// <summary>Gets the processed entries counts.</summary>
    /// <value>The processed entries counts.</value>
    public override ImmutableDictionary<Event9Transfer, long>? ProcessedEntriesCountsValue
    {
        // Each read produces a snapshot; later additions do not show in an already returned
        // dictionary.
        get => processedEntriesCounts.ToImmutableDictionary();
        // Init replaces the field, which breaks sharing with any copy made before.
        init => processedEntriesCounts = value.ToDictionary();
    }

    /// <summary>Gets the not processed entries counts.</summary>
    /// <value>The processed entries counts.</value>
    public override ImmutableDictionary<Event9Transfer, long>? NotProcessedEntriesCountsValue
    {
        get => notProcessedEntriesCounts.ToImmutableDictionary();
        init => notProcessedEntriesCounts = value.ToDictionary();
    }

    /// <summary>Gets the archived entries counts.</summary>
    /// <value>The processed entries counts.</value>
    public override ImmutableDictionary<Event9Archive, long>? ArchivedEntriesCountsValue
    {
        get => archivedEntriesCounts.ToImmutableDictionary();
        init => archivedEntriesCounts = value.ToDictionary();
    }

    /// <summary>Gets the not archived entries counts.</summary>
    /// <value>The processed entries counts.</value>
    public override ImmutableDictionary<Event9Archive, long>? NotArchivedEntriesCountsValue
    {
        get => notArchivedEntriesCounts.ToImmutableDictionary();
        init => notArchivedEntriesCounts = value.ToDictionary();
    }

    /// <summary>Gets the processed sizes for reading or writing, depending on context.</summary>
    /// <value>The sizes.</value>
    public override ImmutableDictionary<Event9Transfer, long>? ProcessedSizesValue
    {
        get => processedSizes.ToImmutableDictionary();
        init => processedSizes = value.ToDictionary();
    }

    /// <summary>Gets the transferred sizes in the session</summary>
    /// <value>The sizes.</value>
    public override ImmutableDictionary<Event9Transfer, long>? TransferredSizesValue
    {
        get => transferredSizes.ToImmutableDictionary();
        init => transferredSizes = value.ToDictionary();
    }

    /// <summary>Gets the network operations count.</summary>
    /// <value>The network operations count.</value>
    public override long? NetworkOperations { get => networkOperations; init => networkOperations = value ?? default; }

    /// <summary>Gets the network retries count.</summary>
    /// <value>The network operations count.</value>
    public override long? NetworkRetries { get => networkRetries; init => networkRetries = value ?? default; }

    /// <summary>
    /// Gets the non-OK entry events.
    /// </summary>
    /// <value>
    /// The non-OK entry events.
    /// </value>
    public override ImmutableDictionary<(Log9EventID, Log9Level), int>? NonOKEntryEvents
    {
        get => nonOKEntryEvents.ToImmutableDictionary();
        init => nonOKEntryEvents = value.ToDictionary();
    }

    /// <summary>
    /// Gets the erroneous processed entries count.
    /// </summary>
    /// <value>
    /// The erroneous processed entries count.
    /// </value>
    public override long? ErroneousProcessedEntriesCountValue
    {
        get => erroneousProcessedEntriesCount;
        init => erroneousProcessedEntriesCount = value ?? default;
    }

    /// <summary>
    /// Gets the warning processed entries count.
    /// </summary>
    /// <value>
    /// The warning processed entries count.
    /// </value>
    public override long? WarningProcessedEntriesCountValue
    {
        get => warningProcessedEntriesCount;
        init => warningProcessedEntriesCount = value ?? default;
    }

    /// <summary>
    /// Gets the general warnings count.
    /// </summary>
    /// <value>
    /// The general warnings count.
    /// </value>
    public override int GeneralWarningsCount
    {
        get => generalWarningsCount;
        init => generalWarningsCount = value;
    }

    /// <summary>
    /// Gets the general errors count.
    /// </summary>
    /// <value>
    /// The general errors count.
    /// </value>
    public override int GeneralErrorsCount
    {
        get => generalErrorsCount;
        init => generalErrorsCount = value;
    }

    /// <summary>
    /// Gets the process entries count forecast.
    /// </summary>
    /// <value>
    /// The process entries count forecast.
    /// </value>
    public override long ProcessEntriesCountForecast
    {
        get => processEntriesCountForecast;
        init => processEntriesCountForecast = value;
    }

    /// <summary>
    /// Gets the process size forecast.
    /// </summary>
    /// <value>
    /// The process size forecast.
    /// </value>
    public override long ProcessSizeForecast
    {
        get => processSizeForecast;
        init => processSizeForecast = value;
    }

    /// <summary>
    /// Gets a value indicating whether [forecast ended].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [forecast ended]; otherwise, <c>false</c>.
    /// </value>
    public override bool IsForecastEnded { get => isForecastEnded; init => isForecastEnded = value; }

    /// <summary>Gets a value indicating whether backup is being done in background.</summary>
    /// <value>
    ///   <c>true</c> if background analysis; otherwise, <c>false</c>.
    /// </value>
    public override bool BackgroundAnalysis { get => backgroundAnalysis; init => backgroundAnalysis = value; }

    /// <summary>
    /// Gets or sets the encryption key.
    /// </summary>
    /// <value>
    /// The encryption key.
    /// </value>
    public LogEncryptionKey EncryptionKey
    {
        get => encryptionKey;
        set => encryptionKey = value;
    }

    #region Update

    /// <summary>
    /// Sets the status.
    /// </summary>
    /// <param name="status">The status.</param>
    public void SetStatus(TransferSessionStatus status) =>
        this.status = status;

    /// <summary>
    /// Sets the background analysis state.
    /// </summary>
    /// <param name="backgroundAnalysis">if set to <c>true</c> [background analysis].</param>
    public void SetBackgroundAnalysis(bool backgroundAnalysis) =>
        this.backgroundAnalysis = backgroundAnalysis;

    /// <summary>
    /// Enables the forecast.
    /// </summary>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    public void EnableForecast(bool enabled) =>
        isForecastEnded = !enabled;

    /// <summary>
    /// Adds a forecast entry.
    /// </summary>
    /// <param name="processSize">Expected size of the process.</param>
    public void AddForecastEntry(long processSize)
    {
        // The lock keeps the count and the size forecast in step, so a reader never sees one
        // incremented without the other.
        using var _ = GetLocker();
        // Adding an entry reopens the forecast even if it was ended earlier.
        isForecastEnded = false;
        processEntriesCountForecast++;
        processSizeForecast += processSize;
    }

    /// <summary>
    /// Adds an analyzed entry.
    /// </summary>
    /// <param name="entrySize">Size of the entry.</param>
    public void AddAnalyzedEntry(long entrySize)
    {
        // Count and size are updated together under the lock so their ratio stays consistent for
        // readers.
        using var _ = GetLocker();
        analyzedEntriesCount++;
        analyzedSize += entrySize;
    }

    /// <summary>
    /// Sets the selection sets.
    /// </summary>
    /// <param name="selectionSets">The selection sets.</param>
    public void SetSelectionSets(SelectionSets selectionSets) =>
        this.selectionSets = selectionSets;

    /// <summary>
    /// Sets the target.
    /// </summary>
    /// <param name="target">The target.</param>
    public void SetTarget(TargetUnit target) =>
        this.target = target;

    /// <summary>
    /// Increments the non-OK entry events.
    /// </summary>
    /// <param name="eventId">The event identifier.</param>
    /// <param name="level">The level.</param>
    void IncrementNonOKEntryEvents(Log9EventID? eventId, Log9Level level)
    {
        // Events without an identifier cannot form a key, so they are left out of the breakdown
        // while still counted by Record.
        if (eventId == null)
            return;
        using var _ = GetLocker();
        nonOKEntryEvents[(eventId, level)] = nonOKEntryEvents.TryGetOrDefault((eventId, level)) + 1;
    }

    /// <summary>
    /// Records the specified issue.
    /// </summary>
    /// <param name="logEntry">The log entry.</param>
    public void Record(Log9Entry logEntry)
    {
        if (logEntry == null)
            return;
        // An entry counts as tied to a file entry when it carries a PathValue, or a
        // ProtectedPathValue with the Details kind (the transfer entries' kind); such entries go to
        // the per-entry counters, all others to the general counters.
        var isIOEvent = (logEntry.Kind == Log9Kind.Details &&
                         logEntry.Event is ValueLog9EventDescriptor<ProtectedPathValue>)
                        || logEntry.Event is ValueLog9EventDescriptor<PathValue>;
        // Levels other than Warning, Error and Critical change no counter here but are still
        // written below.
        switch (logEntry.Level)
        {
            case Log9Level.Warning:
                if (isIOEvent)
                    Interlocked.Increment(ref warningProcessedEntriesCount);
                else
                    Interlocked.Increment(ref generalWarningsCount);
                break;
            case Log9Level.Error:
            case Log9Level.Critical:
                // Critical is counted with errors, so ErroneousProcessedEntriesCount and
                // GeneralErrorsCount include critical events.
                if (isIOEvent)
                    Interlocked.Increment(ref erroneousProcessedEntriesCount);
                else
                    Interlocked.Increment(ref generalErrorsCount);
                break;
        }
        // Only per-entry events at Warning level or above feed the non-OK breakdown, keyed by
        // event and level, so the same event at Warning and at Error is counted separately.
        if (logEntry.Level >= Log9Level.Warning && isIOEvent)
            IncrementNonOKEntryEvents(logEntry.Event, logEntry.Level);
        // The entry is written after counting, so a reader of the counters may see an issue before
        // its log line exists.
        logEntry.Write();
    }

    /// <summary>
    /// Processes the storages analyzed entries count.
    /// </summary>
    /// <param name="count">The count.</param>
    public void AddStorageAnalyzedEntriesCount(long count = 1) =>
        Interlocked.Add(ref storageAnalyzedEntriesCount, count);

    /// <summary>
    /// Sets the analyzed entries.
    /// </summary>
    /// <param name="analyzedEntries">The analyzed entries.</param>
    public void SetAnalyzedEntries(params ProcessedEntry[]? analyzedEntries) =>
        this.analyzedEntries = analyzedEntries;

    /// <summary>
    /// Marks the specified entry path as being processed by the current thread, until disposed.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="archiving">if set to <c>true</c> [archiving].</param>
    public IDisposable Processing(EntryPath entryPath, bool archiving)
    {
        // The returned handle clears the entry for the fiber that disposes it, so it must be
        // disposed on the same fiber that created it, or the wrong slot is removed.
        SetProcessedEntry(entryPath, archiving);
        return GalrozaOne.Utility.Disposable.Create(() => SetProcessedEntry(null, false));
    }

    /// <summary>
    /// Increments the not processed entries counts.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <param name="i">The i.</param>
    public void AddNotProcessedEntriesCount(Event9Transfer reason, int i)
    {
        using var _ = GetLocker();
        // The lock is taken even around InterlockedAdd because Dictionary itself is not safe for
        // concurrent inserts of new keys.
        notProcessedEntriesCounts.InterlockedAdd(reason, i);
    }

    /// <summary>
    /// Increments the processed entries counts.
    /// </summary>
    /// <param name="reason">The reason.</param>
    public void AddProcessedEntriesCounts(Event9Transfer reason, int i)
    {
        using var _ = GetLocker();
        processedEntriesCounts.InterlockedAdd(reason, i);
    }

    /// <summary>
    /// Increments the processed sizes.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <param name="l">The length to add.</param>
    public void AddProcessedTotalSizes(Event9Transfer reason, long l)
    {
        using var _ = GetLocker();
        processedSizes.InterlockedAdd(reason, l);
    }

    /// <summary>
    /// Increments the transferred sizes.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <param name="l">The length to add.</param>
    public void AddTransferredTotalSizes(Event9Transfer reason, long l)
    {
        using var _ = GetLocker();
        transferredSizes.InterlockedAdd(reason, l);
    }

    /// <summary>
    /// Increments the not archived entries counts.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <param name="i">The i.</param>
    public void AddNotArchivedEntriesCounts(Event9Archive reason, int i)
    {
        using var _ = GetLocker();
        notArchivedEntriesCounts.InterlockedAdd(reason, i);
    }

    /// <summary>
    /// Increments the archived entries counts.
    /// </summary>
    /// <param name="reason">The reason.</param>
    /// <param name="i">The i.</param>
    public void AddArchivedEntriesCounts(Event9Archive reason, int i)
    {
        using var _ = GetLocker();
        archivedEntriesCounts.InterlockedAdd(reason, i);
    }

    /// <summary>
    /// Sets the network counters.
    /// </summary>
    /// <param name="networkOperations">The network operations.</param>
    /// <param name="networkRetries">The network retries.</param>
    public void SetNetwork(long networkOperations, long networkRetries) =>
        (this.networkOperations, this.networkRetries) = (networkOperations, networkRetries);

    #endregion

    /// <summary>
    /// Gets the mutex.
    /// </summary>
    /// <returns></returns>
    private IDisposable GetLocker()
    {
        // The mutex is created on first use because the parameterless constructor leaves it null;
        // the copy constructor shares the same mutex, so a copy and its source lock together.
        mutex ??= new object();
        return MonitorLock.Enter(mutex);
    }

    /// <summary>
    /// Sets the processed entry.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="archiving">The archiving.</param>
    private void SetProcessedEntry(EntryPath? entryPath, bool archiving)
    {
        using var _ = GetLocker();
        // The array is rebuilt on every change instead of mutated, so a reader holding the
        // previous ProcessedEntries array never sees it altered; keying by ThreadID keeps at most
        // one entry per fiber.
        var currentProcessedEntries = processedEntries?.ToDictionary(pe => pe.ThreadID) ?? new Dictionary<int, ProcessedEntry>();
        // Slots are keyed by Fiber.Current's ID, so two fibers on one OS thread each get their own
        // entry.
        var thread = Fiber.Current;
        if (entryPath == null)
            currentProcessedEntries.Remove(thread.ID);
        else
            currentProcessedEntries[thread.ID] = new ProcessedEntry(entryPath, thread.ID, archiving);
        // An empty set is stored as null rather than an empty array, so "no fiber is processing
        // anything" always reads as null.
        if (currentProcessedEntries.Count > 0)
            processedEntries = currentProcessedEntries.Values.ToArray();
        else
            processedEntries = null;
    }
}
