// ReSharper disable once CheckNamespace

using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Resources;
using GalrozaOne.Threading.Lock;
using GalrozaOne.Utility;
using GalrozaOne.Values;
using DiscUtils;
using DiscUtils.Ext;
using DiscUtils.Fat;
using DiscUtils.Ntfs;
using DiscUtils.Streams;
using System.Collections.Immutable;
using System.Globalization;
using IdentitySource = GalrozaOne.IO.FS9.Security.IdentitySource;

namespace GalrozaOne.DiscUtilsFileSystem;

/// <summary>
/// Exposes the disks behind a set of DiskStream objects as a read-only tree of disk, partition and
/// file entries. At construction each stream is scanned by a DiscUtils VolumeManager and its
/// volumes are named, which gives paths such as Disk1/Partition2/dir/file. The first time a path
/// reaches into a partition, the file system on it is detected, opened, adjusted and cached per
/// (disk, partition) pair. The remaining segments become the local path inside that file system.
/// GetChildren, GetVersions, GetForks, Open and OpenFork take one instance-wide monitor before
/// touching DiscUtils objects, while Create, CreateFork, Delete and CheckConnection throw
/// NotSupportedException.
/// </summary>
[FileSystem9ExceptionWrapper]
public class DiscUtilsFileSystem : IFileSystem9, IDisplayInformationFileSystem9
{
    // volume manager: here we always use the same (one per disk)
    private readonly ImmutableDictionary<string, ImmutableDictionary<string, PhysicalVolumeInfo>> _diskPartitions;

    public IEnumerable<string> SupportedProtocols { get; }
    public IEnumerable<string> SnapshotSupportedProtocols { get; }

    // here, we need to perform a full initialization of DiscUtils
    static DiscUtilsFileSystem()
    {
        // Container setup must come first because file systems need raw disk access
        DiscUtils.Containers.SetupHelper.SetupContainers();
        // Registers the DiscUtils file system implementations, which the detection in
        // AddDiskFileSystem relies on to recognise a partition's format.
        DiscUtils.FileSystems.SetupHelper.SetupFileSystems();
    }


    /// <summary>
    /// This is the host platform's separator, so splitting literal paths and joining local paths
    /// both follow the operating system the code runs on.
    /// </summary>
    private readonly char _directorySeparator = Path.DirectorySeparatorChar;
    /// <summary>
    /// Holds opened file systems keyed by (disk name, partition name). It is filled lazily by
    /// AddDiskFileSystem and emptied only through Dispose.
    /// </summary>
    private readonly Dictionary<(string, string), DiscFileSystem> _diskFileSystems;

    // LOCK
    // allowing multiple opens in the same time is simply not possible here, most of the time DiscFileSystem is not thread safe
    private readonly object _lock = new();

    public DiscUtilsFileSystem(IEnumerable<string>? supportedProtocols = null, IEnumerable<string>? snapshotSupportedProtocols = null, params IEnumerable<DiskStream> streams)
    {
        // The optional protocol lists are stored exactly as passed, so they stay null when
        // omitted.
        SupportedProtocols = supportedProtocols!;
        SnapshotSupportedProtocols = snapshotSupportedProtocols!;
        _diskFileSystems = new Dictionary<(string, string), DiscFileSystem>();
        // Keys are disk names, so two streams that end up with the same name make
        // ToImmutableDictionary throw during construction. For example, a stream named "Disk2" at
        // index 0 followed by an unnamed stream at index 1 would collide.
        _diskPartitions = GetPartitions(streams).ToImmutableDictionary(x => x.Item1, y => y.Item2);
    }

    /// <summary>
    /// Each stream's position in the sequence is passed as diskNumber, which numbers unnamed disks.
    /// </summary>
    private IEnumerable<(string, ImmutableDictionary<string, PhysicalVolumeInfo>)> GetPartitions(IEnumerable<DiskStream> streams) => streams.SelectIndex(GetPartitionsFromStream);

    private static (string, ImmutableDictionary<string, PhysicalVolumeInfo>) GetPartitionsFromStream(DiskStream stream, int diskNumber)
    {
        // The number is one-based. An unnamed third stream (index 2) becomes "Disk3", while a
        // named stream keeps its own name.
        var diskName = stream.Name != "" ? stream.Name : $"Disk{diskNumber + 1}";
        var parts = GetPartitionsFromManager(GetVolumeManager(stream));
        return (diskName, parts);
    }

    /// <summary>
    /// Only volumes backed by a partition, or covering the entire disk, are kept. Numbering counts
    /// just those kept volumes, in the order GetPhysicalVolumes yields them, so a filtered-out
    /// volume leaves no gap.
    /// </summary>
    private static ImmutableDictionary<string, PhysicalVolumeInfo> GetPartitionsFromManager(VolumeManager volManager)
    {
        // Names are "Partition1", "Partition2"... A disk with no partition table (such as an ISO
        // image) is one whole-disk volume, named "Partition1".
        var partitionNumber = 1;
        // NOTE : If we use an ImmutableDictionary, we will never update the partition list with newcomers!
        return
            volManager.GetPhysicalVolumes()
                .Where(volume => volume.Partition != null || volume.VolumeType == PhysicalVolumeType.EntireDisk)
                .ToImmutableDictionary(
                    _ => $"Partition{partitionNumber++}",
                    y => y);
    }

    private static VolumeManager GetVolumeManager(DiskStream stream)
    {
        // A VHDX image must be read through its container format before partitions can be found,
        // so it is wrapped in a Vhdx Disk. Ownership.None keeps DiscUtils from disposing the
        // caller's stream, and any other disk type is handed to VolumeManager as a raw stream.
        if (stream.DiskType == DiskType.Vhdx) return new VolumeManager(new DiscUtils.Vhdx.Disk(new List<DiscUtils.Vhdx.DiskImageFile>() { new DiscUtils.Vhdx.DiskImageFile(stream.Stream, Ownership.None) }, Ownership.None));
        return new VolumeManager(stream.Stream);
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    private void Dispose(bool disposing)
    {
        // Only the cached file systems are disposed. The disk streams and volume managers are left
        // alone.
        if (!disposing) return;
        if (!_diskFileSystems.IsNullOrEmpty())
            _diskFileSystems.Values.ForEach(d => d.Dispose());
    }

    /// <summary>
    /// The inputs are checked in order: an existing EntryPath is returned as is, then a Uri is
    /// converted, and an empty literal means the root. Anything else is split on the separator, so
    /// "Disk1/Partition1/a.txt" on Linux gives three segments.
    /// </summary>
    public EntryPath TryParse(AnyPath path, bool prefetchEntry = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        if (path.EntryPath != null) return path.EntryPath;
        if (path.Uri != null) return EntryPath.FromUri(path.Uri);
        if (path.LiteralPath == "") return EntryPath.Relative();
        return EntryPath.Relative(path.LiteralPath.Split(_directorySeparator));
    }

    /// <summary>
    /// Parses to local path, removing first (disk) and second (partition) directories.
    /// </summary>
    public string ParseToLocalPath(EntryPath path) => string.Join(_directorySeparator, path[2..]);

    /// <summary>
    /// Only the last segment of the DiscUtils entry name is appended. For example, a child entry
    /// "dir" + separator + "a.txt" under base path Disk1/Partition1/dir gives
    /// Disk1/Partition1/dir/a.txt.
    /// </summary>
    public EntryPath ExtendEntryPath(EntryPath basePath, string extension) => basePath / extension.Split(_directorySeparator).Last();

    // DiscUtils gives a file or directory info (DiscFileInfo, DiscDirectoryInfo) only from GetFileInfo / GetDirectoryInfo
    private static DiscFileSystemInfo GetFileSystemInfo(DiscFileSystem fileSystem, string path) =>
        fileSystem.FileExists(path) ? fileSystem.GetFileInfo(path) : fileSystem.DirectoryExists(path) ? fileSystem.GetDirectoryInfo(path) : fileSystem.GetFileSystemInfo(path);

    /// <summary>
    /// A missing entry never counts as a directory, whatever info type it came back as.
    /// </summary>
    private static bool IsDirectory(DiscFileSystemInfo discFileSystemInfo)
    {
        if (!discFileSystemInfo.Exists) return false;
        return discFileSystemInfo is DiscDirectoryInfo;
    }

    /// <summary>
    /// Returns null for the root path or for an unknown disk name.
    /// </summary>
    private ImmutableDictionary<string, PhysicalVolumeInfo>? GetDisk(EntryPath path) =>
        path.Length <= 0 ? null : _diskPartitions.GetValueOrDefault(path[0]);

    /// <summary>
    /// A path with fewer than two segments, an unknown disk or an unknown partition all give null.
    /// </summary>
    private PhysicalVolumeInfo? GetPartition(EntryPath path) =>
        path.Length >= 2 ? GetDisk(path)?.GetValueOrDefault(path[1]) : null;

    /// <summary>
    /// The result is a cached or newly opened file system plus the path inside it. For
    /// Disk1/Partition2/dir/a.txt that is the Partition2 file system and "dir" + separator +
    /// "a.txt". A path with only one segment, or none, returns (null, "") without throwing, even
    /// when throwNotFound is set.
    /// </summary>
    public (DiscFileSystem? FileSystem, string LocalPath) GetDiskFileSystem(EntryPath path, bool throwNotFound)
    {
        // we need at least disk/partition
        if (path.Length <= 1) return (null, "");

        // The cache is locked on the dictionary itself, separately from the monitor taken by
        // Lock(). This keeps lookup and insertion atomic, so a partition is opened only once.
        lock (_diskFileSystems)
        {
            var (diskName, partitionName) = (path[0], path[1]);
            var fileSystem = _diskFileSystems.GetValueOrDefault((diskName, partitionName));
            if (fileSystem != null)
                return (fileSystem, ParseToLocalPath(path));

            var partition = GetPartition(path);

            if (partition == null && throwNotFound)
                throw new FileSystem9EntryNotFoundException("Cannot fetch any file system from this partition.", path);

            // A missing partition reaching this point (with throwNotFound false) yields (null,
            // ""). The same result comes back when no file system is detected, and that case falls
            // through to the throw or to the empty result below.
            var newFs = AddDiskFileSystem(partition, path);
            if (newFs.FileSystem != null || newFs.LocalPath != "")
                return newFs;
        }
        if (throwNotFound)
            throw new FileSystem9EntryNotFoundException("File system not found for this path.", path);
        return (null, "");
    }

    public (DiscFileSystem? FileSystem, string LocalPath) GetDiskFileSystem(EntryPath path)
    {
        return GetDiskFileSystem(path, true);
    }

    private (DiscFileSystem? FileSystem, string LocalPath) AddDiskFileSystem(PhysicalVolumeInfo? partitionToExtractFrom, EntryPath path)
    {
        if (partitionToExtractFrom == null) return (null, "");

        var (diskName, partitionName) = (path[0], path[1]);
        // The partition is opened as a stream only for format detection. If nothing is recognised,
        // the partition is not cached, so detection runs again on the next call.
        var fileSystemInfo = FileSystemManager.DetectFileSystems(partitionToExtractFrom.Open());
        if (fileSystemInfo.Count <= 0) return (null, "");

        // When several formats match, the first one detected wins.
        var fileSystem = fileSystemInfo.First().Open(partitionToExtractFrom);
        _diskFileSystems.Add((diskName, partitionName), AdjustOptions(fileSystem));
        return (fileSystem, ParseToLocalPath(path));
    }

    /// <summary>
    /// Every branch returns the same instance it received, so the reference cached by
    /// AddDiskFileSystem and the one it returns are identical. Only NTFS options actually change.
    /// </summary>
    private DiscFileSystem AdjustOptions(DiscFileSystem fileSystem) => fileSystem switch
    {
        FatFileSystem fatFileSystem => AdjustFatOptions(fatFileSystem),
        NtfsFileSystem ntfsFileSystem => AdjustNtfsOptions(ntfsFileSystem),
        ExtFileSystem extFileSystem => AdjustExtOptions(extFileSystem),
        _ => fileSystem
    };

    private static DiscFileSystem AdjustFatOptions(FatFileSystem fatFileSystem) => fatFileSystem;


    public DiscFileSystem AdjustExtOptions(ExtFileSystem extFileSystem) => extFileSystem;

    private static DiscFileSystem AdjustNtfsOptions(NtfsFileSystem ntfsFileSystem)
    {
        // windows as stored hidden and system information in other fields, not the FileAttributes
        // so, here we instruct DiscUtils to not hide anything...
        var ntfsOptions = (NtfsOptions)ntfsFileSystem.Options;
        ntfsOptions.HideHiddenFiles = false;
        ntfsOptions.HideSystemFiles = false;
        return ntfsFileSystem;
    }

    private IEnumerable<EntryPath> GetAllDisks() => _diskPartitions.Select(disk => EntryPath.Relative(disk.Key));

    private IEnumerable<EntryPath> GetPartitionsFromDisk(EntryPath path) =>
        (GetDisk(path) ?? throw new FileSystem9EntryNotFoundException("Disk not found.", path))
        .Select(partition => EntryPath.Relative(path[0], partition.Key));

    // every DiscUtils is a bit different to navigate
    // so we implement the navigation for each supported file system
    private List<EntryPath> GetFilesFromPartition(EntryPath path)
    {
        // This throws FileSystem9EntryNotFoundException when the disk, the partition or its file
        // system cannot be found.
        var (fileSystem, localPath) = GetDiskFileSystem(path);
        // cannot navigate swap fs
        if (fileSystem is DiscUtils.Swap.SwapFileSystem) return new List<EntryPath>();
        try
        {
            var discFileSystemInfo = GetFileSystemInfo(fileSystem, localPath);
            // files have no child
            if (localPath.Length > 0 && !IsDirectory(discFileSystemInfo)) return new List<EntryPath>();

            // Entries whose info reports Exists as false are dropped before they are mapped to
            // child paths.
            return fileSystem.GetFileSystemEntries(localPath)
                .Where(e => GetFileSystemInfo(fileSystem, e).Exists)
                .Select(p => ExtendEntryPath(path, p))
                .ToList();
        }
        // this happens under linux for reparse points
        catch (Exception ex) when (ex is NullReferenceException or DirectoryNotFoundException)
        {
            var info = GetFileSystemInfo(fileSystem, localPath);
            // If the failing entry is a file, it simply has no children. A directory that fails is
            // rethrown, wrapped with the path.
            if (info.Exists && info is DiscFileInfo)
                return new List<EntryPath>();
            throw new FileSystem9EntryException("Cannot get children of file", path, ex);
        }
    }

    public EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var parsedPath = TryParse(path);
        // A file needs at least three segments: disk, partition and one entry inside the
        // partition.
        if (parsedPath.Length <= 2)
            throw new FileSystem9EntryException("Cannot open anything other than a file.", parsedPath);
        // The monitor stays held for the rest of the call, including the GetVersions and GetForks
        // calls below.
        using var _ = Lock();
        var (fileSystem, localPath) = GetDiskFileSystem(parsedPath);
        // file must exist
        if (!GetFileSystemInfo(fileSystem, localPath).Exists)
            throw new FileSystem9EntryNotFoundException("File not found.", parsedPath);
        Stream stream;
        try
        {
            // The stream is built from a factory that opens the file and from the Lock method,
            // then wrapped in a 2 MiB buffer. An IOException from this construction is rethrown as
            // FileSystem9EntryException.
            stream = new BufferedStream(new DiscUtilsDynamicStream(() => fileSystem.OpenFile(localPath, FileMode.Open), Lock)
            , UnitsUtility.MiB(2));
        }
        catch (IOException ex)
        {
            throw new FileSystem9EntryException("Cannot open file.", parsedPath, ex);
        }
        // With no version requested, the last entry from GetVersions is used. For files that is
        // the single entry built from LastWriteTimeUtc.
        version ??= GetVersions(path)?.Last();
        // The fork list from GetForks must contain the main data fork. Otherwise
        // FileSystem9EntryNotFoundException is thrown.
        return new EntryStream(stream, TryParse(path), version.Value, (EntryForkID)(GetForks(path).FirstOrDefault(f => ((EntryForkID)f).IsMainData()) ?? throw new FileSystem9EntryNotFoundException("Main data fork not found.", parsedPath)));
    }

    public IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var parsedPath = TryParse(path);
        using var _ = Lock();
        // Depth decides what a child is. The root lists disks, a disk lists its partitions as
        // disk/partition paths, and deeper paths list file system entries.
        return parsedPath.Length switch
        {
            // disks
            0 => GetAllDisks(),
            1 => GetPartitionsFromDisk(parsedPath),
            _ => GetFilesFromPartition(parsedPath),
        };
    }

    // at least a monitor per volume manager is required (not per instance...)
    private IDisposable Lock() => MonitorLock.Enter(_lock);

    // no version support to date
    public ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // The root, a known disk and a known partition each report an empty version list.
        // Everything else, including an unknown disk or partition, falls through to
        // GetVersionsFromPartition.
        var parsedPath = TryParse(path);
        using var _ = Lock();
        // file systems + partitions = folder
        switch (parsedPath.Length)
        {
            case 0:
                return ImmutableArray<EntryVersionInformation>.Empty;

            // lone disk
            case 1 when GetDisk(parsedPath) != null:
                return ImmutableArray<EntryVersionInformation>.Empty;

            case 2 when GetPartition(parsedPath) != null:
                return ImmutableArray<EntryVersionInformation>.Empty;
        }
        return GetVersionsFromPartition(parsedPath);
    }

    private ImmutableArray<EntryVersionInformation>? GetVersionsFromPartition(EntryPath parsedPath)
    {
        // Passing false means an unknown partition, or one with no detectable file system, yields
        // null here rather than an exception.
        var (fileSystem, localPath) = GetDiskFileSystem(parsedPath, false);
        if (fileSystem == null) return null;
        var info = GetFileSystemInfo(fileSystem, localPath);
        if (!info.Exists) return null;
        // Only files carry a size, taken from their length. Directories get a null size.
        var entrySize = info is DiscFileInfo fileInfo ? new EntrySize(null, fileInfo.Length, null) : null;
        // A partition root gets the NestedContainer attribute; everything below it is reported
        // without one.
        var extendedAttributes = localPath == "" ? EntryVersionInformationAttributes.NestedContainer : EntryVersionInformationAttributes.None;
        // The single version is stamped with LastWriteTimeUtc, so repeated calls on an unchanged
        // entry give the same version time.
        return ImmutableArray.Create(new[]
        {
            new EntryVersionInformation(info.LastWriteTimeUtc, entrySize, info.CreationTimeUtc, info.LastWriteTimeUtc, info.Attributes.ToEntryVersionType(), info.Attributes.ToEntryVersionAttributes(), extendedAttributes: extendedAttributes )
        });
    }

    public IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Forks are only read from entries inside a partition, which means at least three
        // segments.
        var parsedPath = TryParse(path);
        if (parsedPath.Length <= 2) // should be in the file
            throw new FileSystem9EntryException("Forks can only be fetched from files.", parsedPath);
        DiscFileSystem fileSystem;
        string localPath;
        DiscFileSystemInfo info;
        using (Lock())
        {
            (fileSystem, localPath) = GetDiskFileSystem(parsedPath);
            info = GetFileSystemInfo(fileSystem, localPath);
            if (!info.Exists)
                throw new FileSystem9EntryNotFoundException("Cannot get forks : file does not exist.", parsedPath);
            // A directory has no forks, while a file has exactly one main data fork whose length
            // is the file length.
            return IsDirectory(info) ? Array.Empty<EntryForkInformation>() : new[] { new EntryForkInformation(EntryForkID.MainData, (ulong)((DiscFileInfo)info).Length, false) };
        }
    }

    public EntryStream OpenFork(AnyPath path, EntryForkID entryFork, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var parsedPath = TryParse(path);
        using var _ = Lock();
        var (fileSystem, localPath) = GetDiskFileSystem(parsedPath);
        // Only the main data fork of an existing non-directory is served, by delegating to Open
        // with the same arguments. Any other fork, or a directory, ends in
        // FileSystem9EntryNotFoundException.
        if (!IsDirectory(GetFileSystemInfo(fileSystem, localPath)) && Equals(entryFork, EntryForkID.MainData))
            return Open(path, version, access, transactionSource, identitySource);
        throw new FileSystem9EntryNotFoundException("Entry fork not found.", parsedPath);
    }

    public EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null, IEnumerable<CultureInfo>? cultureInfos = null)
    {
        // No disk is touched and no lock is taken here. The icon depends only on how many segments
        // the path has.
        var parsedPath = TryParse(path);
        var depth = parsedPath.Length;
        // Depth 0 or 1 gives the disk icon, depth 2 the partition icon, and anything deeper the
        // file icon.
        var imageName = depth switch { 0 or 1 => "HardDisk.png", 2 => "Partition.png", _ => "File.png" };
        var imageData = typeof(Resource).GetSiblingResourceBytes(imageName);
        return new EntryDisplayInformation(parsedPath.Name, imageData, "image/png");
    }

    public EntryStream CreateFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        // Fork creation is not offered, in line with CanCreate returning false.
        throw new NotSupportedException();
    }

    public void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Deletion is not offered for any path.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Every path reports false, so callers can see that creation is unavailable before calling
    /// Create.
    /// </summary>
    public bool CanCreate(AnyPath path) => false;
    
    public EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        // Creating entries throws for any path.
        throw new NotSupportedException();
    }

    public void CheckConnection(AnyPath path, ConnectionCheckType checkType)
    {
        // A connection check throws for any path and check type.
        throw new NotSupportedException();
    }
}
