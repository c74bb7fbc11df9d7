namespace GalrozaOne.Http.Cache;

/// <summary>
/// A cache of values by string key; reading a missing or expired key gives null.
/// </summary>
public interface ICache<T> : IDisposable
{
    T this[string key] { get; set; }

    int Count { get; }

    void Remove(string key);
}
