using System;
using System.Linq;
using GalrozaOne.Dimensional;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

/// <summary>
/// Raw <see cref="Console"/> log writer: the most simple one
/// </summary>
/// <seealso cref="ILog9Writer" />
public class RawConsoleLog9Writer : ILog9Writer
{
    /// <inheritdoc />
    public Log9Level MinimumLevel => Log9Level.Error;

    /// <inheritdoc />
    public void Dispose()
    {
    }

    /// <inheritdoc />
    public void Write(IEnumerable<Log9Entry> entries)
    {
        foreach (var logEntry in entries)
        {
            // Entries below Error are skipped even though Log9 may already filter by MinimumLevel.
            if (logEntry.Level < MinimumLevel)
                continue;
            var literal = GetLiteral(logEntry);
#pragma warning disable CA1303
            Console.WriteLine(literal);
#pragma warning restore CA1303
        }
    }

    /// <summary>
    /// Gets the literal.
    /// </summary>
    /// <param name="entry">The log entry.</param>
    /// <returns></returns>
    public static string GetLiteral(Log9Entry entry) => Get(entry);

    /// <summary>
    /// Gets the formatted literal.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns></returns>
    private static string Get(Log9Entry entry)
    {
        var values = string.Join(", ", entry.Values.Select(e => string.Join("=", e.ToLiteral3())));
        // An event whose first ID part is 0 prints only its values, with no ID or name.
        if (entry.Event.ID.FirstOrDefault() == 0) return values;
        // The ID and the quoted name are padded to 10 and 54 characters so columns line up, and 54
        // is the 50-character name plus its quotes and parentheses.
        var id = string.Join(".", entry.Event.ID).PadRight(10);
        var name = ("(\"" + entry.Event.GetShortFriendlyName(50) + "\")").PadRight(54);
        return $"{id} {name} {values}";
    }

    public void Flush()
    {
    }
}
