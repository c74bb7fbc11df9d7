/*
 * Reports which backend FileSystemWatcher uses by reading, via reflection, a static field named
 * "watcher" on FileSystemWatcher and mapping its runtime type name to a FileSystemWatcherType.
 * GetWatcherType relies on GetWatcherExactType, which may create and dispose a watcher before
 * reading the field again.
 */
using System.IO;
using System.Reflection;
using GalrozaOne.Utility;

namespace GalrozaOne.IO;

/// <summary>
/// Utility for <see cref="FileSystemWatcher"/>
/// </summary>
public static class FileSystemWatcherUtility
{
    /// <summary>
    /// Gets the type of the watcher: normal/FAM/inotify.
    /// </summary>
    public static FileSystemWatcherType GetWatcherType()
    {
        var watcherType = GetWatcherExactType();
        // Null means no such field, or it stayed null even after a watcher was created.
        if (watcherType == null)
            return FileSystemWatcherType.None;
        // Strips one trailing "Watcher", so "InotifyWatcher" becomes "Inotify" before the
        // case-insensitive checks; names matching none give Unknown.
        var name = watcherType.Name.TrimEndOnce("Watcher", StringComparison.Ordinal);
        if (name.NoCaseEquals("Default"))
            return FileSystemWatcherType.Default;
        if (name.NoCaseEquals("FAM"))
            return FileSystemWatcherType.FAM;
        if (name.NoCaseEquals("Inotify"))
            return FileSystemWatcherType.Inotify;
        if (name.NoCaseEquals("Kevent"))
            return FileSystemWatcherType.Kevent;
        return FileSystemWatcherType.Unknown;
    }

    /// <summary>
    /// Gets the exact type of the watcher (DefaultWatcher, KeventWatcher, InotifyWatcher or FAMWatcher).
    /// </summary>
    private static System.Type? GetWatcherExactType()
    {
        var watcherField = typeof(FileSystemWatcher).GetField("watcher", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (watcherField == null)
            return null;
        var watcherValue = watcherField.GetValue(null);
        if (watcherValue == null)
        {
            // The field is read again after this watcher is created; the watcher itself is
            // disposed at the end of the block.
            using var fileSystemWatcher = new FileSystemWatcher();
            watcherValue = watcherField.GetValue(null);
        }
        return watcherValue?.GetType();
    }
}
