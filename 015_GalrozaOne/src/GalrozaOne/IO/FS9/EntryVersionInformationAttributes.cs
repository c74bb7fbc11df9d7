namespace GalrozaOne.IO.FS9;

/// <summary>
/// Attributes for <see ref="EntryVersionInformation"/>
/// </summary>
[Flags]
public enum EntryVersionInformationAttributes
{
    /// <summary>
    /// Zero means no attribute set.
    /// </summary>
    None = 0,
    /// <summary>
    /// Version represents a file which can have forks
    /// </summary>
    NestedContainer = 1,
}
