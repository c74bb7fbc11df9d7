using GalrozaOne.Utility;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// A class to explore member tree via MemberAcessor.
    /// </summary>
    public static partial class MemberWalker
    {
        /// <summary>
        /// Tries to get value in object property tree (may use any subtree with "."). 
        /// </summary>
        /// <param name="o">The object with is the ancestor.</param>
        /// <param name="path">The member path.</param>
        /// <param name="value">The value.</param>
        /// <param name="ignoreCase">Ignore case for property search.</param>
        /// <returns><c>false</c> if path is not valid</returns>
        public static bool TryGetMemberPathValue(this object o, string path, out object? value, bool ignoreCase = true)
        {
            // A null reached partway down a path makes the whole lookup fail instead of throwing.
            if (o == null)
            {
                value = null;
                return false;
            }

            // The path is split at its first dot and the rest is resolved recursively, e.g.
            // "A.B.C" reads A, then "B.C" on its value.
            var dotPosition = path.IndexOf('.');
            if (dotPosition < 0)
                // special case: no more dots, return value as is
                return TryGetMemberValue(o, path, out value, ignoreCase);
            // get first element and iterate
            if (!TryGetMemberValue(o, path.Substring(0, dotPosition), out var firstValue, ignoreCase))
            {
                value = null;
                return false;
            }
            var subPath = path.Substring(dotPosition + 1);
            return TryGetMemberPathValue(firstValue, subPath, out value, ignoreCase);
        }

        /// <summary>
        /// Gets value in object property tree (may use any subtree with "."). 
        /// </summary>
        /// <param name="o">The object with is the ancestor.</param>
        /// <param name="path">The member path.</param>
        /// <param name="ignoreCase">Ignore case for property search.</param>
        /// <returns></returns>
        public static object? GetMemberPathValue(this object o, string path, bool ignoreCase = true)
        {
            // Failure and a member whose value is null both come back as null.
            TryGetMemberPathValue(o, path, out var value, ignoreCase);
            return value;
        }
    }
}
