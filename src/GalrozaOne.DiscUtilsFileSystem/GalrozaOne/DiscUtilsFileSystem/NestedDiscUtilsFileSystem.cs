using System.Collections.Concurrent;
using System.Collections.Immutable;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.DiscUtilsFileSystem;

/// <summary>
/// Lets a unified file system go into the disk images that another file system holds: for a path such as
/// <c>/backup/image.iso/Disk1/Partition1/readme.txt</c>, the image <c>/backup/image.iso</c> is opened from the outer file
/// system (each of its versions) and read by a <see cref="DiscUtilsFileSystem"/>, mounted at the image's path, which
/// handles the rest (<c>Disk1/Partition1/readme.txt</c>).
/// </summary>
public class NestedDiscUtilsFileSystem : INestedFileSystem, IDisposable
{
    // one file system per image version: reading an image's volumes is costly, and lookups are many
    private readonly ConcurrentDictionary<(IFileSystem9 Outer, EntryPath Image, DateTime Version), (IFileSystem9 FileSystem, IDisposable Disk)> _fileSystems = new();

    /// <inheritdoc />
    public ImmutableArray<VersionComponent>? TryHandle(IFileSystem9? outerFileSystem9, ref EntryPath localPath)
    {
        // the file systems mounted here take paths from their mount point only
        if (outerFileSystem9 == null || _fileSystems.Values.Any(f => ReferenceEquals(f.FileSystem, outerFileSystem9)))
            return null;
        // for the image itself, nothing remains: the unified file system keeps it in the outer file system and marks it a
        // nested container
        for (var index = 0; index < localPath.Length; index++)
        {
            var diskType = GetDiskType(localPath[index]);
            if (diskType == null)
                continue;
            var imagePath = localPath[..(index + 1)];
            var versions = outerFileSystem9.GetVersions(imagePath)?
                .Where(v => !v.IsDirectory && !v.State.HasFlag(EntryState.Deleted))
                .ToImmutableArray();
            if (versions is not { Length: > 0 })
                continue;
            var outer = outerFileSystem9;
            localPath = localPath[(index + 1)..];
            return versions.Value.Select(v => new VersionComponent
            {
                ComponentSystem = GetFileSystem(outer, imagePath, v.Version, diskType.Value),
                VersionInformation = v,
            }).ToImmutableArray();
        }
        return null;
    }

    /// <summary>
    /// The disk images read here, by their file name's extension.
    /// </summary>
    private static DiskType? GetDiskType(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".iso" => DiskType.Raw,
        ".img" => DiskType.Raw,
        ".vhdx" => DiskType.Vhdx,
        _ => null,
    };

    private IFileSystem9 GetFileSystem(IFileSystem9 outerFileSystem9, EntryPath imagePath, DateTime version, DiskType diskType)
        => _fileSystems.GetOrAdd((outerFileSystem9, imagePath, version), key =>
        {
            var image = key.Outer.Open(key.Image, key.Version);
            // the image is the single disk, named Disk1
            var discUtilsFileSystem = new DiscUtilsFileSystem(key.Outer.SupportedProtocols, key.Outer.SnapshotSupportedProtocols, new DiskStream("", image, diskType));
            return (NestedFileSystem9.Create(discUtilsFileSystem, key.Image, false)!, new CompositeDisposable(discUtilsFileSystem, image));
        }).FileSystem;

    public void Dispose()
    {
        foreach (var fileSystem in _fileSystems.Values)
            fileSystem.Disk.Dispose();
        _fileSystems.Clear();
    }

    private sealed class CompositeDisposable(params IDisposable[] disposables) : IDisposable
    {
        public void Dispose()
        {
            foreach (var disposable in disposables)
                disposable.Dispose();
        }
    }
}
