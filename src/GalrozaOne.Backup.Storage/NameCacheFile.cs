using System;
using System.Collections.Generic;
using System.IO;
using GalrozaOne.Backup.Storage.IO.FS9.Fragment;
using GalrozaOne.IO;
using GalrozaOne.Text;

/// <summary>
/// Directory name cache (cache of dir? -> dir, to speed up things)
/// </summary>
/// <seealso cref="IDisposable" />
internal sealed class NameCacheFile : IDirectoryNameCache, IDisposable
{
    /// <summary>
    /// Recently directory cache
    /// </summary>
    private Stream? _directoryNameCache;

    /// <summary>
    /// Where we write in cache
    /// </summary>
    private StreamWriter? _directoryNameWriter;

    /// <summary>
    /// directory<->dir translation
    /// no need to be concurrent, we are locking when writing
    /// </summary>
    private readonly IDictionary<string, string> _directoryNames = new Dictionary<string, string>();

    /// <summary>
    /// The lock object, for concurrent access to dictionary
    /// </summary>
    private readonly object _lockObject = new();

    /// <summary>
    /// Existing lines must be read before the writer is created, so new entries land after them at
    /// the stream's end position.
    /// </summary>
    public NameCacheFile(Stream directoryNameCache)
    {
        _directoryNameCache = directoryNameCache;
        CacheDirectoryNames(directoryNameCache);
        _directoryNameWriter = new StreamWriter(directoryNameCache, Encodings.UTF8NoBom);
    }

    void IDisposable.Dispose()
    {
        // Dispose may run only once; a second call throws on the null writer.
        _directoryNameWriter!.Dispose();
        _directoryNameWriter = null;
        // Plain disposal does not free a retained stream, so ActualDispose is called to release
        // the file.
        if (_directoryNameCache is IRetainedStream retainedStream)
            retainedStream.ActualDispose();
        _directoryNameCache = null;
    }

    /// <inheritdoc/>
    string? IDirectoryNameCache.TryGetFullName(string directorySoftware)
    {
        // this is the method whose results must be consistent
        lock (_lockObject)
        {
            // A missing key leaves fullName null, which is returned as "not cached".
            _directoryNames.TryGetValue(directorySoftware, out var fullName);
            return fullName;
        }
    }

    /// <inheritdoc/>
    void IDirectoryNameCache.SetFullName(string directorySoftware, string fullName)
    {
        // this is writing part!
        lock (_lockObject)
        {
            // if it's already written, ignore
            if (_directoryNames.ContainsKey(directorySoftware))
                return;
            // The first value set for a key wins; later ones are neither stored nor written, so
            // the file never holds two lines for a key from this instance.
            _directoryNames[directorySoftware] = fullName;
            WriteCacheEntry(_directoryNameWriter!, directorySoftware, fullName);
        }
    }

    /// <summary>
    /// Writes the cache entry.
    /// </summary>
    /// <param name="textWriter">The text writer.</param>
    /// <param name="directorySoftware">The directory soft.</param>
    /// <param name="fullNameSoftware">The full name soft.</param>
    private static void WriteCacheEntry(TextWriter textWriter, string directorySoftware, string fullNameSoftware)
    {
        textWriter.WriteLine(directorySoftware + "-->" + fullNameSoftware);
        // Each entry is flushed at once so it is on the stream even if the process stops before
        // disposal.
        textWriter.Flush();
    }

    /// <summary>
    /// Loads the cache entries from the stream, one "key-->value" pair per line
    /// </summary>
    /// <param name="stream">The stream.</param>
    private void CacheDirectoryNames(Stream stream)
    {
        // If the file holds the same key twice, the later line overwrites the earlier one.
        foreach (var (k, v) in GetCacheItems(stream))
            _directoryNames[k] = v;
    }

    /// <summary>
    /// Gets the cache items: a pair of dir soft, full name soft
    /// </summary>
    /// <param name="stream">The stream.</param>
    /// <returns>
    /// key/value pairs
    /// </returns>
    private static IEnumerable<(string Key, string Value)> GetCacheItems(Stream stream)
    {
        const string Separator = "-->";
        // The stream is retained so disposing the reader does not close the stream the writer
        // still needs.
        using var streamReader = new StreamReader(stream.Retain());
        string? line;
        while ((line = streamReader.ReadLine()) != null)
        {
            // Splitting into at most two parts keeps any later "-->" inside the value, e.g.
            // "a-->b-->c" gives ("a", "b-->c").
            var parts = line.Split(new[] {Separator}, 2, StringSplitOptions.None);
            // Lines without the separator, such as a blank or half-written last line, are skipped.
            if (parts.Length != 2)
                continue;
            yield return (parts[0], parts[1]);
        }
    }
}
