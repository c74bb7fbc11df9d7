using System.Collections.Immutable;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// Configuration Reader
    /// All configuration source readers must implement this interface.
    /// </summary>
    public interface IConfigurationReader
    {
        /// <summary>
        /// Gets the identifier.
        /// This typically helps debug, and to track where configuration comes from.
        /// </summary>
        string ID { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is inherited.
        /// </summary>
        bool IsInherited { get; }
        /// <summary>
        /// Tries to get a value from a source.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns><code>true</code> when value is found</returns>
        bool TryGet(string key, out ImmutableArray<string>? value);
    }
}
