using System;

namespace GalrozaOne.Threading.Lock;

/// <summary>
///     A lock
/// </summary>
public interface ILock
{
    /// <summary>
    ///     Enters the lock; dispose the result to leave it.
    /// </summary>
    /// <returns>Lock holder</returns>
    IDisposable Enter();
}

/// <summary>
///     A lock by key
/// </summary>
/// <typeparam name="TKey">The type of the key.</typeparam>
public interface ILock<in TKey>
{
    /// <summary>
    ///     Enters the zone for the specified key; dispose the result to leave it.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Zone holder</returns>
    IDisposable Zone(TKey key);
}
