/*
 * Enum of watcher kinds, with None, Default and Unknown beside named backends such as inotify and
 * kevent.
 */
namespace GalrozaOne.IO;

public enum FileSystemWatcherType
{
    None,
    Default,
    FAM,
    Inotify,
    Kevent,
    Unknown,
}
