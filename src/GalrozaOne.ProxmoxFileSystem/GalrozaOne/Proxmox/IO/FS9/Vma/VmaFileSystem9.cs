using System.Collections.Concurrent;
using System.Collections.Immutable;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;

namespace GalrozaOne.Proxmox.IO.FS9.Vma;

/// <summary>
/// Reads Proxmox VMA archives through the protocol <c>vma</c>: <c>vma://localhost/var/lib/vz/dump/vzdump-qemu-101.vma</c>
/// is the archive <c>/var/lib/vz/dump/vzdump-qemu-101.vma</c> of the local file system, seen as a folder that holds the
/// archive's configuration files (such as <c>qemu-server.conf</c>) and its devices (such as <c>drive-scsi0</c>, whose
/// content is the disk image). Above the archives, folders and <c>.vma</c> files of the local file system are listed.
/// </summary>
public class VmaFileSystem9 : FileSystem9<EntryPath>
{
    public const string VmaProtocol = "vma";
    private const string VmaExtension = ".vma";

    private readonly ConcurrentDictionary<(EntryPath Path, DateTime Version), VmaArchive> _archives = new();

    public override IEnumerable<string>? SupportedProtocols => new[] { VmaProtocol };

    private static IFileSystem9 LocalFileSystem => UnifiedFileSystem9.Local;

    /// <summary>
    /// Splits a path into the archive's path on the local file system (and the index of its part), or none when the
    /// path stands above the archives.
    /// </summary>
    private static (EntryPath LocalPath, int ArchiveIndex) ToLocal(EntryPath path)
    {
        // parts are host, protocol, then the path
        var archiveIndex = -1;
        for (var index = 2; index < path.Length && archiveIndex < 0; index++)
            if (path[index].EndsWith(VmaExtension, StringComparison.OrdinalIgnoreCase))
                archiveIndex = index;
        var end = archiveIndex < 0 ? path.Length : archiveIndex + 1;
        var localPath = EntryPath.Absolute(path.Length > 0 ? path[0] : null, new[] { EntryPath.FileProtocol }.Concat(path[2..end].Parts).ToArray());
        return (localPath, archiveIndex);
    }

    private static EntryPath FromLocal(EntryPath localPath)
        => EntryPath.Absolute(localPath[0], new[] { VmaProtocol }.Concat(localPath[2..].Parts).ToArray());

    private EntryPath ParseVmaPath(AnyPath path)
    {
        var entryPath = TryParse(path);
        if (entryPath is not { IsAbsolute: true, Length: >= 2 } || entryPath.Protocol != VmaProtocol)
            throw new FileSystem9EntryNotFoundException("Not a VMA path", entryPath);
        return entryPath;
    }

    /// <summary>
    /// The archive at the local path, read once per version of its file; null when there is no such file.
    /// </summary>
    private VmaArchive? GetArchive(EntryPath localPath)
    {
        var versions = LocalFileSystem.GetVersions(localPath);
        if (versions is not { Length: > 0 } || versions.Value.IsDirectory())
            return null;
        return _archives.GetOrAdd((localPath, versions.Value.Last().Version), key => new VmaArchive(LocalFileSystem.Open(key.Path, key.Version)));
    }

    /// <summary>
    /// The archive and the name of the entry in it (null for the archive itself), or a null archive above the archives.
    /// </summary>
    private (VmaArchive? Archive, string? EntryName, EntryPath LocalPath) Resolve(EntryPath path)
    {
        var (localPath, archiveIndex) = ToLocal(path);
        if (archiveIndex < 0)
            return (null, null, localPath);
        // entries of an archive have no children
        if (path.Length > archiveIndex + 2)
            throw new FileSystem9EntryNotFoundException("No such entry in the VMA archive", path);
        var archive = GetArchive(localPath) ?? throw new FileSystem9EntryNotFoundException("VMA archive not found", path);
        return (archive, path.Length > archiveIndex + 1 ? path[archiveIndex + 1] : null, localPath);
    }

    /// <summary>
    /// The entry's content and length, or null when the archive has no such entry.
    /// </summary>
    private static (Func<Stream> Open, long Length)? GetEntry(VmaArchive archive, string name)
    {
        if (archive.Configurations.TryGetValue(name, out var configuration))
            return (() => new MemoryStream(configuration, false), configuration.Length);
        if (archive.Devices.TryGetValue(name, out var device))
            return (() => archive.OpenDevice(device), (long)device.DeviceInfoHeader.DeviceSize);
        return null;
    }

    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // the unified file system asks every component for children: another protocol's folder has none here
        if (TryParse(path) is { } other && other.Protocol != VmaProtocol)
            throw new NotSupportedException();
        var entryPath = ParseVmaPath(path);
        var (archive, entryName, localPath) = Resolve(entryPath);
        if (archive == null)
            return LocalFileSystem.GetChildren(localPath)
                .Where(c => c.Name!.EndsWith(VmaExtension, StringComparison.OrdinalIgnoreCase) || (LocalFileSystem.GetVersions(c)?.IsDirectory() ?? false))
                .Select(FromLocal)
                .ToList();
        if (entryName != null)
            return Array.Empty<EntryPath>();
        return archive.Configurations.Keys.Concat(archive.Devices.Keys).Select(name => entryPath / name).ToList();
    }

    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ParseVmaPath(path);
        VmaArchive? archive;
        string? entryName;
        EntryPath localPath;
        try
        {
            (archive, entryName, localPath) = Resolve(entryPath);
        }
        catch (FileSystem9EntryNotFoundException)
        {
            return null;
        }
        // above the archives: the local folders
        if (archive == null)
        {
            var versions = LocalFileSystem.GetVersions(localPath);
            return versions?.IsDirectory() ?? false ? versions : null;
        }
        if (entryName == null)
            return ImmutableArray.Create(new EntryVersionInformation(archive.CreationTime, null, archive.CreationTime, archive.CreationTime, EntryVersionType.Directory));
        if (GetEntry(archive, entryName) is not { } entry)
            return null;
        return ImmutableArray.Create(new EntryVersionInformation(archive.CreationTime, new EntrySize(null, entry.Length, null), archive.CreationTime, archive.CreationTime));
    }

    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ParseVmaPath(path);
        if (access != EntryAccess.Read)
            throw new NotSupportedException("VMA archives are read only");
        var (archive, entryName, _) = Resolve(entryPath);
        if (archive == null || entryName == null)
            throw new FileSystem9EntryException("Only the entries of a VMA archive can be opened", entryPath);
        var entry = GetEntry(archive, entryName) ?? throw new FileSystem9EntryNotFoundException("No such entry in the VMA archive", entryPath);
        return new EntryStream(entry.Open(), entryPath, archive.CreationTime, EntryForkID.MainData);
    }

    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = ParseVmaPath(path);
        var (archive, entryName, _) = Resolve(entryPath);
        if (archive == null || entryName == null)
            return Array.Empty<EntryForkInformation>();
        var entry = GetEntry(archive, entryName) ?? throw new FileSystem9EntryNotFoundException("No such entry in the VMA archive", entryPath);
        return new[] { new EntryForkInformation(EntryForkID.MainData, (ulong)entry.Length) };
    }

    public override bool CanCreate(AnyPath path) => false;

    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
        => throw new NotSupportedException("VMA archives are read only");

    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => throw new NotSupportedException("VMA archives are read only");

    protected override void LightDispose(bool disposing)
    {
        if (disposing)
        {
            foreach (var archive in _archives.Values)
                archive.Dispose();
            _archives.Clear();
        }
        base.LightDispose(disposing);
    }
}
