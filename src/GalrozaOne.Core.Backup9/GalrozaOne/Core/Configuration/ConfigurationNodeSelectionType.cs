using System.Configuration;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Selection types
    /// </summary>
    public enum ConfigurationNodeSelectionType
    {
        /// <summary>
        /// The include node
        /// </summary>
        IncludeNode = 0,
        /// <summary>
        /// Excludes the node
        /// </summary>
        ExcludeNode = 1,
        /// <summary>
        /// The include all desktops
        /// </summary>
        IncludeAllDesktops = 2,
        /// <summary>
        /// The include all documents
        /// </summary>
        IncludeAllDocuments = 3,
        /// <summary>
        /// The include all pictures
        /// </summary>
        IncludeAllPictures = 4,
    }
}
