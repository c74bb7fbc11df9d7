/*
 * Immutable pair compared by value: Equals matches both items with default comparers, and
 * GetHashCode mixes both item hashes so equal pairs hash alike.
 */
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Tuple<T0, T1>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T0 _item1;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly T1 _item2;
    [DebuggerHidden]
    public Tuple(T0 item1, T1 item2)
    {
        _item1 = item1;
        _item2 = item2;
    }
    public T0 Item1 => _item1;
    public T1 Item2 => _item2;
    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        var tuple = obj as Tuple<T0, T1>;
        // With no == overload, this is a reference check; a null or non-Tuple obj yields null here
        // and ends as false.
        if (this == tuple)
            return true;
        if (tuple != null && EqualityComparer<T0>.Default.Equals(_item1, tuple._item1))
            return EqualityComparer<T1>.Default.Equals(_item2, tuple._item2);
        return false;
    }
    [DebuggerHidden]
    public override int GetHashCode() => (-1890294608 + EqualityComparer<T0>.Default.GetHashCode(this._item1)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this._item2);
    [DebuggerHidden]
    public override string ToString() => string.Format(null, "{{ _random = {0}, _delay = {1} }}", new object[2]
    {
      (object) this._item1?.ToString(),
      (object) this._item2?.ToString()
    });
}
