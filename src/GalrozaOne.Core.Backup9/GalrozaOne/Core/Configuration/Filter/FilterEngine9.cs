using System.Collections.Generic;
using System.Linq;
using GalrozaOne.IO.FS9;

namespace GalrozaOne.Core.Configuration.Filter;

/// <summary>
/// Applies the inclusion and exclusion filters of a backup node to its entries.
/// </summary>
public sealed class FilterEngine9
{
    /// <summary>
    /// Tells whether an entry is kept. An exclusion filter that matches drops the entry. Where inclusion filters are
    /// given, everything else is excluded; directories stay unless an inclusion filter is aimed at directories, so
    /// that the files below them can still be included.
    /// </summary>
    /// <param name="entryPath">The entry.</param>
    /// <param name="isDirectory">Whether the entry is a directory (null when unknown).</param>
    /// <param name="inclusionFilters">The inclusion filters.</param>
    /// <param name="exclusionFilters">The exclusion filters.</param>
    public bool Include(EntryPath entryPath, bool? isDirectory, IEnumerable<FileFilter9>? inclusionFilters, IEnumerable<FileFilter9>? exclusionFilters)
    {
        if (exclusionFilters != null && exclusionFilters.Any(f => f.Matches(entryPath, isDirectory)))
            return false;
        var inclusions = inclusionFilters?.ToList();
        if (inclusions == null || inclusions.Count == 0)
            return true;
        if (isDirectory == true && inclusions.All(f => f.Target != FilterTarget.Directory))
            return true;
        return inclusions.Any(f => f.Matches(entryPath, isDirectory));
    }
}
