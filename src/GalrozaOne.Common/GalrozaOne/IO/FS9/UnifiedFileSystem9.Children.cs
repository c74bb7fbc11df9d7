using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Collections;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Listing and batch members of <see cref="UnifiedFileSystem9"/>, dispatched to the components that
/// handle the paths.
/// </summary>
public partial class UnifiedFileSystem9
{
    /// <summary>
    /// Lists the children: at the root or at a host (no protocol yet), what every component lists there; below, what
    /// every component storing the path lists (duplicates removed).
    /// </summary>
    /// <exception cref="Exceptions.FileSystem9EntryNotFoundException">When no component handles the path</exception>
    public IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ParseEntryPath(path);
        if (entryPath is { IsAbsolute: true, Length: <= 1 })
            return EnumerateEntryPaths(entryPath, transactionSource, identitySource, access).Distinct();
        var holders = ResolveTargets(entryPath, access, LookupMode.Component);
        // the components are asked now, so that a path they don't hold throws here, not while the caller enumerates
        return SelectFromComponents(holders, cs => cs.GetChildren(entryPath, access, transactionSource, identitySource)).ToList()
            .SelectMany(children => children)
            .Distinct();
    }

    /// <summary>
    /// Lists the children with their versions, the versions of one child merged over all the components
    /// storing the path.
    /// </summary>
    public IEnumerable<(EntryPath EntryPath, ImmutableArray<EntryVersionInformation> Versions)> GetChildrenAndVersions(AnyPath path, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ParseEntryPath(path);
        var holders = ResolveTargets(entryPath, access, LookupMode.Component);
        return MergeVersionArrays(SelectFromComponents(holders, cs => GetChildrenWithVersions(cs, entryPath, access, transactionSource!, identitySource!))
            .SelectMany(children => children));
    }

    /// <summary>
    /// Writes the files through the batch service of their components.
    /// </summary>
    /// <returns><c>false</c> when a component could not write its files (or has no batch service)</returns>
    public bool TryWrite(IEnumerable<(AnyPath path, byte[] content)> files, EntryAccess access = EntryAccess.Write,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var result = true;
        foreach (var batchSystem in GroupByComponent(files, file => ParseEntryPath(file.path)).Read())
        {
            var fs = batchSystem.Key.Key?.AsService<IBatchFileSystem9>();
            if (fs is null)
            {
                result = false;
                continue;
            }
            result = fs.TryWrite(batchSystem.Select(a => ((AnyPath)a.Item2, a.Item1.content)), access, transactionSource, identitySource) && result;
        }
        return result;
    }

    /// <summary>
    /// Loads the children of the directories, down to <paramref name="recursionDepth"/>, through the batch
    /// service of their components; components without it give nothing.
    /// </summary>
    public IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var result = new List<IGrouping<EntryPath, EntryPath>>();
        foreach (var batchSystem in GroupByComponent(directories, directory => directory).Read())
        {
            var fs = batchSystem.Key.Key?.AsService<IBatchFileSystem9>();
            var loaded = fs?.TryLoadDirectoriesChildren(batchSystem.Select(a => a.Item2), recursionDepth, transactionSource, identitySource);
            if (loaded != null)
                result.AddRange(loaded);
        }
        return result;
    }

    private IEnumerable<IGrouping<NonNullKey<IComponentSystem9?>, (AnyPath, EntryPath)>> GroupByComponent(IEnumerable<AnyPath> paths)
        => GroupByComponent(paths, path => ParseEntryPath(path));
}
