/*
 * Immutable event data for a file system change: a WatcherChangeTypes value, the entry that exists
 * afterward and the entry that was removed, all set once by the constructor and exposed read-only.
 */
using System.IO;

namespace GalrozaOne.IO.FS9
{
    /// <summary>
    /// Event args for entry change in file system
    /// </summary>
    public class NotifyFileSystem9EventArgs : EventArgs
    {
        private readonly WatcherChangeTypes _changeTypes;
        private readonly EntryPath _existingEntry;
        private readonly EntryPath _removedEntry;

        /// <summary>
        /// Stores the arguments as given, without checks.
        /// </summary>
        public NotifyFileSystem9EventArgs(WatcherChangeTypes changeTypes, EntryPath existingEntry, EntryPath removedEntry)
        {
            _changeTypes = changeTypes;
            _existingEntry = existingEntry;
            _removedEntry = removedEntry;
        }

        public WatcherChangeTypes ChangeTypes => _changeTypes;
        public EntryPath ExistingEntry => _existingEntry;
        public EntryPath RemovedEntry => _removedEntry;
    }
}
