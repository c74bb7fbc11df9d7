using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// Configuration stack source interface
    /// All stacked configuration sources must implement this interface
    /// </summary>
    public interface IConfigurationSource
    {
        /// <summary>
        /// Gets the readers stack
        /// </summary>
        IEnumerable<IConfigurationReader> Readers { get; }
        /// <summary>
        /// Gets a configuration writer that is associated with that source.
        /// In most cases, this is the source writer, it could be a combination with higher level source writer, e.g. in case configuration files can be inherited.
        /// </summary>
        /// <value>
        /// Configuration writer
        /// </value>
        IConfigurationWriter Writer { get; }

        /// <summary>
        /// Triggered in case the configuration has been changed, outside of what is known by
        /// the configuration stack.
        /// </summary>
        event EventHandler ExternalChange;

        /// <summary>
        /// Reloads this source
        /// </summary>
        void Reload();
    }
}
