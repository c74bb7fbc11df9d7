using System.Collections.Generic;
using GalrozaOne.MacOs.ObjC;

namespace GalrozaOne.MacOS.ObjC;

/// <summary>
/// Adds extensions to <see cref="Class"/>
/// </summary>
public static class ClassExtensions
{
    /// <summary>
    /// Gets <paramref name="class"/> and all its ancestors, going from class to its top.
    /// </summary>
    /// <param name="class">The class, from which to search methods.</param>
    /// <returns>All <paramref name="class"/> and ancestors</returns>
    public static IEnumerable<Class> GetSelfAndAncestors(this Class? @class)
    {
        // Stops after the root class, whose Super is null; a null start yields an empty sequence.
        while (@class != null)
        {
            yield return @class;
            @class = @class.Super;
        }
    }
}
