using GalrozaOne.IO.FS9;

namespace GalrozaOne.Unix.IO.FS9
{
    /// <summary>
    /// Entry partial-stat
    /// </summary>
    public interface IStat
    {
        /// <summary>
        /// Gets the security stat.
        /// </summary>
        /// <value>
        /// The security stat.
        /// </value>
        SecurityStat? Security { get; }

        /// <summary>
        /// Gets the last write time.
        /// </summary>
        /// <value>
        /// The last write time.
        /// </value>
        DateTime? LastWriteTime { get; }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        DateTime? CreationTime { get; }

        /// <summary>
        /// Gets a value indicating whether this entry is a symlink.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is symlink; otherwise, <c>false</c>.
        /// </value>
        bool IsSymlink { get; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        EntrySize Size { get; }

        /// <summary>
        /// Gets the type of the partial.
        /// </summary>
        /// <value>
        /// The type of the partial.
        /// </value>
        EntryVersionType PartialType { get; }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        EntryVersionAttributes Attributes { get; }
    }
}
