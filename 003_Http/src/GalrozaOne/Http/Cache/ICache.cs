namespace GalrozaOne.Http.Cache;

/// <summary>
/// A cache of values by string key.
/// </summary>
public interface ICache<T> : IDisposable
{
    T this[string key] { get; set; }
}
