/*
 * Immutable pair of two values with value equality. Equals and GetHashCode both use the default
 * equality comparers, so two pairs holding equal values act as the same key in hashed collections.
 */
using System.Diagnostics;
using System.Linq.Expressions;
using GalrozaOne.Utility;

/// <summary>
/// Anonymous stuff
/// </summary>
sealed class Pair3<T0, T1>(T0 target, T1 targets)
{
    /// <summary>
    /// Hidden from the debugger's variable view; read the values through GetFirst and GetSecond.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly  T0 target = target;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly  T1 targets = targets;

    public T0 GetFirst() => target;

    public T1 GetSecond() => targets;

    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        return ReferenceEquals(this, obj) ||
               obj is Pair3<T0, T1> otherAnonymousType &&
               EqualityComparer<T0>.Default.Equals(target, otherAnonymousType.target) &&
               EqualityComparer<T1>.Default.Equals(targets, otherAnonymousType.targets);
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Mixes the two element hashes with fixed constants, so equal pairs always get equal
        // hashes.
        return (-695526976 + EqualityComparer<T0>.Default.GetHashCode(target)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(targets);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        // The text form labels the first value with a fixed name and the second value as targets.
        return "{ <>h__TransparentIdentifier3 = " + target + ", targets = " + targets + " }";
    }
}
