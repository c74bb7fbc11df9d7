/*
 * Keyed cache contract for checking, getting, and invalidating or clearing one key or all keys.
 */
namespace GalrozaOne.Cache;

public interface IAutoLoadCache<in TKey, out TValue>
{
    bool ContainsKey(TKey key);
    TValue Get(TKey key);
    void Invalidate(TKey key);
    void Invalidate();
    void Clear();
    void Clear(TKey key);
}
