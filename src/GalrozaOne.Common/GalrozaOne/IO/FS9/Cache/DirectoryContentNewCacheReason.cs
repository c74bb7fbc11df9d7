using System.Collections.Concurrent;
using GalrozaOne.Persistence;

namespace GalrozaOne.IO.FS9.Cache;

/// <summary>
///     What is the cache for
/// </summary>
public enum DirectoryContentNewCacheReason
{
    /// <summary>
    ///     New instance of the cache
    /// </summary>
    New,

    /// <summary>
    ///     Cache has just been cleared
    /// </summary>
    Cleared,

    /// <summary>
    ///     Cache content has changed
    /// </summary>
    Changed,

    /// <summary>
    ///     Cache was corrupted and to be rebuilt
    /// </summary>
    Corrupted
}

/// <summary>
///     The delegate called when a new cache is created
///     Since there are many cases a cache is not valid,
///     the cache creator has the possibility to call as long as the cache is not valid.
/// </summary>
/// <param name="reason">The Reason.</param>
public delegate void OnDirectoryContentCacheNew(DirectoryContentNewCacheReason reason);
