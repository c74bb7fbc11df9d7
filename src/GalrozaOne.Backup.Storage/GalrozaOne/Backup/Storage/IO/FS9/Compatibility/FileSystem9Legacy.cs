using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Compatibility;

/// <summary>
/// FileSystem9 level compatibility
/// </summary>
public static class FileSystem9Legacy
{
    /// <summary>
    /// Every step starts from these options and adds only Read to them.
    /// </summary>
    private const EntryMoveOptions DefaultMoveOptions = (EntryMoveOptions)768;

    private static readonly ISet<AccountName> Seen = new HashSet<AccountName>();

    /// <summary>
    /// Migrates the specified file system root.
    /// </summary>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="fileSystemRoot">The file system root.</param>
    /// <param name="access">The access.</param>
    public static void Migrate(AccountName accountName, FileSystemRoot fileSystemRoot, EntryAccess access = EntryAccess.None)
    {
        lock (Seen)
        {
            // A null account name bypasses the once-per-account check, so that call always
            // migrates. Seen is static and shared by all threads, hence the lock around the set.
            if (accountName != null && !Seen.AddOnce(accountName))
                return;
        }

        // One cache serves all three steps, so each path is listed at most once per call. A later
        // step reuses a listing taken earlier rather than listing the path again.
        var listCache = new Dictionary<EntryPath, IList<EntryPath>>();
        // The steps run oldest first. V8 and V9 both move their folder to ~/file, and V10 runs
        // last.
        MigrateV8(fileSystemRoot, listCache, access);
        MigrateV9(fileSystemRoot, listCache, access);
        MigrateV10(fileSystemRoot, listCache, access);
    }

    /// <summary>
    /// Migrates to version 10 (/?/cifs/[host] and /[host]). 
    /// </summary>
    /// <param name="fileSystemRoot">The root.</param>
    /// <param name="listCache">The list cache.</param>
    /// <param name="access">The access.</param>
    private static void MigrateV10(FileSystemRoot fileSystemRoot, IDictionary<EntryPath, IList<EntryPath>> listCache, EntryAccess access)
    {
        var relativePath = EntryPath.Relative();
        if (!HasTarget(fileSystemRoot, relativePath, listCache))
            return;

        var moveOptions = DefaultMoveOptions;
        // The Read move option is added only when the caller's access includes Read.
        if (access.HasAny(EntryAccess.Read))
           moveOptions |= EntryMoveOptions.Read;
        foreach (var entries in EnumerateEntries(fileSystemRoot, relativePath, listCache))
        {
            var from = entries.Source;
            // Unlike V8 and V9, this destination is not prefixed with fileSystemRoot.Root.
            var to = entries.Destination; // this is NOT a full path
            fileSystemRoot.FileSystem.Move(from, to, moveOptions);
        }

        // This runs after every move has been made, so the folder is removed once its entries have
        // been regrouped.
        fileSystemRoot.FileSystem.TryRemove(fileSystemRoot.Root / relativePath, access, false);
    }

    /// <summary>
    /// Enumerates the entries.
    /// </summary>
    /// <param name="fileSystemRoot">The root.</param>
    /// <param name="path">The path.</param>
    /// <param name="listCache">The list cache.</param>
    private static IEnumerable<(EntryPath Source, EntryPath Destination)> EnumerateEntries(FileSystemRoot fileSystemRoot, EntryPath path, IDictionary<EntryPath, IList<EntryPath>> listCache)
    {
        // get all children 
        foreach (var child1 in ListChildren(fileSystemRoot, path, listCache))
        {
            foreach (var child2 in ListChildren(fileSystemRoot, child1, listCache))
            {
                foreach (var child3 in ListChildren(fileSystemRoot, child2, listCache))
                {
                    foreach (var child4 in ListChildren(fileSystemRoot, child3, listCache))
                    {
                        // The destination is rebuilt from the names at depth three and four. For
                        // example, child3 "h" with child4 "x" gives the relative path h/cifs/x.
                        // Entries shallower than four levels yield nothing.
                        yield return (child4, EntryPath.Relative(child3.Name, ["cifs", child4.Name]));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Migrate to version 9 (/?/cifs/[host]).
    /// </summary>
    /// <param name="fileSystemRoot">The file system root.</param>
    /// <param name="listCache">The list cache.</param>
    /// <param name="access">The access.</param>
    private static void MigrateV9(FileSystemRoot fileSystemRoot, IDictionary<EntryPath, IList<EntryPath>> listCache, EntryAccess access)
    {
        var relativePath = EntryPath.Relative("?");
        if (!HasTarget(fileSystemRoot, relativePath, listCache))
            return;
        var moveOptions = DefaultMoveOptions;
        if (access.HasAny(EntryAccess.Read))
           moveOptions |= EntryMoveOptions.Read;
        // The legacy ? folder goes to the same place as the V8 move.
        fileSystemRoot.FileSystem.Move((fileSystemRoot.Root / relativePath), fileSystemRoot.Root / "~" / "file", moveOptions);
    }

    /// <summary>
    /// Migrate to version 8 (/~/files).
    /// </summary>
    /// <param name="fileSystemRoot">The file system root.</param>
    /// <param name="listCache">The list cache.</param>
    /// <param name="access">The access.</param>
    private static void MigrateV8(FileSystemRoot fileSystemRoot, IDictionary<EntryPath, IList<EntryPath>> listCache, EntryAccess access)
    {
        var relativePath = EntryPath.Relative("~", "files");
        if (!HasTarget(fileSystemRoot, relativePath, listCache))
            return;

        var moveOptions = DefaultMoveOptions;
        if (access.HasAny(EntryAccess.Read))
            moveOptions |= EntryMoveOptions.Read;
        fileSystemRoot.FileSystem.Move((fileSystemRoot.Root / relativePath), fileSystemRoot.Root / "~" / "file", moveOptions);
    }

    /// <summary>
    /// Determines whether the specified path has a target.
    /// </summary>
    /// <param name="fileSystemRoot">The root.</param>
    /// <param name="path">The path.</param>
    /// <param name="listCache">The list cache.</param>
    /// <returns>
    ///   <c>true</c> if the specified path has target; otherwise, <c>false</c>.
    /// </returns>
    private static bool HasTarget(FileSystemRoot fileSystemRoot, EntryPath path, IDictionary<EntryPath, IList<EntryPath>> listCache)
    {
        var parentPath = path.GetParent();
        // Existence is judged from the parent's cached listing, not by a direct lookup. A missing
        // parent gives an empty list, and so gives false.
        return ListChildren(fileSystemRoot, parentPath, listCache).Any(p => p.Name == path.Name);
    }

    /// <summary>
    /// Lists the children.
    /// </summary>
    /// <param name="fileSystemRoot">The file system root.</param>
    /// <param name="path">The path.</param>
    /// <param name="listCache">The list cache.</param>
    private static IList<EntryPath> ListChildren(FileSystemRoot fileSystemRoot, EntryPath path, IDictionary<EntryPath, IList<EntryPath>> listCache)
    {
        if (listCache.TryGetValue(path, out var list))
            return list;
        var fullPath = fileSystemRoot.Root / path;
        // A missing folder yields an empty list, which is cached too, so a later lookup of the
        // same path does not query the file system again.
        if (!fileSystemRoot.FileSystem.Exists(fullPath, EntryAccess.List))
            list = new List<EntryPath>();
        else
            list = fileSystemRoot.FileSystem.GetChildren(fullPath, EntryAccess.List).ToArray();

        listCache[path] = list;
        return list;
    }
}
