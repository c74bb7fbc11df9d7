using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.IO.Security.Key;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using System.Buffers;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.Backup.Storage.IO.FS9.Fragment;

/// <summary>
/// File system based on fragment storage
/// </summary>
/// <seealso cref="GalrozaOne.IO.FS9.FileSystem9{GalrozaOne.Backup.Storage.IO.FS9.Fragment.FragmentEntry}" />
[FileSystem9ExceptionWrapper]
public partial class FragmentFileSystem9 : FileSystem9<FragmentEntry>, IServiceProvider, IPurgeFileSystem9, IAuditFileSystem9, IAttributesFileSystem9, ICopyFileSystem9, IFragmentFileSystem9, ICheckFileSystem, IBatchFileSystem9
{
    private string fileSystemName;
    private int? keyIndex;
    private readonly CryptoTransformCache cryptoTransformCache;
    private readonly INameCache? nameCache;
    /// <summary>
    /// The root of this file system
    /// </summary>
    private readonly FragmentEntry rootEntry;
    private readonly FragmentFileSystemParameters parameters;
    private readonly IFileSystem9 innerFileSystem;
    private EventHandler<IOEventArgs>? ioEventHandler;
    private EventHandler<IOEventArgs>? ioEndedHandler;
    private readonly object syncRoot = new();

    /// <summary>
    /// Special file prefix
    /// </summary>
    public const string SpecialFilePrefix = "~";
    /// <summary>
    /// Version specification prefix
    /// </summary>
    public const string VersionSpecificationPrefix = "v";
    /// <summary>
    /// Folder specification
    /// </summary>
    public const string FolderSpecification = "folder";
    /// <summary>
    /// Informtion object specification
    /// </summary>
    public const string InfoSpecification = "info";
    /// <summary>
    /// A prefix when data is incomplete
    /// </summary>
    public const string IncompleteNameMarker = "~";

    /// <summary>
    /// The files directory name
    /// </summary>
    public const string FilesDirectoryName = "files";
    /// <summary>
    /// The fragments directory name
    /// </summary>
    public const string FragmentsDirectoryName = "fragments";
    /// <summary>
    /// The "purge" directory name
    /// </summary>
    public const string PurgeDirectoryName = "purge";
    /// <summary>
    /// The "data" directory name
    /// </summary>
    public const string FragmentDataFileName = "data";

    /// <summary>
    /// Each thread gets its own buffer, so concurrent operations do not share scratch space; the
    /// buffer is null until a thread first allocates it.
    /// </summary>
    [ThreadStatic]
    private static byte[]? scratchBuffer;

    [ThreadStatic]
    private static byte[]? secondaryScratchBuffer;

    private readonly ICache<(FragmentReference, TransactionSource, IdentitySource), byte[]> checkCache;
    private bool isInitialized;
    private readonly ISerializer parametersSerializer;
    private readonly Regex fragmentNameRegex;
    private readonly Regex versionNameRegex;
    private readonly Regex folderNameRegex;
    private readonly Regex hashLineRegex;

    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentFileSystem9"/> class.
    /// </summary>
    /// <param name="storageFileSystem9">The storage file system.</param>
    /// <param name="encryptionKey">The encryption key.</param>
    /// <param name="nameCache">The optional name cache</param>
    public FragmentFileSystem9(IFileSystem9 storageFileSystem9, EncryptionKeyspan encryptionKey, INameCache? nameCache = null)
        : this(storageFileSystem9, FragmentFileSystemParameters.Default with { EncryptionKey = encryptionKey, NameCache = nameCache })
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FragmentFileSystem9"/> class.
    /// </summary>
    /// <param name="storageFileSystem9">The storage file system.</param>
    /// <param name="parameters">The file system parameters.</param>
    public FragmentFileSystem9(IFileSystem9 storageFileSystem9, FragmentFileSystemParameters parameters)
    {
        innerFileSystem = storageFileSystem9;
        this.parameters = parameters;
        cryptoTransformCache = new();
        nameCache = this.parameters.NameCache;
        rootEntry = new(EntryPath.Relative(), null);
        checkCache = new MemoryCache<(FragmentReference, TransactionSource, IdentitySource), byte[]>(16);
        parametersSerializer = new DataContractJsonSerializer();
        // the lines that PurgeVersionScript writes through the FunctionCall resources of PassiveScripts
        folderNameRegex = new Regex(@"^purgeVersion\(, (?<version>.*)\)$", RegexOptions.Compiled);
        hashLineRegex = new Regex(@"^purgeFragment\(, (?<h1>[^,]*), (?<h2>[^,]*), (?<hash>[^,]*), (?<versionLink>[^,)]*)\)$", RegexOptions.Compiled);
    }

    /// <summary>
    /// This buffer is static and shared by all instances and threads.
    /// </summary>
    private static readonly byte[] copyBuffer = new byte[1024];

    private static readonly ISerializer serializer = new BinarySerializer(false);

    /// <summary>
    /// Throws when the inner file system does not expose batch operations.
    /// </summary>
    private IBatchFileSystem9 GetBatchFileSystem() => GetInnerFileSystem().AsService<IBatchFileSystem9>() ?? throw new InvalidOperationException();

    /// <summary>
    /// Gets the batch size for read or write operations.
    /// 1 means that read and writes are handles one by one
    /// More means that reads/write will we read/write in chunks
    /// </summary>
    public int BatchSize => GetBatchSize();

    /// <inheritdoc />
    public ImmutableArray<EntryPath> TryPreload(IEnumerable<AnyPath> paths, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
    {
        return ToEntryPaths(paths, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public bool TryWrite(IEnumerable<(AnyPath path, byte[] content)> files, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
    {
        return CanWriteFragments(files, access, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public bool TryDelete(IEnumerable<AnyPath> paths, EntryAccess access = EntryAccess.Write, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
    {
        return TryPurge(paths, access, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public IEnumerable<IGrouping<EntryPath, EntryPath>> TryLoadDirectoriesChildren(IEnumerable<EntryPath> directories, int recursionDepth, TransactionSource? transactionSource = default, IdentitySource? identitySource = default)
    {
        return EnumerateDirectoriesChildren(directories, recursionDepth, transactionSource, identitySource);
    }

    /// <inheritdoc />
    public FileSystemCheckReport Check(FileSystemCheckOptions options)
    {
        // With no directory in the options, the check starts from the root of this file system.
        var entry = options.Directory is { Length: > 0 } directory ? GetEntry(directory, null, null) : rootEntry;
        // Data count checks come first in the report, followed by the directory checks.
        var checks = CheckFilesDirectory(options).ToList();
        checks.AddRange(CheckDirectory(entry, options));
        return new(checks);
    }

    private IEnumerable<FileSystemCheck> CheckFilesDirectory(FileSystemCheckOptions o)
    {
        // Without the DataCount flag, and also when the files directory is absent, no data count
        // checks are produced.
        if (!o.Flags.HasAny(FileSystemCheckFlags.Missing))
            return Array.Empty<FileSystemCheck>();
        EntryPath filesDirectory = o.Directory / FilesDirectoryName;
        if (!GetInnerFileSystem().Exists(filesDirectory, EntryAccess.Read))
            return Array.Empty<FileSystemCheck>();
        return EnumerateFileChecks(filesDirectory, o);
    }

#if false // a repeat: the check of version files builds from the EnumerateFileChecks that is built
    [SuppressMessage("Style", "IDE0060:Supprimer le paramètre inutilisé", Justification = "We want to ensure the whole storage is read, so we use existing iterators")]
    private IEnumerable<FileSystemCheck> EnumerateFileChecks(EntryPath path, FileSystemCheckOptions options)
    {
        // The checker is disposed only once enumeration ends or the caller disposes the iterator,
        // so consumers must enumerate fully or dispose to release it.
        using var checker = new FragmentFileSystem9DataReferenceCountChecker(this);
        foreach (var check in checker.Check(path))
            yield return check;
    }

#endif

    private IEnumerable<EntryPath> GetFragmentChildren(FileSystemCheckOptions o)
    {
        EntryPath fragmentsDirectory = o.Directory / FragmentsDirectoryName;
        if (!GetInnerFileSystem().Exists(fragmentsDirectory, EntryAccess.Read))
        {
            Log9.Write("No storage in there");
            return Array.Empty<EntryPath>();
        }
        // Children are ordered by name so that time folders are visited in name order.
        var potentialTimeFolders = GetInnerFileSystem().GetChildren(fragmentsDirectory, EntryAccess.Read)
            .OrderBy(p => p.Name);
        // The children are read before returning, so the caller gets a materialized sequence
        // rather than a deferred query on the inner file system.
        return potentialTimeFolders.Read();
    }


    private IEnumerable<FileSystemCheck> CheckVersions(EntryPath path, DateTime from, DateTime to, ICache<string, bool> validFragments, FileSystemCheckOptions options)
    {
        HashSet<EntryPath> missingVersions = new();
        var children = GetInnerFileSystem().GetChildren(path, EntryAccess.Read).ToSet();
        // The prefix match is ordinal and case-sensitive, so names starting with an upper-case "V"
        // are not treated as versions.
        var versions = children.Where(c => c.Name.StartsWith(VersionSpecificationPrefix, false, CultureInfo.InvariantCulture)).ToSet();
        // SingleOrDefault throws if more than one child is named "@", and yields null when there
        // is none.
        var links = children.SingleOrDefault(c => c.Name == "@");
        var checks = new List<FileSystemCheck>();
        if (options.Flags.HasAny(FileSystemCheckFlags.Missing))
            checks.AddRange(CheckLinks(validFragments, versions, to, options, missingVersions));
        foreach (var missingVersion in missingVersions)
            Log9.WriteError($"Missing version {missingVersion} (referenced from links)");
        // The linked-version and orphan-file checks are mutually exclusive on the same CanWrap
        // result, so each folder gets exactly one of the two.
        if (CanWrap(children, links))
            checks.AddRange(CheckLinkedVersions(links, children, to, options));
        if (!CanWrap(children, links))
            checks.AddRange(CheckOrphanFiles(path, versions, options));
        // The expired-version check runs only when there are no version children and CanWrap
        // holds, so a folder that still has versions is never reported as stale.
        if (!versions.Any() && CanWrap(children, links))
            checks.AddRange(CheckExpiredVersions(links, from, TimeSpan.FromDays(7), options));
        return checks;
    }

    private DateTime? GetLatestWriteTime(EntryPath path)
    {
        var lastVersions = GetInnerFileSystem().GetLatestVersions(path, EntryAccess.Read);
        // A null result from the inner file system means no version information, which is distinct
        // from an empty list; both yield null here.
        if (lastVersions == null)
            return default;
        return lastVersions.Value.FirstOrDefault()?.LastWriteTimeUtc;
    }

    private IEnumerable<FileSystemCheck> CheckLinkedVersions(EntryPath version, ICollection<EntryPath> versions, DateTime to, FileSystemCheckOptions options)
    {
        // Children whose names start with the incomplete marker are partial writes; one error is
        // reported for the whole set, not one per child.
        var incompleteNames = versions.Where(nv => nv.Name.StartsWith(IncompleteNameMarker, false, CultureInfo.InvariantCulture)).ToList();
        if (!incompleteNames.Any())
            yield break;
        FormattableString message = $"Some partial children: {string.Join(", ", incompleteNames.Select(n => n.Name))} @ {version} at {options.Directory}";
        Log9.WriteError(message);
        yield return new FileSystemCheck { Level = Log9Level.Error, Legend = message, Reason = FileSystemCheckFlags.Versions };
    }

    private IEnumerable<FileSystemCheck> CheckExpiredVersions(EntryPath path, DateTime from, TimeSpan acceptableRange, FileSystemCheckOptions options)
    {
        var latestVersions = GetInnerFileSystem().GetLatestVersions(path, EntryAccess.Read);
        if (latestVersions == null)
            yield break;
        // When the list of latest versions is empty, FirstOrDefault returns null and the check
        // stops without reporting.
        var latestLastWriteTimeUtc = latestVersions.Value.FirstOrDefault()?.LastWriteTimeUtc;
        if (latestLastWriteTimeUtc is null)
            yield break;
        // Reports only when the latest write is more than acceptableRange before from; for
        // example, with a range of seven days, a latest write eight days before from yields an
        // error, while one exactly seven days before does not.
        if (from - latestLastWriteTimeUtc <= acceptableRange)
            yield break;
        FormattableString message = $"{path} has a missing version (latest in {latestLastWriteTimeUtc:yyyyMMdd})";
        Log9.WriteError(message);
        yield return new FileSystemCheck { Level = Log9Level.Error, Legend = message, Reason = FileSystemCheckFlags.Missing };
    }
}
