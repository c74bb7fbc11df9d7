/*
 * Turns log entries into a per-account supervision report. The first GetEvents overload fetches
 * the latest entries for the required descriptors, optionally swaps in one group's entries, and
 * loads account spaces. The second overload groups entries by account, builds quota figures, and
 * produces one SupervisionEvents for each key of accountsToKeep. For each account it derives agent
 * status, picks the last backup session, and runs a fixed sequence of local check iterators. It
 * then applies configured priorities to the results. AccountQuotaState is mutable scratch state
 * that the quota loop updates in place through a dictionary lookup.
 */
using System.Collections;
using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Report;
using GalrozaOne.Core.Objects.Supervision;
using GalrozaOne.Core.Utility;
using GalrozaOne.Information;
using GalrozaOne.Log;
using GalrozaOne.Core.Values;
using GalrozaOne.Core.Log;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using System.Collections.Generic;

// ReSharper disable InconsistentNaming

namespace GalrozaOne.Core.Supervision;

/// <summary>
/// Supervision provider
/// </summary>
public partial class SupervisionEngine
{
    /// <summary>
    /// The descriptors whose latest entries are queried; RequiredDescriptors exposes this same
    /// collection.
    /// </summary>
    private readonly IReadOnlyCollection<Log9EventDescriptor> _testedEventDescriptors =
    [
        CoreEvent9.Transfer,
        CoreEvent9.Service,
        CoreEvent9.Quota,
        CoreEvent9.System,
        Event9.FilesystemSnapshotError,
        Event9.FilesystemFileError,
    ];

    public IReadOnlyCollection<Log9EventDescriptor> RequiredDescriptors => _testedEventDescriptors;

    /// <summary>
    /// Result order and length follow accountsToKeep, not the fetched data, so an empty
    /// accountsToKeep yields an empty array even though it disables the account filter on the
    /// fetched entries.
    /// </summary>
    public ImmutableArray<SupervisionEvents> GetEvents(RequestedAccountRelation requestedAccountRelation, AccountName? accountName,
        IReadOnlyDictionary<AccountName, bool> accountsToKeep,
        IDataProvider dataProvider,
        IAdministrationProvider administrationProvider,
        SupervisionParameters supervisionParameters,
        SupervisionConfiguration supervisionConfiguration,
        Log9Group? group = null)
    {
        // True when the relation includes the CentralServer flag; passed straight to GetLatestData
        // as its account-context argument.
        var hasAccountContext = requestedAccountRelation.HasAny(RequestedAccountRelation.CentralServer);
        // The descriptors are reduced with GetCommonAncestors(2) before querying, and each
        // result's entries are flattened into one list. An entry is dropped when its account is
        // not a key of accountsToKeep, unless the dictionary is empty.
        var latestEvents = RequiredDescriptors
            .GetCommonAncestors(2)
            .SelectMany(e => dataProvider.GetLatestData(e, 0, null, accountName, hasAccountContext, false))
            .Where(e => accountsToKeep.Count == 0 || accountsToKeep.Keys.Contains(e.GetAccountName()))
            .List();

        // With a group, entries that belong to some group are discarded and replaced by that
        // group's entries from GetData. Entries with no group stay. The group's entries are not
        // account-filtered here, but GetEventsByAccount filters them later.
        if (group is not null)
        {
            // The out value of GetData is not needed and is discarded.
            var groupLatestEvents = dataProvider.GetData(null, out _, null, null, default(Log9Kind), group, 0, null, accountName, false);
            latestEvents = latestEvents
                .Where(e => e.Group is null)
                .Concat(groupLatestEvents)
                .List();
        }

        // Account spaces supply the allowed quota per account in GetQuotas.
        var accountSpaceByAccount = administrationProvider.GetSpaces(requestedAccountRelation, accountName);
        // The span is copied once by ToArray, and AsImmutableArray wraps that new array without
        // copying again.
        var events = GetEvents(latestEvents,
            accountsToKeep, supervisionParameters, supervisionConfiguration,
            accountSpaceByAccount).AsSpan();

        return ImmutableCollectionsMarshal.AsImmutableArray(events.ToArray());
    }

    /// <summary>
    /// Takes pre-fetched entries, so it can run without the providers. Each accountsToKeep key
    /// produces one result, even with no entries (an empty array is passed). The key's bool becomes
    /// showNeedLogin.
    /// </summary>
    public ImmutableArray<SupervisionEvents> GetEvents(IReadOnlyList<Log9Entry> latestEvents,
        IReadOnlyDictionary<AccountName, bool> accountsToKeep,
        SupervisionParameters supervisionParameters,
        SupervisionConfiguration supervisionConfiguration,
        ImmutableArray<AccountSpace> accountSpaceByAccount)
    {
        // Entries whose account is not among the keys are left out of the grouping.
        var eventsByAccount = GetEventsByAccount(latestEvents, accountsToKeep.Keys.Read());
        // Keyed by account name for the per-account lookup below; an account with no quota row
        // falls back to TryGetOrDefault's default.
        var quotaByAccount = GetQuotas(eventsByAccount, accountSpaceByAccount, accountsToKeep.Keys.Read()).ToDictionary(e => e.AccountName);

        return
            accountsToKeep
                .Select(e => GetEvents(e.Key, e.Value, eventsByAccount.GetValueOrDefault(e.Key) ?? Array.Empty<Log9Entry>(), quotaByAccount.TryGetOrDefault(e.Key),
                    supervisionParameters, supervisionConfiguration))
                .ToArray().ToImmutableArray();
    }

    /// <summary>
    /// Groups the events by account.
    /// </summary>
    /// <param name="latestEvents">The latest events.</param>
    /// <param name="accountsToKeep">The accounts to keep.</param>
    public static Dictionary<AccountName, Log9Entry[]> GetEventsByAccount(IReadOnlyCollection<Log9Entry> latestEvents, IReadOnlyCollection<AccountName> accountsToKeep)
        => latestEvents
            .Select(e => new
            {
                LogEntry = e,
                AccountName = ValueInstance.Account.TryGet(e)?.Value,
            })
            .Where(e => e.AccountName is not null)
            .Where(e => accountsToKeep is null || accountsToKeep.Contains(e.AccountName!))
            .GroupBy(e => e.AccountName!, e => e.LogEntry)
            .ToDictionary(e => e.Key, e => e.ToArray());

    /// <summary>
    /// Creates one state per account that has entries. For the included accounts it records the
    /// allowed space and the latest measured usage, and adds that usage to the TotalUsed of every
    /// ancestor account that is also present. An account listed in accountsToInclude but without
    /// entries is skipped entirely.
    /// </summary>
    private static ImmutableArray<SupervisionQuota> GetQuotas(IReadOnlyDictionary<AccountName, Log9Entry[]> eventsByAccount,
        ImmutableArray<AccountSpace> accountSpaceByAccount, IReadOnlyCollection<AccountName> accountsToInclude)
    {
        // Values are reference-type AccountQuotaState objects. Updates made through a later
        // lookup, including on ancestors, therefore land in the same instances this dictionary
        // returns.
        var quotaByAccount = eventsByAccount.ToImmutableDictionary(e => e.Key, e => new AccountQuotaState());
        // A null accountsToInclude means every account that has entries.
        foreach (var accountName in accountsToInclude ?? eventsByAccount.Keys)
        {
            if (!eventsByAccount.TryGetValue(accountName, out var entries))
                continue;
            // No matching space leaves accountSpace null, so AllowedSpace stays null.
            var accountSpace = accountSpaceByAccount.FirstOrDefault(e => e.Account == accountName);
            var lastEvent = entries.LatestOrDefault(CoreEvent9.QuotaMeasured);
            var quota = quotaByAccount[accountName];
            // The allowed space is recorded before the measurement check, so an account with a
            // space but no QuotaMeasured entry still reports its allowance.
            quota.AllowedSpace = accountSpace?.Allowed?.Value;
            // Without a measurement, neither UsedSpace nor any ancestor total changes.
            if (lastEvent is null)
                continue;
            quota.UsedSpace = lastEvent.Value;
            foreach (var accountNameAncestor in accountName.GetAncestors())
            {
                if (!quotaByAccount.TryGetValue(accountNameAncestor, out var ancestorQuota))
                    continue;
                // Only ancestors with entries of their own exist in the dictionary; usage is never
                // propagated to an ancestor that lacks them.
                ancestorQuota.TotalUsed = ancestorQuota.TotalUsed.AddWeakNull(lastEvent.Value);
            }
        }

        // Every account with entries gets a row, including those excluded from the loop, whose
        // three values stay null.
        return quotaByAccount.Select(e => new SupervisionQuota(e.Key, e.Value.AllowedSpace, e.Value.UsedSpace, e.Value.TotalUsed)).ToImmutableArray();
    }

    /// <summary>
    /// Builds the report for one account. It derives activity flags from keepalive entries, chooses
    /// how to find the last session from the backed-up flag, and generates events using that
    /// session's group. It then overrides each event's priority from configuration. The quota is
    /// passed through unchanged.
    /// </summary>
    private static SupervisionEvents GetEvents(AccountName accountName, bool showNeedLogin, IReadOnlyCollection<Log9Entry> events, SupervisionQuota? quota,
        SupervisionParameters supervisionParameters,
        SupervisionConfiguration supervisionConfiguration)
    {
        var lastActivity = events.LatestOrDefault(CoreEvent9.ServiceKeepalive);
        var lastBackupActivity = events.LatestOrDefault(CoreEvent9.ServiceKeepaliveBackup);
        var clientHostNames = GetClientHostNames(events);
        // GetClientHostNames returns null unless it finds more than one name, so this is true
        // exactly when it returns a collection.
        var hasMultipleAgentsHostNames = clientHostNames is { Count: > 1 };
        var (isActive, isBackedUp, isActiveAgent) = GetAgentStatus(lastActivity,
            lastBackupActivity, hasMultipleAgentsHostNames);

        // With several hosts reporting, the latest OS, version and host cannot be tied to one
        // agent, so all three are left null.
        var clientOS = hasMultipleAgentsHostNames ? null : (events.LatestOrDefault(ValueInstance.ClientOS))?.Value;
        var clientVersion = hasMultipleAgentsHostNames ? null : (events.LatestOrDefault(ValueInstance.ClientVersion))?.Value;
        var latestHost = hasMultipleAgentsHostNames ? null : (events.LatestOrDefault(ValueInstance.ClientHost))?.Value;
        // Taken independently of the session choice below, so it is set even when the full-backup
        // path leaves the session start null.
        var lastBackupStart = events.LatestOrDefault(CoreEvent9.TransferAssessmentStartBackup);

        (Log9Entry? lastSessionStart, Log9Entry? lastSessionEnd) =
            !isBackedUp
                ? GetLastSessionsIncreaseOnlyCore(events)
                : GetLastSessionsFullBackupCore(events);
        // The end entry's group wins over the start's. On the full-backup path the start is null,
        // so the group always comes from the end.
        var log9Entry = lastSessionEnd ?? lastSessionStart;
        var groupId = log9Entry?.Group;

        // The per-account configuration supplies the activity and change-rate thresholds used by
        // the checks.
        var accountDaysToKeep = supervisionConfiguration.GetConfiguration(accountName);
        var events2 = GetEvents(showNeedLogin, events, groupId, lastSessionStart, lastSessionEnd,
            lastActivity, lastBackupActivity,
            isActive, isBackedUp,
            supervisionParameters, accountDaysToKeep)
            .Select(e => SetLevel(accountName, e, supervisionConfiguration)).Read();
        // A report reference needs a session start, so the full-backup path never produces one.
        var reportReference = lastSessionStart is not null ? new ReportReference(accountName, lastSessionStart.Group) : null;

        return new SupervisionEvents(accountName, showNeedLogin, reportReference, events2,
            isBackedUp, lastBackupStart?.Time,
            clientOS, clientVersion, latestHost, isActiveAgent, lastSessionStart is not null, quota);
    }

    /// <summary>
    /// Gets supervision events from a log event.
    /// </summary>
    /// <param name="showNeedLogin">if set to <c>true</c> [show need login].</param>
    /// <param name="events">The full list of events.</param>
    /// <param name="groupId">The group identifier.</param>
    /// <param name="latestLog9BackupSessionStart">The latest log event marking a backup start.</param>
    /// <param name="latestLog9BackupSessionEnd">The latest log event marking a backup.</param>
    /// <param name="lastActivity">The latest log event marking the service alive.</param>
    /// <param name="lastBackupActivity">The latest log event marking the backup service alive.</param>
    /// <param name="showIsAlive">if set to <c>true</c> [show is alive].</param>
    /// <param name="isBackedUp">if set to <c>true</c> [is backed up].</param>
    /// <param name="supervisionParameters">The supervision parameters.</param>
    /// <param name="accountConfiguration">The account configuration.</param>
    private static IEnumerable<SupervisionEvent> GetEvents(bool showNeedLogin, IReadOnlyCollection<Log9Entry> events, Log9Group? groupId,
        Log9Entry? latestLog9BackupSessionStart, Log9Entry? latestLog9BackupSessionEnd,
        Log9Entry? lastActivity, Log9Entry? lastBackupActivity,
        bool showIsAlive, bool isBackedUp,
        SupervisionParameters supervisionParameters, SupervisionAccountConfiguration accountConfiguration)
    {
        // all corresponding messages
        var groupEvents = events.OfGroup(groupId).ToList();
        // Unlike the caller's clientOS, this is read even when several hosts report.
        var systemInformation = (events.LatestOrDefault(ValueInstance.ClientOS))?.Value;

        // Skipped entirely when login is needed, including the multiple-host check. A version is
        // flagged when the channel's latest version exceeds the agent version. When no channel
        // product can be resolved, the agent is flagged without any comparison.
        static IEnumerable<SupervisionEvent> GetEventsForUpdate(bool showNeedLogin, SystemInformation? systemInformation,
            IReadOnlyCollection<Log9Entry> events, SupervisionParameters supervisionParameters)
        {
            if (showNeedLogin)
                yield break;
            // Requires a non-default kernel and a known agent version; otherwise no version event
            // is produced.
            if (systemInformation is { Kernel: not OSKernelType.Default } && events.LatestOrDefault(ValueInstance.ClientVersion)?.Value is { } agentVersion)
            {
                if (ChannelProductUtility.ToChannelProduct(systemInformation) is { } channelProduct)
                {
                    var currentChannel = supervisionParameters.GetVersionChannel(channelProduct, agentVersion,
                        systemInformation.Kernel, systemInformation.Distribution);
                    var latestVersion = supervisionParameters.GetLatestVersion(channelProduct, currentChannel,
                        systemInformation.Kernel, systemInformation.Distribution);
                    if (latestVersion > agentVersion)
                        yield return new SupervisionEvent(SupervisionEventType.NewerVersionAvailable)
                        {
                            Version = agentVersion
                        };
                }
                else
                {
                    yield return new SupervisionEvent(SupervisionEventType.NewerVersionAvailable)
                    {
                        Version = agentVersion
                    };
                }
            }

            // Recomputed from the same entries as the caller's hostNames; the check reports at
            // Error level with the list of names.
            if (GetClientHostNames(events) is { Count: > 1 } hostNames)
                yield return new SupervisionEvent(SupervisionEventType.MultipleHosts, Log9Level.Error)
                {
                    MultipleHosts = hostNames.List()
                };
        }

        // Reads the latest backup metrics entry, falling back to the general metrics entry. The
        // checks are exclusive and tried in order: nothing analyzed, high change rate, then no
        // changes.
        static IEnumerable<SupervisionEvent> GetEventsForPerformance(IReadOnlyCollection<Log9Entry> events,
            SupervisionAccountConfiguration accountConfiguration)
        {
            var transferSessionMetrics = TransferSessionMetrics.FromLog9Entry(events.LatestOrDefault(CoreEvent9.TransferAssessmentMetricsBackup)
                ?? events.LatestOrDefault(CoreEvent9.TransferAssessmentMetrics));
            // No metrics, or metrics without an analyzed count, produce no performance events.
            if (transferSessionMetrics?.AnalyzedEntriesCount is null)
                yield break;
            if (transferSessionMetrics.AnalyzedEntriesCount.Value == 0)
            {
                // With zero entries analyzed, a notice is raised only when the group holds no
                // entry at Error level or above. Returning here also keeps the ratio below from
                // dividing by zero.
                if (!events.Any(e => e.Level >= Log9Level.Error))
                    yield return new SupervisionEvent(SupervisionEventType.NoIncrementalChangeAndError, Log9Level.Notice)
                    {
                        SessionEvent = true
                    };
                yield break;
            }

            // Both thresholds must be met. The ratio is a fraction computed in double to avoid
            // integer division: 500 processed of 1000 analyzed gives 0.5, which triggers with
            // thresholds of 100 entries and 0.3.
            if (transferSessionMetrics.ProcessedEntriesCount.Value >= accountConfiguration.ModifiedEntriesCountWarning &&
                (double)transferSessionMetrics.ProcessedEntriesCount.Value / transferSessionMetrics.AnalyzedEntriesCount.Value >= accountConfiguration.ModifiedEntriesPercentWarning)
            {
                yield return new SupervisionEvent(SupervisionEventType.DataChangeRate)
                {
                    SessionEvent = true
                };
                yield break;
            }

            // Reached only when the change-rate check failed; zero processed out of a non-zero
            // analyzed count means nothing changed.
            if (transferSessionMetrics.ProcessedEntriesCount.Value == 0)
            {
                yield return new SupervisionEvent(SupervisionEventType.NoChanges)
                {
                    SessionEvent = true
                };
            }
        }

        // Uses all of the account's entries, not just the session group; usage equal to the
        // allowance is not over quota.
        static IEnumerable<SupervisionEvent> GetEventsForStorage(IReadOnlyCollection<Log9Entry> events)
        {
            var allowed = events.LatestOrDefault(CoreEvent9.QuotaAllowed)?.Value;
            var used = events.LatestOrDefault(CoreEvent9.QuotaMeasured)?.Value;
            if (allowed is not { } a || used is not { } u)
                yield break;
            if (u > a)
            {
                yield return new SupervisionEvent(SupervisionEventType.StorageOverQuota)
                {
                    AllowedSpace = a,
                    UsedSpace = u
                };
            }
        }

        // Reports pending OS upgrades, a stale last upgrade, and support expiry from the latest
        // status and OS information, unless login is needed.
        static IEnumerable<SupervisionEvent> GetEventsForServerVersion(bool showNeedLogin,
            SystemInformation? systemInformation, IReadOnlyCollection<Log9Entry> events)
        {
            if (showNeedLogin)
                yield break;

            var status = events.LatestOrDefault(CoreEvent9.SystemStatus);
            if (status != null)
            {
                var osStatus = OSStatus.FromLog9Entry(status);
                // update pending status
                if (osStatus.PendingUpgradesCount is > 0)
                    yield return new SupervisionEvent(SupervisionEventType.PendingUpgrades);

                // Strictly more than 60 days: a last upgrade 61 days before today triggers the
                // event, and exactly 60 does not.
                if (osStatus.LastUpgrade is { } lastUpgrade && DateTime.Today - lastUpgrade > UnitsUtility.days(60))
                    yield return new SupervisionEvent(SupervisionEventType.NoRecentUpgrade);
            }

            // Without OS information, none of the support checks run.
            if (systemInformation == null)
                yield break;
            var supportInformation = systemInformation.SupportInformation;
            // support is expired
            if (supportInformation.LongTermSupport.HasValue)
            {
                // With a long-term-support date, its expiry is reported first; end of life is
                // checked only when long-term support is still current. Dates are converted to
                // local time before comparison with today's date.
                if (supportInformation.LongTermSupport.Value.ToLocalTime().IsExpired(DateTime.Today))
                {
                    yield return new SupervisionEvent(SupervisionEventType.LongTermSupportExpired)
                    {
                        ClientOS = systemInformation
                    };
                }
                else if (supportInformation.EndOfLife?.ToLocalTime().IsExpired(DateTime.Today) == true)
                {
                    yield return new SupervisionEvent(SupervisionEventType.EndOfLifeExpired)
                    {
                        ClientOS = systemInformation
                    };
                }
            }
            else
            {
                // Without a long-term-support date, an expired end of life is reported as general
                // support expiry.
                if (supportInformation.EndOfLife?.ToLocalTime().IsExpired(DateTime.Today) == true)
                {
                    yield return new SupervisionEvent(SupervisionEventType.SupportExpired)
                    {
                        ClientOS = systemInformation
                    };
                }
            }

            // support expires soon
            if ((supportInformation.LongTermSupport.HasValue || supportInformation.EndOfLife.HasValue) &&
                !supportInformation.SupportOptions.HasAny(SystemSupportOptions.Cloud | SystemSupportOptions.PremiumSupport))
            {
                // Emitted whenever either support date is known and neither the Cloud nor the
                // PremiumSupport option is set, whether or not an expiry event was produced above.
                yield return new SupervisionEvent(SupervisionEventType.SupportExpiresSoon)
                {
                    ClientOS = systemInformation
                };
            }
        }

        // Produces one informative event per detailed event recorded on the latest session
        // metrics, using the key's second item as the level. Network retries are reported only
        // when none of those detailed events is a connection error.
        static IEnumerable<SupervisionEvent> GetEventsForErrors(IReadOnlyCollection<Log9Entry> events)
        {
            var sessionHasConnectionErrors = false;
            var sessionMetrics = events.LatestOrDefault(CoreEvent9.TransferAssessmentMetricsBackup)
                ?? events.LatestOrDefault(CoreEvent9.TransferAssessmentMetrics);

            if (ValueInstance.DetailedEvents.TryGet(sessionMetrics) is { } detailedEvents)
            {
                foreach (var detailedEvent in detailedEvents.Value)
                {
                    // Entries in the persistent-log subtree are not reported.
                    if (detailedEvent.Key.Item1.IsSameOrDescendantOf(Event9.PersistentLog))
                        continue;
                    // The flag is read only after the loop finishes, so every detailed event is
                    // still yielded first.
                    if (detailedEvent.Key.Item1.IsSameOrDescendantOf(Event9.FilesystemFileErrorConnection))
                        sessionHasConnectionErrors = true;
                    yield return new SupervisionEvent(SupervisionEventType.InformativeError, detailedEvent.Key.Item2, detailedEvent.Key.Item1)
                    {
                        Entries = detailedEvent.Value,
                        SessionEvent = true
                    };
                }
            }

            // if session has no connection error, check network retries
            if (sessionHasConnectionErrors)
                yield break;

            // A missing retry count compares as false, so no event is produced.
            if (ValueInstance.NetworkRetries.TryGet(sessionMetrics)?.Value > 0)
            {
                yield return new SupervisionEvent(SupervisionEventType.NetworkRetry, Log9Level.Notice)
                {
                    SessionEvent = true
                };
            }
        }

        // Adds the last session's end status, at Notice or above, unless another event already has
        // a priority at least as high as that level's priority. This keeps a problem already
        // covered by an equal or stronger event from being reported twice.
        static IEnumerable<SupervisionEvent> GetEventsForLastSession(IReadOnlyCollection<SupervisionEvent> supervisionEvents,
            Log9Entry? latestLog9BackupSessionEnd)
        {
            if (latestLog9BackupSessionEnd is null || latestLog9BackupSessionEnd.Level < Log9Level.Notice)
                yield break;
            if (supervisionEvents.Any(e => e.Priority >= latestLog9BackupSessionEnd.Level.ToPriorityLevel()))
                yield break;
            yield return new SupervisionEvent(SupervisionEventType.LastSessionStatus, latestLog9BackupSessionEnd.Level, latestLog9BackupSessionEnd.Event)
            {
                Entry = latestLog9BackupSessionEnd.ShallowClone(),
                SessionEvent = true,
                PreviousBackupEndDate = latestLog9BackupSessionEnd.Time
            };
        }

        // Judges activity and schedule adherence. With no next schedule, it uses keepalive age.
        // With a past schedule, it measures the delay and decides whether the last session covered
        // it or the agent was offline. With a future schedule and no finished last session, it
        // checks for stale completions and inactive services.
        static IEnumerable<SupervisionEvent> GetEventsForBackupSessionTimeout(bool showNeedLogin, IReadOnlyCollection<Log9Entry> events,
            Log9Entry? latestLog9BackupSessionStart, Log9Entry? latestLog9BackupSessionEnd,
            Log9Entry? lastActivity, Log9Entry? lastBackupActivity,
            bool showIsAlive, bool isBackedUp,
            SupervisionAccountConfiguration accountConfiguration)
        {
            if (showNeedLogin)
                yield break;

            var latestSessionStart = latestLog9BackupSessionStart?.Time;
            var latestSessionEnd = latestLog9BackupSessionEnd?.Time;
            // A schedule-timeout end within one minute of its start means no real run took place.
            // For example, a start at 10:00:00 and a timeout at 10:00:30 are 30 seconds apart, so
            // the reported start becomes the last backup keepalive time instead.
            if (latestLog9BackupSessionEnd is not null
                && latestLog9BackupSessionEnd.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEndBackupScheduleTimeOut)
                && latestLog9BackupSessionEnd.Time - latestSessionStart < UnitsUtility.mn(1))
                latestSessionStart = lastBackupActivity?.Time;

            var nextScheduleDate = events.LatestOrDefault(CoreEvent9.TransferAssessmentNextSchedule)?.Value;
            var now = Time.Now.DateTimeOffset;

            // With no schedule known, the critical threshold is checked before the warning one.
            // With thresholds of 14 and 7 days, 10 days of inactivity gives a warning.
            // NoNextSchedule is raised only for recently active accounts that have a session end.
            if (nextScheduleDate == null)
            {
                if (lastActivity is null)
                {
                    yield return new SupervisionEvent(SupervisionEventType.HasNotBeenActive);
                    yield break;
                }

                var inactivity = now - lastActivity.Time;
                if (inactivity.TotalDays > accountConfiguration.NoActivityCriticalDays)
                {
                    yield return new SupervisionEvent(SupervisionEventType.NoActivityCritical)
                    {
                        LastActivityDate = lastActivity.Time
                    };
                    yield break;
                }

                if (inactivity.TotalDays > accountConfiguration.NoActivityWarningDays)
                {
                    yield return new SupervisionEvent(SupervisionEventType.NoActivityWarning)
                    {
                        LastActivityDate = lastActivity.Time
                    };
                    yield break;
                }

                if (latestLog9BackupSessionEnd is not null)
                    yield return new SupervisionEvent(SupervisionEventType.NoNextSchedule);
                yield break;
            }

            // next schedule is in the past
            if (nextScheduleDate < now)
            {
                // if delayed by more than a week, then it is definitely a problem
                var delay = now - nextScheduleDate.Value;
                // The same delay selects both variants: more than 7 days means never honored, more
                // than 1 day means delayed, and 12 hours selects neither.
                var delayEvent = delay > UnitsUtility.days(7) ? SupervisionEventType.ScheduleNeverHonored :
                        delay > UnitsUtility.days(1) ? SupervisionEventType.ScheduleHasBeenDelayed :
                        (SupervisionEventType?)null;
                var offlineEvent = delay > UnitsUtility.days(7) ? SupervisionEventType.ScheduleNeverHonoredAgentOffline :
                        delay > UnitsUtility.days(1) ? SupervisionEventType.ScheduleDelayedAgentOffline :
                        (SupervisionEventType?)null;

                // The last session started at or before the scheduled time and either ended at or
                // after it or is still backing up, so the schedule was honored. Only a delay above
                // one day is still reported.
                if (latestLog9BackupSessionStart != null
                    && nextScheduleDate >= latestLog9BackupSessionStart.Time
                    && ((latestLog9BackupSessionEnd != null && nextScheduleDate <= latestLog9BackupSessionEnd.Time) || isBackedUp))
                {
                    if (delayEvent != null)
                    {
                        yield return new SupervisionEvent(delayEvent.Value)
                        {
                            PreviousBackupStartDate = latestSessionStart,
                            PreviousBackupManual = IsManual(latestLog9BackupSessionStart),
                            PreviousBackupEndDate = latestSessionEnd,
                        };
                    }
                    yield break;
                }

                // no other excuse remains
                if (lastActivity is not null && lastActivity.Time < nextScheduleDate)
                {
                    // An agent last seen before the scheduled time is reported as offline. A delay
                    // of a day or less falls back to the delayed-offline variant. Otherwise the
                    // agent was seen after the schedule, and the plain delay event is used,
                    // falling back to ScheduleHasBeenDelayed.
                    yield return new SupervisionEvent(offlineEvent ?? SupervisionEventType.ScheduleDelayedAgentOffline)
                    {
                        PreviousBackupStartDate = latestSessionStart,
                        PreviousBackupManual = IsManual(latestLog9BackupSessionStart),
                        PreviousBackupEndDate = latestSessionEnd,
                    };
                    yield break;
                }
                // it should be in error (but it is still running)

                yield return new SupervisionEvent(delayEvent ?? SupervisionEventType.ScheduleHasBeenDelayed)
                {
                    PreviousBackupStartDate = latestSessionStart,
                    PreviousBackupManual = IsManual(latestLog9BackupSessionStart),
                    PreviousBackupEndDate = latestSessionEnd,
                };
                yield break;
            }

            // With the next schedule still ahead, a finished last session means nothing else to
            // report.
            if (latestLog9BackupSessionEnd is not null)
                yield break;
            // Legacy finished and legacy schedule-timeout ends also count as completed sessions
            // here.
            var lastCompleteSessionEnd = events.LatestOrDefault(e => e.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEndBackup,
                CoreEvent9.TransferAssessmentLegacyEndFinished, CoreEvent9.TransferAssessmentLegacyEndScheduleTimeOut));

            if (lastCompleteSessionEnd is { Time: var lastCompleteSessionEndTime } && now - lastCompleteSessionEndTime > UnitsUtility.days(7))
            {
                yield return new SupervisionEvent(SupervisionEventType.ServiceDeadForWeek)
                {
                    LastSessionEndDate = lastCompleteSessionEnd.Time
                };
            }

            // showIsAlive carries isActive. An active agent whose backup keepalive does not match
            // its latest keepalive is reported as having an inactive backup service.
            if (showIsAlive)
            {
                if (!isBackedUp)
                    yield return new SupervisionEvent(SupervisionEventType.BackupServiceInactive)
                    {
                        SessionEvent = true
                    };
                yield break;
            }

            // Reached only when the agent is not active; an inactive agent with any keepalive is
            // reported as an inactive service.
            if (lastActivity is not null && !lastActivity.IsSameOrDescendantOf(CoreEvent9.ServiceKeepaliveBackup))
            {
                yield return new SupervisionEvent(SupervisionEventType.ServiceInactive)
                {
                    SessionEvent = true
                };
            }
        }

        // The order of checks is fixed. The schedule, storage, update and server checks read all
        // of the account's entries, while the backup-entry, error and performance checks read only
        // the session group.
        var supervisionEvents = GetEventsForBackupSessionTimeout(showNeedLogin, events,
                latestLog9BackupSessionStart, latestLog9BackupSessionEnd,
                lastActivity, lastBackupActivity,
                showIsAlive, isBackedUp, accountConfiguration)
            .Concat(GetBackupEntryEvents(groupEvents, latestLog9BackupSessionStart, latestLog9BackupSessionEnd))
            .Concat(GetEventsForErrors(groupEvents))
            .Concat(GetEventsForPerformance(groupEvents, accountConfiguration))
            .Concat(GetEventsForStorage(events))
            .Concat(GetEventsForUpdate(showNeedLogin, systemInformation, events, supervisionParameters))
            .Concat(GetEventsForServerVersion(showNeedLogin, systemInformation, events))
            .Read();
        // Runs after the others are materialized because it inspects their priorities to decide
        // whether the session status adds anything.
        supervisionEvents = supervisionEvents.Concat(GetEventsForLastSession(supervisionEvents, latestLog9BackupSessionEnd)).Read();
        return supervisionEvents;
    }

    /// <summary>
    /// Gets the agent status.
    /// </summary>
    /// <param name="lastActivity">The last activity.</param>
    /// <param name="lastBackupActivity">The last backup activity.</param>
    /// <param name="hasMultipleAgentsHostNames">if set to <c>true</c> [has multiple agents host names].</param>
    public static (bool isActive, bool isBackedUp, bool isActiveAgent) GetAgentStatus(Log9Entry? lastActivity,
        Log9Entry? lastBackupActivity,
        bool hasMultipleAgentsHostNames)
    {
        // Active means the latest keepalive is at most one hour old. Backed up requires activity
        // and a backup keepalive with exactly the same time as the latest keepalive.
        var isBackedUp = false;
        var isActive = lastActivity is not null && (Time.Now.DateTimeOffset - lastActivity.Time) <= UnitsUtility.h(1);
        if (isActive)
        {
            DateTimeOffset? lastBackupStart = lastBackupActivity?.Time;
            DateTimeOffset lastTime = lastActivity!.Time;
            isBackedUp = lastBackupStart == lastTime;
        }

        // Stricter than isActive: it needs a single host and strictly less than one hour. A
        // keepalive exactly one hour old is therefore active but not an active agent. The clock is
        // read again here.
        var isActiveAgent = isActive && !hasMultipleAgentsHostNames
            && lastActivity is not null
            && Time.Now.DateTimeOffset - lastActivity.Time < UnitsUtility.h(1);
        return (isActive, isBackedUp, isActiveAgent);
    }

    /// <summary>
    /// Gets the last sessions.
    /// </summary>
    /// <param name="events">The events.</param>
    private static (Log9Entry? lastSessionStart, Log9Entry? lastSessionEnd) GetLastSessionsIncreaseOnlyCore(IReadOnlyCollection<Log9Entry> events)
    {
        // Continuous backup starts are ignored. The end is looked up only within the chosen
        // start's group, so an end from another session is never paired with this start.
        var lastSessionStart = events.LatestOrDefault(e => e.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentStartBackup)
                                                           && !e.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentStartBackupContinuous));

        // gets the last session end for the corresponding session
        var lastSessionEnd = events
            .OfGroup(lastSessionStart)
            .LatestOrDefault(CoreEvent9.TransferAssessmentEndBackup, CoreEvent9.TransferAssessmentLegacyEnd);

        return (lastSessionStart, lastSessionEnd);
    }

    private static (Log9Entry? lastSessionStart, Log9Entry? lastSessionEnd) GetLastSessionsFullBackupCore(IReadOnlyCollection<Log9Entry> events)
    {
        // On the backed-up path only the latest end is taken, from any group, and no start is
        // reported.
        var lastSessionEnd = events.LatestOrDefault(CoreEvent9.TransferAssessmentEndBackup, CoreEvent9.TransferAssessmentLegacyEnd);
        return ((Log9Entry?)null, lastSessionEnd);
    }

    /// <summary>
    /// Gets the client host names.
    /// </summary>
    /// <param name="events">The events.</param>
    private static IReadOnlyCollection<string>? GetClientHostNames(IReadOnlyCollection<Log9Entry> events)
    {
        // Looks back over the two days before the latest keepalive. Entries at exactly that
        // keepalive time are outside the window.
        if (events.LatestOrDefault(CoreEvent9.ServiceKeepalive) is not { } lastActivity)
            return null;
        var first = lastActivity.Time - UnitsUtility.days(2);
        var last = lastActivity.Time;
        var hostNames = events
            .Where(e => e.Time >= first && e.Time < last)
            .Select(e => ValueInstance.ClientHost.TryGet(e)?.Value)
            .Where(e => e != null)
            .Distinct()
            .ToArray();
        // Zero or one distinct host name returns null, so callers only see a collection when
        // several hosts reported.
        if (hostNames.Length <= 1)
            return null;
        return hostNames!;
    }

    private static SupervisionEvent SetLevel(AccountName accountName, SupervisionEvent supervisionEvent, SupervisionConfiguration supervisionConfiguration)
    {
        // A per-account override for the event ID wins over the event's default priority. The same
        // instance is modified and returned.
        supervisionEvent.Priority = supervisionConfiguration.GetPriorityOverride(accountName, supervisionEvent.ID)
                                    ?? supervisionEvent.DefaultPriority;
        return supervisionEvent;
    }

    /// <summary>
    /// Tells whether a backup start entry was manually triggered.
    /// </summary>
    /// <param name="log9Entry">The log entry.</param>
    public static bool? IsManual(Log9Entry? log9Entry)
    {
        // Returns null, not false, for a missing entry or any entry that is not a backup start, so
        // callers can tell unknown from automatic.
        if (log9Entry is null || !log9Entry.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentStartBackup))
            return null;
        return log9Entry.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentStartBackupManual);
    }

    private static bool IsExpiredEvent(Log9Entry entry)
    {
        // informative, we don't care
        if (entry.Level < Log9Level.Notice)
            return false;
        // Entries that are not session ends are counted as expired once they reach Notice.
        if (!entry.IsSameOrDescendantOf(CoreEvent9.TransferAssessmentEnds))
            return true;
        // Takes the first ID in GetSelfAndAncestors(2) that has a registered descriptor. The entry
        // counts as not expired only when that descriptor's own level is below Notice.
        var realEvent = ((Log9EventID)entry.Event).GetSelfAndAncestors(2)
            .Select(e => Log9Event.TryGet<Log9EventDescriptor>(e.ID))
            .FirstOrDefault(e => e != null);
        return !(realEvent != null && realEvent.Level < Log9Level.Notice);
    }

    /// <summary>
    /// A class rather than a struct, so updates made through the immutable dictionary's lookups
    /// change the stored values.
    /// </summary>
    private sealed class AccountQuotaState
    {
        /// <summary>
        /// From the account's space; null when the account has no space or no allowance.
        /// </summary>
        public long? AllowedSpace;
        /// <summary>
        /// The latest QuotaMeasured value for the account itself.
        /// </summary>
        public long? UsedSpace;
        /// <summary>
        /// The sum of the measured usage of descendant accounts, added through AddWeakNull.
        /// </summary>
        public long? TotalUsed;
    }
}
