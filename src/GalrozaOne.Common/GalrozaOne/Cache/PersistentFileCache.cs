using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GalrozaOne.IO.FS9;
using GalrozaOne.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

/// <summary>
/// File cache
/// </summary>
public abstract class PersistentFileCache<TKey, TValue> : ICache<TKey, TValue>
{
    /// <summary>
    /// The lock
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// the expiration
    /// </summary>
    private readonly TimeSpan _expiration;

    /// <summary>
    /// Describe sliding expiration
    /// </summary>
    private readonly bool _slidingExpiration;

    /// <summary>
    /// Describes cache capacity
    /// </summary>
    private readonly int? _capacity;

    /// <summary>
    /// The folder path
    /// </summary>
    private readonly EntryPath _folderPath;

    /// <summary>
    /// Gets the key content.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>key content</returns>
    protected abstract byte[] GetKey(TKey key);

    /// <summary>
    /// Writes the specified value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="stream">The stream.</param>
    protected abstract void Write(TValue value, Stream stream);

    /// <summary>
    /// Reads the specified stream.
    /// </summary>
    /// <param name="stream">The stream.</param>
    protected abstract TValue Read(Stream stream);

    /// <summary>
    /// Initializes a new instance of the <see cref="PersistentFileCache{TKey, TValue}" /> class.
    /// </summary>
    /// <param name="id">Identifier of this persistent cache</param>
    /// <param name="expiration">The expiration.</param>
    /// <param name="slidingExpiration">Perform a sliding (true) or absolute (false) expiration</param>
    /// <param name="capacity">Maximum number of items to keep</param>
    /// <param name="folder">The folder.</param>
    protected PersistentFileCache(string id, TimeSpan expiration, bool slidingExpiration, int? capacity, EntryPath? folder = null)
    {
        _expiration = expiration;
        _slidingExpiration = slidingExpiration;
        _capacity = capacity;
        // Appending a hash of both type names keeps caches that share an id but differ in key or
        // value types in separate folders, so a reader never deserializes another type's files.
        var typeId = GetKeyValueTypesUID() ?? "";
        // Without an explicit folder, the cache lives under the temp directory in a subfolder
        // named id plus the type suffix.
        _folderPath = folder ?? FileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetTempDirectory() / (id + typeId);
    }

    /// <summary>
    /// Gets a value indicating whether this instance can get keys.
    /// </summary>
    public virtual bool CanGetKeys => false;

    /// <summary>
    /// Gets the count.
    /// </summary>
    public long Count
    {
        get
        {
            lock (_lock)
            {
                // The folder is created only when the first entry is written, so a missing folder
                // means an empty cache.
                if (!FileSystem.Exists(Folder))
                    return 0;
                // Every child of the folder counts as one entry, including expired files not yet
                // removed.
                return FileSystem.GetChildren(Folder).Count();
            }
        }
    }

    /// <summary>
    /// Gets the keys.
    /// </summary>
    public virtual IEnumerable<TKey> Keys => throw new InvalidOperationException("This implementation does not allow to get keys");

    /// <summary>
    /// The folder
    /// </summary>
    protected EntryPath Folder => _folderPath;

    /// <summary>
    /// File system used by this
    /// </summary>
    protected static IFileSystem9 FileSystem => UnifiedFileSystem9.Local;

    /// <summary>
    /// Gets the key value types uid.
    /// </summary>
    /// <returns>UIS for types</returns>
    protected string? GetKeyValueTypesUID()
    {
        // SHA-1 gives a fixed-length name part whatever the length of the type names; it is used
        // for naming, not for protection.
        using var sha1 = SHA1.Create();
        var keyValueTypeSignature = typeof(TKey).AssemblyQualifiedName + "   " + typeof(TValue).AssemblyQualifiedName;
        var keyValueTypeBytes = Encoding.UTF8.GetBytes(keyValueTypeSignature);
        sha1.TransformFinalBlock(keyValueTypeBytes, 0, keyValueTypeBytes.Length);
        // Base32 keeps the name to characters usable in file names.
        var keyValueType32TypeUID = sha1.Hash.ToBase32String();
        return "." + keyValueType32TypeUID;
    }

    /// <summary>
    /// Performs disposing
    /// </summary>
    public void Dispose()
    {
    }

    public bool ContainsKey(TKey key) => TryGet(key, out _);

    /// <summary>
    /// Attempts to get cached value (and/or resets it).
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">Value if any</param>
    /// <returns><c>true</c> if object has been found, <c>false</c> otherwise</returns>
    public bool TryGet(TKey key, out TValue value)
    {
        lock (_lock)
        {
            var itemPath = GetPath(key);
            // The last write time of the latest version holds the entry's age; with no version
            // there is no entry.
            var latestEntry = FileSystem.GetLatestVersions(itemPath)?.FirstOrDefault();
            if (latestEntry == null)
            {
                value = default!;
                return false;
            }
            var now = Time.Now.DateTimeUtc;
            var age = now - latestEntry.LastWriteTimeUtc;
            // An expired entry is deleted on access, so expiry costs nothing until the key is read
            // again.
            if (age > _expiration)
            {
                RemoveFile(itemPath);

                value = default!;
                return false;
            }
            // here's the sliding trick: update updated time
            if (_slidingExpiration)
                FileSystem.SetVersionAttributes(itemPath, lastWriteTime: now);
            // The entry is read while the lock is held, so a concurrent Set cannot replace the
            // file mid-read.
            using var stream = FileSystem.Open(itemPath, default, EntryAccess.Read);
            value = Read(stream);
            return true;
        }
    }

    /// <summary>
    /// Removes the specified path.
    /// </summary>
    /// <param name="path">The path.</param>
    private void RemovePath(EntryPath path)
    {
        // After the file goes, removing the folder too leaves no empty folder behind; this
        // presumably takes effect only when the folder is empty.
        RemoveFile(path);
        FileSystem.TryRemove(Folder, recurse: false);
    }

    /// <summary>
    /// Removes file.
    /// </summary>
    /// <param name="path">The path.</param>
    protected virtual void RemoveFile(EntryPath path)
    {
        FileSystem.TryRemove(path, recurse: false);
    }

    /// <summary>
    /// Gets with the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="getValue">The get value.</param>
    /// <returns>value for the key if any, new value (and stores it) otherwise</returns>
    public TValue Get(TKey key, Func<TKey, TValue> getValue)
    {
        // The lock is held across the factory call, so concurrent misses on one key compute the
        // value once, but every other cache call waits for it. The same thread can take the lock
        // again inside TryGet and Set.
        lock (_lock)
        {
            // A read that finds an expired entry has already deleted it, so the value is rebuilt
            // and stored below.
            if (TryGet(key, out TValue value))
                return value;
            value = getValue(key);
            Set(key, value);
            return value;
        }
    }

    /// <summary>
    /// Sets the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void Set(TKey key, TValue value)
    {
        lock (_lock)
        {
            // Writing to the same path replaces an earlier value for this key, which also restarts
            // its expiration clock.
            var itemPath = GetPath(key);
            using (var fileStream = FileSystem.Create(itemPath, default, EntryAccess.Write, default, default, default, default))
                Write(value, fileStream);
            // Capacity is enforced only after a write, so the folder may briefly hold one entry
            // over the limit.
            FlushOutOfCapacity();
        }
    }

    /// <summary>
    /// Flushes the out of capacity.
    /// </summary>
    private void FlushOutOfCapacity()
    {
        // A null capacity means no size limit.
        if (_capacity == null)
            return;
        if (!FileSystem.Exists(Folder))
            return;
        var files = FileSystem.GetChildren(Folder).ToArray();
        // With fewer files than the capacity nothing is removed; at exactly the capacity the sort
        // runs but Skip drops nothing.
        if (files.Length < _capacity.Value)
            return;
        // too much, delete some
        var expired = files
            .Select(path => new { path, version = FileSystem.GetLatestVersions(path)?.FirstOrDefault() })
            .Where(pv => pv.version != null)
            .OrderByDescending(pv => pv.version!.LastWriteTimeUtc)
            .Select(pv => pv.path)
            .Skip(_capacity!.Value);
        // Entries are ranked newest first and everything after the first capacity entries is
        // removed; for example, capacity 3 with 5 files removes the 2 oldest. Files with no
        // version are left in place.
        expired.ForEach(RemovePath);
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public void Remove(TKey key)
    {
        lock (_lock)
            RemovePath(GetPath(key));
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
        // Clearing removes the whole folder, and the next Set creates it again.
        lock (_lock)
            FileSystem.TryRemove(Folder, recurse: true);
    }

    /// <summary>
    /// Gets the file relative path.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>file relative path</returns>
    protected virtual EntryPath GetFileRelativePath(TKey key) => GetKey(key).ToBase32String().ToRelativePath();

    /// <summary>
    /// Gets the file path.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>file path</returns>
    protected virtual EntryPath GetPath(TKey key) => Folder / GetFileRelativePath(key);
}
