using System.Collections;
using System.Reflection;
using GalrozaOne.Utility;

internal sealed class MemberBinding
{
    private readonly object _owner;
    private readonly MemberInfo _member;
    private readonly bool _isEnumerableOrArray;

    public MemberBinding(object owner, MemberInfo member, bool isEnumerableOrArray)
    {
        _owner = owner;
        _member = member;
        _isEnumerableOrArray = isEnumerableOrArray;
    }

    public object GetTarget() => _owner;

    public MemberInfo GetMember() => _member;

    public bool GetCompareAsSequences() => _isEnumerableOrArray;

    public object ReadValue() => GetMember().GetMemberValue(GetTarget());

    public void WriteValue(object memberValue) => GetMember().SetMemberValue(GetTarget(), memberValue);

    public override bool Equals(object obj)
    {
        if (!(obj is MemberBinding other))
            return false;
        // Identity is the pair of owner reference and member; the compare-as-sequences flag takes
        // no part in equality or hashing.
        return _owner == other._owner && _member == other._member;
    }

    /// <summary>
    /// Uses the owner's own hash code, so it must agree with reference equality for bindings to
    /// behave in hashed sets.
    /// </summary>
    public override int GetHashCode() => _owner.GetHashCode() ^ _member.GetHashCode();

    /// <summary>
    /// Determines whether the two specified values are equal.
    /// </summary>
    /// <param name="a">The first value.</param>
    /// <param name="b">The second value.</param>
    /// <returns><c>true</c> if values are deemed identical</returns>
    public bool ValuesEqual(object a, object b)
    {
        // Sequences match only when both have the same length and the items match pairwise in
        // order, e.g. [1,2] against [1,2,3] is false.
        if (_isEnumerableOrArray)
        {
            var ea = ((IEnumerable)a).GetEnumerator();
            var eb = ((IEnumerable)b).GetEnumerator();
            while (ea.MoveNext())
            {
                // eb terminated before - NOT same
                if (!eb.MoveNext())
                    return false;
                // values are different - NOT same
                if (!ObjectExtensions.SafeEquals(ea.Current, eb.Current))
                    return false;
            }

            // don't forget : eb might still have additional elements
            return !eb.MoveNext();
        }

        return ObjectExtensions.SafeEquals(a, b);
    }
}
