namespace GalrozaOne.Net.Http.Rest
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Rest string comparer; ignores "-" and is case insensitive.
    /// </summary>
    public class RestStringComparer : IEqualityComparer<string>, IComparer<string>, System.Collections.IEqualityComparer, System.Collections.IComparer
    {
        /// <summary>
        /// The default one
        /// </summary>
        private static readonly RestStringComparer _default = new RestStringComparer();
        /// <summary>
        /// Gets the default string comparer.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public static RestStringComparer Default => _default;

        /// <summary>
        /// Determines whether the specified character is relevant.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        private static bool IsRelevant(char c)
        {
            // Only the dash is skipped; every other character, including spaces and underscores,
            // takes part in both comparison and hashing.
            return c != '-';
        }

        /// <summary>
        /// Compares the specified objects.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns></returns>
        int System.Collections.IComparer.Compare(object x, object y)
        {
            return this.Compare(x as string, y as string);
        }

        /// <summary>
        /// Compares the specified objects.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns></returns>
        public int Compare(string x, string y)
        {
            // Same reference, including both null, is equal; otherwise null sorts before any
            // string, even an empty one.
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            int i = 0, j = 0;
            // Indices advance independently because dashes are skipped on each side, so "a-b" and
            // "ab" line up character by character.
            for (int difference; ; )
            {
                char? cx = NextChar(x, ref i);
                char? cy = NextChar(y, ref j);
                // The string that runs out of relevant characters first sorts first, so "ab" comes
                // before "abc".
                if (cx == null)
                    return cy == null ? 0 : -1;
                if (cy == null)
                    return 1;
                // The ordinal difference of lowered chars is returned as is, so callers must test
                // only its sign, not a value of 1 or -1.
                difference = cx.Value - cy.Value;
                if (difference != 0)
                    return difference;
            }
        }

        /// <summary>
        /// Next "good" char.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <param name="i">The index.</param>
        /// <returns>Normalized character, or null if end of string</returns>
        private static char? NextChar(string s, ref int i)
        {
            for (char c; ; )
            {
                if (i >= s.Length)
                    return null;
                // The index is advanced before the relevance test, so a dash is consumed and the
                // loop moves on to the next character.
                c = s[i++];
                if (IsRelevant(c))
                    return char.ToLower(c, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns></returns>
        bool System.Collections.IEqualityComparer.Equals(object x, object y)
        {
            return this.Equals(x as string, y as string);
        }

        /// <summary>
        /// Determines whether the specified strings are equal.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns></returns>
        public bool Equals(string x, string y)
        {
            return this.Compare(x, y) == 0;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        int System.Collections.IEqualityComparer.GetHashCode(object obj)
        {
            return this.GetHashCode(obj as string);
        }


        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public int GetHashCode(string obj)
        {
            // Null hashes to 0, matching Compare, which treats two nulls as equal.
            if (obj == null)
                return 0;
            int value = 19997;
            // no need to use LINQ: foreach is optimized
            foreach (char c in obj)
                if (IsRelevant(c))
                    unchecked
                    {
                        // Shifts and lowering mirror NextChar, so "A-b" and "ab" give the same
                        // hash, as Equals requires; overflow is wrapped on purpose.
                        value = (value << 1) ^ char.ToLower(c, CultureInfo.InvariantCulture);
                    }
            return value;
        }
    }
}
