using System.Collections.Immutable;
using GalrozaOne.Reflection;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Lookup helpers of <see cref="UnifiedFileSystem9"/>.
/// </summary>
public partial class UnifiedFileSystem9
{
    /// <summary>
    /// The entry path of a path (entry path, URI or literal), or null when it can't be parsed.
    /// </summary>
    private EntryPath? AsEntryPath(AnyPath path) => ExtractEntryPath(path);

    /// <summary>
    /// The snapshot component registered for <paramref name="protocol"/>, when it offers <typeparamref name="TService"/>.
    /// </summary>
    private IComponentSystem9? FindByProtocolIfSupports<TService>(string? protocol) where TService : class
    {
        if (protocol is null || !componentSystemsBySnapshotProtocol.TryGetValue(protocol, out var componentSystem))
            return null;
        return componentSystem.AsService<TService>() is null ? null : componentSystem;
    }

    /// <summary>
    /// The versions that the nested file systems find in <paramref name="entryPath"/> of <paramref name="fileSystem"/>
    /// (a store inside the file system), each with the path that remains inside the store.
    /// </summary>
    private IEnumerable<(ImmutableArray<VersionComponent>, EntryPath)> EnumerateVersionMatches(IFileSystem9 fileSystem, EntryPath entryPath)
    {
        foreach (var nestedFileSystem in nestedFileSystems)
        {
            var localPath = entryPath;
            var versions = nestedFileSystem.TryHandle(fileSystem, ref localPath);
            if (versions.HasValue)
                yield return (versions.Value, localPath);
        }
    }
}
