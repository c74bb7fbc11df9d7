/*
 * Compares fork identifiers in hashed collections by passing the second identifier's type, name
 * and precedence to Matches on the first.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Utility;

namespace GalrozaOne.IO.FS9
{
    public class EntryForkIDEqualityComparer : IEqualityComparer<EntryForkID>
    {
        public static readonly EntryForkIDEqualityComparer Default = new EntryForkIDEqualityComparer();

        public bool Equals(EntryForkID x, EntryForkID y)
        {
            // Two nulls are equal and a single null is unequal, so Matches never sees a null.
            if (x == null || y == null)
                return x == null == (y == null);
            return x.Matches(y.Type, y.Name, y.Precedence);
        }

        public int GetHashCode(EntryForkID obj)
            => obj.GetSafeHashCode();
    }
}
