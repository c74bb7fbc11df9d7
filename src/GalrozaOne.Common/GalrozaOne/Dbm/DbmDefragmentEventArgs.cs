using System;
using System.IO;

namespace GalrozaOne.Dbm
{
    /// <summary>
    /// Provides DBM defragmentation event arguments.
    /// </summary>
    public class DbmDefragmentEventArgs : EventArgs
    {
        /// <summary>
        /// Begin means the catalogue at the start of the file is rewritten, End means the end is
        /// rewritten.
        /// </summary>
        private readonly SeekOrigin catalogOperation;

        /// <summary>
        /// Overwritten against total entries gives the share of stale records; for example 250 of
        /// 1000 is a quarter.
        /// </summary>
        private readonly long overwrittenEntries;

        private readonly long totalEntries;

        /// <summary>
        /// Same ratio in length; for example 4096 overwritten of 16384 total is 25% that compaction
        /// would reclaim.
        /// </summary>
        private readonly long overwrittenLength;

        private readonly long totalLength;

        /// <summary>
        /// Starts false, so no compaction happens unless some handler sets it to true.
        /// </summary>
        private bool defragment;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbmDefragmentEventArgs"/> class.
        /// </summary>
        /// <param name="catalogOperation">The catalog operation: <see cref="SeekOrigin.Begin"/> rewrites beginning of the file, <see cref="SeekOrigin.End"/> rewrites end</param>
        /// <param name="overwrittenEntries">The overwritten entries.</param>
        /// <param name="totalEntries">The total entries.</param>
        /// <param name="overwrittenLength">Length of the overwritten.</param>
        /// <param name="totalLength">Length of the total.</param>
        /// <summary>
        /// Asks about a catalog operation whose counts are not known.
        /// </summary>
        public DbmDefragmentEventArgs(SeekOrigin catalogOperation)
            : this(catalogOperation, 0, 0, 0, 0)
        {
        }

        public DbmDefragmentEventArgs(SeekOrigin catalogOperation, long overwrittenEntries, long totalEntries, long overwrittenLength, long totalLength)
        {
            this.catalogOperation = catalogOperation;
            this.overwrittenEntries = overwrittenEntries;
            this.totalEntries = totalEntries;
            this.overwrittenLength = overwrittenLength;
            this.totalLength = totalLength;
        }

        /// <summary>
        /// Gets the catalog operation: 
        /// <see cref="SeekOrigin.Begin"/> rewrites beginning of the file, 
        /// <see cref="SeekOrigin.End"/> rewrites end
        /// </summary>
        /// <value>
        /// The catalog.
        /// </value>
        public SeekOrigin CatalogOperation => catalogOperation;

        /// <summary>
        /// Gets the overwritten entries.
        /// </summary>
        /// <value>
        /// The overwritten entries.
        /// </value>
        public long OverwrittenEntries => overwrittenEntries;

        /// <summary>
        /// Gets the total entries.
        /// </summary>
        /// <value>
        /// The total entries.
        /// </value>
        public long TotalEntries => totalEntries;

        /// <summary>
        /// Gets the length of the overwritten.
        /// </summary>
        /// <value>
        /// The length of the overwritten.
        /// </value>
        public long OverwrittenLength => overwrittenLength;

        /// <summary>
        /// Gets the length of the total entries.
        /// </summary>
        /// <value>
        /// The length of the total entries.
        /// </value>
        public long TotalLength => totalLength;

        /// <summary>
        /// Gets or sets a value indicating whether to really defragment.
        /// </summary>
        public bool Defragment { get => defragment; set => defragment = value; }
    }
}
