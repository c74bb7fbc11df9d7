// Stand-in for the aspect weaver's (MrAdvice) type helpers: the type walk that the common library calls.
using System;
using System.Collections.Generic;

namespace GalrozaOne.MrAdvice.Utility
{
    /// <summary>
    /// Type helpers.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// The type, then its base types up to object.
        /// </summary>
        public static IEnumerable<Type> GetSelfAndAncestors(this Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                yield return t;
        }
    }
}
