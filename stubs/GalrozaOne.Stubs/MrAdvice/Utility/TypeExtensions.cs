// Stand-in for the aspect weaver's (MrAdvice) type helpers. Internal: the common library calls GalrozaOne.Utility.TypeUtility.GetSelfAndAncestors,
// the same walk; a public copy here made its calls ambiguous.
using System;
using System.Collections.Generic;

namespace GalrozaOne.MrAdvice.Utility
{
    /// <summary>
    /// Type helpers.
    /// </summary>
    internal static class TypeExtensions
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
