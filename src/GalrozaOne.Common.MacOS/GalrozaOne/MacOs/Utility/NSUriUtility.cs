using GalrozaOne.MacOs.Foundation;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.MacOs.Utility;

public static class NSUriUtility
{
    /// <summary>
    /// Converts this URI to an entry path.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <returns>EntryPath</returns>
    public static EntryPath? ToEntryPath(this NSURL url)
    {
        var path = url.Path();
        // Only "file" URLs map to an entry path, and any other scheme or a missing path gives
        // null.
        return path == null ? null : url.Scheme().ToString().Equals("file") ? EntryPath.FromCurrentPlatform((string)path) : null;
    }
}
