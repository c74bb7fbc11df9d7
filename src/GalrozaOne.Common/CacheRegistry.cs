using GalrozaOne.Collections;
using System;
using System.Collections.Generic;
using GalrozaOne.Threading;
using GalrozaOne.Utility;

/// <summary>
/// Static cache cleaning functions
/// </summary>
static class CacheRegistry
{
    /// <summary>
    /// All the caches up to now, weakly referenced.
    /// </summary>
    private static readonly WeakReferencesCollection<ICleanable> Parts = new WeakReferencesCollection<ICleanable>();

    /// <summary>
    /// Initializes the <see cref="CacheRegistry"/> class.
    /// </summary>
    static CacheRegistry()
    {
        try
        {
            // Cleanup runs every 5 minutes. Platforms that cannot start the periodic fiber just
            // get no automatic cleanup.
            Fiber.StartEvery(EverySomethingCleanup, 5.Minutes(), "CacheCleanup");
        }
        catch (PlatformNotSupportedException)
        {
        }
    }

    /// <summary>
    /// Cache cleanup
    /// </summary>
    private static void EverySomethingCleanup()
    {
        var list = new List<ICleanable>();
        lock (Parts)
            list.AddRange(Parts);
        // a new collection is really necessary as Cleanup() calls might modify Parts
        foreach (var part in list)
            part.Cleanup();
    }

    /// <summary>
    /// Registers a new <see cref="ICleanable"/> for cleanup.
    /// </summary>
    /// <param name="part">The part.</param>
    public static void Register(ICleanable part)
    {
        // Registered parts are held weakly, so registering does not keep a cache alive.
        lock (Parts)
            Parts.Add(part);
    }
}
