using System;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Azure.IO.FS9;

public partial class OutlookFileSystem9
{
    /// <summary>
    /// Entry, with forks, composed of fork and readers
    /// </summary>
    /// <seealso cref="EntryPath" />
    private sealed class ForkedEntryPath : EntryPath, IDisposable
    {
        /// <summary>
        /// Number of readers (EntryStream)
        /// </summary>
        public int openCount;

        /// <summary>
        /// Stream forks
        /// </summary>
        public readonly EntryStreamSet forks = new([]);

        /// <summary>
        /// Initializes a new instance of the <see cref="ForkedEntryPath"/> class.
        /// </summary>
        public ForkedEntryPath(EntryPath entryPath)
            : base(entryPath)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposes every fork stream. It is called once openCount reaches zero, after the
            // message has been written.
            forks.SafeDispose();
        }
    }
}
