using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Log;
using GalrozaOne.Net.Http;
using GalrozaOne.Reflection;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;
using System.IO.Compression;

namespace GalrozaOne.Core.Cache;

/// <summary>
/// Generic data cache
/// </summary>
public abstract class DataCache<TData, TOwner> where TData : class
{
    /// <summary>
    /// The maximum size
    /// </summary>
    private readonly int _maximumSize;
    /// <summary>
    /// The file system
    /// </summary>
    private readonly IFileSystem9 _fileSystem;
    /// <summary>
    /// The root
    /// </summary>
    private readonly EntryPath _root;
    /// <summary>
    /// Loads data from remote medium
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns>Whatever has been loaded</returns>
    protected abstract IEnumerable<TData> LoadFromData(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to);

    /// <summary>
    /// Gets the date.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    protected abstract DateTimeOffset GetDate(TData data);

    /// <summary>
    /// Gets the owner path.
    /// </summary>
    /// <param name="owner">The owner.</param>
    /// <returns></returns>
    protected abstract EntryPath GetOwnerPath(TOwner owner);

    /// <summary>
    /// The serializer
    /// </summary>
    private readonly Serializer _serializer = Serializer.CreateNewtonSoftJsonSerializer();

    /// <summary>
    /// Initializes a new instance of the <see cref="DataCache{TData, TOwner}" /> class.
    /// </summary>
    /// <param name="maximumSize">Maximum size of the cache.</param>
    /// <param name="fileSystem">The file system.</param>
    protected DataCache(int maximumSize, IFileSystem9? fileSystem)
    {
        _maximumSize = maximumSize;
        _fileSystem = fileSystem ?? UnifiedFileSystem9.Local;
        // The cache lives under the file system's own cache directory, in a fixed DataCache
        // subfolder shared by all instances using that file system.
        _root = (_fileSystem.AsService<ISpecialDirectoriesFileSystem9>().GetCacheDirectory() / EntryPath.GetNice("DataCache"))!;
        Cleanup();
    }

    /// <summary>
    /// Loads the specified owner account.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    public IEnumerable<TData> Load(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        // The lock is held until ToArray completes, because the lazy loader below fetches and
        // writes files only while being enumerated.
        using (EnterLock(ownerAccount))
            return LoadDataGroupsFromCache(ownerAccount, from, to).SelectMany(e => e).ToArray();
    }

    /// <summary>
    /// Loads data by day and what is not in cache will come from data loading.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    private IEnumerable<IEnumerable<TData>> LoadDataGroupsFromCache(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        // Adjacent days that are not cached are merged into one interval, so the remote source is
        // called once per run of missing days; every cached day stays its own single-day interval.
        foreach ((var cacheFrom, var cacheTo, var cached) in GetCacheIntervals(ownerAccount, from, to))
        {
            if (cached)
            {
                // A cached interval always spans one day, so reading the file for its start day
                // covers it; the file was just checked by IsCached, so null is only seen if it
                // vanished since.
                yield return LoadFromCache(ownerAccount, cacheFrom)!;
                continue;
            }
            var startTime = Time.Now.DateTimeOffset;
            // Materialized before saving so the remote source is enumerated once and the same
            // array is both written and returned.
            var data = LoadFromData(ownerAccount, cacheFrom, cacheTo).ToArray();
            Log9Utility.WriteDebugPerformance(Time.Now.DateTimeOffset - startTime, $"Loaded {data.Length} entries from data");
            // Writes a file for every day of the interval, including days with no records, so an
            // empty day counts as cached and is not fetched again.
            SaveToCache(data, ownerAccount, cacheFrom, cacheTo);
            yield return data;
        }
    }

    /// <summary>
    /// Gets days that are cached and not cached
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    private IEnumerable<(DateTimeOffset from, DateTimeOffset to, bool cached)> GetCacheIntervals(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
        => EnumerateDays(from, to).Select(e => new { Date = e, CacheEntry = IsCached(ownerAccount, e) }).GetStreaks((a, b) => !a.CacheEntry && !b.CacheEntry)
            .Select(e => (e[0].Date, e[^1].Date, e[0].CacheEntry));

    /// <summary>
    /// Determines whether the specified account name is cached.
    /// </summary>
    /// <param name="ownerAccount">The account name.</param>
    /// <param name="date">The day.</param>
    /// <returns></returns>
    private bool IsCached(TOwner ownerAccount, DateTimeOffset date)
    {
        var path = GetCacheEntryPath(ownerAccount, date);
        return _fileSystem.Exists(path);
    }

    /// <summary>
    /// Loads from cache
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="day">The day.</param>
    /// <returns></returns>
    private TData[]? LoadFromCache(TOwner ownerAccount, DateTimeOffset day)
    {
        var path = GetCacheEntryPath(ownerAccount, day);
        if (!_fileSystem.Exists(path))
            return null;
        using var stream = _fileSystem.Open(path);
        using var gzipStream = new GZipStream(stream, CompressionMode.Decompress);
        return _serializer.Deserialize<TData[]>(gzipStream);
    }

    /// <summary>
    /// Saves to cache.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="accountName">Name of the account.</param>
    protected void SaveToCache(IEnumerable<TData> data, TOwner accountName, DateTimeOffset from, DateTimeOffset to)
    {
        // Records are grouped by their own day, so a record dated outside from..to is grouped but
        // never written.
        var dataByDay = data.GroupBy(e => GetDate(e).GetDate()).ToDictionary(e => e.Key, e => e.ToArray());
        foreach (var day in EnumerateDays(from, to))
        {
            // Days without records get an empty array, which stores an empty file rather than
            // leaving a gap.
            var entryData = dataByDay.GetValueOrDefault(day) ?? Array.Empty<TData>();
            try
            {
                // A sharing violation means the same day file is being written elsewhere at the
                // same moment; this write is skipped and the call still succeeds.
                using var stream = _fileSystem.Create(GetCacheEntryPath(accountName, day));
                using var gzipStream = new GZipStream(stream, CompressionMode.Compress);
                _serializer.Serialize(gzipStream, entryData);
            }
            catch (FileSystem9SharingViolationException)
            {
                // nothing to do, multiple writes, whatever
            }
        }
    }

    /// <summary>
    /// Called to enter exclusive lock - optional.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <returns></returns>
    protected virtual IDisposable? EnterLock(TOwner ownerAccount) => null;

    /// <summary>
    /// Determines the last day covered by cache.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    public DateTimeOffset GetLastCacheDay(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        var last = from;
        foreach ((var date, var toDate, bool cached) in GetCacheIntervals(ownerAccount, from, to))
        {
            // Stops at the first missing day and returns the start of the cached run before it;
            // with from uncached, from itself is returned.
            if (!cached)
            {
                Log9.WriteDebug($"Last cache day for {ownerAccount} is earlier: {to}");
                return last;
            }
            // Cached intervals are single days, so this keeps the latest cached day seen so far.
            last = date;
        }
        Log9.WriteDebug($"Last cache day for {ownerAccount} is default: {to}");
        // Every day from from to to is cached, so the whole range counts as covered.
        return to;
    }

    /// <summary>
    /// Deletes cached data from last cached to now, thus considering that the last reading was not complete.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    public void InvalidateFromLastCache(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        // The lock spans both the search and the deletion so no load for the same owner can fill
        // days in between.
        using (EnterLock(ownerAccount))
            Invalidate(ownerAccount, GetLastCacheDay(ownerAccount, from, to), to);
    }

    /// <summary>
    /// Deletes cached data.
    /// </summary>
    /// <param name="ownerAccount">Name of the account.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    public void Invalidate(TOwner ownerAccount, DateTimeOffset from, DateTimeOffset to)
    {
        // Deletes each day's file; missing files are ignored through TryDelete.
        EnumerateDays(from, to).ForEach(e =>
        {
            _fileSystem.TryDelete(GetCacheEntryPath(ownerAccount, e));
        });
        // Attempts to remove the owner directory afterwards, which can only succeed if it is left
        // empty.
        _fileSystem.TryDelete(GetAccountPath(ownerAccount));
    }

    /// <summary>
    /// Enumerates the days.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    private static IEnumerable<DateTimeOffset> EnumerateDays(DateTimeOffset from, DateTimeOffset to)
    {
        // Both ends are truncated to their day and the loop includes to's day, so from=to yields
        // one day, and from after to yields none.
        for (var d = from.GetDate(); d <= to.GetDate(); d += 1.days())
            yield return d;
    }

    /// <summary>
    /// Cleanups this instance.
    /// </summary>
    public void Cleanup()
    {
        // Runs from the constructor, so an absent cache directory must be a silent no-op.
        if (!_fileSystem.Exists(_root))
            return;
        // get all the files
        var files = _fileSystem.GetChildrenRecursive(_root).Select(GetEntryAndEntryVersion).Where(e => e.Item2?.IsDirectory == false)
            // also the size
            .Select(e => new { Item = e, Size = e.Item2!.Size.LogicalLength ?? e.Item2!.Size.MainDataForkLength ?? e.Item2!.Size.PhysicalLength ?? 0 })
            // and the last modification time
            .Select(e => new { Entry = e.Item.Item1, Version = e.Item.Item2, e.Size })
            // sort by date
            .OrderBy(e => e.Version!.LastWriteTimeUtc).ToList();
        // get total size
        var totalSize = files.Sum(e => e.Size);
        // remove old files first
        while (totalSize > _maximumSize && files.Count > 0)
        {
            // Files are sorted oldest write first, so pruning removes the least recently written
            // days until the total falls to the limit; e.g. 3 files of 40 with a limit of 100 drop
            // only the oldest.
            var file = files[0];
            // remove the file
            _fileSystem.Delete(file.Entry);
            // and eventually the directory
            _fileSystem.TryDelete(file.Entry.GetParent());
            // The running total is adjusted locally instead of rescanning the file system after
            // each deletion.
            totalSize -= file.Size;
            files.RemoveAt(0);
        }
    }

    /// <summary>
    /// Gets the account path.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <returns></returns>
    private EntryPath GetAccountPath(TOwner ownerAccount)
        => _root / GetOwnerPath(ownerAccount);

    /// <summary>
    /// Gets the file name.
    /// </summary>
    /// <param name="day">The day.</param>
    /// <returns></returns>
    private string GetTimeSpanText(DateTimeOffset day)
        => $"{day.UtcDateTime:yyyy-MM-dd}{_serializer.MimeTypes[0].ToExtension()}.gz";

    /// <summary>
    /// Gets the cache entry path.
    /// </summary>
    /// <param name="ownerAccount">The owner account.</param>
    /// <param name="day">The day.</param>
    /// <returns></returns>
    private EntryPath GetCacheEntryPath(TOwner ownerAccount, DateTimeOffset day)
        => GetAccountPath(ownerAccount) / GetTimeSpanText(day);

    /// <summary>
    /// An entry with no version information yields null and is excluded from the size scan by the
    /// directory filter.
    /// </summary>
    private (EntryPath, EntryVersionInformation?) GetEntryAndEntryVersion(EntryPath path)
        => new(path, _fileSystem.GetLatestVersions(path)?.SingleOrDefault());
}
