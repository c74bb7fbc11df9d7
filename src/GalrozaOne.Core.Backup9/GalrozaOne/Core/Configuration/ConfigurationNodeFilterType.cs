using System.Configuration;

namespace GalrozaOne.Core.Configuration
{
    /// <summary>
    /// Filter types
    /// </summary>
    public enum ConfigurationNodeFilterType
    {
        /// <summary>
        /// No filter type
        /// </summary>
        None = 0,
        /// <summary>
        /// The exclude type
        /// </summary>
        Exclude = 1,
        /// <summary>
        /// The include type
        /// </summary>
        Include = 2,
        /// <summary>
        /// Clear
        /// </summary>
        Clear = 3,
    }
}
