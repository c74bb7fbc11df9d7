/*
 * Runs check-and-repair steps for a fragment file system: it removes orphan fragments older than
 * an age limit and adds a missing corrupted-version marker after a version. Each step asks the
 * check options for a check and changes the inner file system only when that check reports Fixed.
 * It then yields the check, so callers see results lazily as they enumerate. A small tracker
 * records paths in an in-memory cache so a caller can handle each path once.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using JetBrains.Annotations;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment
{
    public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
    {
        #region orphan

        /// <summary>
        /// Removes an orphan fragment when it has not been written for longer than the given age.
        /// </summary>
        private IEnumerable<FileSystemCheck> DeleteOrphanFragments([NotNull] EntryPath path, DateTime now, TimeSpan maxAge, [NotNull] FileSystemCheckOptions checkOptions)
        {
            // Age is measured from the latest write time, and the comparison is strict, so a
            // fragment exactly maxAge old is kept. Because this is an iterator, nothing runs until
            // the result is enumerated.
            if (now - GetLatestWriteTime(path) > maxAge)
            {
                var check = checkOptions.Check(this, $"Orphan fragment {path} is too old, removing it", Log9Level.Information, FileSystemCheckFlags.Old);
                // The fragment is removed only when the options approved the fix; otherwise the
                // check is still yielded as a report.
                if (check.Fixed)
                    GetInnerFileSystem().Remove(path, EntryAccess.Write, false, null, null);
                yield return check;
            }
        }
        #endregion

        #region corrupted version

        /// <summary>
        /// Adds the corrupted version entry following the given version, when it is missing.
        /// The corrupted version is dated one second after the given version, truncated to the second.
        /// </summary>
        /// <param name="path">The version path to check.</param>
        /// <param name="checkOptions">The options to apply on fix.</param>
        /// <param name="message">The reason of the check.</param>
        private IEnumerable<FileSystemCheck> CheckCorruptedVersion([NotNull] EntryPath path, [NotNull] FileSystemCheckOptions checkOptions, FormattableString message)
        {
            // Only the token and date of the backing file name are used; a name without a parsable
            // date logs an error and yields no check.
            var (token, date, _, _) = ParseBackingFileName(path.Name);
            if (!date.HasValue)
            {
                Log9.WriteError($"Version {path.Name} can not be parsed");
                yield break;
            }

            var versionDate = date.Value;
            // Rebuilding from the date fields drops sub-second ticks but keeps Kind, so a version
            // at 10:15:30.750 gets a marker dated 10:15:31.000.
            var corruptedDate = new DateTime(versionDate.Year, versionDate.Month, versionDate.Day, versionDate.Hour, versionDate.Minute, versionDate.Second, versionDate.Kind) + UnitsUtility.s(1);
            var corruptedName = GetVersionBackingFileName(token, corruptedDate, FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.HasOnlyImmediateParts | FragmentEntryVersionFlags.IsSealed | FragmentEntryVersionFlags.IsCorrupted);
            var corruptedPath = path.GetParent() / corruptedName;
            // If the marker already exists there is nothing to fix, so no check is yielded and
            // repeated runs report nothing.
            if (GetInnerFileSystem().Exists(corruptedPath, EntryAccess.Read, null, null))
                yield break;

            var check = checkOptions.Check(this, FormattableStringUtility.Concat(message, $", adding corrupted version to {path}"), Log9Level.Error, FileSystemCheckFlags.Corrupted);
            if (check.Fixed)
            {
                GetInnerFileSystem().Write(corruptedPath, copyBuffer, EntryAccess.Write | EntryAccess.Create, null, null, null);
                RemoveAgentCatalogEntry();
            }
            yield return check;
        }
        #endregion

        #region path marks

        private sealed partial class PathMarkTracker
        {
            private readonly ICache<EntryPath, bool> pathCache = new MemoryCache<EntryPath, bool>(1000, true, null);

            public void Mark(EntryPath path)
            {
                pathCache.Set(path, true);
            }

            public bool TryMark(EntryPath path)
            {
                // Returns true only when the path was not yet marked, so callers can process each
                // path once for as long as IsMarked reports it.
                if (IsMarked(path))
                    return false;
                Mark(path);
                return true;
            }
        }
        #endregion
    }
}
