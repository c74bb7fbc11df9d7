using System;
using System.Collections.Generic;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// Compares node names only through the supplied string comparer, so case sensitivity is chosen by
/// the caller.
/// </summary>
public class ConfigurationNodeNameComparer(IEqualityComparer<string> comparer) : IEqualityComparer<ConfigurationNodeName>
{
    private readonly IEqualityComparer<string> _comparer = comparer;

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    public bool Equals(ConfigurationNodeName x, ConfigurationNodeName y)
    {
        // A null node is treated the same as one whose name is null.
        return _comparer.Equals(x?.Name, y?.Name);
    }

    /// <summary>
    /// Returns a hash code for the specified object.
    /// </summary>
    public int GetHashCode(ConfigurationNodeName obj)
    {
        return _comparer.GetHashCode(obj?.Name);
    }
}
