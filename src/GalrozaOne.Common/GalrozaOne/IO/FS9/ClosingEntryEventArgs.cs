using System;

namespace GalrozaOne.IO.FS9;

/// <summary>
/// Closing entry event arguments
/// </summary>
public class ClosingEntryEventArgs : EventArgs
{
    /// <summary>
    /// Set once at construction; the path handlers see cannot be swapped afterwards.
    /// </summary>
    private readonly EntryPath _closingEntry;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClosingEntryEventArgs"/> class.
    /// </summary>
    /// <param name="closingEntry">The closing entry.</param>
    public ClosingEntryEventArgs(EntryPath closingEntry)
    {
        // Stored as given, with no null check.
        _closingEntry = closingEntry;
    }

    /// <summary>
    /// Gets the closing entry.
    /// </summary>
    /// <value>
    /// The closing entry.
    /// </value>
    public EntryPath ClosingEntry => _closingEntry;
}
