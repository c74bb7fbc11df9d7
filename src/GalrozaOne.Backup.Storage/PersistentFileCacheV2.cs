/*
 * Keeps one NameCacheFile per EntryPath, stored as a .txt file under Directory whose name is built
 * from a SHA1 key of the path. Open gives out a single retained read/write stream per key, and
 * Read wraps it in a NameCacheFile that appends its own entries, so Write has nothing to do.
 * DeleteEntry closes that stream before the base class removes the entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalrozaOne.Cache;
using GalrozaOne.IO;
using GalrozaOne.IO.Factory;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Utility;

/// <summary>
/// Keyed by EntryPath, item type: NameCacheFile
/// </summary>
internal sealed class PersistentFileCacheV2 : PersistentFileCache9<EntryPath, NameCacheFile>
{
    /// <summary>
    /// Streams opened so far, one per key; Open reuses an entry until DeleteEntry removes it.
    /// </summary>
    private readonly IDictionary<EntryPath, Stream> _writeStreams = new Dictionary<EntryPath, Stream>();

    public PersistentFileCacheV2(IFileSystem9 fileSystem, TimeSpan? timeout, bool cleanupOnOpen = false,
        int? maxMemoryItemCount = null, EntryPath? directory = null, IdentitySource? identitySource = null)
        : base(fileSystem, timeout, cleanupOnOpen, maxMemoryItemCount, directory, identitySource)
    {
    }

    /// <inheritdoc/>
    protected override EntryPath GetKeyPath(EntryPath key) => Directory / (GetKeyFileName(key) + ".txt");

    /// <inheritdoc/>
    protected override byte[] GetKey(EntryPath key)
    {
        using var hashStream = Stream.Null.CreateHashStream("SHA1", out var hash);
        // Each part is hashed as UTF-8 followed by a zero byte, so the parts "ab","c" and "a","bc"
        // feed different bytes to SHA1.
        foreach (var s in key.Parts)
        {
            var b = System.Text.Encoding.UTF8.GetBytes(s);
            hashStream.Write(b, 0, b.Length);
            hashStream.WriteByte(0);
        }

        return hash;
    }

    /// <inheritdoc/>
    protected override bool CheckValid(EntryPath key) => base.CheckValid(key);

    /// <inheritdoc/>
    protected override Stream Open(EntryPath key) => _writeStreams.TryGetOrAddNew(key, OpenItem);

    /// <inheritdoc/>
    protected override void DeleteEntry(EntryPath key)
    {
        if (_writeStreams.TryGetValue(key, out var writeStream))
        {
            writeStream.Dispose();
            // Retained streams are also released through ActualDispose, and the key is dropped so
            // that a later Open starts a fresh stream.
            if (writeStream is IRetainedStream retainedStream)
                retainedStream.ActualDispose();
            _writeStreams.Remove(key);
        }

        base.DeleteEntry(key);
    }

    /// <inheritdoc/>
    protected override void Write(NameCacheFile item, Stream stream, EntryPath path)
    {
    }

    /// <inheritdoc/>
    protected override NameCacheFile Read(Stream stream)
    {
        var directoryNameCache = stream;
        return new NameCacheFile(directoryNameCache);
    }

    private Stream OpenItem(EntryPath key)
    {
        // An existing file is reopened for reading and writing; otherwise LazyCreateStream defers
        // creating a compressed file. Both results are wrapped by Retain, which matches the
        // ActualDispose call in DeleteEntry.
        if (FileSystem.Exists(key, EntryAccess.Read))
            return FileSystem.Open(key, access: EntryAccess.Read | EntryAccess.Write, identitySource: IdentitySource).Retain();

        return new LazyCreateStream(() => FileSystem.Create(key, access: EntryAccess.Read | EntryAccess.Write | EntryAccess.Create,
            versionAttributes: EntryVersionAttributes.Compressed, identitySource: IdentitySource), true).Retain();
    }
}
