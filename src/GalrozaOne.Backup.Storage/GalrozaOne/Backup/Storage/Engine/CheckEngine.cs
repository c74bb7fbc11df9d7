/*
 * Scans a backup storage tree under "fragments" for damaged fragments, reporting them and, when
 * fix is set, repairing them. Check walks the top folders in name order, and CheckFragments goes
 * down through sub-folders to each fragment folder. For each fragment it runs checks on link
 * versions, the data file, missing data and orphan age, joining their results into one decision to
 * remove the fragment. Removals then move upward to the sub-folder and top folder. A cache of link
 * results is shared by the whole walk, and counts go into a CheckSessionMetrics object that is
 * updated with Interlocked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GalrozaOne.Cache;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.Core.Objects;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO.Factory;
using GalrozaOne.Log;
using GalrozaOne.Serialization;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.Engine
{
    /// <summary>
    /// Class CheckEngine.
    /// </summary>
    public class CheckEngine
    {
        /// <summary>
        /// The report log
        /// </summary>
        private readonly Action<bool, string> reportLog;

        /// <summary>
        /// The same 1024-byte buffer is written as the content of every corrupted-version marker
        /// that CorrectEmptyVersionFolders adds.
        /// </summary>
        private static readonly byte[] _fixedContent = new byte[1024];

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckEngine"/> class.
        /// </summary>
        /// <param name="reportLog">The report log.</param>
        public CheckEngine(Action<bool, string> reportLog)
        {
            // A null callback is replaced with a no-op, so reportLog can be called anywhere
            // without a null check.
            this.reportLog = reportLog ?? ((bool isError, string m) => { });
        }

        /// <summary>
        /// Checks the storage fragments.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="storageFileSystem">The file system.</param>
        /// <param name="abort">The abort.</param>
        /// <param name="verbose">if set to <c>true</c> [verbose].</param>
        /// <param name="checkLinks">if set to <c>true</c> [check links].</param>
        /// <param name="fix">if set to <c>true</c> [fix].</param>
        /// <param name="now">The now.</param>
        /// <param name="since">The since.</param>
        /// <returns>The check metrics, or null when there is no storage.</returns>
        public CheckSessionMetrics Check(AccountName accountName, IFileSystem9 storageFileSystem, AbortDelegate abort, bool verbose, bool checkLinks, bool fix, DateTime? now = null, DateTime? since = null)
        {
            // The now and since parameters let callers fix the clock and the window. By default
            // the orphan age is measured from the current UTC time and every data file and link is
            // in range.
            var utcNow = now ?? Time.Now.DateTimeUtc;
            var minCheckDate = since ?? DateTimeUtility.UtcMinValue;
            // fragments root
            var fragmentRoot = "fragments".ToRelativePath();
            // When there is no fragments folder, the method returns null rather than empty
            // metrics, so callers can tell "no storage" apart from "nothing found".
            if (!storageFileSystem.Exists(fragmentRoot))
            {
                Log9.Write("No storage in there");
                return null;
            }
            // The cache is shared by all folders, so a link name's target is resolved at most once
            // per run while it stays cached, up to one million entries.
            var checkedFragments = new MemoryCache<string, bool>(1000000, true);
            var checkSessionMetrics = new CheckSessionMetrics();
            // Top folders are handled one at a time, in name order. Each call adds to the same
            // metrics object.
            storageFileSystem.GetChildren(fragmentRoot).OrderBy(p => p.Name).Read().ForEach(folder => CheckFragments(accountName, storageFileSystem, folder, utcNow, minCheckDate, checkedFragments, abort, verbose, checkLinks, fix, checkSessionMetrics));

            return checkSessionMetrics;
        }

        private void CheckFragments(AccountName accountName, IFileSystem9 storageFileSystem, EntryPath folder, DateTime utcNow, DateTime minDate, ICache<string, bool> checkedFragments, AbortDelegate abort, bool verbose, bool checkLinks, bool fix, CheckSessionMetrics checkSessionMetrics)
        {
            if (verbose)
                Log9.Write($"Checking fragments from {folder}...");
            // Data files of fragments with no versions are removed only after they are older than
            // this 30-day limit.
            var orphanFragmentMaxAge = UnitsUtility.days(30);
            // This becomes true once any sub-folder removal succeeds, and only then is removing
            // the top folder attempted.
            var removedAny = false;
            foreach (var subFolder in storageFileSystem.GetChildren(folder).OrderBy(p => p.Name).Read())
            {
                if (verbose)
                    Log9.Write($"Checking fragments from {subFolder}...");
                // The abort check runs before each sub-folder, so a stop request leaves the
                // current top folder part-scanned and skips the removal attempts for it.
                if (abort.MustStop())
                    return;
                var isEmptyFolder = false;
                foreach (var fragmentPath in storageFileSystem.GetChildren(subFolder).Read())
                {
                    var removeFragment = false;
                    // A fragment folder holds "version-" link files and an optional "data" file.
                    // dataPath is null when there is no data entry.
                    var folderItems = storageFileSystem.GetChildren(fragmentPath).ToSet();
                    var innerItems = folderItems.Where(p => p.Name.StartsWith("version-")).ToSet();
                    var dataPath = folderItems.SingleOrDefault(p => p.Name == "data");
                    if (checkLinks)
                        removeFragment = CheckLinkVersions(accountName, storageFileSystem, checkedFragments, innerItems, minDate, fix);
                    // The data is validated only while it is still listed in folderItems.
                    if (CheckCurrentLock(ref dataPath, folderItems))
                        removeFragment = CheckCorruptedData(accountName, storageFileSystem, dataPath, folderItems, minDate, fix, checkSessionMetrics) | removeFragment;
                    // This is tested again because CheckCorruptedData with fix removes the data
                    // from folderItems. A corrupted fragment then goes on to the missing-data
                    // check in the same pass.
                    if (!CheckCurrentLock(ref dataPath, folderItems))
                        removeFragment = CheckMissingData(accountName, storageFileSystem, fragmentPath, innerItems, fix, checkSessionMetrics) | removeFragment;
                    // The orphan check applies only when no version links remain, possibly after
                    // CheckLinkVersions removed them, and the data file is still present.
                    if (!innerItems.Any() && CheckCurrentLock(ref dataPath, folderItems))
                        removeFragment = CheckOrphanFragment(storageFileSystem, dataPath, utcNow, orphanFragmentMaxAge, fix) | removeFragment;
                    // TryRemove's result is OR-ed in, so one removed fragment is enough to try
                    // removing its sub-folder.
                    if (removeFragment)
                        isEmptyFolder = storageFileSystem.TryRemove(fragmentPath) | isEmptyFolder;
                }
                if (isEmptyFolder)
                    removedAny = storageFileSystem.TryRemove(subFolder) | removedAny;
            }
            if (removedAny)
                storageFileSystem.TryRemove(folder);
        }

        /// <summary>
        /// Gets the remote file date.
        /// </summary>
        /// <param name="storageFileSystem">The storage file system.</param>
        /// <param name="fragmentPath">The fragment path.</param>
        /// <returns>When the file exists, its date; otherwise, null.</returns>
        private static DateTime? GetRemoteFileDate(IFileSystem9 storageFileSystem, EntryPath fragmentPath)
        {
            // A null result means the file has no versions.
            var versions = storageFileSystem.GetLatestVersions(fragmentPath);
            if (versions == null)
                return null;
            // Only one latest version is expected. When there is none, the result is a null date.
            return versions.Value.SingleOrDefault()?.LastWriteTimeUtc;
        }

        private bool CheckCorruptedData(AccountName accountName, IFileSystem9 storageFileSystem, EntryPath dataPath, ICollection<EntryPath> folderItems, DateTime minDate, bool fix, CheckSessionMetrics checkSessionMetrics)
        {
            // Files last written before minDate are skipped. A null date is not skipped, because a
            // lifted comparison with null is false.
            if (GetRemoteFileDate(storageFileSystem, dataPath) < minDate)
                return false;
            var bytes = new BinarySerializer(false);
            EncryptionInformation securityInformation;
            using (var stream = storageFileSystem.Open(dataPath))
                securityInformation = bytes.SafeDeserialize<EncryptionInformation>(stream);
            // The data counts as sound only when it deserializes to EncryptionInformation with an
            // algorithm set. A null result or a missing algorithm falls through as corruption.
            if (securityInformation?.Algorithm != null)
                return false;
            var platform = PlatformProvider.GetImplementation<IRuntimeInformationProvider>();
            // This throws before anything is logged, counted or removed.
            if (!platform.IsDotNetRunTimeVersionSupported)
                throw new InvalidOperationException("dotnet runtime has changed");
            Log9.WriteError($"Fragment {dataPath} was corrupted");
            Interlocked.Increment(ref checkSessionMetrics.CorruptedData);
            // Corruption is reported with the error flag set. The date shown is the creation time
            // of the first latest version, and it is empty when no versions are available.
            reportLog(true, $"Account {accountName}: fragment {dataPath} (created on {(storageFileSystem.GetLatestVersions(dataPath)?.First().CreationTimeUtc)?.ToIsoString(9)}) was corrupted");
            if (fix)
            {
                storageFileSystem.Remove(dataPath);
                // Removing the entry from folderItems keeps CheckCurrentLock in CheckFragments in
                // step with the deleted file.
                folderItems.Remove(dataPath);
            }
            // The method returns true whether or not fix removed anything, so the caller also
            // attempts to remove the fragment folder.
            return true;
        }

        private static bool CheckOrphanFragment(IFileSystem9 storageFileSystem, EntryPath dataPath, DateTime utcNow, TimeSpan orphanFragmentMaxAge, bool fix)
        {
            var removed = false;
            // For example, with now at day 50 and a file written on day 15, the age is 35 days,
            // which is over 30. The file is removed when fix is set. An unknown date gives a null
            // age, which never exceeds the limit.
            var age = utcNow - GetRemoteFileDate(storageFileSystem, dataPath);
            if (age > orphanFragmentMaxAge)
            {
                Log9.Write($"Orphan fragment {dataPath} is too old, removing it");
                if (fix)
                {
                    storageFileSystem.Remove(dataPath);
                    removed = true;
                }
            }
            else
                Log9.Write($"Orphan fragment {dataPath} not old enough to be removed");
            return removed;
        }

        private bool CheckMissingData(AccountName accountName, IFileSystem9 storageFileSystem, EntryPath fragmentPath, ICollection<EntryPath> innerItems, bool fix, CheckSessionMetrics checkSessionMetrics)
        {
            var removeFragment = false;
            // With no version links, the method returns true without regard to fix, so the caller
            // tries to remove the fragment folder.
            if (!innerItems.Any())
            {
                Log9.Write($"No data file in {fragmentPath} directory, removing it");
                removeFragment = true;
            }
            else
            {
                var incorrectVersionCount = 0;
                foreach (var versionPath in innerItems)
                {
                    // Each version link is resolved to its target under "files". Empty links give
                    // null and are passed over.
                    var dataPath = ReadLinkTarget(storageFileSystem, versionPath);
                    if (dataPath != null)
                        CorrectEmptyVersionFolders(storageFileSystem, fragmentPath, dataPath, fix, ref incorrectVersionCount);
                }
                // The count only grows when fix is set, so without fix neither the metric nor the
                // report is produced.
                if (incorrectVersionCount > 0)
                {
                    Interlocked.Increment(ref checkSessionMetrics.MissingData);
                    reportLog(true, $"Account {accountName}: fragment {fragmentPath} has no data file ({incorrectVersionCount} related versions were marked as corrupted)");
                }
            }
            return removeFragment;
        }

        /// <summary>
        /// Removes the agent catalog id file.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        private static void RemoveAgentCatalogIdFile(IFileSystem9 fileSystem)
        {
            var folder = EntryPath.Relative("agent-catalog-id");
            if (!fileSystem.Exists(folder))
                return;
            // Only the first child of "agent-catalog-id" is removed. Nothing happens when the
            // folder is missing or empty.
            var firstOrDefault = fileSystem.GetChildren(folder).FirstOrDefault();
            if (firstOrDefault == null)
                return;
            fileSystem.Remove(firstOrDefault);
        }

        /// <summary>
        /// Adds a corrupted version beside a version whose fragment has no data file.
        /// </summary>
        /// <param name="backupFileSystem">The backup file system.</param>
        /// <param name="fragmentPath">The fragment path.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="fix">if set, entries will really be modified</param>
        /// <param name="incorrectVersionCount">The corrupt version count.</param>
        private static void CorrectEmptyVersionFolders(IFileSystem9 backupFileSystem, EntryPath fragmentPath, EntryPath dataPath, bool fix, ref int incorrectVersionCount)
        {
            // need to extract the date to create the data path
            var parseBackingFileName =
                FragmentFileSystem9.ParseBackingFileName(dataPath.Name);
            // Item1 is the backing file name and Item2 is the version date, which is null when the
            // name cannot be parsed.
            var fileName = parseBackingFileName.Item1;
            var versionDate = parseBackingFileName.Item2;
            if (!versionDate.HasValue)
            {
                Log9.WriteError($"Version {dataPath.Name} can not be parsed");
                return;
            }
            // The date is cut to whole seconds and moved one second later, keeping its Kind. For
            // example, 10:15:30.750 becomes 10:15:31. The corrupted marker then sorts just after
            // the version it marks.
            var utcDateTime = new DateTime(versionDate.Value.Year, versionDate.Value.Month, versionDate.Value.Day, versionDate.Value.Hour, versionDate.Value.Minute, versionDate.Value.Second, versionDate.Value.Kind) + UnitsUtility.s(1);
            var corruptedBackingFileName = FragmentFileSystem9.GetVersionBackingFileName(fileName, utcDateTime, FragmentEntryVersionFlags.IsDeleted | FragmentEntryVersionFlags.HasOnlyImmediateParts | FragmentEntryVersionFlags.IsSealed | FragmentEntryVersionFlags.IsCorrupted);
            if (fix)
            {
                // The sibling name with "-Ci." in place of "-DK." is removed, if it is present,
                // before the marker is checked and written.
                var previousBackingFileName = corruptedBackingFileName.Replace("-DK.", "-Ci.");
                var path = dataPath.GetParent() / previousBackingFileName;
                backupFileSystem.TryRemove(path);
            }
            var entryPath = dataPath.GetParent() / corruptedBackingFileName;
            // When the marker already exists, nothing is written or counted, so repeated runs do
            // not add it twice.
            if (backupFileSystem.Exists(entryPath))
                return;
            Log9.Write($"No {fragmentPath}/data file in this fragment folder, adding corrupted version to {dataPath}");
            if (!fix)
                return;
            // Each written marker is counted here, and CheckMissingData reports that count.
            ++incorrectVersionCount;
            backupFileSystem.Write(entryPath, _fixedContent);
            // The agent catalog id file is removed after every marker written.
            RemoveAgentCatalogIdFile(backupFileSystem);
        }

        /// <summary>
        /// Checks the link corrupt versions.
        /// </summary>
        /// <param name="accountName">Name of the account.</param>
        /// <param name="backupFileSystem">The file system.</param>
        /// <param name="checkedFragments">The checked fragments.</param>
        /// <param name="innerItems">The inner items.</param>
        /// <param name="minDate">The minimum date.</param>
        /// <param name="fix">if set, entries will really be modified</param>
        /// <returns><c>true</c> when links were removed; otherwise, <c>false</c>.</returns>
        private bool CheckLinkVersions(AccountName accountName, IFileSystem9 backupFileSystem, ICache<string, bool> checkedFragments, ICollection<EntryPath> innerItems, DateTime minDate, bool fix)
        {
            var corrupted = false;
            foreach (var folder in innerItems.Where(delegate (EntryPath s)
            {
                // Links with no known date, or written before minDate, are left out of the check.
                var remoteFileDate = GetRemoteFileDate(backupFileSystem, s);
                return remoteFileDate != null && remoteFileDate.Value >= minDate;
            }).Where(p => !CheckedFragmentExists(checkedFragments, backupFileSystem, p)).Read())
            {
                Log9.Write($"Link {folder} points to non-existing version, removing it");
                // Broken links are reported without the error flag, unlike corrupted or missing
                // data.
                reportLog(false, $"Account {accountName}: link {folder} was corrupted");
                if (!fix)
                    continue;
                // Removing the link from innerItems lets the caller's later checks see the
                // fragment's reduced set of versions.
                innerItems.Remove(folder);
                backupFileSystem.Remove(folder);
                corrupted = true;
            }
            return corrupted;
        }

        private static bool CheckedFragmentExists(ICache<string, bool> checkedFragments, IFileSystem9 backupFileSystem, EntryPath p)
        {
            // Results are cached by the link's name alone, so links with the same name in
            // different fragments share one cached answer.
            return checkedFragments.Get(p.Name, s => VersionExists(backupFileSystem, p));
        }

        private static bool VersionExists(IFileSystem9 backupFileSystem, EntryPath versionPath)
        {
            var entryPath = ReadLinkTarget(backupFileSystem, versionPath);
            if (entryPath == null)
                return false;
            // A link is valid only when it has a target line and that target exists.
            return backupFileSystem.Exists(entryPath);
        }

        private static EntryPath ReadLinkTarget(IFileSystem9 backupFileSystem, EntryPath linkPath)
        {
            using (var linkStream = backupFileSystem.Open(linkPath))
            {
                using (var input = new StreamReader(linkStream))
                {
                    string str;
                    // Only the first line is read. An empty link file yields null.
                    if ((str = input.ReadLine()) == null)
                        return null;
                    // A line such as "a/b/c" is split on '/' and becomes files/a/b/c.
                    return EntryPath.Relative("files") / EntryPath.Relative(str.Split('/'));
                }
            }
        }

        /// <summary>
        /// Checks whether the data file is among the fragment items.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="folderItems">The fragment items.</param>
        /// <returns><c>true</c> when the fragment holds its data file, otherwise <c>false</c>.</returns>
        private static bool CheckCurrentLock(ref EntryPath data, ICollection<EntryPath> folderItems)
        {
            // The result is whether data is in folderItems. The ref parameter is not modified
            // here.
            return folderItems.Contains(data);
        }
    }
}
