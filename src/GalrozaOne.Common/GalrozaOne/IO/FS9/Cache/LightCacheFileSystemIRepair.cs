/*
 * Walks a directory tree and adds up the check reports for each child, recursing into children the
 * inner file system reports as directories.
 */
using System.Collections.Immutable;
using GalrozaOne.IO.FS9.Security;

namespace GalrozaOne.IO.FS9.Cache;

partial class LightCacheFileSystem : ICheckFileSystem
{
    /// <inheritdoc />
    FileSystemCheckReport ICheckFileSystem.Check(FileSystemCheckOptions options)
        => Check(options.Directory, options);

    private FileSystemCheckReport Check(EntryPath entryPath, FileSystemCheckOptions options)
    {
        FileSystemCheckReport report = GetCheckDirectory(entryPath, options, out var children);
        foreach (var child in children)
        {
            report += CheckGenericEntry(child, options)
                      + ExcessForksCheck(child, options)
                      + CheckUnreachableForks(child, options);

            // Directory status comes from the inner file system, not the cache.
            if (((IComponentSystem9)_innerFileSystem).GetVersions(child)!.IsDirectory())
            {
                report += Check(child, options);
            }
        }

        // An empty report is returned when none was produced.
        return report ?? new FileSystemCheckReport();
    }
}
