using GalrozaOne.IO.FS9.Security;
using GalrozaOne.IO.FS9;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Time;

namespace GalrozaOne.Cache;

/// <summary>
/// Persistent File Cache.
/// Values are stored on 1 file per key.
/// It is recommended to set a capacity, for 2 reasons: check for CPU consumption and usage of UI file system
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
/// <typeparam name="TValue">The type of the value.</typeparam>
public abstract class PersistentFileCache9<TKey, TValue> : ICache<TKey, TValue>, IDisposable, ICleanable
{
    /// <summary>
    /// The expiration
    /// </summary>
    private readonly TimeSpan? _expiration;

    /// <summary>
    /// The sliding expiration
    /// </summary>
    private readonly bool _slidingExpiration;

    /// <summary>
    /// The capacity.
    /// </summary>
    private readonly int? _capacity;

    /// <summary>
    /// The directory
    /// </summary>
    private readonly EntryPath _directory;

    /// <summary>
    /// The file system
    /// </summary>
    private readonly IFileSystem9 _fileSystem;

    /// <summary>
    /// The identity source
    /// </summary>
    private readonly IdentitySource? _identitySource;

    /// <summary>
    /// The backend comparer
    /// </summary>
    private EntryPathComparer? _backendComparer;

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistentFileCache9{TKey, TValue}" /> class.
    /// </summary>
    /// <param name="fileSystem">File system.</param>
    /// <param name="expiration">The expiration.</param>
    /// <param name="slidingExpiration">if set to <c>true</c> [sliding expiration].</param>
    /// <param name="capacity">The capacity - the number of entries that can be stored in this cache.</param>
    /// <param name="cacheDirectory">The cache directory; if <c>null</c>, computed by project name.</param>
    /// <param name="identitySource">The identity source.</param>
    protected PersistentFileCache9(IFileSystem9? fileSystem, TimeSpan? expiration, bool slidingExpiration = false, int? capacity = null,
        EntryPath? cacheDirectory = null, IdentitySource? identitySource = null)
    {
        _expiration = expiration;
        _slidingExpiration = slidingExpiration;
        _capacity = capacity;
        _identitySource = identitySource;
        _fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        var customProjectName = ComputeCustomProjectName();
        // When no cache directory is given, the default one is built from FileSystem, which must
        // already be assigned above.
        _directory = cacheDirectory
                     ?? FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory()
                        / (customProjectName ?? "");
        // if there is any condition
        if (capacity != null || expiration != null)
            CacheRegistry.Register(this);
    }

    /// <summary>
    /// Gets a value indicating whether this instance can get keys.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can get keys; otherwise, <c>false</c>.
    /// </value>
    public virtual bool CanGetKeys => false;

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public long Count => GetChildren(Directory).Length;

    /// <summary>
    /// Gets the keys.
    /// </summary>
    /// <value>
    /// The keys.
    /// </value>
    /// <exception cref="System.InvalidOperationException">This implementation does not allow to get keys</exception>
    public virtual IEnumerable<TKey> Keys => throw new InvalidOperationException("This implementation does not allow to get keys");

    /// <summary>
    /// Gets the directory.
    /// </summary>
    /// <value>
    /// The directory.
    /// </value>
    protected virtual EntryPath Directory => _directory;

    /// <summary>
    /// Gets the file system.
    /// </summary>
    /// <value>
    /// The file system.
    /// </value>
    protected IFileSystem9 FileSystem => _fileSystem;

    /// <summary>
    /// Gets the identity source.
    /// </summary>
    /// <value>
    /// The identity source.
    /// </value>
    protected IdentitySource? IdentitySource => _identitySource;

    /// <summary>
    /// Gets the backend comparer.
    /// </summary>
    /// <returns></returns>
    private EntryPathComparer GetBackendComparer()
    {
        // The comparer is created lazily, on the first delete, and then reused.
        return _backendComparer ??= EntryPathComparer.Create(FileSystem);
    }

    /// <summary>
    /// Computes the custom name.
    /// </summary>
    /// <returns></returns>
    private static string? ComputeCustomProjectName()
    {
        // The default subdirectory name is a base32 SHA-1 of both type names. Caches with
        // different TKey/TValue pairs therefore never share files under the common cache
        // directory. The leading dot is part of the name.
        using var sha = SHA1.Create();
        var names = typeof(TKey).AssemblyQualifiedName + "   " + typeof(TValue).AssemblyQualifiedName;
        var bytes = System.Text.Encoding.UTF8.GetBytes(names);
        sha.TransformFinalBlock(bytes, 0, bytes.Length);
        var customName = BytesUtility.ToBase32String(sha.Hash!, false);
        return "." + customName;
    }

    /// <summary>
    /// Gets the key as byte array.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected abstract byte[] GetKey(TKey key);

    /// <summary>
    /// Writes the specified value to the stream.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="stream">The stream.</param>
    /// <param name="entryPath">The entry path; can be used for notifications.</param>
    protected abstract void Write(TValue value, Stream stream, EntryPath entryPath);

    /// <summary>
    /// Reads value off a stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns></returns>
    protected abstract TValue? Read(Stream stream);

    /// <summary>
    /// Occurs when an item is added to the cache.
    /// </summary>
    public event EventHandler<TKey>? CacheValueAdded;

    /// <summary>
    /// Occurs when an item is removed from the cache.
    /// </summary>
    public event EventHandler<TKey>? CacheValueRemoved;

    /// <summary>
    /// Disposes resources.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Determines whether the specified key is present.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    ///   <c>true</c> if [contains] [the specified key]; otherwise, <c>false</c>.
    /// </returns>
    public bool ContainsKey(TKey key)
    {
        var path = GetKeyPath(key);
        return CheckValid(path);
    }

    /// <summary>
    /// Tries to return a value from the cache.
    /// </summary>
    /// <param name="key">The key of the value to add.</param>
    /// <param name="value">The result; when not found, leave it alone</param>
    /// <returns><c>true</c> if found; <c>false</c> otherwise</returns>
    public virtual bool TryGet(TKey key, out TValue? value)
    {
        var path = GetKeyPath(key);
        if (!CheckValid(path))
        {
            value = default;
            return false;
        }
        try
        {
            // The stream is opened after CheckValid, so the entry can still vanish in between.
            // Only FormatException is caught; any other read or open error propagates to the
            // caller.
            using var stream = Open(path);
            value = Read(stream);
            return true;
        }
        catch (FormatException)
        {
        }
        // An unreadable entry reports a miss and is left on disk.
        value = default;
        return false;
    }

    /// <summary>
    /// Checks whether this entry is valid.
    /// If not valid, it is removed.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    protected virtual bool CheckValid(EntryPath path)
    {
        // first open for read, to check whether the stream exists and is older than expected
        // that way, FS is always updated (which is not the case with GetLastWriteTimeUtc for example)
        var versionInformation = FileSystem.GetLatestVersions(path, EntryAccess.Read, null, IdentitySource)?.FirstOrDefault();
        if (versionInformation == null)
            return false;
        return !CheckExpired(path, versionInformation);
    }

    /// <summary>
    /// Checks whether this entry has expired.
    /// </summary>
    /// <param name="path">The entry path.</param>
    /// <param name="versionInformation">The version information.</param>
    /// <returns><c>true</c> if it is expired.</returns>
    private bool CheckExpired(EntryPath path, EntryVersionInformation versionInformation)
    {
        if (_expiration == null)
            return false;
        // Age is measured from the last write time. Under sliding expiration, Open refreshes that
        // time on each read. An age equal to the expiration counts as expired.
        var age = Time.Now.DateTimeUtc - versionInformation.LastWriteTimeUtc;
        if (age < _expiration)
            return false;
        // Expired entries are deleted as a side effect of the check, so ContainsKey, TryGet and
        // Cleanup all purge stale files.
        DeleteEntry(path);
        return true;
    }

    /// <summary>
    /// Opens the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    protected virtual Stream Open(EntryPath path)
    {
        var stream = FileSystem.Open(path, null, EntryAccess.Read, null, IdentitySource);
        // The write time is refreshed only after the stream has opened, so a failed open does not
        // renew the entry.
        if (_slidingExpiration)
            FileSystem.SetVersionAttributes(path, null, EntryVersionAttributes.None, EntryVersionAttributes.None, Time.Now.DateTimeUtc);
        return stream;
    }

    /// <summary>
    /// Removes the entry, and its parent up to root entry.
    /// </summary>
    /// <param name="entryPath">The entry path.</param>
    protected virtual void DeleteEntry(EntryPath entryPath)
    {
        // there are 2 possibilities: delete a file or a directory
        var currentPath = entryPath;
        // Walks upward, deleting the entry and then each emptied parent, and stops at the first
        // delete that fails or once the cache directory itself has been removed. A parent that
        // still holds other entries fails to delete, so siblings stay in place.
        while (TryDelete(currentPath) && !GetBackendComparer().Equals(currentPath, Directory))
            currentPath = currentPath.GetParent();
    }

    /// <summary>
    /// Tries to delete an entry.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    protected bool TryDelete(EntryPath path)
    {
        return FileSystem.TryRemove(path, EntryAccess.Write, identitySource: IdentitySource);
    }

    /// <summary>
    /// Gets from or sets to the cache.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="getValue">The method to call to retrieve value.</param>
    /// <returns></returns>
    public TValue? Get(TKey key, Func<TKey, TValue?> getValue)
    {
        if (TryGet(key, out var value))
            return value;
        // On a miss the factory result, including a default or null value, is written back, so
        // later calls get it from disk instead of calling the factory again.
        value = getValue(key);
        Set(key, value);
        return value;
    }

    /// <summary>
    /// Sets the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Set(TKey key, TValue? value)
    {
        var path = GetKeyPath(key);
        // Truncate replaces any existing entry, so the write time resets and expiration restarts
        // from this call.
        using (var stream = FileSystem.Create(path, null, EntryAccess.Write | EntryAccess.Truncate, EntryVersionType.File, EntryVersionAttributes.None, null, IdentitySource))
            Write(value!, stream, path);
        CacheValueAdded?.Invoke(this, key);
    }

    /// <summary>
    /// Removes excess cache items.
    /// </summary>
    private void RemoveExcess()
    {
        if (_capacity == null)
            return;
        var children = GetChildren(Directory);
        // When the count is below the capacity there is nothing to trim. When it equals the
        // capacity, Skip leaves nothing to delete.
        if (children.Length < _capacity)
            return;
        // Newest entries come first, so Skip keeps the _capacity most recent ones and deletes the
        // rest. Entries with no write time sort as null, which goes last in descending order, so
        // they are removed first. With a capacity of 100 and 130 children, the 30 oldest are
        // deleted.
        children
            .OrderByDescending(c => c.Item2)
            .Skip(_capacity.Value)
            .ForEach(c => DeleteEntry(c.Item1));
    }

    /// <summary>
    /// Gets the children.
    /// </summary>
    /// <param name="rootEntryPath">The root entry path.</param>
    /// <returns></returns>
    private ImmutableArray<(EntryPath, DateTime?)> GetChildren(EntryPath rootEntryPath)
    {
        if (!FileSystem.Exists(rootEntryPath, EntryAccess.Read, null, null))
            return ImmutableArray<(EntryPath, DateTime?)>.Empty;
        // Children whose version lookup returns null are dropped before the directory test. Read()
        // materializes the sequence once, so the two passes below do not query the file system
        // again.
        var versions = FileSystem.GetChildren(rootEntryPath, EntryAccess.Read, null, IdentitySource)
            .Select(child => new { Child = child, Version = FileSystem.GetLatestVersions(child, EntryAccess.Read, null, IdentitySource) })
            .Where(cv => cv.Version != null)
            .Select(cv => new { Child = cv.Child, Version = cv.Version!.Value.FirstOrDefault() })
            .Read();
        // recurse directories
        var children = versions
            .Where(cv => !cv.Version!.IsDirectory)
            .Select(cv => (cv.Child, cv.Version?.LastWriteTimeUtc))
            .ToList();
        // Directory children are flattened recursively, so the capacity and expiration checks
        // count leaf files at any depth. Directory entries themselves are never returned.
        children.AddRange(versions
            .Where(cv => cv.Version!.IsDirectory)
            .SelectMany(cv => GetChildren(cv.Child)));
        return ImmutableCollectionsMarshal.AsImmutableArray(children.ToArray());
    }

    /// <summary>
    /// Removes the item from the cache.
    /// </summary>
    /// <param name="key">The key.</param>
    public void Remove(TKey key)
    {
        DeleteEntry(GetKeyPath(key));
        CacheValueRemoved?.Invoke(this, key);
    }

    /// <summary>
    /// Clears the cache.
    /// </summary>
    public void Clear()
    {
        try
        {
            // The directory is removed recursively. A failure from the file system, such as the
            // directory not existing, is ignored, so Clear on an empty cache does nothing.
            FileSystem.Delete(Directory, null, EntryAccess.Write, true, null, IdentitySource);
        }
        catch (FileSystem9Exception)
        {
        }
    }

    /// <summary>
    /// Gets the key file name from an EntryPath instance.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected virtual EntryPath GetKeyFileName(TKey key)
    {
        // The key bytes are base32-encoded to form the file name. The same key always maps to the
        // same file, and distinct byte keys map to distinct names.
        return EntryPath.Relative(BytesUtility.ToBase32String(GetKey(key), false));
    }

    /// <summary>
    /// Gets the key entry path.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns></returns>
    protected virtual EntryPath GetKeyPath(TKey key)
    {
        return Directory / GetKeyFileName(key);
    }

    /// <summary>
    /// Clears again all expired entries.
    /// </summary>
    public void Cleanup()
    {
        // Capacity trimming runs even when there is no expiration. The expiration pass then lists
        // the directory again, after trimming.
        RemoveExcess();
        if (_expiration == null)
            return;
        foreach (var (entryPath, lastAccessDate) in GetChildren(Directory).Read())
            CheckValid(entryPath);
    }
}
