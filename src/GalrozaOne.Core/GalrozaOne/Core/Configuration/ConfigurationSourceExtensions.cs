using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Extensions for <see cref="ConfigurationSource"/>
/// </summary>
public static class ConfigurationSourceExtensions
{
    /// <summary>
    /// Determines whether the specified source has a configuration strategy value.
    /// </summary>
    /// <param name="source">The source.</param>
    public static bool HasStrategy(this ConfigurationSource source)
    {
        // True when the Strategy bit is set, even if other source bits are also set.
        return (source & ConfigurationSource.Strategy) != 0;
    }

    /// <summary>
    /// Determines whether the specified source has a configuration local value.
    /// </summary>
    /// <param name="source">The source.</param>
    public static bool HasLocal(this ConfigurationSource source)
    {
        // True when the Local bit is set, even if Strategy is set as well.
        return (source & ConfigurationSource.Local) != 0;
    }

    extension(ConfigurationSource source)
    {
        /// <summary>
        /// Whether a value from this source may be changed here: a value a strategy imposes may not.
        /// </summary>
        public bool IsWritable => !source.HasStrategy();
    }
}
