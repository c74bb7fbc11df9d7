using System.Diagnostics;

namespace GalrozaOne.Core.Configuration;

/// <summary>
/// A kind of string containing node name
/// </summary>
/// <remarks>
/// It is useful for tracking where do string come from in various transformations.
/// </remarks>
[DebuggerDisplay("Node {Name}")]
public sealed class ConfigurationNodeName
{
    private readonly string _name;

    public ConfigurationNodeName(string name)
    {
        // Stored as given; null is kept.
        _name = name;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name => _name;

    /// <summary>
    /// Each conversion allocates a new instance, and Equals is not overridden, so equal names
    /// compare unequal.
    /// </summary>
    public static implicit operator ConfigurationNodeName(string name) => new ConfigurationNodeName(name);
}
