namespace GalrozaOne.IO.FS9;

/// <summary>
/// Both properties are init-only, so the pairing is fixed once the object is created.
/// </summary>
public class VersionComponent
{
    /// <summary>
    /// Gets the component system.
    /// </summary>
    /// <value>
    /// The component system.
    /// </value>
    public IComponentSystem9 ComponentSystem { get; init; }

    /// <summary>
    /// Gets the version information.
    /// </summary>
    /// <value>
    /// The version information.
    /// </value>
    public EntryVersionInformation VersionInformation { get; init; }
}
