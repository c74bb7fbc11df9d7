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
    /// <summary>
    /// Version was not read from the storage but inferred (from its neighbours)
    /// </summary>
    Inferred = 2,
    /// <summary>
    /// Version holds a virtual hard disk image
    /// </summary>
    VirtualHardDisk = 4,
}
