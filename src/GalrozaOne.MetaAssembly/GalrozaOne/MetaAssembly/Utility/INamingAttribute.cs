namespace GalrozaOne.MetaAssembly.Utility;

/// <summary>
/// An attribute that gives a member a name (null: the member's own name).
/// </summary>
public interface INamingAttribute
{
    /// <summary>
    /// Gets the name.
    /// </summary>
    string? Name { get; }
}
