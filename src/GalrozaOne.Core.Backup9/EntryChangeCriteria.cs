/*
 * Decides which transfer task an entry needs by comparing its current source information with the
 * newest stored target version, trying a fixed sequence of checks where the first match wins.
 * After a transfer, the archive attribute is handled when archive-bit checking is enabled, and
 * file-system failures are written to the session context rather than thrown. The rotating bucket
 * is shared mutable state and is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalrozaOne;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Backup9;
using GalrozaOne.Core.Backup9.Criteria;
using GalrozaOne.Core.Log;
using GalrozaOne.Core.Options;
using GalrozaOne.Core.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using Log9 = GalrozaOne.Log.Log9;

/// <summary>
/// Determines the transfer task of an entry from its source information and its target versions
/// </summary>
internal sealed class EntryChangeCriteria : IEntryTaskCriteria
{
    private readonly IntegrityCheckLevel _integrityCheckLevel;
    private readonly int _rehashWeeks;
    /// <summary>
    /// Mutable counter. It is read and advanced only under _sync.
    /// </summary>
    private int _rehashWeekBucket;
    private readonly object _sync = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="EntryChangeCriteria" /> class.
    /// </summary>
    public EntryChangeCriteria(IntegrityCheckLevel integrityCheckLevel = IntegrityCheckLevel.None, int? rehashWeeks = null)
    {
        _integrityCheckLevel = integrityCheckLevel;
        // When no interval is given, 13 is used.
        _rehashWeeks = rehashWeeks ?? 13;
        // Starts at the whole day count since DateTimeOffset.MinValue modulo _rehashWeeks, so with
        // the default of 13 the value lies between 0 and 12.
        _rehashWeekBucket = (int)((GalrozaOne.Time.Now.DateTimeOffset - DateTimeOffset.MinValue).TotalDays % _rehashWeeks);
    }

    /// <summary>
    /// Check order is: missing source, then missing target, then deleted, then archive bit, then
    /// newer write version, then corrupted. A latest version marked Deleted therefore returns
    /// ReCreated even when the archive bit is set.
    /// </summary>
    TaskCode IEntryTaskCriteria.GetTaskCode(EntryPath entryPath, EntryVersionInformation? sourceInformation,
        EntryPath? targetPath,
        ICollection<EntryVersionEvent>? targetVersions,
        TaskCodeCriteria entryCriteria)
    {
        // The highest Version is chosen. The result is null when targetVersions is null or empty.
        var latestVersion = targetVersions?.MaxBy(v => v.Version);
        // A vanished source whose latest version is already Deleted, or was never stored, yields
        // None, so no second deletion event is recorded.
        if (sourceInformation == null)
            return latestVersion == null || latestVersion.State.HasAny(EntryState.Deleted) ? TaskCode.None : Event9Archive.Deleted;
        if (targetPath is null || latestVersion == null) // we can ignore targetCandidates if we have a latestVersion
            return Event9Transfer.New;
        if (latestVersion.State.HasAny(EntryState.Deleted))
            return Event9Transfer.ReCreated;
        if (entryCriteria.HasAny(TaskCodeCriteria.CheckArchiveBit) && sourceInformation.Attributes.HasAny(EntryVersionAttributes.Archive))
        {
            Log9.WriteDebug($"Changed (archive): {entryPath.ToPlatformOrUri()}");
            return Event9Transfer.Changed;
        }
        // A source version later than the stored one counts as a change.
        if (entryCriteria.HasAny(TaskCodeCriteria.CheckLastWriteTime) && sourceInformation.Version > latestVersion.Version)
        {
            Log9.WriteDebug($"Changed (date): {entryPath.ToPlatformOrUri()}");
            return Event9Transfer.Changed;
        }
        // This runs after the change checks, so a changed source with a corrupted stored version
        // is reported as Changed.
        if (latestVersion.State.HasAny(EntryState.Corrupted))
            return Event9Transfer.Corrupted;
        if (IsDigestTime(targetVersions, latestVersion))
            return Event9Transfer.Corrupted;
        return TaskCode.None;
    }

    private bool IsDigestTime()
    {
        lock (_sync)
        {
            _rehashWeekBucket = (_rehashWeekBucket + 1) % _rehashWeeks;
            return _rehashWeekBucket == 0;
        }
    }

    private bool IsDigestTime(IEnumerable<EntryVersionEvent> versions, EntryVersionEvent latestVersion)
    {
        return false;
    }

    /// <summary>
    /// Clears entry criteria.
    /// Clears the archive bit when the archive bit is checked.
    /// </summary>
    void IEntryTaskCriteria.ClearCriteria(IFileSystem9 fileSystem9, EntryPath entryPath, DateTime lastWriteTime, TransactionSource transactionSource, IdentitySource identitySource, TransferSessionContext context,
        TaskCodeCriteria entryCriteria)
    {
        try
        {
            // This pairs with the archive-bit check in GetTaskCode and acts only under the same
            // criteria flag.
            if (entryCriteria.HasAny(TaskCodeCriteria.CheckArchiveBit))
                fileSystem9.SetVersionAttributes(entryPath, lastWriteTime, EntryVersionAttributes.Archive, 0, null, null, transactionSource, identitySource);
        }
        catch (FileSystem9EntryNotFoundException)
        {
           // not found? no problem
        }
        catch (FileSystem9Exception fex)
        {
            // Other file-system errors are not rethrown. They are logged with the exception so the
            // session continues.
            context.Record(CoreEvent9.TransferEntryPostProcessNoArchive.GetLog9Entry(new(entryPath, context.EncryptionKey)).WithException(fex));
        }
    }
}
