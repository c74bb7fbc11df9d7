/*
 * Exposes OneDrive as a hierarchical file system backed by Graph drive calls. A parsed path of
 * length 2 lists users, length 3 is a user's drive treated as a volume, and deeper paths are drive
 * items. Paths are parsed, turned into Azure paths and resolved into OneDriveEntry objects through
 * a drive service. That service is either one injected instance or one built per account and kept
 * in a thread-safe cache. Writes are buffered in temporary streams or fed to chunked upload
 * sessions, and they are sent when the streams are disposed. Reads fetch small files whole and
 * wrap larger ones in a stream that can use ranged downloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GalrozaOne.AzureFileSystem.Common;
using GalrozaOne.AzureFileSystem.Models;
using GalrozaOne.AzureFileSystem.Models.Enums;
using GalrozaOne.AzureFileSystem.Services;
using GalrozaOne.Cache;
using GalrozaOne.Http;
using GalrozaOne.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Aspect;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9.Transactions;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Utility;
using GalrozaOne.Values;

namespace GalrozaOne.AzureFileSystem.IO.FS9
{
    /// <summary>
    /// File system over OneDrive drives and items that also answers drive and copy queries. Each
    /// call resolves its path to a OneDriveEntry or AzurePath and then hands the work to the
    /// IDriveService chosen for that path's account.
    /// </summary>
    [FileSystem9ExceptionWrapper]
    public class OneDriveFileSystem9 : AzureFileSystem9<OneDriveEntry>, ICopyFileSystem9, IDriveFileSystem9
    {
        /// <summary>
        /// Set once in the constructor to the single protocol name this file system answers to.
        /// </summary>
        private readonly IEnumerable<string> protocols;

        /// <summary>
        /// When non-null, this one service is used for every account and the per-account cache is
        /// bypassed.
        /// </summary>
        private readonly IDriveService driveService;
        /// <summary>
        /// Per-account Graph services keyed by ServiceKey; emptied whenever credentials change so
        /// stale clients are not reused.
        /// </summary>
        private readonly ICache<ServiceKey, DriveGraphService> driveServiceCache;

        /// <summary>
        /// Fork that carries a folder's package type as UTF-8 text; it is written alongside a
        /// directory and read back from DriveItem.Package.
        /// </summary>
        private static readonly EntryForkID packageForkId = new EntryForkID(null, "PackageType", 10);
        /// <summary>
        /// Read-only fork whose content is the item's permissions as returned by the drive service.
        /// </summary>
        private static readonly EntryForkID permissionsForkId = new EntryForkID(null, "Permissions", 11);

        /// <summary>
        /// Stamped into every OneDriveEntry built here.
        /// </summary>
        protected const int PatchLevel = 1;

        public override IEnumerable<string> SupportedProtocols => protocols;

        /// <summary>
        /// Byte count that splits uploads between one direct PUT and an upload session; compared
        /// with strict less-than, so a length exactly equal to it goes through a session.
        /// </summary>
        private int bigFileThreshold;

        /// <summary>
        /// Public so callers can tune the split; with the default 4 MiB, a 3 MiB file is uploaded
        /// at once and a 5 MiB file through a session.
        /// </summary>
        public int BigFileThreshold
        {
            get => bigFileThreshold;
            set => bigFileThreshold = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveFileSystem9"/> class, reaching Graph with the credentials it is given.
        /// </summary>
        public OneDriveFileSystem9()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OneDriveFileSystem9"/> class over the given drive service (all accounts share it).
        /// </summary>
        /// <param name="driveService">The drive service, or null for one Graph service per account.</param>
        public OneDriveFileSystem9(IDriveService driveService)
        {
            // Only this protocol is reported through SupportedProtocols.
            protocols = new[] { "onedrive" };
            this.driveService = driveService;
            // AsThreadSafe lets concurrent calls for different accounts share the cache.
            driveServiceCache = new MemoryCache<ServiceKey, DriveGraphService>().AsThreadSafe();
            // files up to the size of a simple upload are sent at once; bigger ones go through an upload session
            bigFileThreshold = (int)UnitsUtility.MiB(4);
        }

        /// <summary>
        /// Picks the injected service when there is one; otherwise fetches or builds the
        /// DriveGraphService for this key, using a client from GetClient for that key.
        /// </summary>
        [DebuggerStepThrough]
        protected IDriveService DriveService(ServiceKey serviceKey)
        {
            if (driveService != null)
                return driveService;
            return driveServiceCache.Get(serviceKey, sk => new DriveGraphService(GetClient(sk)));
        }

        /// <summary>
        /// Convenience overload: derives the service key from the entry's path.
        /// </summary>
        [DebuggerStepThrough]
        protected IDriveService DriveService(OneDriveEntry entry)
            => DriveService(new ServiceKey((EntryPath)entry));

        /// <summary>
        /// Convenience overload: derives the service key from a plain entry path.
        /// </summary>
        [DebuggerStepThrough]
        protected IDriveService DriveService(EntryPath entryPath)
            => DriveService(new ServiceKey(entryPath));

        /// <summary>
        /// Convenience overload: derives the service key from an Azure path.
        /// </summary>
        [DebuggerStepThrough]
        protected IDriveService DriveService(IAzurePath entry)
            => DriveService(new ServiceKey(entry));

        public override void SetCredentials(ICredentialsSet credentials)
        {
            // Cleared before the base call so the next DriveService lookup builds services with
            // the new credentials rather than returning ones made from the old set.
            driveServiceCache.Clear();
            base.SetCredentials(credentials);
        }

        #region Get/Set

        /// <summary>
        /// Resolves a path to what the drive service expects. An already-loaded OneDriveEntry or
        /// Azure path is returned as is, and most paths are converted purely syntactically. A
        /// network lookup of the entry happens only when an item ID is required and the name ends
        /// in ".svc".
        /// </summary>
        protected virtual IAzurePath AsAzurePath(AnyPath path, bool itemIDRequired = false)
        {
            // TryParse may hand back a OneDriveEntry produced by an earlier lookup, which the next
            // cast reuses without another request.
            var entryPath = TryParse(path);
            var azurePath = entryPath as IAzurePath;
            if (azurePath != null)
                return azurePath;
            // if we don't need the item ID, parse and return
            if (!itemIDRequired || IsOneDriveDirectory(entryPath))
                return ConvertToAzurePath(entryPath);
            // we need the item ID, so load the entry
            return GetOneDriveEntry(entryPath);
        }

        /// <summary>
        /// Builds the Graph-style path without any request. Paths of length 2 or less (protocol
        /// level or user list) have no drive and are rejected.
        /// </summary>
        internal virtual AzurePath ConvertToAzurePath(EntryPath entryPath)
        {
            if (entryPath.Length <= 2)
                throw Regular(new InvalidOperationException());
            return DriveItemPath(entryPath, null);
        }

        #endregion 

        #region Streams

        public override EntryStream Create(AnyPath path, DateTime? version = default, EntryAccess access = EntryAccess.Write, EntryVersionType type = default, EntryVersionAttributes attributes = default, TransactionSource transactionSource = null, IdentitySource identitySource = null, ulong? length = default, EntryVersionInformation previousVersion = null)
        {
            // Directories and files take separate paths: a directory is created only when its last
            // stream closes, while a file is uploaded when its stream closes or is streamed chunk
            // by chunk.
            var entryPath = TryParse(path);
            // directories are kept until all their streams are closed
            if (type == EntryVersionType.Directory)
            {
                // A directory has no server timestamp yet, so the requested version or the current
                // UTC time stamps the stream.
                var referenceVersion = version ?? Time.Now.DateTimeUtc;
                var entryForkID = EntryForkID.MainData;
                // The ReferencedEntryPath holds the fork streams and an open counter; the
                // Overwrite access flag it keeps is later passed to CreateDirectory as
                // ignoreConflict.
                var referencedEntryPath = new ReferencedEntryPath(entryPath, access.HasAny(EntryAccess.Overwrite));
                return CreateMainDataStream(entryForkID, referencedEntryPath, referenceVersion);
            }
            // Converted once here so both upload routes address the same drive item.
            var parentAzurePath = ConvertToAzurePath(entryPath);
            // we don't have a length: we can't upload now
            if (length == null)
            {
                // create temporary stream
                var (eventStream, eventEntryStream) = CreateEventTemporaryStream(entryPath);

                // Runs when the buffered stream is being disposed, so the final length is known.
                // For example, 2 MiB written is sent in one PUT; 6 MiB is replayed from position 0
                // into a session stream whose disposal sends the last chunk.
                void EntryStream_Disposing(object sender, EventStreamDisposingEventArgs args)
                {
                    // not too big (or void)? upload directly
                    if (eventEntryStream.Length < BigFileThreshold)
                        UploadStream(eventEntryStream, parentAzurePath);
                    else
                        using (var stream = CreateBigFileSessionUploadStream(entryPath, parentAzurePath, (ulong)eventEntryStream.Length))
                        {
                            // The buffer has just been written and sits at its end; rewinding is
                            // needed so CopyTo sends every byte.
                            eventEntryStream.Seek(0, SeekOrigin.Begin);
                            eventEntryStream.CopyTo(stream);
                        }
                }

                // Hooked on the inner EventStream, not the EntryStream returned, so the upload is
                // tied to disposing the buffer.
                eventStream.Disposing += EntryStream_Disposing;

                return eventEntryStream;
            }
            // the length is low: buffer and upload at once
            if (length.Value < (ulong)BigFileThreshold)
            {
                var (eventStream, eventEntryStream) = CreateEventTemporaryStream(entryPath);
                eventStream.Disposing += (sender, args) => UploadStream(eventEntryStream, parentAzurePath);
                return eventEntryStream;
            }
            // length is too large: open an upload session
            return CreateBigFileSessionUploadStream(entryPath, parentAzurePath, length.Value);
        }

        /// <summary>
        /// A package fork written beside a directory stream shares that directory's
        /// ReferencedEntryPath, so the directory is created only after both the data stream and the
        /// package stream are closed.
        /// </summary>
        protected override EntryStream CreateNonMainDataFork(EntryStream entryStream, EntryForkID entryFork, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource, ulong? length, EntryVersionInformation previousVersion)
        {
            if (entryStream.EntryPath is ReferencedEntryPath referencedEntryPath && entryFork.Matches(packageForkId))
                return CreateMainDataStream(entryFork, referencedEntryPath, entryStream.Version);
            return base.CreateNonMainDataFork(entryStream, entryFork, access, transactionSource, identitySource, length, previousVersion);
        }

        /// <summary>
        /// Hands out a stream over one fork of a pending directory. The fork stream is shared by
        /// every opener of the same fork and counted in openCount. The Disposed handler that drops
        /// the count to zero creates the directory and then disposes the fork set.
        /// </summary>
        private EntryStream CreateMainDataStream(EntryForkID entryForkID, ReferencedEntryPath referencedEntryPath, DateTime referenceVersion)
        {
            var forks = referencedEntryPath.forks;
            // get stream form cache, or create a new one
            var stream = forks.GetStream(entryForkID) ?? forks.CreateStream(entryForkID);
            // Incremented before the stream is handed out so a concurrent close cannot reach zero
            // early.
            Interlocked.Increment(ref referencedEntryPath.openCount);
            var eventStream = new EventStream(StreamRetainer.Retain(stream));
            eventStream.Disposed += (o, s) =>
            {
                // Only the last close triggers creation; with a data stream and a package stream
                // open, the first close leaves the count at 1 and nothing is sent.
                if (Interlocked.Decrement(ref referencedEntryPath.openCount) == 0)
                    using (referencedEntryPath)
                        UploadPackageAttribute(referencedEntryPath);
            };
            return new EntryStream(eventStream, referencedEntryPath, referenceVersion, entryForkID);
        }

        /// <summary>
        /// Pairs the raw EventStream, whose events callers hook for uploads, with the EntryStream
        /// given to the caller, stamped with the current UTC time.
        /// </summary>
        private static (EventStream eventStream, EntryStream entryStream) CreateEventTemporaryStream(EntryPath entryPath)
        {
            var eventStream = new EventStream(new TemporaryStream(UnitsUtility.MiB(4), "OneDriveFS9"));
            var entryStream = new EntryStream(eventStream, entryPath, Time.Now.DateTimeUtc);
            return (eventStream, entryStream);
        }

        /// <summary>
        /// Reads the whole package fork, if one was written, as UTF-8 text and creates the
        /// directory with it; with no package fork the folder is created with a null package name.
        /// </summary>
        private void UploadPackageAttribute(ReferencedEntryPath referencedEntryPath)
        {
            string package = null;
            var packageStream = referencedEntryPath.forks.GetStream(packageForkId);
            if (packageStream != null)
            {
                // The fork was just written and its position is at the end, so it is rewound
                // before reading.
                packageStream.SeekToBegin();
                package = Encoding.UTF8.GetString(packageStream.ReadAllBytes((int)packageStream.Length));
            }

            CreateDirectory(referencedEntryPath, referencedEntryPath.IsDirectory, package);
        }

        /// <summary>
        /// Returns the drive item ID of the folder. A path whose Azure form has a name is created
        /// through CreateFolder; a nameless one is looked up instead and its existing ID returned.
        /// </summary>
        protected string CreateDirectory(AnyPath path, bool ignoreConflict, string packageName = null)
        {
            var azurePath = AsAzurePath(path, false);
            var driveService = DriveService(azurePath);
            return azurePath.Name != null ? driveService.CreateFolder(azurePath, ignoreConflict, packageName) : GetOneDriveEntry(path).DriveItemID;
        }

        /// <summary>
        /// Lists the account's drives and returns the ID of the first one named "OneDrive",
        /// compared without case, or null when none matches.
        /// </summary>
        protected virtual string GetDriveID(EntryPath entryPath)
        {
            var azurePath = AsAzurePath(entryPath, false);
            var drive = DriveService(azurePath).GetDrives(azurePath).FirstOrDefault(d => d.Name.NoCaseEquals("OneDrive"));
            return drive?.Id;
        }

        /// <summary>
        /// Returns a stream that cuts written data into 10 MiB chunks and PUTs each one to one
        /// upload session, with inclusive byte offsets within the declared total length.
        /// </summary>
        private EntryStream CreateBigFileSessionUploadStream(EntryPath entryPath, IAzurePath fileAzurePath, ulong fileLength)
        {
            var httpClient = CreateSessionHttpClient(fileAzurePath);
            var stream = new ChunkStream(UnitsUtility.MiB(10));
            var entryStream = new EntryStream(stream, entryPath, Time.Now.DateTimeUtc);
            // Running offset captured by the Filled handler; it is shared across chunks, so chunks
            // must arrive in write order.
            ulong position = 0;
            stream.Filled += (o, a) =>
            {
                // Range ends are inclusive: the first 10 MiB chunk covers 0 to 10485759, and
                // position then becomes 10485760 for the next one.
                PutChunkToSession(a.Content, httpClient, position, position + (ulong)a.Position - 1, fileLength, fileAzurePath);
                position += (ulong)a.Position;
            };
            return entryStream;
        }

        /// <summary>
        /// One session client is made per upload stream and reused for all of its chunks.
        /// </summary>
        private HttpClient CreateSessionHttpClient(IAzurePath fileAzurePath) => DriveService(fileAzurePath).GetUploadSessionHttpClient(fileAzurePath);

        private void PutChunkToSession(byte[] content, HttpClient httpClient, ulong @from, ulong to, ulong totalLength, IAzurePath fileAzurePath) =>
            DriveService(fileAzurePath).PutChunkToSession(content, httpClient, @from, to, totalLength);

        /// <summary>
        /// The target is recomputed from the stream's own path; fileAzurePath only selects which
        /// account's service performs the PUT.
        /// </summary>
        private void UploadStream(EntryStream entryStream, IAzurePath fileAzurePath)
        {
            var entryPath = ConvertToAzurePath(entryStream.EntryPath);
            DriveService(fileAzurePath).PutFileFromEntry(entryPath, entryStream);
        }

        #endregion

        #region Get

        public override EntryStream Open(AnyPath path, DateTime? version = default, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Open always loads the entry first, so a missing path raises the not-found exception
            // before any download starts.
            var driveItemComponent = GetOneDriveEntry(path);
            // no real file
            if (driveItemComponent.IsContainerEntry())
                return new EntryStream(Stream.Null, driveItemComponent, driveItemComponent.GetModifiedDateTime());
            // Below 10 MiB the whole body is fetched in one request; larger files get a
            // OneDriveFileStream built around this file system and a 10 MiB size.
            var stream = driveItemComponent.Size < UnitsUtility.MiB(10) ? OpenLowMemory(driveItemComponent) : OpenOptimized(driveItemComponent);
            return new EntryStream(stream, driveItemComponent, driveItemComponent.GetModifiedDateTime());
        }

        /// <summary>
        /// Serves the two custom forks itself; any other fork, and a package fork on an item with
        /// no package type, goes to the base class.
        /// </summary>
        protected override EntryStream OpenNonMainDataFork(AnyPath path, EntryForkID entryFork, DateTime? version, EntryAccess access, TransactionSource transactionSource, IdentitySource identitySource)
        {
            // some files have a permission attached to them
            if (entryFork.Matches(permissionsForkId))
            {
                var oneDriveEntry = GetOneDriveEntry(path);
                return new EntryStream(DriveService(oneDriveEntry).GetPermissions(oneDriveEntry).ToStream(), oneDriveEntry, oneDriveEntry.GetModifiedDateTime(), entryFork);
            }
            if (entryFork.Matches(packageForkId))
            {
                var oneDriveEntry = GetOneDriveEntry(path);
                if (!string.IsNullOrEmpty(oneDriveEntry.PackageType))
                {
                    // The package type is re-encoded as UTF-8, matching how UploadPackageAttribute
                    // reads it on write.
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(oneDriveEntry.PackageType));
                    return new EntryStream(stream, oneDriveEntry, oneDriveEntry.GetModifiedDateTime(), packageForkId);
                }
            }
            return base.OpenNonMainDataFork(path, entryFork, version, access, transactionSource, identitySource);
        }

        private Stream OpenOptimized(OneDriveEntry entry) => new OneDriveFileStream(entry, this, UnitsUtility.MiB(10));

        /// <summary>
        /// Blocks on the response content; the whole small file comes from a single service call.
        /// </summary>
        private Stream OpenLowMemory(OneDriveEntry entry) => DriveService(entry).GetFileFromEntry(entry).Content.ReadAsStreamAsync().Result;

        /// <summary>
        /// Reuses the caller's download link until it expires and then fetches a fresh one valid
        /// for 14 minutes, writing it back through ref so later ranged reads share it.
        /// </summary>
        internal Stream OpenDownloadStream(OneDriveEntry entry, long start, long length, ref UriTimestamp downloadLink)
        {
            if (downloadLink == null || DateTimeUtility.IsExpired(downloadLink.Expiration))
                downloadLink = new UriTimestamp(DriveService(entry).GetDriveItemDownloadLink(entry), Time.Now.DateTime.AddMinutes(14));

            return OpenDownloadStream(entry, start, length, downloadLink.Uri);
        }

        // ranged download stream creator
        private Stream OpenDownloadStream(EntryPath entryPath, long start, long length, Uri downloadUrl)
        {
            // Download links are called with an anonymous client, so no account credentials are
            // attached to the ranged GET.
            using var httpClient = CreateAnonymousHttpClient();
            var response = httpClient.Invoke(async client =>
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, downloadUrl);
                // The HTTP range is inclusive: start 0 and length 4096 request bytes 0 to 4095.
                request.Headers.Range = new RangeHeaderValue(start, start + length - 1);
                return await client.SendAsync(request);
            });
            // The content read is started before the status check but only awaited for a 206
            // response.
            var readContentTask = response.Content.ReadAsStreamAsync();
            switch (response.StatusCode)
            {
                // A range beyond the end of the file gives null, so callers can tell it apart from
                // an empty body, which gives Stream.Null.
                case HttpStatusCode.RequestedRangeNotSatisfiable:
                    return null;

                case HttpStatusCode.PartialContent:
                    return readContentTask.Result;

                case HttpStatusCode.NoContent:
                    return Stream.Null;

                case HttpStatusCode.Found:
                    // Redirects are followed by repeating the same ranged request against the
                    // Location header.
                    return OpenDownloadStream(entryPath, start, length, response.Headers.Location);

                case HttpStatusCode.Forbidden:
                    throw new FileSystem9AccessException(response.Content.ReadAsStringAsync().Result, entryPath);

                default:
                    // Other statuses raise a connection exception carrying the status code and
                    // headers in Data for diagnosis.
                    var exception = new FileSystem9ConnectionException(response.Content.ReadAsStringAsync().Result, entryPath);
                    exception.Data["Code"] = response.StatusCode;
                    exception.Data["Headers"] = response.Headers.ToString();
                    throw exception;
            }
        }

        public override IEnumerable<EntryPath> GetChildren(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryPath = TryParse(path);
            return GetChildren(entryPath);
        }

        /// <summary>
        /// Length 2 lists users, each shown as a volume; length 3 and deeper list drive items.
        /// Shorter paths have no children to list.
        /// </summary>
        protected virtual IEnumerable<OneDriveEntry> GetChildren(EntryPath entryPath)
        {
            var pathLength = entryPath.Length;
            if (pathLength < 2)
                throw Regular(new NotSupportedException());
            return pathLength == 2 ? GetUsers(entryPath) : GetOneDriveChildren(entryPath);
        }

        /// <summary>
        /// Lists a folder's items and turns each into an entry without further requests. Failures
        /// that mean "nothing there" give an empty list instead of an exception.
        /// </summary>
        private IEnumerable<OneDriveEntry> GetOneDriveChildren(EntryPath entryPath)
        {
            try
            {
                var azurePath = AsAzurePath(entryPath);
                var items = DriveService(azurePath).GetItemChildren(azurePath).Read();
                // When the parent is already a loaded entry, children keep a link to it; otherwise
                // they are built from the path alone with no parent entry.
                if (azurePath is OneDriveEntry oneDriveEntry)
                    return items.Select(i => CreateOneDriveEntry(oneDriveEntry, i.Name, i));
                return items.Select(i => CreateOneDriveEntry(entryPath / i.Name, i));
            }
            catch (InvalidOperationException)
            {
                // if the directory is not there, this is an InvalidOperationException
            }
            catch (Exception exception) when ((exception is UnauthorizedAccessException or FileNotFoundException or WebException) && entryPath.Length == 3)
            {
                // at drive level, a restricted or missing drive gives no children
            }
            return Array.Empty<OneDriveEntry>();
        }

        private IEnumerable<OneDriveEntry> GetUsers(EntryPath entryPath)
        {
            // User entries carry no item ID or timestamp; each is named by the user's EntryName
            // under the listing path.
            var users = UserService(entryPath).GetUsers();
            return users.Select(u => CreateUser(entryPath, u));
        }

        /// <summary>
        /// True when the drive service finds an item at the entry's path; a denied access counts as
        /// no drive rather than an error.
        /// </summary>
        protected bool HasDrive(OneDriveEntry entry)
        {
            try
            {
                return DriveService(entry).TryGetDriveItem(entry) != null;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds an entry at a full path from a listed or fetched item, without a parent entry.
        /// </summary>
        private static OneDriveEntry CreateOneDriveEntry(EntryPath entryPath, DriveItem driveItem)
        {
            return CreateOneDriveEntry(entryPath, driveItem.EntryType, driveItem.Attributes, driveItem.LastModifiedDateTime, driveItem.Size, driveItem.ID, driveItem.Package?.PackageType);
        }
        /// <summary>
        /// Builds a child entry under an already-loaded parent entry, naming it parent / name.
        /// </summary>
        private static OneDriveEntry CreateOneDriveEntry(OneDriveEntry parent, string name, DriveItem driveItem)
        {
            return CreateOneDriveEntry(parent, name, driveItem.EntryType, driveItem.Attributes, driveItem.LastModifiedDateTime, driveItem.Size, driveItem.ID, driveItem.Package?.PackageType);
        }

        private static OneDriveEntry CreateUser(EntryPath entryPath, User user) => CreateUserEntry(entryPath / user.EntryName);
        /// <summary>
        /// User level entries are volumes with no attributes, size, ID or package.
        /// </summary>
        private static OneDriveEntry CreateUserEntry(EntryPath entryPath) => CreateOneDriveEntry(entryPath, EntryVersionType.Volume, 0, null, 0, null, null);

        private static OneDriveEntry CreateOneDriveEntry(OneDriveEntry parent, string name, EntryVersionType type, EntryVersionAttributes attributes, DateTime? lastModifiedDateTime, long size, string driveItemId, string packageName)
        {
            var path = parent / name;

            // The Azure path is built with the item ID so later calls can address the item
            // directly.
            return new OneDriveEntry(parent, path, type, attributes, lastModifiedDateTime, size, driveItemId, DriveItemPath(path, driveItemId), packageName, PatchLevel);
        }

        private static OneDriveEntry CreateOneDriveEntry(EntryPath parent, EntryVersionType type, EntryVersionAttributes attributes, DateTime? lastModifiedDateTime, long size, string driveItemId, string packageName)
        {
            OneDriveEntry parentOneDriveEntry = null;
            var driveItemPath = DriveItemPath(parent, driveItemId);
            return new OneDriveEntry(parentOneDriveEntry, parent, type, attributes, lastModifiedDateTime, size, driveItemId, driveItemPath, packageName, PatchLevel);
        }

        /// <summary>
        /// Maps a file system path onto Graph addressing: the component at index 2 selects the
        /// user's drive and the components from index 3 on form the item path, optionally pinned by
        /// item ID.
        /// </summary>
        private static AzurePath DriveItemPath(EntryPath entryPath, string driveItemId)
        {
            return new AzurePath(entryPath.Host, entryPath.Protocol,
                new AzurePathResourceDrivePart("users", null, entryPath[2]),
                new AzurePathDriveItemPart(entryPath.Parts.Skip(3), driveItemId));
        }

        /// <summary>
        /// Lazy iterator: the entry is loaded only when enumeration starts, so a missing path
        /// throws then, not at the call. Files list the main data fork with their size; a package
        /// type adds a package fork of unknown length.
        /// </summary>
        public override IEnumerable<EntryForkInformation> GetForks(AnyPath path, DateTime? version = default, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var oneDriveEntry = GetOneDriveEntry(path);
            if (!oneDriveEntry.IsContainerEntry())
                yield return new EntryForkInformation(EntryForkID.MainData, (ulong)oneDriveEntry.Size);
            if (!string.IsNullOrEmpty(oneDriveEntry.PackageType))
                yield return new EntryForkInformation(packageForkId, null);
        }

        public override ImmutableArray<EntryVersionInformation>? GetVersions(AnyPath path, EntryAccess access = EntryAccess.Read, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // Missing entries give null, unlike the empty array used for folders that exist.
            var oneDriveEntry = TryGetOneDriveEntry(path);
            if (oneDriveEntry == null)
                return null;
            // plain containers have no version
            if (oneDriveEntry.Type.IsContainer() && string.IsNullOrEmpty(oneDriveEntry.PackageType))
                return ImmutableArray<EntryVersionInformation>.Empty;
            // The same size is given for both size values of the version.
            var size = new EntrySize(oneDriveEntry.Size, oneDriveEntry.Size, null);
            var versionInformation = new EntryVersionInformation(oneDriveEntry.GetModifiedDateTime(), size, null, oneDriveEntry.LastModifiedDateTime, oneDriveEntry.Type, oneDriveEntry.Attributes, default, null, default);
            return ImmutableArray.Create(versionInformation);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Asks for the item ID when resolving, which loads the entry only for names ending in
        /// ".svc"; one DeleteItem call then removes the item.
        /// </summary>
        public override void Delete(AnyPath path, DateTime? version = default, EntryAccess access = EntryAccess.Write, bool recurse = false, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var azurePath = AsAzurePath(path, true);
            DriveService(azurePath).DeleteItem(azurePath);
        }

        #endregion

        #region Exists

        /// <summary>
        /// The loaded entry is itself an EntryPath, so later calls that receive it skip a lookup
        /// through the "as OneDriveEntry" shortcut.
        /// </summary>
        protected override EntryPath TryPrefetchEntry(EntryPath entryPath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            return TryGetOneDriveEntry(entryPath);
        }

        protected OneDriveEntry GetOneDriveEntry(AnyPath path)
        {
            // Throwing variant of TryGetOneDriveEntry, used wherever the entry must exist.
            var oneDriveEntry = TryGetOneDriveEntry(path);
            if (oneDriveEntry == null)
                throw new FileSystem9EntryNotFoundException("Can’t find entry", TryParse(path));
            return oneDriveEntry;
        }

        protected virtual OneDriveEntry TryGetOneDriveEntry(AnyPath path)
        {
            var azurePath = TryParse(path);
            // Length 2 is the user list, which has no entry of its own, so it gives null; anything
            // shorter is invalid.
            if (azurePath.Length < 2)
                throw Regular(new InvalidOperationException());
            if (azurePath.Length == 2)
                return null;
            return azurePath as OneDriveEntry ?? TryLoadOneDriveEntry(azurePath);
        }

        /// <summary>
        /// Names ending in ".svc" are not addressed by path; they are found by listing the parent.
        /// Every other name is taken as directly addressable.
        /// </summary>
        private static bool IsOneDriveDirectory(EntryPath entryPath)
        {
            if (entryPath.Name.EndsWith(".svc"))
                return false;
            return true;
        }

        protected virtual OneDriveEntry TryLoadOneDriveEntry(EntryPath entryPath)
        {
            // Direct addressing first; if building the Azure path raises not-found, the lookup
            // falls back to scanning the parent's children.
            if (!IsOneDriveDirectory(entryPath))
                return TryLoadOneDriveEntryFromParent(entryPath);
            var path = ExceptionCatch.AsDefault<FileSystem9EntryNotFoundException, AzurePath>(() => ConvertToAzurePath(entryPath));
            return path == null ? TryLoadOneDriveEntryFromParent(entryPath) : CreateEntryForPath(entryPath, path);
        }

        internal virtual OneDriveEntry CreateEntryForPath(EntryPath entryPath, AzurePath path)
        {
            // Length 3 is a user's drive and becomes a volume entry; deeper paths are items that
            // keep the type reported by the service.
            switch (entryPath.Length)
            {
                case < 3:
                    throw Regular(new InvalidOperationException());

                case 3:
                    return LoadVolumeEntry(entryPath, path);

                default:
                    return LoadItemEntry(entryPath, path);
            }
        }

        private OneDriveEntry LoadVolumeEntry(EntryPath entryPath, AzurePath path)
        {
            // The drive root is fetched like an item, but its entry is forced to the Volume type.
            var driveItem = DriveService(path).TryGetDriveItem(path);
            return driveItem == null ? null : CreateExistingOneDriveEntryFromEntryPath(entryPath, driveItem);
        }

        internal virtual OneDriveEntry LoadItemEntry(EntryPath entryPath, AzurePath path)
        {
            var driveItem = DriveService(path).TryGetDriveItem(path);
            return driveItem == null ? null : CreateOneDriveEntry(entryPath, driveItem);
        }

        protected OneDriveEntry TryLoadOneDriveEntryFromParent(EntryPath entryPath)
        {
            // Matches by exact, case-sensitive name. SingleOrDefault throws if two children share
            // the name and gives null if none does.
            return GetChildren(entryPath.GetParent()).SingleOrDefault(i => i.Name == entryPath.Name);
        }

        /// <summary>
        /// Keeps the drive's timestamp, size, ID and package but clears attributes and sets the
        /// Volume type.
        /// </summary>
        private static OneDriveEntry CreateExistingOneDriveEntryFromEntryPath(EntryPath entryPath, DriveItem driveItem)
        {
            return CreateOneDriveEntry(entryPath, EntryVersionType.Volume, 0, driveItem.LastModifiedDateTime, driveItem.Size, driveItem.ID, driveItem.Package?.PackageType);
        }

        #endregion

        #region Infos

        /// <summary>
        /// The protocol level and above use the base display. The user list shows the protocol's
        /// display name with a PNG icon, and deeper paths show just their name.
        /// </summary>
        public override EntryDisplayInformation GetDisplayInformation(AnyPath path, int preferredIconSize = 16, IdentitySource identitySource = null, IEnumerable<System.Globalization.CultureInfo> cultureInfos = null)
        {
            var entryPath = TryParse(path);
            return entryPath?.Length switch
            {
                null => null,
                < 2 => base.GetDisplayInformation(entryPath, preferredIconSize, identitySource, cultureInfos),
                2 => new EntryDisplayInformation(AzureProtocolName.GetProtocolName(entryPath.Protocol), GetPngIcon(entryPath.Protocol), "image/png"),
                _ => new EntryDisplayInformation(entryPath.Name, null, null),
            };
        }

        #endregion

        #region Move & Copy

        /// <summary>
        /// Only renames within the same folder are done here; any other target gives false so the
        /// caller can move another way. One PatchItem call sets the new name and the parent folder
        /// ID.
        /// </summary>
        public override bool TryMove(AnyPath sourcePath, AnyPath targetPath, EntryMoveOptions options = default, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var driveItemComponent = GetOneDriveEntry(sourcePath);
            var azurePath = TryParse(targetPath);
            if (azurePath.GetParent() != driveItemComponent.GetParent())
                return false;
            // Resolves the parent folder's item ID; ignoreConflict true lets an existing folder
            // stand.
            var parentId = CreateDirectory(azurePath.GetParent(), true);
            var patchParentFolderModel = new PatchParentFolderModel { Name = azurePath.Name, ParentReference = new ParentReference { Id = parentId } };
            DriveService(driveItemComponent).PatchItem(driveItemComponent, patchParentFolderModel);
            return true;
        }

        /// <summary>
        /// Like TryMove, only same-folder copies are handled, through a server-side "copy" action
        /// that names the target drive as well as the parent folder.
        /// </summary>
        public override bool TryCopy(AnyPath sourcePath, DateTime?[] sourceVersions, AnyPath targetPath, EntryCopyOptions options = default, FileSystem9CopyCallback callback = null, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var driveItemComponent = GetOneDriveEntry(sourcePath);
            var azurePath = TryParse(targetPath);
            if (azurePath.GetParent() != driveItemComponent.GetParent())
                return false;
            var parentId = CreateDirectory(azurePath.GetParent(), true);
            var patchParentFolderModel = new PatchParentFolderModel
            {
                Name = azurePath.Name,
                ParentReference = new ParentReference
                {
                    DriveId = GetDriveID(azurePath),
                    Id = parentId
                }
            };
            DriveService(driveItemComponent).PostItem(driveItemComponent, patchParentFolderModel, "copy");
            return true;
        }

        #endregion
        #region Drive

        /// <summary>
        /// Depth at which drives sit: a length-3 path is one user's drive.
        /// </summary>
        protected virtual int DrivesEntryPathDepth => 3;
        public IEnumerable<EntryPath> GetDrivesBelow(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryPath = TryParse(referencePath);
            return GetDrivesBelow(entryPath, transactionSource, identitySource);
        }

        /// <summary>
        /// Walks down the tree until the drive depth and keeps only entries that load as volumes.
        /// From a length-2 path, each listed user (length 3) is checked on its own.
        /// </summary>
        private IEnumerable<EntryPath> GetDrivesBelow(EntryPath entryPath, TransactionSource transactionSource, IdentitySource identitySource)
        {
            if (entryPath.Length < DrivesEntryPathDepth)
                return GetChildren(entryPath, EntryAccess.Read, transactionSource, identitySource).SelectMany(p => GetDrivesBelow(p, transactionSource, identitySource));
            return entryPath.Length == DrivesEntryPathDepth && TryGetOneDriveEntry(entryPath) is { Type: EntryVersionType.Volume } ? new SingleItemList<EntryPath>(entryPath) : Array.Empty<EntryPath>();
        }

        /// <summary>
        /// Always an empty list.
        /// </summary>
        public IEnumerable<DriveInformation> GetVolumes(TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            return Array.Empty<DriveInformation>();
        }

        public EntryPath GetOwnerDrive(AnyPath referencePath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            var entryPath = TryParse(referencePath);
            // Keeps the first three components, so any item path maps to its user's drive; shorter
            // paths have no owner drive and give null.
            return entryPath.Length >= DrivesEntryPathDepth ? entryPath[..DrivesEntryPathDepth] : null;
        }

        public DriveInformation GetDriveInformation(AnyPath anyPath, TransactionSource transactionSource = null, IdentitySource identitySource = null)
        {
            // The entry must exist; only volume entries produce information, with a VolumeID built
            // from the drive's item ID.
            var oneDriveEntry = GetOneDriveEntry(anyPath);
            if (oneDriveEntry.Type != EntryVersionType.Volume)
                return null;
            return new DriveInformation(0, null, null, null, oneDriveEntry.Name, new VolumeID(oneDriveEntry.DriveItemID, null), oneDriveEntry);
        }

        /// <summary>
        /// Mounting returns no path.
        /// </summary>
        public EntryPath MountVolume(VolumeID volumeID, EntryPath mountPath = null, EntryAccess access = EntryAccess.ReadWrite, bool temporary = true) => null;

        public void UnmountVolume(EntryPath mountPath)
        {
        }

        #endregion

        #region Encryption key

        /// <summary>
        /// No encryption key is stored for these volumes.
        /// </summary>
        public string LoadEncryptionKey(VolumeID volumeID) => null;

        #endregion

        #region Unlock

        /// <summary>
        /// Volumes are always reported unlocked, and the lock and unlock calls below do nothing.
        /// </summary>
        public bool IsVolumeLocked(VolumeID volumeID) => false;

        public void LockVolume(VolumeID volumeID)
        {
        }

        public void UnlockVolume(VolumeID volumeID, string encryptionKey, bool temporary = true)
        {
        }

        #endregion

        #region Plugging

        /// <summary>
        /// Volumes are always reported plugged, and the plug and unplug calls below do nothing.
        /// </summary>
        public bool IsVolumePlugged(VolumeID volumeID) => true;

        public void PlugVolume(VolumeID volumeID, bool temporary = true)
        {
        }

        public void UnplugVolume(VolumeID volumeID)
        {
        }

        #endregion

        /// <summary>
        /// Path of a directory whose creation is deferred. It is shared by every stream opened on
        /// the directory and owns the fork buffers until the last stream closes.
        /// </summary>
        private sealed class ReferencedEntryPath : EntryPath, IDisposable
        {
            /// <summary>
            /// Passed to CreateDirectory as ignoreConflict; it comes from whether Overwrite access
            /// was requested.
            /// </summary>
            public readonly bool IsDirectory;
            /// <summary>
            /// Count of open streams, changed only through Interlocked; reaching zero triggers the
            /// upload and disposal.
            /// </summary>
            public int openCount;
            /// <summary>
            /// Starts empty; fork streams are added as each fork is first opened.
            /// </summary>
            public readonly ForkStreamSet forks = new ForkStreamSet(Array.Empty<(EntryForkID, Stream)>());

            public ReferencedEntryPath(EntryPath entryPath, bool isDirectory) : base(entryPath)
            {
                IsDirectory = isDirectory;
            }

            public void Dispose()
            {
                // Runs once the directory has been created, releasing every buffered fork stream.
                forks.SafeDispose();
            }
        }
    }
}
