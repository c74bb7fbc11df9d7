using GalrozaOne.Azure.Common;
using GalrozaOne.Azure.Models;
using GalrozaOne.Azure.Models.Attributes;
using GalrozaOne.Azure.Models.Enums;
using GalrozaOne.Azure.Services;
using GalrozaOne.Cache;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GalrozaOne.Azure.IO.FS9;

/// <summary>
/// OneDrive file system
/// </summary>
[FileSystem9ExceptionWrapper]
public class OneDriveFileSystem9 : AzureFileSystem9<OneDriveEntry>, ICopyFileSystem9, IDriveFileSystem9
{
    private readonly IEnumerable<string> supportedProtocols = new[] { FileSystem9Names.OneDrive.Protocol };

    /// <summary>
    /// Supported protocols
    /// </summary>
    public override IEnumerable<string> SupportedProtocols => supportedProtocols;

    private int bigFileThreshold;

    /// <summary>
    /// Gets or sets size of the big file.
    /// </summary>
    /// <value>
    /// The size of the big file.
    /// </value>
    public int BigFileThreshold
    {
        get => bigFileThreshold;
        set => bigFileThreshold = value;
    }

    private static readonly EntryForkID packageTypeEntryFork = new(null, "PackageType", 10u);
    private static readonly EntryForkID permissionsEntryFork = new(null, "Permissions", 11u);

    /// <summary>
    /// Patch level
    /// </summary>
    protected const int PatchLevel = 1;

    private readonly IDriveService? driveService;

    private readonly ICache<ServiceKey, DriveGraphService> graphClients;

    protected IDriveService DriveService(ServiceKey serviceKey)
        => driveService ?? graphClients.Get(serviceKey, CreateDriveGraphService);

    protected IDriveService DriveService(OneDriveEntry entry)
        => DriveService(new ServiceKey((EntryPath)entry));

    protected IDriveService DriveService(EntryPath entryPath)
        => DriveService(new ServiceKey(entryPath));

    protected IDriveService DriveService(IAzurePath entry)
        => DriveService(new ServiceKey(entry));

    private DriveGraphService CreateDriveGraphService(ServiceKey serviceKey)
        => new DriveGraphService(GetClient(serviceKey));

    /// <summary>
    /// Sets the credentials.
    /// </summary>
    /// <param name="credentials">The credentials.</param>
    public override void SetCredentials(ICredentialsSet credentials)
    {
        graphClients.Clear();
        base.SetCredentials(credentials);
    }

    /// <summary>
    /// Create the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The desired version, or <c>null</c>.</param>
    /// <param name="access">The desired access.</param>
    /// <param name="attributes">The attributes.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="length">Length of data to write</param>
    /// <param name="previousVersion">Most recent version being overwritten or deleted</param>
    /// <returns>
    /// Returns a stream.
    /// </returns>
    public override EntryStream Create(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write,
        FileAttributes attributes = FileAttributes.None, TransactionSource? transactionSource = null, IdentitySource? identitySource = null,
        ulong? length = null, EntryVersionInformation? previousVersion = null)
    {
        EntryPath entryPath = TryParse(path, false);
        if (attributes.HasAny(FileAttributes.Directory))
        {
            // Directories are not created here: the path is wrapped so that fork streams (such as
            // the package type) can be collected, and the folder is created only when the last of
            // those streams is closed.
            var entryExtension = new OneDriveEntryStreamExtension(entryPath, access.HasAny(EntryAccess.Overwrite));

            // The main data fork of a directory is empty; it only holds a reference on the
            // extension so that creation waits for it too.
            return CreateNonMainDataFork(EntryForkID.MainData, entryExtension, version ?? Time.Now.DateTimeUtc);
        }

        var azurePath = CreateAzurePath(entryPath);
        switch (length)
        {
            case null:
                {
                    (var chunkStream, var smallFileEntryStream) = GetBigFileEntryStream(entryPath);
                    // Without a declared length the data is buffered first and the upload path is
                    // chosen only when the buffer stream is disposed, once the final size is
                    // known.
                    chunkStream.Disposing += (_, __) =>
                    {
                        // Nothing was written, so the empty file is created with one direct
                        // upload.
                        if (smallFileEntryStream.Length == 0) { PutSmallFile(smallFileEntryStream, azurePath); return; }
                        // Sizes strictly below BigFileThreshold go as one direct upload; equal or
                        // larger sizes go through a chunked upload session.
                        if (smallFileEntryStream.Length < BigFileThreshold)
                            PutSmallFile(smallFileEntryStream, azurePath);
                        else
                        {
                            // The session is opened with the buffered length, so the declared
                            // total matches the bytes copied into it.
                            using var bigFileEntryStream = CreateBigFileEntryStream(entryPath, azurePath, (ulong)smallFileEntryStream.Length);
                            // The buffer was just written and sits at its end; it must be rewound
                            // or the copy would send nothing.
                            smallFileEntryStream.Seek(0, SeekOrigin.Begin);
                            smallFileEntryStream.CopyTo(bigFileEntryStream);
                        }
                    };
                    return smallFileEntryStream;
                }
            // A declared length below the threshold still buffers everything, then sends it in one
            // request when the buffer is disposed.
            case var _ when length < (ulong)BigFileThreshold:
                {
                    (var chunkStream, var smallFileEntryStream) = GetBigFileEntryStream(entryPath);
                    chunkStream.Disposing += (_, __) => PutSmallFile(smallFileEntryStream, azurePath);
                    return smallFileEntryStream;
                }
            default:
                // A declared length at or above the threshold streams straight into an upload
                // session without buffering the whole file.
                return CreateBigFileEntryStream(entryPath, azurePath, length.Value);
        }
    }

    protected override EntryStream CreateNonMainDataFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource,
        ulong? length, EntryVersionInformation? previousVersion)
    {
        // Only the package type fork is gathered on a pending directory; other forks on such a
        // stream, and every fork on other streams, go to the base handling.
        if (entryStream.EntryPath is OneDriveEntryStreamExtension extension && entryFork.Matches(packageTypeEntryFork))
            return CreateNonMainDataFork(entryFork, extension, entryStream.Version);
        return base.CreateNonMainDataFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);
    }

    private EntryStream CreateNonMainDataFork(EntryForkID entryFork, OneDriveEntryStreamExtension entryExtension, DateTime versionDateTime)
    {
        // Several opens of the same fork share one buffer, so the last write wins instead of
        // producing a second copy.
        var stream = entryExtension.ForkStreams.GetExistingForkData(entryFork) ?? entryExtension.ForkStreams.CreateForkData(entryFork);
        // The counter counts open fork streams; the directory is created only when it falls back
        // to zero.
        Interlocked.Increment(ref entryExtension.ForkStreamCount);
        var streamRetainer = new EventStream(StreamRetainer.Retain(stream), null);
        // Note: handler would change between outer stream and root stream, that's why it's inline
        streamRetainer.Disposed += (_, _) =>
        {
            // Only the last stream to close saves and disposes the extension, whichever fork it
            // was.
            if (Interlocked.Decrement(ref entryExtension.ForkStreamCount) == 0)
                using (entryExtension)
                    SaveEntryExtension(entryExtension);
        };
        return new EntryStream(streamRetainer, entryExtension, versionDateTime, entryFork);
    }

    private static (EventStream ChunkStream, EntryStream EntryStream) GetBigFileEntryStream(EntryPath entryPath)
    {
        // A temporary stream of 4 MiB: presumably held in memory up to that size and spilled past
        // it, going by its parameters.
        var chunkStream = new TemporaryStream(UnitsUtility.MiB(4), "OneDriveFS9");
        var chunkEventStream = new EventStream(chunkStream, null);
        var entryStream = new EntryStream(chunkEventStream, entryPath, Time.Now.DateTimeUtc);
        return (chunkEventStream, entryStream);
    }

    private void SaveEntryExtension(OneDriveEntryStreamExtension entryExtension)
    {
        string? packageType = null;
        var stream = entryExtension.ForkStreams.GetExistingForkData(packageTypeEntryFork);
        if (stream != null)
        {
            stream.SeekToBegin();
            // The whole package type fork is read as UTF-8 text; a fork longer than int.MaxValue
            // bytes would overflow this cast.
            packageType = Encoding.UTF8.GetString(stream.ReadAllBytes((int)stream.Length));
        }
        // The folder is created with the package type read from the fork, or with null when no
        // such fork was written.
        CreateDirectory(entryExtension, entryExtension.IgnoreConflict, packageType);
    }

    /// <summary>
    /// Creates the directory.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="ignoreConflict"><c>true</c> to ignore conflict.</param>
    /// <param name="packageName">Name of the package.</param>
    /// <returns></returns>
    protected string CreateDirectory(AnyPath path, bool ignoreConflict, string? packageName = null)
    {
        IAzurePath azurePath = AsAzurePath(path);
        IDriveService driveService = DriveService(azurePath);
        // A path with a name is created as a folder; a path without one is a drive root, which
        // already exists, so its item ID is returned instead.
        if (azurePath.Name != null)
            return driveService.CreateFolder(azurePath, ignoreConflict, packageName);
        var oneDriveEntry = GetOneDriveEntry(path);
        return oneDriveEntry.ID;
    }

    /// <summary>
    /// Gets the drive ID.
    /// </summary>
    /// <param name="entryPath">The drive ID as computed from the path.</param>
    /// <returns></returns>
    protected virtual string GetDriveID(EntryPath entryPath)
    {
        IAzurePath azurePath = AsAzurePath(entryPath);
        var drives = DriveService(azurePath).GetDrives(azurePath);
        // The drive is matched by the name "OneDrive", ignoring case; null is returned when no
        // drive has that name.
        var drive = drives.FirstOrDefault(d => d.Name.NoCaseEquals("OneDrive"));
        return drive?.Id;
    }

    /// <summary>
    /// Creates the big file entry stream.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="azurePath">The azure path of the file.</param>
    /// <param name="length">The length.</param>
    /// <returns></returns>
    private EntryStream CreateBigFileEntryStream(EntryPath entryPath, IAzurePath azurePath, ulong length)
    {
        var httpClient = GetUploadSessionHttpClient(azurePath);
        // Data is cut into 10 MiB chunks; each full chunk, and presumably the last partial one,
        // raises Filled.
        var chunkStream = new ChunkStream(UnitsUtility.MiB(10));
        var entryStream = new EntryStream(chunkStream, entryPath, Time.Now.DateTimeUtc);
        // Running offset of the next byte to send; it is captured by the handler below and moves
        // on by the size of each chunk.
        ulong offset = 0;
        // Note: handler would change between outer stream and root stream, that's why it's inline
        chunkStream.Filled += (_, e) =>
        {
            // The range end is inclusive: a first chunk of 10 MiB (10485760 bytes) is sent as 0 to
            // 10485759, and the next one starts at 10485760.
            PutChunkToSession(e.Content, httpClient, offset, offset + (ulong)e.Position - 1, length, azurePath);
            // Advanced only after the chunk was sent, so a failed put leaves the offset on that
            // chunk.
            offset += (ulong)e.Position;
        };
        return entryStream;
    }

    /// <summary>
    /// Gets the upload session HTTP client.
    /// </summary>
    /// <param name="azurePath">The azure path of the file.</param>
    /// <returns></returns>
    private HttpClient GetUploadSessionHttpClient(IAzurePath azurePath)
    {
        var httpClient = DriveService(azurePath).GetUploadSessionHttpClient(azurePath);
        return httpClient;
    }

    /// <summary>
    /// Puts the chunk to session.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <param name="httpClient">The HTTP client.</param>
    /// <param name="rangeStart">The range start.</param>
    /// <param name="rangeEnd">The range end.</param>
    /// <param name="modifiedFileSize">Size of the modified file.</param>
    /// <param name="azurePath">The azure path of the file.</param>
    private void PutChunkToSession(byte[] content, HttpClient httpClient, ulong rangeStart, ulong rangeEnd, ulong modifiedFileSize, IAzurePath azurePath)
        => DriveService(azurePath).PutChunkToSession(content, httpClient, rangeStart, rangeEnd, modifiedFileSize);

    /// <summary>
    /// Places the small file.
    /// </summary>
    /// <param name="entryStream">The entry stream.</param>
    /// <param name="azurePath">The azure path.</param>
    private void PutSmallFile(EntryStream entryStream, IAzurePath azurePath)
    {
        // The target path comes from the stream's own entry path; the azurePath argument only
        // selects the drive service.
        var entryPath = CreateAzurePath(entryStream.EntryPath);
        DriveService(azurePath).PutFileFromEntry(entryPath, entryStream);
    }

    /// <summary>
    /// Opens the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The desired version, or <c>null</c>.</param>
    /// <param name="access">The desired access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// Returns a stream.
    /// </returns>
    public override EntryStream Open(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        var oneDriveEntry = GetOneDriveEntry(path);
        if (oneDriveEntry.IsFolder)
            return new EntryStream(Stream.Null, oneDriveEntry, oneDriveEntry.LastModifiedDateTime);
        // Files under 10 MiB are downloaded in one request; larger ones are read through ranged
        // requests of 10 MiB.
        var stream = oneDriveEntry.Size < UnitsUtility.MiB(10) ? GetSmallFileData(oneDriveEntry) : GetLargeFileData(oneDriveEntry);
        return new EntryStream(stream, oneDriveEntry, oneDriveEntry.LastModifiedDateTime);
    }

    /// <summary>
    /// Opens a path at a specific entry fork.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="entryFork">The entry fork ID.</param>
    /// <param name="version">The desired version, or <c>null</c>.</param>
    /// <param name="access">The desired access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// Returns a stream.
    /// </returns>
    protected override EntryStream OpenNonMainDataFork(AnyPath path, EntryForkID entryFork, DateTime? version, EntryAccess access,
        TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        if (entryFork.Matches(permissionsEntryFork))
        {
            var oneDriveEntry = GetOneDriveEntry(path);
            Permissions permissions = DriveService(oneDriveEntry).GetPermissions(oneDriveEntry);
            return new EntryStream(permissions.ToStream(), oneDriveEntry, oneDriveEntry.LastModifiedDateTime, entryFork);
        }
        else if (entryFork.Matches(packageTypeEntryFork))
        {
            var oneDriveEntry = GetOneDriveEntry(path);
            // An empty or missing package type falls through to the base fork handling, as if the
            // fork did not exist.
            if (!oneDriveEntry.PackageType.IsNullOrEmpty())
            {
                var packageTypeStream = new MemoryStream(Encoding.UTF8.GetBytes(oneDriveEntry.PackageType));
                return new EntryStream(packageTypeStream, oneDriveEntry, oneDriveEntry.LastModifiedDateTime, packageTypeEntryFork);
            }
        }
        return base.OpenNonMainDataFork(path, entryFork, version, access, transactionSource, identitySource);
    }

    /// <summary>
    /// Gets the large file data.
    /// </summary>
    /// <param name="oneDriveEntry">The remote directory entry.</param>
    /// <returns></returns>
    private Stream GetLargeFileData(OneDriveEntry oneDriveEntry)
        => new LargeFileStream(oneDriveEntry, this, UnitsUtility.MiB(10));

    /// <summary>
    /// Gets the large file data.
    /// </summary>
    /// <param name="oneDriveEntry">The remote directory entry.</param>
    /// <param name="position">The position.</param>
    /// <param name="count">The count.</param>
    /// <param name="downloadLinkCache">The download link cache.</param>
    /// <returns></returns>
    internal Stream? GetLargeFileData(OneDriveEntry oneDriveEntry, long position, long count, ref DownloadLink? downloadLinkCache)
    {
        // The link is reused across ranged reads until it expires, then fetched again; the caller
        // holds it by reference so the new link persists.
        if (downloadLinkCache is null || downloadLinkCache.ExpirationDateTime.IsExpired())
        {
            var itemDownloadLink = DriveService(oneDriveEntry).GetDriveItemDownloadLink(oneDriveEntry);
            // The local expiry is set 14 minutes ahead, so the link is renewed before it expires
            // on the service side.
            downloadLinkCache = new DownloadLink(itemDownloadLink, Time.Now.DateTime.AddMinutes(14));
        }
        var location = downloadLinkCache.Uri;
        return GetLargeFileData(oneDriveEntry, position, count, location);
    }

    /// <summary>
    /// Opens the large file stream.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="position">The position.</param>
    /// <param name="count">The count.</param>
    /// <param name="location">The location URL.</param>
    /// <returns></returns>
    private Stream? GetLargeFileData(EntryPath entryPath, long position, long count, Uri location)
    {
        using var client = CreateAnonymousHttpClient();
        var httpResponseMessageTask = client.Invoke(c =>
        {
            using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, location);
            // The HTTP range end is inclusive: position 0 with count 100 asks for bytes 0 to 99.
            httpRequestMessage.Headers.Range = new RangeHeaderValue(position, position + count - 1);
            return c.SendAsync(httpRequestMessage);
        });
        var contentTask = httpResponseMessageTask.Content.ReadAsStreamAsync();
        switch (httpResponseMessageTask.StatusCode)
        {
            // sparse area reached
            case HttpStatusCode.RequestedRangeNotSatisfiable:
                // Null marks a range past the data, which readers treat as a sparse area rather
                // than an error.
                return null;
            case HttpStatusCode.PartialContent:
                return contentTask.Result;
            // the documentation doesn't clearly tell what to do when encountered,
            // but 204 seems to be 'EOF'
            case HttpStatusCode.NoContent:
                // An empty stream is returned for 204, read as end of file.
                return Stream.Null;
            case HttpStatusCode.Found:
                // A redirect is followed by sending the same range to the new location, with no
                // limit on how many times.
                return GetLargeFileData(entryPath, position, count, httpResponseMessageTask.Headers.Location);
            default:
                // Any other status is raised with the response body as message and with the code
                // and headers attached for diagnosis.
                throw new FileSystem9ConnectionException(httpResponseMessageTask.Content.ReadAsStringAsync().Result, entryPath)
                {
                    Data = { { "Code", httpResponseMessageTask.StatusCode }, { "Headers", httpResponseMessageTask.Headers.ToString() } }
                };
        }
    }

    /// <summary>
    /// Gets the small file data.
    /// </summary>
    /// <param name="oneDriveEntry">The remote directory entry.</param>
    /// <returns></returns>
    private Stream GetSmallFileData(OneDriveEntry oneDriveEntry)
    {
        var content = DriveService(oneDriveEntry).GetFileFromEntry(oneDriveEntry);
        var stream = content.Content.ReadAsStreamAsync().Result;
        return stream;
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="access">The desired access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// List of children
    /// </returns>
    public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(path, false);
        return GetChildren(entryPath);
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="entryPath">The path.</param>
    /// <returns>
    /// List of children
    /// </returns>
    protected virtual IEnumerable<OneDriveEntry> GetChildren(EntryPath entryPath)
    {
        // Depth 0 and 1 cannot be listed, depth 2 lists the users, and depth 3 and more list drive
        // items.
        switch (entryPath.Length)
        {
            case 0 or 1:
                throw Regular<NotSupportedException>(new NotSupportedException());
            case 2:
                return GetUsers(entryPath);
            default:
                return GetItems(entryPath);
        }
    }

    /// <summary>
    /// Gets the display information.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="preferredIconSize">Preferred size of the icon.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="cultureInfos">The culture infos.</param>
    /// <returns></returns>
    public override EntryDisplayInformation? GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource? identitySource = null,
        IEnumerable<CultureInfo>? cultureInfos = null)
    {
        var entryPath = TryParse(path, false);
        switch (entryPath?.Length)
        {
            case null:
                return null;
            case < 2:
                return base.GetDisplayInformation(entryPath, preferredIconSize, identitySource, cultureInfos);
            case 2:
                return new EntryDisplayInformation(AzureProtocolName.GetProtocolName(entryPath.Protocol), GetPngIcon(entryPath.Protocol), "image/png");
            default:
                return new EntryDisplayInformation(entryPath.Name, null, null);
        }
    }

    /// <summary>
    /// Gets the items.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private IEnumerable<OneDriveEntry> GetItems(EntryPath entryPath)
    {
        try
        {
            var azurePath = AsAzurePath(entryPath);
            var items = DriveService(azurePath).GetItemChildren(azurePath).Read();
            // Children of a loaded entry keep a link to it; children of a plain path get an entry
            // built from the path alone.
            if (azurePath is OneDriveEntry parentEntry)
                return items.Select(item => CreateOneDriveEntry(parentEntry, item.Name, item));
            return items.Select(item => CreateOneDriveEntry(entryPath / item.Name, item));
        }
        catch (Exception ex) when ((ex is UnauthorizedAccessException ||
                                    ex is FileNotFoundException ||
                                    ex is WebException) &&
                                   entryPath.Length == 3)
        {
        }
        // Only at the drive root (depth 3) are access, not-found and web errors turned into an
        // empty list, so a user with no drive can still be browsed; deeper errors propagate.
        return Array.Empty<OneDriveEntry>();
    }

    /// <summary>
    /// Gets the users.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns></returns>
    private IEnumerable<OneDriveEntry> GetUsers(EntryPath entryPath)
        => UserService(entryPath).GetUsers()
            .Select(u => CreateOneDriveEntry(entryPath, u));

    /// <summary>
    /// Determines whether this drive exists.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns></returns>
    protected bool HasDrive(OneDriveEntry entry)
    {
        try
        {
            return DriveService(entry).TryGetDriveItem(entry) is not null;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Creates a OneDrive entry (from users).
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="user">The user.</param>
    /// <returns>
    /// OneDriveEntry
    /// </returns>
    private static OneDriveEntry CreateOneDriveEntry(EntryPath entryPath, User user)
        => CreateOneDriveEntry(entryPath / user.EntryName);

    /// <summary>
    /// Creates a OneDrive folder entry with no item.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <returns>OneDriveEntry</returns>
    private static OneDriveEntry CreateOneDriveEntry(EntryPath entryPath)
        => CreateOneDriveEntry(entryPath, FileAttributes.Directory | FileAttributes.ReparsePoint, null, 0L, null, null);

    /// <summary>
    /// Creates a OneDrive entry for a drive root.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="item">The drive item.</param>
    /// <returns>OneDriveEntry</returns>
    private static OneDriveEntry CreateDriveRootEntry(EntryPath entryPath, DriveItem item)
        => CreateOneDriveEntry(entryPath, FileAttributes.Directory | FileAttributes.ReparsePoint, item.LastModifiedDateTime, item.Size, item.ID,
            item.Package?.PackageType);

    /// <summary>
    /// Creates a OneDrive entry from a drive item.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="item">The drive item.</param>
    /// <returns>OneDriveEntry</returns>
    private static OneDriveEntry CreateOneDriveEntry(EntryPath entryPath, DriveItem item)
        => CreateOneDriveEntry(entryPath, item.Attributes, item.LastModifiedDateTime, item.Size, item.ID, item.Package?.PackageType);

    /// <summary>
    /// Creates a OneDrive entry from a drive item below a parent entry.
    /// </summary>
    /// <param name="parent">The parent entry.</param>
    /// <param name="name">The name.</param>
    /// <param name="item">The drive item.</param>
    /// <returns>OneDriveEntry</returns>
    private static OneDriveEntry CreateOneDriveEntry(OneDriveEntry parent, string name, DriveItem item)
        => CreateOneDriveEntry(parent, name, item.Attributes, item.LastModifiedDateTime, item.Size, item.ID, item.Package?.PackageType);

    private static OneDriveEntry CreateOneDriveEntry(OneDriveEntry parent, string name, FileAttributes attributes, DateTime? lastModifiedDateTime,
        long size, string? id, string? packageType)
    {
        EntryPath entryPath = (EntryPath)parent / name;
        return new OneDriveEntry(parent, entryPath, attributes, lastModifiedDateTime, size, id, BuildAzurePath(entryPath, id), packageType, PatchLevel);
    }

    private static OneDriveEntry CreateOneDriveEntry(EntryPath entryPath, FileAttributes attributes, DateTime? lastModifiedDateTime,
        long size, string? id, string? packageType)
        => new OneDriveEntry(null, entryPath, attributes, lastModifiedDateTime, size, id, BuildAzurePath(entryPath, id), packageType, PatchLevel);

    /// <summary>
    /// Gets the fork data.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="version">The version date time (can be <c>null</c>).</param>
    /// <param name="access">The access.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Read,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var oneDriveEntry = GetOneDriveEntry(path);
        if (!oneDriveEntry.IsFolder)
            yield return new EntryForkInformation(EntryForkID.MainData, (ulong)oneDriveEntry.Size);
        if (!oneDriveEntry.PackageType.IsNullOrEmpty())
            yield return new EntryForkInformation(packageTypeEntryFork, null);
    }

    /// <summary>
    /// Deletes the specified path.
    /// </summary>
    /// <param name="path">The path location.</param>
    /// <param name="version"></param>
    /// <param name="access"></param>
    /// <param name="recurse"><c>true</c> to recurse.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public override void Delete(AnyPath path, DateTime? version = null, EntryAccess access = EntryAccess.Write, bool recurse = false,
        TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        // Deleting requires an item ID, so a path that is not yet a loaded entry may be looked up
        // first.
        var azurePath = AsAzurePath(path, true);
        DriveService(azurePath).DeleteItem(azurePath);
    }

    /// <summary>
    /// Gets the versions.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var oneDriveEntry = TryGetOneDriveEntry(path);
        if (oneDriveEntry is null)
            return null;

        // Plain folders and devices have no versions; folders with a package type still report one
        // version.
        if (oneDriveEntry.Attributes.HasAny(FileAttributes.Directory | FileAttributes.Device) && oneDriveEntry.PackageType.IsNullOrEmpty())
            return ImmutableArray<EntryVersionInformation>.Empty;

        var entryVersions = new[]
        {
            new EntryVersionInformation(oneDriveEntry.LastModifiedDateTime,
                new EntrySize(oneDriveEntry.Size, oneDriveEntry.Size, null), null, oneDriveEntry.LastWriteDateTime, oneDriveEntry.Attributes, default, null)
        };
        // The array is wrapped without copying, so it must not be changed afterwards.
        return ImmutableCollectionsMarshal.AsImmutableArray(entryVersions);
    }

    /// <summary>
    /// Gets the volumes.
    /// </summary>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns>
    /// List of drives
    /// </returns>
    public IEnumerable<DriveInformation> GetVolumes(TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => Array.Empty<DriveInformation>();

    /// <summary>
    /// Gets the owner drive.
    /// </summary>
    /// <param name="referencePath">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public EntryPath? GetOwnerDrive(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(referencePath, false);
        // Paths shorter than the drive depth have no owning drive; longer paths are cut back to
        // their first three parts.
        if (entryPath.Length < DrivesEntryPathDepth)
            return null;
        return entryPath[..DrivesEntryPathDepth];
    }

    /// <summary>
    /// Gets the depth of the path, that represents a drive (volume).
    /// </summary>
    /// <value>
    /// The depth.
    /// </value>
    protected virtual int DrivesEntryPathDepth => 3;

    /// <summary>
    /// Gets the object drive.
    /// </summary>
    /// <param name="anyPath">The path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public DriveInformation? GetDriveInformation(AnyPath anyPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var oneDriveEntry = GetOneDriveEntry(anyPath);
        // Only entries marked both Directory and ReparsePoint count as drives.
        if (!oneDriveEntry.Attributes.HasAll(FileAttributes.Directory | FileAttributes.ReparsePoint))
            return null;
        return new DriveInformation(default, null, null, null, oneDriveEntry.Name, oneDriveEntry.ID, oneDriveEntry);
    }

    /// <summary>
    /// Enumerates the drives under a path.
    /// </summary>
    /// <param name="referencePath">The reference path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var entryPath = TryParse(referencePath, false);
        return GetDrivesBelow(entryPath, transactionSource, identitySource);
    }

    /// <summary>
    /// Gets the drives below.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    private IEnumerable<EntryPath> GetDrivesBelow(EntryPath entryPath, TransactionSource? transactionSource, IdentitySource? identitySource)
    {
        // Above the drive depth, children are searched recursively; at the drive depth a path
        // counts only when it loads as a drive marker.
        if (entryPath.Length < DrivesEntryPathDepth)
            return GetChildren(entryPath, transactionSource: transactionSource, identitySource: identitySource)
                .SelectMany(e => GetDrivesBelow(e, transactionSource, identitySource));
        if (entryPath.Length == DrivesEntryPathDepth)
        {
            var entry = TryGetOneDriveEntry(entryPath);
            if (entry is not null && entry.Attributes.HasAll(FileAttributes.Directory | FileAttributes.ReparsePoint))
                return new SingleEnumerable<EntryPath>(entryPath);
        }
        return Array.Empty<EntryPath>();
    }

    /// <summary>
    /// Mounts a volume.
    /// </summary>
    /// <param name="volumeId">The volume identifier.</param>
    /// <param name="mountPath">The mount path.</param>
    /// <param name="access">The access.</param>
    /// <param name="temporary">if set to <c>true</c> [temporary].</param>
    /// <returns>
    /// the mount path (may be different than the provided value)
    /// </returns>
    public EntryPath MountVolume(string volumeId, EntryPath? mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true)
        => null!;

    /// <summary>
    /// Unmounts the volume.
    /// </summary>
    /// <param name="mountPath">The mount path.</param>
    public void UnmountVolume(EntryPath mountPath)
    {
    }

    /// <summary>
    /// Try to load the entry encryption key.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <returns></returns>
    public string? LoadEncryptionKey(string volumeID)
        => null;

    /// <summary>
    /// Determines whether volume is locked.
    /// </summary>
    /// <param name="volumeID">An ID to identify the volume on this file system.</param>
    /// <returns>
    ///   <c>true</c> if drive is locked; otherwise, <c>false</c>.
    /// </returns>
    public bool IsVolumeLocked(string volumeID)
        => false;

    /// <summary>
    /// Explicitly locks the volume with the specified key.
    /// </summary>
    /// <param name="volumeID">An ID to identify the volume on this file system.</param>
    public void LockVolume(string volumeID)
    {
    }

    /// <summary>
    /// Unlocks the volume for the duration of the current instance, or forever.
    /// </summary>
    /// <param name="volumeID">An ID to identify the volume on this file system.</param>
    /// <param name="encryptionKey">The encryption key.</param>
    /// <param name="temporary">if set to <c>true</c> [temporary].</param>
    public void UnlockVolume(string volumeID, string encryptionKey, bool temporary = true)
    {
    }

    /// <summary>
    /// Determines whether drive is plugged.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <returns>
    ///   <c>true</c> if drive is plugged; otherwise, <c>false</c>.
    /// </returns>
    public bool IsVolumePlugged(string volumeID)
        => true;

    /// <summary>
    /// Plugs the drive.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    /// <param name="temporary">if set to <c>true</c> [temporary].</param>
    public void PlugVolume(string volumeID, bool temporary = true)
    {
    }

    /// <summary>
    /// Unplugs the drive.
    /// </summary>
    /// <param name="volumeID">The volume identifier.</param>
    public void UnplugVolume(string volumeID)
    {
    }

    /// <summary>
    /// As the azure path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="itemIDRequired">Item ID required?</param>
    /// <returns></returns>
    protected virtual IAzurePath AsAzurePath(AnyPath path, bool itemIDRequired = false)
    {
        var entryPath = TryParse(path, false);
        if (entryPath is IAzurePath azurePath)
            return azurePath;
        // A path whose name ends in ".svc" is resolved through its parent listing to get its item
        // ID, since it is not built as a plain drive path.
        if (itemIDRequired && !IsOneDrivePath(entryPath))
            return GetOneDriveEntry(entryPath);
        return CreateAzurePath(entryPath);
    }

    /// <summary>
    /// Creates the azure path form an <see cref="EntryPath"/>.
    /// </summary>
    /// <param name="entryPath">The azure path.</param>
    /// <returns></returns>
    /// <exception cref="System.InvalidOperationException"></exception>
    internal virtual AzurePath CreateAzurePath(EntryPath entryPath)
    {
        // Depths of two or less name no user, so no azure path can be built from them.
        if (entryPath.Length <= 2)
            throw Regular(new InvalidOperationException());
        return BuildAzurePath(entryPath, null);
    }

    private static AzurePath BuildAzurePath(EntryPath entryPath, string? itemID)
    {
        // The third path part is the user segment and every later part goes into the rest of the
        // path.
        var azurePath = new AzurePath(entryPath.Host, entryPath.Protocol,
            new AzurePathUserDrive("users", null, entryPath[2]),
            new AzurePathRest(entryPath.Parts.Skip(3), itemID));
        return azurePath;
    }

    /// <summary>
    /// Gets the one drive entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>OneDriveEntry</returns>
    protected OneDriveEntry GetOneDriveEntry(AnyPath path)
        => TryGetOneDriveEntry(path) ?? throw new FileSystem9EntryNotFoundException("Can’t find entry", TryParse(path, false));

    /// <summary>
    /// Tries the get one drive entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>OneDriveEntry</returns>
    protected virtual OneDriveEntry? TryGetOneDriveEntry(AnyPath path)
    {
        var entryPath = TryParse(path, false);
        // Length two is the user list level, which has no single entry and yields null.
        if (entryPath.Length < 2)
            throw Regular(new InvalidOperationException());
        // match sometimes users, sometimes drive ID
        if (entryPath.Length == 2)
            return null;
        // if it's from this drive, don't even try to load it
        return entryPath as OneDriveEntry ?? TryLoadOneDriveEntry(entryPath);
    }

    private static bool IsOneDrivePath(EntryPath path)
        => !path.Name.EndsWith(".svc");

    /// <summary>
    /// Tries the get one drive entry.
    /// </summary>
    /// <param name="entryPath">The path.</param>
    /// <returns></returns>
    protected virtual OneDriveEntry? TryLoadOneDriveEntry(EntryPath entryPath)
    {
        if (!IsOneDrivePath(entryPath))
            return TryLoadOneDriveEntryFromParent(entryPath);
        // A not-found failure while building the path falls back to a lookup in the parent
        // listing.
        var azurePath = ExceptionCatch.AsDefault<FileSystem9EntryNotFoundException, AzurePath>(() => CreateAzurePath(entryPath), null);
        if (azurePath is null)
            return TryLoadOneDriveEntryFromParent(entryPath);
        return TryGetAzurePathFromRest(entryPath, azurePath);
    }

    /// <summary>
    /// Tries to parse azure path.
    /// </summary>
    /// <param name="entryPath">The path.</param>
    /// <param name="item">The item from which to build the azure path.</param>
    /// <returns>
    /// OneDriveEntry
    /// </returns>
    internal virtual OneDriveEntry? TryGetAzurePathFromRest(EntryPath entryPath, AzurePath item)
    {
        switch (entryPath.Length)
        {
            case < 3:
                throw Regular(new InvalidOperationException());
            case 3:
                return TryGetRootAzurePath(entryPath, item);
            default:
                return TryGetRestAzurePath(entryPath, item);
        }
    }

    private OneDriveEntry? TryGetRootAzurePath(EntryPath entryPath, AzurePath item)
    {
        var driveItem = DriveService((IAzurePath)item).TryGetDriveItem(item);
        if (driveItem is null)
            return null;
        return CreateDriveRootEntry(entryPath, driveItem);
    }

    internal virtual OneDriveEntry? TryGetRestAzurePath(EntryPath entryPath, AzurePath item)
    {
        var driveItem = DriveService((IAzurePath)item).TryGetDriveItem(item);
        if (driveItem is not null)
            return CreateOneDriveEntry(entryPath, driveItem);
        return null;
    }

    /// <summary>
    /// Tries the get one drive entry from parent.
    /// </summary>
    /// <param name="entryPath">The path.</param>
    /// <returns></returns>
    protected OneDriveEntry? TryLoadOneDriveEntryFromParent(EntryPath entryPath)
        => GetChildren(entryPath.GetParent()!).SingleOrDefault(e => e.Name == entryPath.Name);

    /// <summary>
    /// Try prefetch the specified path, return the final location.
    /// </summary>
    /// <param name="entryPath">The path entry to prefetch.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns></returns>
    protected override EntryPath TryPrefetchEntry(EntryPath entryPath, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
        => TryGetOneDriveEntry(entryPath);

    bool ICopyFileSystem9.TryMoveTo(AnyPath sourcePath, IFileSystem9 targetFileSystem, AnyPath targetPath, EntryMoveOptions options,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryMoveTo(sourcePath, targetFileSystem, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryMoveFrom(IFileSystem9 sourceFileSystem, AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options,
        TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryMoveFrom(sourceFileSystem, sourcePath, targetPath, options, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyTo(AnyPath sourcePath, DateTime?[] sourceVersions, IComponentSystem9 targetFileSystem, AnyPath targetPath, EntryCopyOptions options,
        FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryCopyTo(sourcePath, sourceVersions, targetFileSystem, targetPath, options, callback, transactionSource, identitySource);

    bool ICopyFileSystem9.TryCopyFrom(IComponentSystem9 sourceFileSystem, AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options,
        FileSystem9CopyCallback? callback, TransactionSource? transactionSource, IdentitySource? identitySource)
        => base.TryCopyFrom(sourceFileSystem, sourcePath, sourceVersions, targetPath, options, callback, transactionSource, identitySource);

    /// <summary>
    /// Tries to copy an entry within this file system.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="sourceVersions">The source versions.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="callback">The callback.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if copied.</returns>
    public override bool TryCopy(AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = default,
        FileSystem9CopyCallback? callback = null, TransactionSource? transactionSource = null, IdentitySource? identitySource = null)
    {
        var sourceEntry = GetOneDriveEntry(sourcePath);
        var targetEntryPath = TryParse(targetPath, false);
        // Copy is handled here only when the target shares the source parent; otherwise false lets
        // the generic copy run.
        if (targetEntryPath.GetParent() != sourceEntry.GetParent())
            return false;
        // The parent is resolved or created with conflicts ignored, so the call yields its ID
        // whether or not it existed.
        var parentID = CreateDirectory(targetEntryPath.GetParent()!, true);
        var patchParentFolderModel = new PatchParentFolderModel()
        {
            Name = targetEntryPath.Name,
            ParentReference = new ParentReference()
            {
                DriveId = GetDriveID(targetEntryPath),
                Id = parentID
            }
        };
        var driveService = DriveService(sourceEntry);
        // The copy is posted to the service and true is returned without waiting for it to finish.
        driveService.PostItem(sourceEntry, patchParentFolderModel, "copy");
        return true;
    }

    /// <summary>
    /// Tries to move an entry within this file system.
    /// </summary>
    /// <param name="sourcePath">The source path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <param name="options">The options.</param>
    /// <param name="transactionSource">The transaction source.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <returns><c>true</c> if moved.</returns>
    public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = default, TransactionSource? transactionSource = null,
        IdentitySource? identitySource = null)
    {
        var azurePath = GetOneDriveEntry(sourcePath);
        var targetEntryPath = TryParse(targetPath, false);
        // As with copy, only a move within the same parent, in effect a rename, is done here.
        if (targetEntryPath.GetParent() != azurePath.GetParent())
            return false;
        var parentID = CreateDirectory(targetEntryPath.GetParent()!, true);
        var patchParentFolderModel = new PatchParentFolderModel()
        {
            Name = targetEntryPath.Name,
            ParentReference = new ParentReference()
            {
                Id = parentID
            }
        };
        var driveService = DriveService(azurePath);
        // A patch of the name and parent renames the item in place on the service.
        driveService.PatchItem(azurePath, patchParentFolderModel);
        return true;
    }

    /// <summary>
    /// Stands in for the entry path of a directory under creation and owns the fork buffers written
    /// to it until it is saved.
    /// </summary>
    private sealed class OneDriveEntryStreamExtension : EntryPath, IDisposable
    {
        public readonly bool IgnoreConflict;
        /// <summary>
        /// A public field so that Interlocked can update it by reference.
        /// </summary>
        public int ForkStreamCount;
        public readonly ForkStreamCollection ForkStreams = new(Array.Empty<(EntryForkID, Stream)>());

        public OneDriveEntryStreamExtension(EntryPath entryPath, bool ignoreConflict)
            : base(entryPath)
        {
            IgnoreConflict = ignoreConflict;
        }

        public void Dispose()
        {
            ForkStreams.SafeDispose();
        }
    }
}
