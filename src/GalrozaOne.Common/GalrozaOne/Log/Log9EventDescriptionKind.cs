namespace GalrozaOne.Log;

/// <summary>
/// Determines the output of a given <see cref="Log9Entry"/>'s event
/// </summary>
public enum Log9EventDescriptionKind
{
    /// <summary>
    /// Creates an event description based off the base event message and any available parameters
    /// </summary>
    Default,

    /// <summary>
    /// Creates a detailed event description based off a <see cref="EntryEvent"/>'s machine, user, file path, and details
    /// </summary>
    Detailed,

    /// <summary>
    /// Same as <see cref="Detailed"/>
    /// </summary>
    Verbose = Detailed,

    /// <summary>
    /// Long text, for reports
    /// </summary>
    LongText,

    /// <summary>
    /// Shortest text, for narrow columns
    /// </summary>
    Tiny
}
