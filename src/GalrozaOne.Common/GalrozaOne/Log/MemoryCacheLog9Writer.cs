using GalrozaOne.Aspect;

namespace GalrozaOne.Log;

/// <summary>
/// <see cref="ILog9Writer"/> that writes to nested writer on a call to <see cref="Flush"/> only (or dispose).
/// The cache size can be tweaked, so that it flushes when that size is reached.
/// </summary>
/// <seealso cref="GalrozaOne.Log.ILog9Writer" />
[LightDispose]
public class MemoryCacheLog9Writer : ILog9Writer, IDisposable, IAutoDisposable
{
    /// <summary>
    /// Entries are held in memory until the cache reaches cacheSize or an explicit Flush or dispose
    /// happens.
    /// </summary>
    private readonly ILog9Writer nestedWriter;
    private readonly int cacheSize;
    private readonly List<Log9Entry> cache = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="MemoryCacheLog9Writer"/> class.
    /// </summary>
    /// <param name="writer">The writer to use for the images of the queue.</param>
    /// <param name="cacheSize"></param>
    public MemoryCacheLog9Writer(ILog9Writer writer, int cacheSize)
    {
        nestedWriter = writer;
        this.cacheSize = cacheSize;
    }

    /// <inheritdoc />
    public Log9Level MinimumLevel => nestedWriter.MinimumLevel;

    /// <inheritdoc />
    public void LightDispose(bool disposing)
    {
        // Flush before disposing the nested writer, or cached entries would be lost.
        Flush();
        nestedWriter.Dispose();
    }

    /// <inheritdoc />
    public void Write(IEnumerable<Log9Entry> entries)
    {
        // The cache lock is re-entrant, so calling Flush while holding it is allowed.
        lock (cache)
        {
            cache.AddRange(entries);
            // With a cacheSize of zero or less, every write flushes straight away.
            if (cache.Count >= cacheSize)
                Flush();
        }
    }

    /// <summary>
    /// Flushes the logs.
    /// </summary>
    public void Flush()
    {
        lock (cache)
        {
            if (cache.Count == 0) return;
            // The list itself is handed to the nested writer and then cleared, so that writer must
            // consume it during the call.
            nestedWriter.Write(cache);
            cache.Clear();
        }
    }

    public void Dispose() => GalrozaOne.Aspect.LightDispose.DisposeSurrogate(this);
}
