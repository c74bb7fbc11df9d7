/*
 * Holds one thread-safe in-memory cache, from a directory path to its child entries keyed by name,
 * whose items expire after ten seconds; one instance is kept per cache context.
 */
using System.Collections.Generic;
using GalrozaOne.Cache;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.IO.FS9;

public partial class OutlookFileSystem9
{
    /// <summary>
    /// Context-aware entry cache.
    /// </summary>
    private sealed class ForkCache
    {
        public readonly ICache<EntryPath, IReadOnlyDictionary<string, OutlookEntry?>?> entryCache =
            CacheFactory.AsThreadSafe(new MemoryCache<EntryPath, IReadOnlyDictionary<string, OutlookEntry?>?>(10.Seconds()));
    }
}
