/*
 * An immutable pair of an anchor and a days value with value equality. Two pairs are equal when
 * both parts match under their types' default comparers. The hash mixes both parts, so the pair
 * can serve as a dictionary or hash-set key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class DaysPair<TAnchor, TDays>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TAnchor anchor;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly TDays days;

    [DebuggerHidden]
    public DaysPair(TAnchor anchor, TDays days)
    {
        this.anchor = anchor;
        this.days = days;
    }

    public TAnchor GetAnchor()
    {
        return anchor;
    }

    public TDays GetDays()
    {
        return days;
    }

    [DebuggerHidden]
    public override bool Equals(object obj)
    {
        DaysPair<TAnchor, TDays> other = obj as DaysPair<TAnchor, TDays>;
        // This reference shortcut also covers comparing an instance to itself. A null argument or
        // one of another type leaves other null and falls through to false.
        if ((object)this == other)
        {
            return true;
        }
        if (other != null && EqualityComparer<TAnchor>.Default.Equals(anchor, other.anchor))
        {
            return EqualityComparer<TDays>.Default.Equals(days, other.days);
        }
        return false;
    }

    [DebuggerHidden]
    public override int GetHashCode()
    {
        // The hash is (seed + hash(anchor)) * -1521134295 + hash(days) in default unchecked int
        // arithmetic, so overflow wraps. A null part contributes 0, because the default comparer
        // hashes null as 0.
        return (398954700 + EqualityComparer<TAnchor>.Default.GetHashCode(anchor)) * -1521134295 + EqualityComparer<TDays>.Default.GetHashCode(days);
    }

    [DebuggerHidden]
    public override string ToString()
    {
        IFormatProvider provider = null;
        // Doubled braces are literal braces, and a null part prints as empty text.
        string format = "{{ <>h__TransparentIdentifier0 = {0}, days = {1} }}";
        object[] args = new object[2];
        args[0] = anchor != null ? anchor.ToString() : null;
        args[1] = days != null ? days.ToString() : null;
        return string.Format(provider, format, args);
    }
}
