using System;
using System.Linq;
using GalrozaOne.IO.FS9;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Configuration.Filter;

/// <summary>
/// One backup filter, in wildcard format ('*' and '?'). A filter ending with a separator ("temp/") applies to
/// directories only; a filter holding a separator is matched against the path's trailing parts, any other against
/// the entry name.
/// </summary>
public sealed class FileFilter9
{
    private static readonly char[] Separators = ['/', '\\'];

    /// <summary>
    /// Gets the filter as it was written.
    /// </summary>
    public string Literal { get; }

    /// <summary>
    /// Gets the entries the filter applies to.
    /// </summary>
    public FilterTarget Target { get; }

    private readonly string[] _parts;

    private FileFilter9(string literal)
    {
        Literal = literal;
        var trimmed = literal.TrimEnd(Separators);
        Target = trimmed.Length < literal.Length ? FilterTarget.Directory : FilterTarget.File | FilterTarget.Directory;
        _parts = trimmed.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Creates a filter from its literal.
    /// </summary>
    public static FileFilter9 Create(string literal) => new(literal ?? "");

    /// <summary>
    /// Tells whether the filter matches an entry.
    /// </summary>
    /// <param name="entryPath">The entry.</param>
    /// <param name="isDirectory">Whether the entry is a directory (null when unknown).</param>
    public bool Matches(EntryPath entryPath, bool? isDirectory)
    {
        if (_parts.Length == 0)
            return false;
        if (isDirectory == false && !Target.HasFlag(FilterTarget.File))
            return false;
        if (isDirectory == true && !Target.HasFlag(FilterTarget.Directory))
            return false;
        var pathParts = entryPath.Parts.ToArray();
        if (pathParts.Length < _parts.Length)
            return false;
        var offset = pathParts.Length - _parts.Length;
        for (var index = 0; index < _parts.Length; index++)
        {
            if (!pathParts[offset + index].WildcardMatches(_parts[index]))
                return false;
        }
        return true;
    }

    public override string ToString() => Literal;
}
