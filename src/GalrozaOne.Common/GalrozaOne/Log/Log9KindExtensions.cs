/*
 * Expands an optional log kind into the kinds it covers: the given kind alone, or both Default and
 * Details when it is null.
 */
using System.Collections.Generic;
using GalrozaOne.Utility;

namespace GalrozaOne.Log;

public static class Log9KindExtensions
{
    public static IEnumerable<Log9Kind> Enumerate(this Log9Kind? kind)
    {
        var kinds = kind?.ToReadOnlySingleton()
                    ?? new ReadOnlyArrayWrapper<Log9Kind>(new[] { Log9Kind.Default, Log9Kind.Details });
        return kinds;
    }
}
