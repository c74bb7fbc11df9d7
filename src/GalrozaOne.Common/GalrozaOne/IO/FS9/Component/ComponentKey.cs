using System;

namespace GalrozaOne.IO.FS9.Component;

/// <summary>
/// Key to get a specific component from a component source
/// </summary>
public class ComponentKey
{
    /// <summary>
    /// Equality and hashing use both names with ordinal string comparison, so keys differing only
    /// in case are distinct.
    /// </summary>
    public readonly string ComponentName;
    public readonly string ComponentTypeName;

    /// <summary>
    /// Null names are accepted; two keys with the same null parts compare equal.
    /// </summary>
    public ComponentKey(string componentName, string componentTypeName)
    {
        ComponentName = componentName;
        ComponentTypeName = componentTypeName;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
        => obj is ComponentKey key && key.ComponentName == ComponentName && key.ComponentTypeName == ComponentTypeName;

    /// <inheritdoc />
    public override int GetHashCode() => HashCode.Combine(ComponentName, ComponentTypeName);
}
