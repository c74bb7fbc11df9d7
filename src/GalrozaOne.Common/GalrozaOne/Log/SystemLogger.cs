/*
 * Abstract base for system loggers that leaves every write to subclasses and only shares
 * GetDescription, which formats an entry as its dotted event ID padded to ten characters, then " :
 * " and its default description, e.g. "1.2.3      : text".
 */
namespace GalrozaOne.Log;

public abstract class SystemLogger : ISystemLogger
{
    public abstract void WriteError(string message);

    /// <inheritdoc />
    public abstract void Write(Log9Entry log9Entry, int eventID = default);

    /// <inheritdoc />
    public abstract void Write(string description, Log9Level level, int eventID = default);

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <param name="log9Entry">The log9 entry.</param>
    /// <returns></returns>
    public static string GetDescription(Log9Entry log9Entry) => $"{string.Join(".", log9Entry.Event.ID),-10} : {log9Entry.GetDescription(default, Log9EventDescriptionKind.Default)}";
}
