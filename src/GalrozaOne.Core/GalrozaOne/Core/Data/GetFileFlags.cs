using System;

namespace GalrozaOne.Core.Data
{
    /// <summary>
    /// Flags for getting a file
    /// </summary>
    [Flags]
    public enum GetFileFlags
    {
        /// <summary>
        /// None - this means returns everything (default version)
        /// </summary>
        None = 0,
        /// <summary>
        /// Get file versions
        /// </summary>
        Versions = 1,
        /// <summary>
        /// Returns only "pure nodes" (e.g. a drive node)
        /// </summary>
        PureNodes = 2,
        /// <summary>
        /// Gets node even when there is only one server
        /// </summary>
        AlwaysNodes = 4,
        /// <summary>
        /// Gets 16x16 icon
        /// </summary>
        Icon16x16 = 16,
        /// <summary>
        /// Encapsulates errors, returns [file] not [propstat]
        /// </summary>
        ErrorsAsFile = 256,
        /// <summary>
        /// Includes components
        /// </summary>
        WithComponents = 0x3000,
        /// <summary>
        /// The default flags
        /// </summary>
        Default = Versions,
    }
}
