namespace GalrozaOne.Http.Cache;

/// <summary>
/// Several caches, fastest first: a value is written to all, read from the first that has it
/// (and then copied to the ones before it).
/// </summary>
public sealed class ChainedCache<T> : ICache<T>
    where T : class
{
    private readonly ICache<T>[] _caches;

    public ChainedCache(params ICache<T>[] caches) => _caches = caches;

    public T this[string key]
    {
        get
        {
            for (var index = 0; index < _caches.Length; index++)
            {
                var value = _caches[index][key];
                if (value == null)
                    continue;
                for (var before = 0; before < index; before++)
                    _caches[before][key] = value;
                return value;
            }
            return null;
        }
        set
        {
            foreach (var cache in _caches)
                cache[key] = value;
        }
    }

    /// <summary>
    /// Count of the most complete (last) cache.
    /// </summary>
    public int Count => _caches.Length == 0 ? 0 : _caches[^1].Count;

    public void Remove(string key)
    {
        foreach (var cache in _caches)
            cache.Remove(key);
    }

    public void Dispose()
    {
        foreach (var cache in _caches)
            cache.Dispose();
    }
}
