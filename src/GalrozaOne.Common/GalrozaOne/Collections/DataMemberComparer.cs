/*
 * Deep structural equality: simple values use Equals, dictionaries and collections go to their
 * comparers through runtime dispatch, and any other type is compared member by member using its
 * data contract mapping, recursing into non-simple members.
 */
using System.Collections;
using GalrozaOne.Serialization;
using GalrozaOne.Utility;

namespace GalrozaOne.Collections;

public class DataMemberComparer
{
    /// <summary>
    /// The default comparer
    /// </summary>
    public static readonly DataMemberComparer Default = new();

    public bool Equals<T>(T a, T b, IEqualityComparer valueComparer = null)
    {
        // Two nulls are equal; exactly one null is unequal.
        if (a == null || b == null)
            return (a == null) == (b == null);
        if (IsSimpleType(typeof(T)))
            return a.Equals(b);
        if (typeof(T).IsDictionary(out _, out _))
        {
            if (!DictionaryComparer.Default.Equals((dynamic)a, (dynamic)b))
                return false;
        }
        else if (typeof(T).IsCollection(out _))
        {
            if (!EnumerableComparer.Default.Equals((dynamic)a, (dynamic)b))
                return false;
        }
        else
        {
            var mapper = new DataContractSerializationMapper(DataContractSerializationMapperOptions.Default);
            // MemberEquals yields false on the first differing member and null otherwise, so the
            // loop stops at the first mismatch and falls through to true when all members match.
            foreach (var membership in mapper.GetClassMapping(typeof(T)))
            {
                var memberEquals = MemberEquals(membership, a, b, valueComparer);
                if (memberEquals.HasValue)
                    return memberEquals.Value;
            }
        }

        return true;
    }

    private bool? MemberEquals<T>(KeyValuePair<string, SerializationMapping> membership, T a, T b, IEqualityComparer valueComparer)
    {
        var fieldMapping = membership.Value;
        var fieldType = fieldMapping.Type;
        var ax = MemberWalker.GetMemberPathValue(a, fieldMapping.MemberName, true);
        var bx = MemberWalker.GetMemberPathValue(b, fieldMapping.MemberName, true);
        // Members that are null on both sides count as matching.
        if (ax == null && bx == null)
            return null;
        // Nested non-simple members re-enter Equals through dynamic, so T becomes the member's
        // runtime type.
        if (IsSimpleType(fieldType))
        {
            if (!ax.SafeEquals(bx))
                return false;
        }
        else if (!Equals((dynamic)ax, (dynamic)bx))
            return false;

        return null;
    }

    private static bool IsSimpleType(Type type)
    {
        // A nullable of a simple type, e.g. int?, counts as simple.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
            return IsSimpleType(type.GetGenericArguments()[0]);
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
    }
}
