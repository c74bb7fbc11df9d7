namespace GalrozaOne.IO.FS9;

/// <summary>
/// State of an <see ref="EntryVersion"/>
/// </summary>
[Flags]
public enum EntryState
{
    None = 0,
    /// <summary>
    /// Standard is an alias of None; both are 0.
    /// </summary>
    Standard = None,
    Deleted = 1,
    Corrupted = 2,
    /// <summary>
    /// Entry does not match the selection
    /// </summary>
    NoMatch = 4,
    /// <summary>
    /// Access to the entry was denied
    /// </summary>
    Denied = 8,
    Committed = 32,
}
