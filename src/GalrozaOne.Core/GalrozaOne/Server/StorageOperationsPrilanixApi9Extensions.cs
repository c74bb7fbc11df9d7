using System.Collections.Immutable;
using System.Linq;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server.Objects;
using GalrozaOne.Utility;
using EntryPath = GalrozaOne.IO.FS9.EntryPath;

// ReSharper disable ThreadStaticAccessor

namespace GalrozaOne.Server;

/// <summary>
/// Extensions to <see cref="IStorageOperationsPrilanixApi9"/>
/// </summary>
public static class StorageOperationsPrilanixApi9Extensions
{
    /// <summary>
    /// Gets the children of the directories.
    /// </summary>
    /// <param name="storageOperationsPrilanixApi9">The storage operations prilanix API9.</param>
    /// <param name="entryPaths">The entry paths.</param>
    /// <param name="recursionDepth">The recursion depth.</param>
    /// <param name="maximumSize">Maximum size of the result.</param>
    /// <param name="account">The account.</param>
    /// <returns></returns>
    public static IEnumerable<IGrouping<EntryPath?, FileInformation>> GetChildrenByDirectory(this IStorageOperationsPrilanixApi9 storageOperationsPrilanixApi9, EntryPath[] entryPaths, int recursionDepth, int maximumSize = 100_000, Core.Objects.Security.AccountName? account = null)
    {
        // Pages are fetched lazily as this sequence is enumerated; entries marked NotFound are
        // already dropped.
        var infos = storageOperationsPrilanixApi9.GetDirectoriesChildren(entryPaths, recursionDepth, maximumSize, account);
        // cut in blocks beginning with NULL and group
        return infos.GetEnumerableStreaks((_, info) => info.Parent == null).GroupStreaksBy(info => info.Parent);
    }

    /// <summary>
    /// Gets the directories children.
    /// </summary>
    /// <param name="storageOperationsPrilanixApi9">The storage operations prilanix API9.</param>
    /// <param name="entryPaths">The entry paths.</param>
    /// <param name="recursionDepth">The recursion depth.</param>
    /// <param name="maximumSize">Maximum size of the result.</param>
    /// <param name="account">The account.</param>
    /// <returns></returns>
    public static IEnumerable<DirectoryFileInformation> GetDirectoriesChildren(this IStorageOperationsPrilanixApi9 storageOperationsPrilanixApi9, EntryPath[] entryPaths, int recursionDepth, int maximumSize = 100_000, Core.Objects.Security.AccountName? account = null)
        => GetDirectoriesChildrenPages(storageOperationsPrilanixApi9, entryPaths, recursionDepth, maximumSize, account)
            .SelectMany(e => e)
            .Where(e => !e.NotFound);

    /// <summary>
    /// Gets the directories children as multiple pages
    /// </summary>
    /// <param name="storageOperationsPrilanixApi9">The storage operations prilanix API9.</param>
    /// <param name="entryPaths">The entry paths.</param>
    /// <param name="recursionDepth">The recursion depth.</param>
    /// <param name="maximumSize">Maximum size of the result.</param>
    /// <param name="account">The account.</param>
    /// <returns></returns>
    private static IEnumerable<ImmutableArray<DirectoryFileInformation>> GetDirectoriesChildrenPages(this IStorageOperationsPrilanixApi9 storageOperationsPrilanixApi9, EntryPath[] entryPaths, int recursionDepth, int maximumSize, Core.Objects.Security.AccountName? account)
    {
        // start from not set
        string? paginationToken = null;
        // loop until a default ImmutableArray is returned
        while (storageOperationsPrilanixApi9.GetDirectoriesChildren(entryPaths, ref paginationToken, out var readOnly, recursionDepth, maximumSize, account) is { IsDefault: false } infos)
        {
            // Each page is handed out before the readOnly flag is checked, so the page that stops
            // the loop is still returned.
            yield return infos;
            // Paging continues only while the server reports readOnly as true; a null flag is
            // treated as false and ends the loop after this page.
            if (!readOnly.GetValueOrDefault())
                break;
        }
    }
}
