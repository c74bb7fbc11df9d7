using System.Collections.Immutable;
using System.Runtime.InteropServices;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Catalog;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Log;
using GalrozaOne.Memory;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Tar;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9.Tar;

/// <summary>
/// FileSystem9 on top of Tar
/// </summary>
/// <remarks>
/// Knowing FS9 is limited: no folder time, no folder rights,
/// Tar is much more advanced than that: time is per second, and tar has full Unix file modes.
/// We use this limitation so <see cref="DateTime"/> can't have any ms/ns part,
/// and Tar headers are using user/group 0.
/// </remarks>
[FileSystem9ExceptionWrapper]
public class TarFileSystem9 : FileSystem9<TarEntry>, IAuditFileSystem9
{
    private readonly object writeLock;
    private readonly Stream archiveStream;
    private readonly TarFileSystemFlags tarFlags;
    private readonly bool ownsArchiveStream;
    private readonly TarArchive tarArchive;
    /// <summary>
    /// Holds the padding bytes appended after file content. Its size is given as a range through
    /// Unit.From.
    /// </summary>
    private readonly ByteBuffer paddingBuffer = new();
    private readonly IEntryCatalog<CatalogTarEntry> entryCatalog;
    private readonly ManualResetEventSlim catalogReady = new();
    private Exception? catalogError;

    protected readonly char[] TarPathSeparator;

    /// <summary>
    /// Where the catalog of the archive may be kept.
    /// </summary>
    public EntryPath CatalogEntryDirectory { get; }

    /// <summary>
    /// The name the catalog of this archive is kept under.
    /// </summary>
    public string CatalogEntryNameBase { get; }

    /// <inheritdoc/>
    [method: ExecutionPoint]
    public event EventHandler<IOEventArgs>? DataWritten;

    /// <inheritdoc/>
    [method: ExecutionPoint]
    public event EventHandler<IOEventArgs>? DataRead;

    /// <summary>
    /// Initializes a new instance of the <see cref="TarFileSystem9"/> class.
    /// </summary>
    /// <param name="tarStream"></param>
    /// <param name="catalogEntryDirectory"></param>
    /// <param name="catalogEntryNameBase"></param>
    /// <param name="flags"></param>
    /// <param name="ownsStream"></param>
    public TarFileSystem9(Stream tarStream, EntryPath? catalogEntryDirectory = default, string? catalogEntryNameBase = default, TarFileSystemFlags flags = default, bool ownsStream = true)
    {
        this.archiveStream = tarStream;
        // Reads lock the archive stream itself (SubReaderStream), so writes take the same lock.
        this.writeLock = tarStream;
        this.tarFlags = flags;
        this.ownsArchiveStream = ownsStream;
        this.tarArchive = new TarArchive();
        CatalogEntryDirectory = catalogEntryDirectory ?? FileSystem9CatalogUtility.GetProbablyUniquePath(this);
        CatalogEntryNameBase = $"{catalogEntryNameBase ?? nameof(TarFileSystem9)}.{GetHashCode():x8}";

        entryCatalog = FileSystem9CatalogUtility.CreateCatalog<CatalogTarEntry>(this);
        // With a base name given, tar's own '/' is the only separator used to split and join tar
        // paths. With no base name, both platform separators are accepted when reading, and the
        // first is used when writing.
        if (catalogEntryNameBase is null)
            TarPathSeparator = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
        else
            TarPathSeparator = new char[] { '/' };

        // catalog builder...
        Task.Run(() => LoadInitialCatalog(!tarStream.CanSeek));
    }

    /// <summary>
    /// Gets the supported protocols.
    /// </summary>
    public override IEnumerable<string>? SupportedProtocols
    {
        [ExecutionPoint]
        get => null;
    }

    /// <summary>
    /// Waits catalog to be ready
    /// </summary>
    /// <returns></returns>
    /// <exception cref="FileSystem9CorruptionException"></exception>
    private IEntryCatalog<CatalogTarEntry> GetCatalog()
    {
        // Every catalog access blocks until the background load has finished or failed.
        catalogReady.Wait();
        if (catalogError != null)
            throw new FileSystem9CorruptionException("Tar is unreadable", EntryPath.Absolute(), catalogError);
        return entryCatalog;
    }

    private static CatalogTarEntry[] NoCatalogEntries() => [];

    private static EntryPath[] NoPaths() => [];

    /// <inheritdoc />
    [ExecutionPoint]
    protected void OnDataWritten(IOEventArgs e)
        => DataWritten.Raise(this, e);

    /// <inheritdoc />
    [ExecutionPoint]
    public void OnDataWrittenWithHandler(IOEventArgs args)
        => DataWritten.Raise(this, args);

    /// <inheritdoc />
    [ExecutionPoint]
    protected void OnDataRead(IOEventArgs e)
        => DataRead.Raise(this, e);

    private void OnPhysicalDataWritten(object? sender, EventStreamTransferEventArgs e)
        => OnDataWritten(IOEvent.FromPhysical(e.BytesTransferred));

    private void OnPhysicalDataRead(object? sender, EventStreamTransferEventArgs e)
        => OnDataRead(IOEvent.FromPhysical(e.BytesTransferred));

    /// <inheritdoc />
    [ExecutionPoint]
    protected override void LightDispose(bool disposing)
    {
        entryCatalog.Dispose();
        // The end-of-archive marker is written only when the stream is writable, so a read-only
        // archive is left as it is. Reads move the position, so the marker goes at the end.
        if (archiveStream.CanWrite)
        {
            archiveStream.Seek(0, SeekOrigin.End);
            tarArchive.WriteEnd(archiveStream);
        }
        if (ownsArchiveStream)
            archiveStream.Dispose();
        GC.SuppressFinalize(this);
    }

    private void SignalCatalogReady()
    {
        this.catalogReady.Set();
    }

    #region Building catalog

    /// <summary>
    /// Checks content and builds FS catalog
    /// </summary>
    /// <param name="scanPath">The catalog path, or null to load directly.</param>
    /// <param name="scanFileSystem">The file system holding the scan marker.</param>
    [Fork]
    [ExecutionPoint]
    private void BuildCatalog(EntryPath? scanPath, IFileSystem9 scanFileSystem)
    {
        if (scanPath is null)
        {
            LoadInitialCatalog(false);
            return;
        }

        ScanCatalog(scanPath, scanFileSystem);
    }

    private void ScanCatalog(EntryPath scanPath, IFileSystem9 scanFileSystem)
    {
        // path will be temporary, so that it never is listed
        var fileSystem = scanFileSystem;
        // The marker sits next to the scan path. If it already existed when the scan began, an
        // earlier scan was interrupted, so the catalog is fully reloaded.
        var markerPath = scanPath.GetParent() / (scanPath.Name + ".scanning");

        try
        {
            var markerExisted = fileSystem.Exists(markerPath, EntryAccess.Read);
            using var markerStream = fileSystem.Create(markerPath, access: EntryAccess.Write | EntryAccess.Truncate);
            LoadInitialCatalog(markerExisted);
        }
        catch (FileSystem9SharingViolationException e)
        {
            Log9.WriteWarning($"Sharing violation on {e.EntryPath}");
            // Another process holds the marker. This waits, polling every 10 seconds for up to an
            // hour, until the marker is gone.
            Fiber.SleepUntil(() => !fileSystem.Exists(markerPath, EntryAccess.Read), UnitsUtility.Seconds(10), UnitsUtility.Hours(1));
        }
        finally
        {
            // The marker is removed whether the scan succeeded or failed, so the next scan does
            // not see a stale one.
            fileSystem.TryRemove(markerPath, EntryAccess.Write);
        }
    }

    private void LoadInitialCatalog(bool forceLoad)
    {
        try
        {
            // When forceLoad is false and the root already has children in the catalog, the
            // archive is not scanned again. Otherwise the headers are read.
            if (forceLoad || this.entryCatalog.GetChildren(EntryPath.Relative()) == null)
            {
                // An archive with no headers still needs an empty root. Without it, the root
                // lookup stays null and later calls would treat the catalog as not built.
                if (LoadCatalog(entryCatalog) == 0)
                    entryCatalog.Set(EntryPath.Relative(), NoCatalogEntries());
            }
        }
        catch (FileSystem9SharingViolationException)
        {
            // ignore: already in creation/destruction
        }
        catch (Exception e)
        {
            this.catalogError = e;
        }

        // Set in every case, including after a stored error. Otherwise GetCatalog would block
        // forever, and it rethrows the error as corruption instead.
        catalogReady.Set();
    }

    #endregion Building catalog

    private void CheckAccess(EntryAccess access)
    {
        if (access.HasAny(EntryAccess.Read) && !this.archiveStream.CanRead)
            throw Regular(new InvalidOperationException("Can not read from stream"));
        if (access.HasAny(EntryAccess.Write) && !archiveStream.CanWrite)
            throw Regular(new InvalidOperationException("Can not write to stream"));
    }

    #region Builds and loads catalog

    /// <summary>
    /// Loads headers and associates them to catalog
    /// </summary>
    /// <param name="catalog"></param>
    /// <returns></returns>
    [ExecutionPoint]
    protected virtual int LoadCatalog(IEntryCatalog<CatalogTarEntry> catalog)
    {
        int count = 0;
        foreach (var (header, position) in this.tarArchive.EnumerateHeaders(this.archiveStream))
        {
            // Empty segments are dropped, so a leading, trailing or doubled separator makes no
            // extra level. For example, "a//b/" becomes a/b.
            var path = EntryPath.Relative(header.FileName.Split(TarPathSeparator, StringSplitOptions.RemoveEmptyEntries));
            // Only directory headers get a null length. That null is also what marks the entry as
            // a folder.
            ulong? length = header.FileType == TarFileType.Directory ? null
                : (ulong?)header.FileLength;
            var catalogEntry = new CatalogTarEntry
            {
                Path = path, ContentPosition = position, Length = length, TimeStamp = (int)header.TimeStamp, IsFolder = !length.HasValue
            };
            Log9.WriteDebug($"Tar catalog found “{path}”");
            // Parents are created before the entry is added, because a child can appear in the
            // archive without any header for its folder.
            EnsureFolders(path.GetParent(), catalog);
            count++;
            // Update is called for every header. When a later header has the same path, it updates
            // the entry again.
            catalog.Update(catalogEntry);
        }

        return count;
    }

    /// <summary>
    /// Recursive: the ancestors are created from the root downwards. Stops at null or at any folder
    /// that already has a child list.
    /// </summary>
    private static void EnsureFolders(EntryPath? path, IEntryCatalog<CatalogTarEntry> catalog)
    {
        if (path is null)
            return;

        if (catalog.GetChildren(path) != null)
            return;

        // containing folders not found, let's build them
        var parent = path.GetParent();
        EnsureFolders(parent, catalog);
        // The root has no parent entry to register under, so it only gets an empty child list.
        if (parent is not null)
            catalog.Update(new CatalogTarEntry { IsFolder = true, Path = path });
        catalog.Set(path, NoCatalogEntries());
    }

    #endregion Builds and loads catalog

    #region Virtual methods

    /// <inheritdoc />
    [ExecutionPoint]
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write,
        EntryVersionType type = EntryVersionType.File, EntryVersionAttributes attributes = EntryVersionAttributes.None,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null, ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        // create writes a whole file
        CheckAccess(access);
        var entryPath = GetEntryPath(path);
        var parentEntry = GetOrCreateFolder(entryPath.GetParent());
        var timeStamp = version ?? Time.Now.DateTimeUtc;
        if (type == EntryVersionType.Directory)
        {
            // create dir
            CreateFolder(parentEntry, entryPath.Name);
            return new EntryStream(NoStream.Instance, entryPath, timeStamp);
        }

        var created = CreateFile(parentEntry, entryPath.Name);
        return new EntryStream(created.stream, entryPath, timeStamp);
    }

    private TarEntry GetOrCreateFolder(EntryPath path)
    {
        var existing = TryGetEntry(path);
        if (existing != null)
            return existing;

        var parentEntry = GetOrCreateFolder(path.GetParent());
        return CreateFolder(parentEntry, path.Name).entry;
    }

    /// <summary>
    /// Creates a file for writing
    /// </summary>
    /// <param name="parentEntry"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    /// <exception cref="FileSystem9EntryAlreadyExistsException"></exception>
    private (Stream stream, DateTime timeStamp) CreateFile(TarEntry parentEntry, string name)
    {
        // Duplicates are refused, so one path never gets two versions through this file system.
        if (FindCatalogEntry(parentEntry, name, GetCatalog()) != null)
            throw new FileSystem9EntryAlreadyExistsException("file already exists", parentEntry / name);

        var now = Time.Now.DateTimeUtc;

        // Adding the parent folders to the catalog happens before any bytes are written, so the
        // new entry always has a listed parent.
        EnsureFolders(parentEntry, GetCatalog());

        // Tar time is stored in whole seconds, so the sub-second part of now is lost in the header
        // and in the catalog.
        var timeStamp = new DateTimeOffset(now).ToUnixTimeSeconds();
        var contentStream = new TemporaryStream(UnitsUtility.MiB(3), "TarWriterFS");

        // adding Disposed avoids a lot of dispose issues
        var stream = new EventStream(StreamRetainer.Retain(contentStream));
        stream.WriteData += (p, e) => OnDataWritten(IOEvent.From(e.BytesTransferred));
        // Runs once, when the caller disposes the write stream. The header must state the final
        // content length, so it can only be written after all content has been buffered. Holding
        // writeLock keeps header, content and padding contiguous at the end of the archive, where
        // reads may have moved the position away from.
        stream.Disposed += (p, e) =>
        {
            lock (writeLock)
            {
                // header
                archiveStream.Seek(0, SeekOrigin.End);
                var fileName = parentEntry / name;
                var entryHeader = new TarHeader
                {
                    FileName = this.GetFullPath(fileName), FileType = TarFileType.RegularFile,
                    TimeStamp = timeStamp, FileMode = TarFileMode.File, FileLength = contentStream.Length
                };
                tarArchive.WriteHeader(archiveStream, entryHeader);

                // ContentPosition is taken right after the header is written, so it points at the
                // first content byte. That is the offset Open later uses for the sub-reader.
                var entry = new CatalogTarEntry
                {
                    ContentPosition = archiveStream.Position, Length = (ulong)contentStream.Length, Path = fileName, TimeStamp = timeStamp
                };

                // copy
                contentStream.SeekToBegin();
                contentStream.Copy(archiveStream);
                contentStream.Dispose();

                // padding
                WritePadding();

                // update catalog
                this.GetCatalog().Update(entry);
            }
        };
        return (stream, now);
    }

    private void WritePadding()
    {
        lock (writeLock)
        {
            // padding
            var position = this.archiveStream.Position;
            // Tar data is laid out in whole blocks. With a 512-byte block and position 1300, the
            // offset is 276, so 236 padding bytes follow. A position already on a boundary needs
            // none.
            var blockOffset = position % this.tarArchive.BlockSize;
            if (blockOffset <= 0)
                return;
            var paddingLength = (int)(this.tarArchive.BlockSize - blockOffset);
            this.archiveStream.Write(this.paddingBuffer.Get(paddingLength), 0, paddingLength);
        }
    }

    #endregion Virtual methods

    #region FileSystem9<TarEntry>

    private (TarEntry entry, DateTime timeStamp) CreateFolder(TarEntry parentEntry, string name)
    {
        var path = parentEntry / name;

        if (FindCatalogEntry(parentEntry, name, GetCatalog()) != null)
            throw new FileSystem9EntryAlreadyExistsException("directory already exists", path);

        EnsureFolders(parentEntry, GetCatalog());

        var now = Time.Now.DateTimeUtc;
        var timeStamp = new DateTimeOffset(now).ToUnixTimeSeconds();
        var catalogEntry = new CatalogTarEntry { IsFolder = true, Path = path, TimeStamp = timeStamp };
        GetCatalog().Update(catalogEntry);
        // Gives the new folder an empty child list, so it can be listed and EnsureFolders stops at
        // it.
        GetCatalog().Set(path, NoCatalogEntries());

        // With VirtualFolders set, the folder exists only in the catalog and is not rebuilt from
        // the archive on a later load.
        if (!tarFlags.HasAny(TarFileSystemFlags.VirtualFolders))
        {
            // write entry to archive
            var entryHeader = new TarHeader
            {
                FileName = GetFullPath(path), FileType = TarFileType.Directory,
                TimeStamp = timeStamp, FileMode = TarFileMode.Directory
            };
            lock (writeLock)
            {
                archiveStream.Seek(0, SeekOrigin.End);
                tarArchive.WriteHeader(archiveStream, entryHeader);
            }
        }

        return (new TarEntry(path, catalogEntry), now);
    }

    [ExecutionPoint]
    protected string GetFullPath(EntryPath entryPath)
        => string.Join(TarPathSeparator[0].ToString(), entryPath.Parts);

    /// <inheritdoc />
    [ExecutionPoint]
    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        CheckAccess(access);
        var entry = GetEntry(path);

        // fake time if it doesn't exist
        var timeStamp = version ?? Time.Now.DateTimeUtc;

        // Folders have no content, so they open as an empty stream.
        if (!entry.CatalogEntry.Length.HasValue)
            return new EntryStream(NoStream.Instance, entry, timeStamp);

        // Reads straight from the archive at the recorded offset. No copy of the content is made.
        var contentStream = new SubReaderStream(archiveStream, entry.CatalogEntry.ContentPosition, (long)entry.CatalogEntry.Length.Value);

        return new EntryStream(contentStream, entry, timeStamp);
    }

    /// <inheritdoc />
    [ExecutionPoint]
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        CheckAccess(EntryAccess.Read);
        var entry = GetEntry(path);
        return GetCatalog().GetChildren(entry)?.Values.Select(catalogEntry => catalogEntry.Path) ?? NoPaths();
    }

    /// <inheritdoc />
    [ExecutionPoint]
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        CheckAccess(EntryAccess.Read);

        var entryPath = TryParse(path);
        var entry = TryGetEntry(entryPath);
        if (entry == null)
            return null;

        var timeStamp = DateTimeUtility.ToDateTime(entry.CatalogEntry.TimeStamp);

        // Only one version is ever reported, built from the catalog timestamp.
        return ImmutableCollectionsMarshal.AsImmutableArray(new[]
        {
            new EntryVersionInformation(timeStamp, new EntrySize(logicalLength: (long?)entry.CatalogEntry.Length), timeStamp, type: entry.CatalogEntry.IsFolder ? EntryVersionType.Directory : EntryVersionType.File)
        });
    }

    /// <inheritdoc />
    [ExecutionPoint]
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        CheckAccess(EntryAccess.Read);
        var entry = GetEntry(path);
        if (!entry.CatalogEntry.IsFolder)
            yield return new EntryForkInformation(Length: entry.CatalogEntry.Length);
    }

    /// <inheritdoc />
    [ExecutionPoint]
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        CheckAccess(EntryAccess.Write);
        throw new NotSupportedException();
    }

    /// <inheritdoc/>
    [ExecutionPoint]
    protected override EntryPath? TryParsePath(string? literal)
        => null;

    #endregion FileSystem9<TarEntry>

    private TarEntry GetEntry(AnyPath path)
    {
        var entryPath = TryParse(path);
        return TryGetEntry(entryPath) ?? throw new FileSystem9EntryNotFoundException($"Entry not found", entryPath);
    }

    private TarEntry? TryGetEntry(EntryPath? path)
    {
        if (path is null)
            return null;

        if (path is TarEntry tarEntry)
            return tarEntry;

        // The empty path is the root. It always exists as a folder, even though it has no catalog
        // entry.
        if (path.Length == 0)
            return new TarEntry(path, new CatalogTarEntry { IsFolder = true });

        var catalogEntry = FindCatalogEntry(path, GetCatalog());

        return catalogEntry is null ? null : new TarEntry(path, catalogEntry);
    }

    private static CatalogTarEntry? FindCatalogEntry(EntryPath path, IEntryCatalog<CatalogTarEntry> catalog)
        => FindCatalogEntry(path.GetParent(), path.Name, catalog);

    private static CatalogTarEntry? FindCatalogEntry(EntryPath? parentPath, string name, IEntryCatalog<CatalogTarEntry> catalog)
    {
        var children = catalog.GetChildren(parentPath);
        if (children is null)
            return null;
        children.TryGetValue(name, out var catalogEntry);
        return catalogEntry;
    }
}
