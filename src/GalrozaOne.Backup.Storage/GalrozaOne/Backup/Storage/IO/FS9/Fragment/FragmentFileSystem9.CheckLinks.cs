using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalrozaOne.Collections;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Utility;
using GalrozaOne.Cache;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// Fragment file system
/// </summary>
/// <seealso cref="GalrozaOne.IO.FS9.FileSystem9{FragmentEntry}" />
public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
{
    /// <summary>
    /// Loads the children of the given directories, grouped by parent entry.
    /// </summary>
    /// <param name="paths">The directory paths.</param>
    /// <param name="batchSize">The batch size.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private IEnumerable<IGrouping<EntryPath, EntryPath>> EnumerateDirectoriesChildren(IEnumerable<EntryPath> paths, int batchSize, TransactionSource transactionSource, IdentitySource identitySource)
    {
        var context = new DirectoryLoadContext { owner = this, transactionSource = transactionSource, identitySource = identitySource };
        // Entries are read in full before the dictionary is built; a duplicate backing path makes
        // ToDictionary throw.
        var entries = paths.Select(context.GetEntry).Read();
        var entriesByBackingPath = entries.ToDictionary(DelegateCache.Instance.GetBackingDirectoryPath, EntryPathComparer.Default);

        // Each group arrives keyed by a backing directory path; a key with no known entry is
        // skipped, but its children are still read so the enumeration moves on.
        foreach (var children in GetBatchFileSystem().TryLoadDirectoriesChildren(entriesByBackingPath.Keys, batchSize, context.transactionSource, context.identitySource))
        {
            var childPaths = children.Read();
            if (!entriesByBackingPath.TryGetValue(children.Key, out var entry))
                continue;

            var childEntries = EnumerateChildEntries(entry, childPaths, null, context.transactionSource, context.identitySource).Read();
            foreach (var childEntry in childEntries.Where(DelegateCache.Instance.HasBackingDirectoryPath))
                entriesByBackingPath[childEntry.FullBackingDirectoryPath] = childEntry;

            // Callers get logical entry paths, not backing paths, grouped under the parent entry.
            yield return new EnumerableGrouping<EntryPath, EntryPath>(entry, childEntries);
        }
    }

    /// <summary>
    /// Gets the file to write in each signed fragment directory, with its content.
    /// </summary>
    /// <param name="fragmentStream">The fragment stream.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="content">The content.</param>
    /// <returns></returns>
    private static IEnumerable<(EntryPath, byte[])> GetFragmentFiles(FragmentStream fragmentStream, string fileName, string content)
    {
        // The content is encoded once, and the same array is yielded for every fragment directory.
        var bytes = Encoding.UTF8.GetBytes(content);
        // Distinct keeps a fragment that is referenced several times from being written more than
        // once.
        foreach (var reference in fragmentStream.GetFragmentReferences().Distinct())
        {
            // Only signed references have a fragment directory to write into.
            if (reference.FragmentSignature == null)
                continue;

            var path = FragmentDirectoryName(reference) / fileName;
            yield return (path, bytes);
        }
    }

    /// <summary>
    /// Checks the links pointing to non-existing versions.
    /// </summary>
    /// <param name="checkCache">The check cache.</param>
    /// <param name="links">The links.</param>
    /// <param name="cutoffTime">The cutoff time.</param>
    /// <param name="checkOptions">The check options.</param>
    /// <param name="excludedPaths">The excluded paths.</param>
    /// <returns></returns>
    private IEnumerable<FileSystemCheck> CheckLinks(ICache<string, bool> checkCache, ICollection<EntryPath> links, DateTime cutoffTime, FileSystemCheckOptions checkOptions, ISet<EntryPath> excludedPaths)
    {
        var context = new CheckContext { owner = this, cutoffTime = cutoffTime, checkCache = checkCache, checkOptions = checkOptions, excludedPaths = excludedPaths };
        // Only recent links that are not yet in the check cache are reported; the result is read
        // before the loop because the loop removes items from links.
        var brokenLinks = links.Where(context.IsRecent).Where(context.IsUnchecked).Read();

        foreach (var link in brokenLinks)
        {
            var check = context.checkOptions.Check(this, $"Link {link} points to non-existing version, removing it", Log9Level.Warning, FileSystemCheckFlags.Versions);
            // The link is dropped from the collection and from storage only when the check options
            // report it as fixed; otherwise the check is just reported.
            if (check.Fixed)
            {
                links.Remove(link);
                GetInnerFileSystem().Remove(link, EntryAccess.Write, false, null, null);
            }

            yield return check;
        }
    }

    private IEnumerable<(string, string, FragmentEntryVersionFormat, EntryPath)> GetPossibleVersions(IEnumerable<EntryPath> dataPaths, Func<string, bool>? filter)
    {
        foreach (var dataPath in dataPaths)
        {
            // Tilde and dot entries are never treated as versions, and the filter sees only the
            // name, not the full path.
            if (IsTildeEntry(dataPath) || IsDotEntry(dataPath))
                continue;

            var (directoryName, signature, format) = SplitBackingFileName(dataPath.Name);
            // a name without specifier is none of an entry's files (the store's "parameters" and
            // "fragments" stand beside the root entries)
            if (signature == null)
                continue;
            if (filter != null && !filter(directoryName))
                continue;
            yield return (directoryName, signature, format, dataPath);
        }
    }
}
