using GalrozaOne.Core.Backup.Rotation;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Log.Parameters;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
// ReSharper disable UnusedMember.Global
// ReSharper disable MemberCanBePrivate.Global

namespace GalrozaOne.Core.Backup9.Retention
{
    /// <summary>
    /// Retention plan, used to combine multiple files / entries / versions / purge
    /// </summary>
    public class RetentionPlan
    {
        private readonly List<PlanEntry> _operations = [];

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                // Every access to _operations goes through this lock, because Process can register
                // entries while the plan is being read or flushed.
                lock (_operations)
                    return _operations.Count;
            }
        }

        /// <summary>
        /// Gets the plan: where to delete which files.
        /// </summary>
        /// <value>
        /// A <see cref="IReadOnlyDictionary{TKey,TValue}"/> of <see cref="DateTime"/> to <see cref="IReadOnlyCollection{T}"/> of <see cref="AnyVersion"/>.
        /// </value>
        public ImmutableDictionary<DateTime, ImmutableArray<AnyVersion>> Plan
        {
            get
            {
                // Entries are grouped by schedule date, and each date becomes one purge batch.
                lock (_operations)
                    return _operations.GroupBy(t => t.GetScheduleDate()).ToImmutableDictionary(a => a.Key, a => a.Select(t => new AnyVersion(t.GetFilePath(), t.GetVersion())).ToImmutableArray());
            }
        }

        /// <summary>
        /// Computes the purge operations for a file, without registering them.
        /// </summary>
        /// <param name="file">The file name.</param>
        /// <param name="newFileVersion">The new file version.</param>
        /// <param name="fileVersions">The file versions.</param>
        /// <param name="retentionRules">The retention rules.</param>
        /// <param name="sessionStart">Start of session</param>
        /// <returns>The resulting retention operation</returns>
        public RetentionOperation GetProcessOperation(EntryPath file, EntryVersionEvent newFileVersion, IEnumerable<EntryVersionEvent> fileVersions, IReadOnlyCollection<RetentionRule> retentionRules, DateTime sessionStart) => Process(file, newFileVersion, fileVersions, retentionRules, sessionStart, true);

        /// <summary>
        /// Registers the purge operations for a file.
        /// </summary>
        /// <param name="file">The file name.</param>
        /// <param name="newFileVersion">The new file version.</param>
        /// <param name="fileVersions">The file versions.</param>
        /// <param name="retentionRules">The retention rules.</param>
        /// <param name="sessionStart">Start of session</param>
        /// <returns>The resulting retention operation</returns>
        public RetentionOperation Process(EntryPath file, EntryVersionEvent newFileVersion, IEnumerable<EntryVersionEvent> fileVersions, IReadOnlyCollection<RetentionRule> retentionRules, DateTime sessionStart) => Process(file, newFileVersion, fileVersions, retentionRules, sessionStart, false);

        private RetentionOperation Process(EntryPath file, EntryVersionEvent newFileVersion, IEnumerable<EntryVersionEvent> fileVersions, IReadOnlyCollection<RetentionRule> retentionRules, DateTime sessionStart, bool flush)
        {
            var operation = RetentionOperation.None;
            foreach (var na in GetPurgeDates(newFileVersion, fileVersions, retentionRules))
            {
                // Copied into a local variable that the lambda below captures.
                var a = na;
                var o = GetProcessOperation(na, sessionStart);
                // Raise combines the operations, so the returned value reflects every schedule of
                // the file.
                operation = operation.Raise(o);

                // When flush is true the operation is only computed and nothing is registered.
                // Schedules that are not purges are never registered.
                if (flush || !o.IsPurge())
                    continue;

                a.EntryVersions.ForEach(t => AddPurgeOperation(a.Date, file, t));
            }

            return operation;
        }

        /// <summary>
        /// Flushes last retention plan on the FS..
        /// </summary>
        /// <param name="fileSystem9">The file system.</param>
        /// <param name="access">Entry access</param>
        /// <param name="transactionSource">The transaction source.</param>
        /// <param name="identitySource">The identity source.</param>
        public void Flush(IFileSystem9 fileSystem9, EntryAccess access = EntryAccess.FullControl, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
        {
            // The plan is taken and cleared first. When the file system has no purge service, the
            // taken operations are dropped.
            var ops = FlushOperations();
            var purgeFileSystem9 = fileSystem9.AsService<IPurgeFileSystem9>();
            if (purgeFileSystem9 == null)
                return;
            // Each schedule date is purged as one batch. If the batch fails with a file system
            // error, it is tried once more after the caches are refreshed.
            foreach (var kv in ops)
                if (!FlushAll(fileSystem9, purgeFileSystem9, kv, access, transactionSource, identitySource))
                    FlushOneByOne(purgeFileSystem9, kv, access, transactionSource, identitySource);
            Log9.WriteDebug($"End of retention flush");
        }

        private static bool FlushAll(IFileSystem9 fileSystem9, IPurgeFileSystem9 purgeFileSystem9, KeyValuePair<DateTime, ImmutableArray<AnyVersion>> v,
            EntryAccess access, TransactionSource? transactionSource,
            IdentitySource? identitySource)
        {
            Log9.WriteDebug($"Flushing retention plan for {v.Key} ({v.Value.Length} entries)");
            try
            {
                purgeFileSystem9.Purge(v.Value, v.Key, access, transactionSource, identitySource);
                return true;
            }
            catch (Exception ex) when (ex is FileSystem9Exception or AggregateException)
            {
                // Refreshes the parent folder of every path that failed, so the next attempt sees
                // current entries. Errors without a path are skipped.
                foreach (var e in ex.GetAllInnerExceptions().OfType<FileSystem9Exception>())
                {
                    var problematicPath = e.EntryPath?.GetParent();
                    if (problematicPath == null) continue;
                    Log9.WriteWarning($"Invalidating cache for {problematicPath}");
                    RefreshCache(fileSystem9, problematicPath);
                }
            }
            catch (Exception ex)
            {
                // Any other error is tagged and propagates, which stops the remaining dates.
                ex.Data["first catch"] = ex.GetType();
                throw;
            }
            return false;
        }

        private static void FlushOneByOne(IPurgeFileSystem9 purgeFileSystem9, KeyValuePair<DateTime, ImmutableArray<AnyVersion>> v,
            EntryAccess access, TransactionSource? transactionSource,
            IdentitySource? identitySource)
        {
            try
            {
                // Second attempt with the same batch and the same arguments.
                purgeFileSystem9.Purge(v.Value, v.Key, access, transactionSource, identitySource);
                return;
            }
            catch (Exception ex)
            {
                var first = v.Value.FirstOrDefault();
                if (first != null)
                    Log9.WriteError($"Error while trying to purge {first} (total {v.Value.Length} entries): {ex}");
                // A missing entry counts as already purged. Aggregates are ignored only when every
                // inner error is a missing entry. Anything else is tagged and rethrown.
                switch (ex)
                {
                    case FileSystem9Exception { InnerException: AggregateException aggregateException }:
                        // if it is too complicated, let's hope it's fine
                        if (HandleAggregatedException(aggregateException))
                            throw;
                        break;
                    case FileSystem9EntryNotFoundException:
                        // a missing entry is already purged
                        break;
                    case AggregateException fileSystemAggregateException:
                        // if it is too complicated, let's hope it's fine
                        if (HandleAggregatedException(fileSystemAggregateException))
                            throw;
                        break;
                    default:
                        ex.Data["unhandled exception"] = ex.GetType();
                        throw;
                }
            }
        }

        private static bool HandleAggregatedException(AggregateException exception)
        {
            // if a file was not found when removing, we're ok, right?
            if (exception.InnerExceptions.Any(a => a is not FileSystem9EntryNotFoundException))
            {
                // Lists only the errors that were not tolerated.
                exception.Data["other exceptions"] = string.Join(", ", exception.InnerExceptions
                    .Where(a => a is not FileSystem9EntryNotFoundException)
                    .Select(a => a.ToDisplayString()));
                return true;
            }
            return false;
        }

        private static void RefreshCache(IFileSystem9 fileSystem9, EntryPath problematicPath)
        {
            Log9.WriteDebug($"{new ColorMetaParameter(RgbColor.FromRgb(0xff, 0x70, 0), RgbColor.FromRgb(0x70, 0x31, 0))}Refreshing cache from RetentionPlan");
            fileSystem9.AsService<ICacheFileSystem9>()?.RefreshCache(problematicPath);
        }

        /// <summary>
        /// Retrieves the plan, and clears local values.
        /// </summary>
        /// <returns>The plan as it was before clearing.</returns>
        private ImmutableDictionary<DateTime, ImmutableArray<AnyVersion>> FlushOperations()
        {
            lock (_operations)
            {
                // Plan takes the same lock again. Monitor locks are reentrant, so the read and the
                // clear happen as one step.
                var retainedPlan = Plan.ToImmutableDictionary();
                _operations.Clear();
                return retainedPlan;
            }
        }

        /// <summary>
        /// Adds to local list.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="fileVersion">The file version.</param>
        private void AddPurgeOperation(DateTime task, EntryPath filePath, EntryVersionEvent fileVersion)
        {
            lock (_operations)
                _operations.Add(new PlanEntry(task, filePath, fileVersion.Version));
        }

        /// <summary>
        /// A purge date more than one day before the session start is run now. Later dates stay
        /// planned only when forced or when the group reaches into this session.
        /// </summary>
        private static RetentionOperation GetProcessOperation(PurgeSchedule9 purgeSchedule, DateTime sessionStart)
        {
            // this may be sooner than the previous backups, but at least 1 day after actual session
            if (purgeSchedule.Date < (sessionStart - 1.days()))
                return RetentionOperation.PurgeNow;

            // does that occur after purge?
            if (purgeSchedule.Force)
                return RetentionOperation.PurgeLater;

            // EntryVersions is assumed non-empty, because groups are always created with one
            // event.
            if (purgeSchedule.EntryVersions.Last().Version >= sessionStart)
                return RetentionOperation.PurgeLater;

            return RetentionOperation.None;
        }

        /// <summary>
        /// Gets the purge dates for all versions of a file.
        /// </summary>
        /// <param name="newFileVersion">New file version, if still in operation of creation.</param>
        /// <param name="oldFileVersions">Old versions, may be <code>null</code> if the file is being created.</param>
        /// <param name="retentionRules">The retention rules.</param>
        /// <returns>
        /// The purge schedules for the file
        /// </returns>
        public static IReadOnlyCollection<PurgeSchedule9> GetPurgeDates(EntryVersionEvent newFileVersion, IEnumerable<EntryVersionEvent>? oldFileVersions, IReadOnlyCollection<RetentionRule>? retentionRules)
        {
            var result = new List<PurgeSchedule9>();
            var sortedFileVersions = FixVersions(newFileVersion, oldFileVersions);
            // Each group starts at a State == 0 event and takes every following event until the
            // next one. The first event always opens a group, even when its State is not 0.
            var groupedFilesVersions = GroupByPurgeLevels(sortedFileVersions);
            for (var i = 0; i < groupedFilesVersions.Count; i++)
            {
                var group = groupedFilesVersions[i];
                var nextGroup = (i < (groupedFilesVersions.Count - 1)) ? groupedFilesVersions[i + 1] : null;
                // Find rule decay
                var rule = GetRetentionRule(group, nextGroup, retentionRules);
                if (rule == null)
                    continue;
                // Stick to hour to make results predictable
                var version = (nextGroup ?? group).Last().Version;
                try
                {
                    // Years at 9990 or above skip adding After, which keeps the sum from running
                    // past DateTime.MaxValue. The date is then rounded up to the next whole hour.
                    var versionDate = FixVersionDate(version.Year >= 9990 ? version : version + rule.After);
                    // Marks a schedule whose following group holds the version currently being
                    // added.
                    var hasNewerVersion = nextGroup != null && nextGroup.Contains(newFileVersion);
                    result.Add(new PurgeSchedule9(group, versionDate, hasNewerVersion));
                }
                catch (Exception ex)
                {
                    // The inputs are attached before rethrowing, so a failing date computation can
                    // be traced.
                    ex.Data["hasNewerFileVersion"] = nextGroup != null;
                    ex.Data["version"] = version;
                    ex.Data["after"] = rule.After;
                    throw;
                }
            }
            return result;
        }

        private static IEnumerable<EntryVersionEvent> FixVersions(EntryVersionEvent newFileVersion, IEnumerable<EntryVersionEvent>? oldFileVersions)
        {
            var fileVersions = new List<EntryVersionEvent>();
            // Old versions are sorted. The new version is appended last and is taken as the
            // newest.
            if (oldFileVersions != null)
                fileVersions.AddRange(oldFileVersions.OrderBy(v => v.Version));
            if (newFileVersion != null)
                fileVersions.AddOnce(newFileVersion, EntryVersionComparer);
            return fileVersions;
        }

        /// <summary>
        /// Equality uses Version and State only, and the hash is built from the same two fields.
        /// </summary>
        private static readonly LambdaEqualityComparer<EntryVersionEvent> EntryVersionComparer = LambdaEqualityComparer<EntryVersionEvent>.Create((a, b) => a.Version == b.Version && a.State == b.State, a => a.Version.GetHashCode() ^ a.State.GetHashCode());

        /// <summary>
        /// Group versions by purge levels
        /// </summary>
        /// <param name="fileVersions">The file versions.</param>
        /// <returns>A <see cref="IReadOnlyList{T}"/> of grouped <see cref="IReadOnlyList{T}"/>s </returns>
        private static IReadOnlyList<IList<EntryVersionEvent>> GroupByPurgeLevels(IEnumerable<EntryVersionEvent> fileVersions)
        {
            var previousState = default(EntryVersionEvent);
            var result = new List<IList<EntryVersionEvent>>();
            foreach (var file in fileVersions)
            {
                previousState = file;
                if ((previousState.State == 0) || (result.Count == 0))
                    result.Add(new List<EntryVersionEvent>());
                result[result.Count - 1].Add(previousState);
            }
            return result;
        }

        /// <summary>
        /// Gets the retention rule.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="nextGroup">The next group.</param>
        /// <param name="retentionRules">The retention rules.</param>
        /// <returns>The matching rule, or <code>null</code>.</returns>
        private static RetentionRule GetRetentionRule(IList<EntryVersionEvent> group, IList<EntryVersionEvent> nextGroup, IReadOnlyCollection<RetentionRule> retentionRules)
        {
            if (retentionRules == null)
                return null;

            var oldFileVersions = group[0];
            if (nextGroup == null)
            {
                // With no next group, the last group is purged only under the infinite rule. A
                // lone State == 0 event has nothing after it to remove.
                if (group.Count == 1 && oldFileVersions.State == 0) // there is a single exists event, nothing to delete
                    return null;

                // last rule is always the infinite one...
                return retentionRules.LastOrDefault(a => a.Every == TimeSpan.Zero);
            }

            var newFileVersions = nextGroup[0];
            // Rules are tried in order and the first match wins. A rule matches when both group
            // starts fall in the same Every-sized slot. An Every of zero gives -1 on both sides,
            // so such a rule matches whenever it is reached.
            foreach (var rule in retentionRules)
            {
                var t0 = GetVersionAtRule(oldFileVersions.Version, rule);
                var t1 = GetVersionAtRule(newFileVersions.Version, rule);
                if (t0 == t1)
                    return rule;
            }
            return null;
        }

        private static DateTime FixVersionDate(DateTime version)
        {
            // Truncates to the hour and adds one, so 14:37 becomes 15:00 and 15:00 becomes 16:00.
            // Kind is kept.
            return new DateTime(version.Year, version.Month, version.Day, version.Hour, 0, 0, version.Kind) + 1.h();
        }

        private static int GetVersionAtRule(DateTime version, RetentionRule rule)
        {
            // A zero Every is the infinite rule, which never splits versions into slots.
            if (rule.Every == TimeSpan.Zero)
                return -1;

            var versionTime = version.ToUniversalTime() - new DateTime(1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var every = rule.Every;

            // Counts whole Every periods in UTC hours since year 1, so a version's slot does not
            // depend on its Kind. For example, with Every = 24h, 10:00 and 20:00 on the same UTC
            // day give the same slot, while 23:00 and 01:00 the next day do not.
            return (int)Math.Floor(versionTime.TotalHours / every.TotalHours);
        }

        private sealed class PlanEntry
        {
            private readonly DateTime _scheduleDate;
            private readonly EntryPath _filePath;
            private readonly DateTime _version;

            public PlanEntry(DateTime scheduleDate, EntryPath filePath, DateTime version)
            {
                _scheduleDate = scheduleDate;
                _filePath = filePath;
                _version = version;
            }

            public DateTime GetScheduleDate() => _scheduleDate;

            public EntryPath GetFilePath() => _filePath;

            public DateTime GetVersion() => _version;
        }
    }
}
