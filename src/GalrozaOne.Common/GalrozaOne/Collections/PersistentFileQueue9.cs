using System.Collections.Immutable;
using GalrozaOne.Events;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using GalrozaOne.Aspect;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Serialization;
using GalrozaOne.Threading.Lock;
using System.IO.Compression;

namespace GalrozaOne.Collections;

/// <summary>
/// A persistent queue, file-backed.
/// It also remembers which item has been last loaded
/// </summary>
[LightDispose]
public class PersistentFileQueue9 : IAutoDisposable, IDisposable
{
    private readonly object syncRoot = new();
    private readonly Type valueType;
    private readonly IdentitySource? identitySource;
    private readonly PersistentFileQueuePackType packType;
    private readonly IFileSystem9 fileSystem;
    private readonly EntryPath queueDirectory;
    private readonly Serializer serializer;
    private readonly string fileExtension;

    /// <summary>
    /// Not persisted: after a restart numbering starts again, so names may collide with leftover
    /// files, which Push handles by retrying.
    /// </summary>
    private long sequenceNumber;

    // when set, there are notifications active for the current queue path
    private readonly AutoResetEvent? changeSignal;

    // notification state
    private State state;

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistentFileQueue9"/> class.
    /// </summary>
    /// <param name="name">Queue name.</param>
    /// <param name="valueType">Value type.</param>
    /// <param name="serializer">The serializer.</param>
    /// <param name="fileSystem">The file system.</param>
    /// <param name="identitySource">The identity source.</param>
    /// <param name="parentDirectory">The parent directory.</param>
    /// <param name="pack">The way to pack files.</param>
    /// <param name="useQueue">if set to <c>true</c> uses a queue.</param>
    public PersistentFileQueue9(string name, Type valueType, Serializer? serializer = null, IFileSystem9? fileSystem = null, IdentitySource? identitySource = null, EntryPath? parentDirectory = null, PersistentFileQueuePackType pack = PersistentFileQueuePackType.None, bool useQueue = true)
    {
        this.valueType = valueType;
        this.identitySource = identitySource;
        packType = pack;
        this.fileSystem = fileSystem ?? UnifiedFileSystem9.CreateLocal();
        var parent = parentDirectory ?? this.fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory();
        queueDirectory = parent / this.fileSystem.GetCreatableEntryName(parent, name);
        this.fileSystem.CreateDirectory(queueDirectory, access: EntryAccess.Write | EntryAccess.Truncate);
        // if we can notify: we'll listen all the time, to make it easier to check for IsEmpty when it crashes (file locking crash)
        var notificationProvider = this.fileSystem.AsService<INotifyFileSystem9>();
        if (notificationProvider != null)
        {
            // Starts signaled so a first waiter does not block before any change has been seen.
            changeSignal = new AutoResetEvent(true);
            // Listens for the whole lifetime so state tracks files written by other processes too.
            notificationProvider.Listen(queueDirectory, true, useQueue);
            notificationProvider.EntryChanged += OnEntryChanged;
        }
        this.serializer = serializer ?? Serializer.CreateNewtonSoftJsonSerializer(false);
        // The extension comes from the serializer's first MIME type, plus a suffix per pack type,
        // e.g. JSON with GZip gives a ".gz" ending.
        fileExtension = MimeType.ToExtension(this.serializer.MimeTypes[0]);
        switch (packType)
        {
            case PersistentFileQueuePackType.GZip:
                fileExtension += ".gz";
                break;
            case PersistentFileQueuePackType.Brotli:
                fileExtension += ".br";
                break;
            case PersistentFileQueuePackType.LZ4:
                fileExtension += ".lz4";
                break;
            case PersistentFileQueuePackType.None:
                break;
            default:
                // Rejecting unknown pack types here keeps the later compression switches from
                // failing on the first push or pull.
                throw new ArgumentOutOfRangeException($"Unsupported pack type {packType}");
        }
    }
    
    /// <summary>
    /// Tells whether this queue has notifications available
    /// </summary>
    public bool HasNotifications => changeSignal != null;

    /// <summary>
    /// There is something to pull
    /// </summary>
    public event EventHandler? Pushed;

    void IAutoDisposable.LightDispose(bool explicitDispose)
    {
        // Removes the whole queue directory, so items still queued are lost on dispose.
        fileSystem.TryRemove(queueDirectory, EntryAccess.Write);
        fileSystem.Dispose();
    }

    /// <summary>
    /// Clears this queue.
    /// </summary>
    public void Clear()
    {
        try
        {
            // Materialized first so deleting entries does not alter the enumeration in progress.
            var files = fileSystem.GetChildren(queueDirectory, EntryAccess.Read).ToImmutableArray();
            files.ForEach(DeleteEntry);
        }
        catch (FileSystem9EntryNotFoundException)
        {
        }
    }

    /// <summary>
    /// Pushes a value into this queue.
    /// </summary>
    /// <param name="value">The value.</param>
    public void Push(object value)
    {
        // Retries until a file is created whose name does not already exist; each retry takes a
        // new sequence number and GUID.
        while (true)
        {
            try
            {
                // D18 zero-padding makes name order match numeric order, e.g. 7 becomes seventeen
                // zeros then 7.
                var uid = ++sequenceNumber;
                // so that files are in chronological order
                // with a signature based on UID so that the file order is ok
                // and on a random GUID so that there's no conflict when using multiple PCs
                var entryName = $"{uid:D18}-{Guid.NewGuid():N}{fileExtension}";
                // Disposing the compression stream flushes its trailer before the file is closed.
                using (var stream = CreateCompressionStream(fileSystem.Create(queueDirectory / entryName, access: EntryAccess.Write, identitySource: identitySource)))
                    serializer.Serialize(stream, value, valueType);
                // Marks the queue non-empty so the next TryPull scans the directory instead of
                // returning early.
                state = State.Possible;
                // With notifications, Pushed is raised from OnEntryChanged, so raising here too
                // would fire it twice.
                if (!HasNotifications)
                    EventUtility.Raise(Pushed, this);
                break;
            }
            catch (FileSystem9EntryAlreadyExistsException)
            {
            }
        }
    }

    private Stream CreateCompressionStream(Stream stream)
    {
        return packType switch
        {
            PersistentFileQueuePackType.None => stream,
            PersistentFileQueuePackType.GZip => new GZipStream(stream, CompressionMode.Compress),
            PersistentFileQueuePackType.Brotli => new BrotliStream(stream, CompressionLevel.Optimal),
            PersistentFileQueuePackType.LZ4 => K4os.Compression.LZ4.Streams.LZ4Stream.Encode(stream),
            _ => throw new ArgumentOutOfRangeException($"Unsupported pack {packType}")
        };
    }

    /// <summary>
    /// Tries to pull an item from this queue
    /// </summary>
    /// <param name="value">The item, if any.</param>
    /// <param name="beforeDeletion">The callback before deletion.
    /// When <c>null</c> or returning false, item is not discarded, and <see cref="TryPull"/> returns <c>false</c> (but there can been a change to change oldest first).</param>
    /// <param name="oldestFirst"></param>
    /// <returns><c>true</c> if an item was pulled, <c>false</c> otherwise.</returns>
    public bool TryPull(out object? value, Func<object?, bool>? beforeDeletion = null, bool? oldestFirst = default)
    {
        // Shortcut without scanning or locking: only reached when notifications reported no new
        // entries since the queue was last found empty.
        if (state == State.NoChanges)
        {
            value = default;
            return false;
        }
        using var _ = Lock();
        try
        {
            var entries = fileSystem.GetChildren(queueDirectory, EntryAccess.Read, identitySource: identitySource);
            // return ordered children if needed: usually oldest first, when specified
            if (oldestFirst.HasValue)
                entries = oldestFirst.Value
                    ? entries.OrderBy(a => fileSystem.GetLatestVersions(a, EntryAccess.Read)?.FirstOrDefault()?.CreationTimeUtc)
                        .ThenBy(a => a.Name)
                    : entries.OrderByDescending(GetCreationTimeUtc)
                        .ThenByDescending(a => a.Name);
            // Two entries are enough to know whether another remains after this one.
            ImmutableArray<EntryPath> fileNames = [.. entries.Take(2)];
            var firstFileName = fileNames.FirstOrDefault();
            if (firstFileName == null)
            {
                // entry is not there: update state accordingly
                state = HasNotifications ? State.NoChanges : State.Unknown;
                value = default;
                return false;
            }

            using (var stream = CreateDecompressionStream(fileSystem.Open(firstFileName, access: EntryAccess.Read, identitySource: identitySource)))
                value = serializer.Deserialize(stream, valueType);
            // When the callback refuses, the file stays and the same item will be read again next
            // time; the method then returns false.
            if (beforeDeletion == null || beforeDeletion(value))
            {
                fileSystem.Delete(firstFileName, access: EntryAccess.Write, identitySource: identitySource);
                // if we deleted the only file, we're pretty sure the thing is empty == NoChanges
                state = fileNames.Length == 2 ? State.Possible : HasNotifications ? State.NoChanges : State.Unknown;
                return true;
            }
            return false;
        }
        catch (FileSystem9EntryNotFoundException)
        {
            value = default;
            return false;
        }
    }

    /// <summary>
    /// Tells whether this queue is empty
    /// </summary>
    /// <returns><c>true</c> if this queueload is empty; otherwise, <c>false</c>.</returns>
    public bool IsEmpty()
    {
        if (HasNotifications && state != State.Unknown)
            return state == State.NoChanges;
        // otherwise locked check
        using var _ = Lock();
        // A missing directory counts as empty.
        return !fileSystem.Exists(queueDirectory, EntryAccess.Read) || !fileSystem.GetChildren(queueDirectory, EntryAccess.Read).Any();
    }

    /// <summary>
    /// Locks on this queue. Use it if you want a block of code to be atomic
    /// </summary>
    /// <returns>An <see cref="IDisposable"/> to unlock</returns>
    protected virtual IDisposable Lock()
        => MonitorLock.Enter(syncRoot)!;

    private Stream CreateDecompressionStream(Stream stream)
    {
        return packType switch
        {
            PersistentFileQueuePackType.None => stream,
            PersistentFileQueuePackType.GZip => new BufferedStream(new GZipStream(stream, CompressionMode.Decompress), UnitsUtility.KiB(100)),
            PersistentFileQueuePackType.Brotli => new BufferedStream(new BrotliStream(stream, CompressionMode.Decompress), UnitsUtility.KiB(100)),
            PersistentFileQueuePackType.LZ4 => new BufferedStream(K4os.Compression.LZ4.Streams.LZ4Stream.Decode(stream), UnitsUtility.KiB(100)),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Pulls an item from the queue: you check that there is an item first
    /// </summary>
    /// <param name="beforeDeletion">The callback to decide whether it's okay to remove it.</param>
    /// <returns>item</returns>
    /// <exception cref="System.InvalidOperationException">No item available</exception>
    public object? Pull(Func<object?, bool>? beforeDeletion = null)
    {
        // No ordering is requested, so the file system's listing order decides which item comes
        // out.
        if (TryPull(out var value, beforeDeletion))
            return value;
        throw new InvalidOperationException();
    }

    private void OnEntryChanged(object? sender, NotifyFileSystem9EventArgs eventArgs)
    {
        using (Lock())
        {
            // A deletion only lowers Possible to Unknown, never to NoChanges, because other files
            // may remain.
            if (eventArgs.ChangeTypes.HasAny(WatcherChangeTypes.Deleted))
            {
                if (state == State.Possible)
                    state = State.Unknown;
            }
            else
                state = State.Possible;
        }
        // Signaled outside the lock so woken waiters do not contend with this handler.
        changeSignal!.Set();
        // Renames and deletions do not raise Pushed; only creations and changes do.
        if (eventArgs.ChangeTypes.HasAny(WatcherChangeTypes.Created | WatcherChangeTypes.Changed))
            EventUtility.Raise(Pushed, this);
    }

    private void DeleteEntry(EntryPath f)
        => fileSystem.TryRemove(f, EntryAccess.Write);

    private DateTime? GetCreationTimeUtc(EntryPath path)
        => fileSystem.GetLatestVersions(path, EntryAccess.Read)?.FirstOrDefault()?.CreationTimeUtc;

    /// <summary>
    /// Dispose via method, if so nothing left to do
    /// </summary>
    public void Dispose()
        => this.DisposeSurrogate();

    /// <summary>
    /// Used only to skip directory scans; Unknown and Possible both lead to a real check.
    /// </summary>
    private enum State
    {
        /// <summary>
        /// Not sure if there is any entry
        /// </summary>
        Unknown,
        /// <summary>
        /// There are entries
        /// </summary>
        Possible,
        /// <summary>
        /// No entries appeared since last pull
        /// </summary>
        NoChanges
    }
}
