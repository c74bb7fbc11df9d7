/*
 * Declares shared, statically initialized Instance<T> fields, each tying a value class such as
 * AccountNameValue, SizeValue or EntriesValue to a lowercase, mostly hyphenated name string. The
 * type argument fixes which value class goes with a given instance, and several instances share
 * one class, as the size and entry counters do. Nullable checking is disabled for the whole file.
 */
using GalrozaOne.Core.Values;
using GalrozaOne.Dimensional;
using GalrozaOne.Values;

#nullable disable

namespace GalrozaOne.Core;

/// <summary>
/// Value semantics
/// </summary>
public static class ValueInstance
{
    /// <summary>
    /// Alone among these names, this one begins with a dot; its value class is AccountNameValue,
    /// whose string form is the account's qualified name.
    /// </summary>
    public static readonly Instance<AccountNameValue> Account = new(".account");
    /// <summary>
    /// Each name string is written out by hand and not derived from the field name, so renaming a
    /// field leaves the name that its instance is built with unchanged.
    /// </summary>
    public static readonly Instance<HostValue> PrilanixServer = new("server");
    public static readonly Instance<HostValue> ReverseProxyHost = new("reverse-proxy");
    public static readonly Instance<RawValue> ClientName = new("client-name");
    public static readonly Instance<VersionValue> ClientVersion = new("client-version");
    public static readonly Instance<OSValue> ClientOS = new("client-os");
    public static readonly Instance<HostValue> ClientHost = new("client-host");
    public static readonly Instance<RawValue> ClientComputerUid = new("client-host-uid");
    public static readonly Instance<IPAddressValue> ClientAddress = new("client-address");
    public static readonly Instance<EntriesValue> AnalyzedEntries = new("analyzed-entries");
    public static readonly Instance<EntriesValue> ProcessedEntries = new("processed-entries");
    public static readonly Instance<EntriesValue> NotProcessedEntries = new("not-processed-entries");
    public static readonly Instance<EntriesValue> WarningProcessedEntries = new("warning-processed-entries");
    public static readonly Instance<EntriesValue> ErroneousProcessedEntries = new("erroneous-processed-entries");
    public static readonly Instance<EntriesValue> ArchivedEntries = new("archived-entries");
    public static readonly Instance<EntriesValue> NotArchivedEntries = new("not-archived-entries");
    public static readonly Instance<EntriesValue> PurgedVersions = new("purged-versions");
    public static readonly Instance<SizeValue> AnalyzedSize = new("analyzed-size");
    public static readonly Instance<SizeValue> ProcessedSize = new("processed-size");
    public static readonly Instance<SizeValue> TransferredSize = new("transferred-size");
    /// <summary>
    /// StorageValue writes its descriptor through ToLiteralParameter, while the target on the next
    /// line uses TargetUnitValue, which writes its summary as JSON.
    /// </summary>
    public static readonly Instance<StorageValue> StorageSource = new("storage-source");
    public static readonly Instance<TargetUnitValue> StorageTarget = new("storage-target");
    public static readonly Instance<DateTimeValue> SyncLevel = new("sync-level");
    public static readonly Instance<LongValue> NetworkOperations = new("network-operations");
    public static readonly Instance<LongValue> NetworkRetries = new("network-retries");
    public static readonly Instance<EventsValue> DetailedEvents = new("detailed-events");
    /// <summary>
    /// Here the name strings are shorter than the field names: SessionWarnings is built with
    /// warnings and SessionErrors with errors, so search by the string when tracing either one.
    /// </summary>
    public static readonly Instance<IntValue> SessionWarnings = new("warnings");
    public static readonly Instance<IntValue> SessionErrors = new("errors");
    public static readonly Instance<DateTimeValue> LastUpgrade = new("last-upgrade");
    public static readonly Instance<DateTimeValue> LastUpgradeCheck = new("last-upgrade-check");
    /// <summary>
    /// PendingUpgradesCount is built with pending-upgrades, and the next two fields carry a
    /// fragment part in their names that the field names leave out.
    /// </summary>
    public static readonly Instance<IntValue> PendingUpgradesCount = new("pending-upgrades");
    public static readonly Instance<EntriesValue> MissingData = new("missing-fragment-data");
    public static readonly Instance<EntriesValue> CorruptedData = new("corrupted-fragment-data");
    public static readonly Instance<RawValue> SensuAlias = new("sensu");
    public static readonly Instance<VersionValue> PreviousVersion = new("previous-version");
    public static readonly Instance<SizeValue> TotalSpace = new("total-space");
    public static readonly Instance<SizeValue> AvailableSpace = new("available-space");
}
