using GalrozaOne.IO.FS9;
using System;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// Data structure with information required to create a configuration file
    /// </summary>
    public interface IFileConfigurationAccessorSource
    {
        /// <summary>
        /// Gets the file system.
        /// </summary>
        IFileSystem9 FileSystem { get; }
        /// <summary>
        /// Gets the configuration path.
        /// </summary>
        EntryPath ConfigurationPath { get; }
        /// <summary>
        /// Occurs when the configuration is changed, outside of its regular usage.
        /// </summary>
        event EventHandler ExternalChange;
    }
}
