using System;
using System.Collections.Generic;
using System.IO;
using GalrozaOne.IO.FS9;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Cache;

/// <remarks>
/// This is an expensive cache, because at creation it considers the sum of all entries, the file system being always slow
/// (so that's not a problem), but it takes a serious amount of memory.
/// At least it's handy for tests.
/// </remarks>
public class CachedRawStringKeyPersistentFileCache9<TValue> : RawStringKeyPersistentFileCache9<TValue>
{
    private readonly object _locker = new();
    private readonly ExpiringLazy<HashSet<string>> _allFiles;

    public CachedRawStringKeyPersistentFileCache9(string id, TimeSpan? expiration = null, bool slidingExpiration = false, Serializer? serializer = null, IFileSystem9? fileSystem = null, EntryPath? subDirectory = null, CacheTargetDirectory target = CacheTargetDirectory.Cache)
        : base(id, expiration, slidingExpiration, serializer, fileSystem, subDirectory, target)
    {
        // The key set is loaded once from LoadKeys and then kept for two minutes, after which the
        // next access rebuilds it from storage and drops any in-memory edits made in the meantime.
        _allFiles = new(() =>
        {
            // This takes the same lock as Write and DeleteEntry, so a reload cannot interleave
            // with an entry being added or removed.
            lock (_locker)
            {
                var all = new HashSet<string>();
                foreach (var entry in LoadKeys())
                    all.Add(entry);
                return all;
            }
        }, 2.Minutes());
    }

    private HashSet<string> GetAllFiles() => _allFiles.Value;

    public override IEnumerable<string> Keys => GetAllFiles();

    protected override void DeleteEntry(EntryPath entryPath)
    {
        lock (_locker)
        {
            base.DeleteEntry(entryPath);
            // The file is deleted before the key is removed from the set, and both happen under
            // the lock, so readers holding the lock never see a key whose delete is half done.
            GetAllFiles().Remove(GetKeyName(entryPath));
        }
    }

    protected override void Write(TValue value, Stream stream, EntryPath entryPath)
    {
        lock (_locker)
        {
            // The key is added before the write runs, so if the write throws, the set still lists
            // a key with no stored entry until the next reload.
            GetAllFiles().Add(GetKeyName(entryPath));
            base.Write(value, stream, entryPath);
        }
    }
}
