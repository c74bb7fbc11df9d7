/*
 * Plain mutable record pairing a cache key and value with an expiration time and a serial.
 */
namespace GalrozaOne.Cache;

public class MemoryCacheValueHolder<TKey, TValue>
{
    public DateTime ExpirationTime;
    public long Serial;
    public TKey Key;
    public TValue Value;
}
